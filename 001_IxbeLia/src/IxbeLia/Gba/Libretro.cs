using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using IxbeLia.Core;

namespace IxbeLia.Gba {

	/// <summary>A libretro core, loaded from its native library and driven by hand.
	///
	/// Binding the C ABI by hand, instead of shipping a managed wrapper, is deliberate:
	/// the functions are few and fixed, and the whole file is visible.
	/// Callbacks marshal as cdecl function pointers; ABI mistakes crash the process, so the
	/// attribute on every delegate is not decoration.</summary>
	sealed class Libretro : IDisposable {

		// libretro.h, the few constants the host needs.
		public const uint DeviceJoypad = 1;          // RETRO_DEVICE_JOYPAD
		public const uint DeviceAnalog = 5;          // RETRO_DEVICE_ANALOG
		public const uint DevicePointer = 6;         // RETRO_DEVICE_POINTER
		public const uint MemorySaveRam = 0;         // RETRO_MEMORY_SAVE_RAM

		/// <summary>The devices by name, as the machine's input callback asks for them.</summary>
		public static class Device { public const uint Joypad = DeviceJoypad, Analog = DeviceAnalog, Pointer = DevicePointer; }

		/// <summary>retro_pixel_format: 0RGB1555 is 0.</summary>
		public static class PixFmt { public const int Xrgb8888 = 1, Rgb565 = 2; }

		/// <summary>RETRO_DEVICE_ID_JOYPAD_MASK: every button at once, one bit per id.</summary>
		public static class RetroId { public const uint JoypadMask = 256; }

		/// <summary>Buttons, in the order RETRO_DEVICE_ID_JOYPAD numbers them.</summary>
		public const int B = 0, Y = 1, Select = 2, Start = 3, Up = 4, Down = 5, Left = 6, Right = 7, A = 8, X = 9, L = 10, R = 11;

		// libretro.h
		const int HardwareOpenGl = 1;           // RETRO_HW_CONTEXT_OPENGL
		const int HardwareOpenGlCore = 3;       // RETRO_HW_CONTEXT_OPENGL_CORE

		// ------- the loaded core --------------------------------------------------------

		nint _module;
		readonly VoidFn _init, _deinit;
		readonly UIntFn _apiVersion;
		readonly SetCallbackFn _setEnvironment, _setVideoRefresh, _setAudioSample, _setAudioSampleBatch, _setInputPoll, _setInputState;
		readonly InfoFn _getSystemInfo, _getAvInfo;
		readonly LoadGameFn _loadGame;
		readonly VoidFn _unloadGame, _run, _reset;
		//retro_state
		readonly SizeFn _serializeSize;
		readonly SerializeFn _serialize, _unserialize;
		readonly MemoryDataFn _memoryData;
		readonly MemorySizeFn _memorySize;
		readonly PortDeviceFn _setPortDevice;

		// These must live as long as the core holds them, or the first call after a GC dies.
		EnvironmentFn _env;
		VideoRefreshFn _video;
		AudioSampleFn _audio;
		AudioSampleBatchFn _audioBatch;
		InputPollFn _poll;
		InputStateFn _input;
		LogFn _log;
		VoidFn _hwReset, _hwDestroy;
		/// <summary>
		/// Passed to LibretroGl.Read, so a frame with its origin at the bottom left is read the
		/// right way up.
		/// </summary>
		bool _hwBottomLeft;
		bool _hwActive;
		nint _systemDir, _saveDir;
		nint _game, _gameData;
		bool _gameLoaded, _inited;
		public string LastError { get; private set; }

		/// <summary>Where the core's log lines go, with their level.</summary>
		public Action<int, string> Log;

		/// <summary>Whether this host owns a graphics card to render with. When it does
		/// not, the core has to decode in software.</summary>
		public bool UsesGraphicsCard;

		public int PixelFormat { get; private set; }
		public bool NeedFullPath { get; private set; }
		/// <summary>Whether the core renders through the graphics card. When true, pixels
		/// are not in memory at all; ask the card after each Run.</summary>
		public bool OnGraphicsCard => _hwActive;

		/// <summary>Whether paths handed to the core are written as UTF-8 rather than in
		/// the ANSI code page.</summary>
		public bool Utf8Paths;

		/// <summary>Whether a setting nobody has chosen is answered with the value the
		/// core itself offered first.</summary>
		public bool AnswerDefaults;

		// ------- fields libretro fills in from av_info ----------------------------------

		public double Fps { get; private set; } = 59.7275;
		public double SampleRate { get; private set; } = 32768;

		/// <summary>What the core calls itself, once it is loaded.</summary>
		public string Name { get; private set; } = "";
		public string Version { get; private set; } = "";

		/// <summary>The biggest frame the core can produce, from its geometry.</summary>
		public int MaxWidth { get; private set; } = 256;
		public int MaxHeight { get; private set; } = 384;

		/// <summary>The settings chosen, key to value. The core asks for them by key.</summary>
		public readonly Dictionary<string, string> Options = new Dictionary<string, string>();

		/// <summary>What the core offers, so an unchosen setting still gets answered.</summary>
		public readonly Dictionary<string, string> Offered = new Dictionary<string, string>();

		/// <summary>Adds the given settings to the chosen ones, replacing any with the same key.</summary>
		public void PutOptions(IDictionary<string, string> options) { lock(Options) foreach(var o in options) Options[o.Key] = o.Value; }

		/// <summary>Changes one setting and tells the core to look again.</summary>
		public void SetOption(string key, string value) {
			// The value is written before the flag is raised, so a core that sees the update
			// already finds the new value.
			lock(Options) { Options[key] = value; _optionsChanged = true; }
		}

		/// <summary>Set when the core asks to be shut down.</summary>
		public volatile bool ShutdownAsked;

		public Libretro(string dllPath) {
			_module = LibretroCores.Open(dllPath, out var error);
			if(_module == IntPtr.Zero) throw new InvalidOperationException("Could not load the core: " + error);

			_init             = Export<VoidFn>("retro_init");
			_deinit           = Export<VoidFn>("retro_deinit");
			_apiVersion       = Export<UIntFn>("retro_api_version");
			_setEnvironment   = Export<SetCallbackFn>("retro_set_environment");
			_setVideoRefresh  = Export<SetCallbackFn>("retro_set_video_refresh");
			_setAudioSample   = Export<SetCallbackFn>("retro_set_audio_sample");
			_setAudioSampleBatch = Export<SetCallbackFn>("retro_set_audio_sample_batch");
			_setInputPoll     = Export<SetCallbackFn>("retro_set_input_poll");
			_setInputState    = Export<SetCallbackFn>("retro_set_input_state");
			_getSystemInfo    = Export<InfoFn>("retro_get_system_info");
			_getAvInfo        = Export<InfoFn>("retro_get_system_av_info");
			_loadGame         = Export<LoadGameFn>("retro_load_game");
			_unloadGame       = Export<VoidFn>("retro_unload_game");
			_run              = Export<VoidFn>("retro_run");
			_reset            = Export<VoidFn>("retro_reset");
			_serializeSize    = Export<SizeFn>("retro_serialize_size");
			_serialize        = Export<SerializeFn>("retro_serialize");
			_unserialize      = Export<SerializeFn>("retro_unserialize");
			_memoryData       = Export<MemoryDataFn>("retro_get_memory_data");
			_memorySize       = Export<MemorySizeFn>("retro_get_memory_size");
			_setPortDevice    = Export<PortDeviceFn>("retro_set_controller_port_device");

			// Only version 1 is accepted. The struct offsets read in this class follow it.
			if(_apiVersion() != 1) throw new InvalidOperationException("Unsupported libretro API version");
		}

		/// <summary>Finds one of the core's exports, as a delegate of the given type.</summary>
		T Export<T>(string name) where T : Delegate {
			// A core lacking any one export fails construction.
			var address = LibretroCores.Symbol(_module, name);
			if(address == IntPtr.Zero) throw new MissingMethodException("The core has no " + name);
			return (T)Marshal.GetDelegateForFunctionPointer(address, typeof(T));
		}

		/// <summary>Opens the core. No game is loaded; callbacks must all be set first.</summary>
		public void Init(string systemDir, string saveDir, VideoRefreshFn video,
		                 AudioSampleBatchFn audioBatch, AudioSampleFn audio, InputStateFn input) {
			// Utf8Paths must be set before Init. These pointers go to the core as they are, so
			// they must stay allocated while it can read them.
			_systemDir = PathText(systemDir); _saveDir = PathText(saveDir);
			_env   = Environment;
			_video = video; _audioBatch = audioBatch; _audio = audio; _input = input;
			// The core gets a poll callback that does nothing.
			_poll  = () => { };    // every port is read explicitly, per device, in the core's input callback

			// The environment is set before retro_init because the core may ask it for settings
			// and folders during init. The other callbacks follow init.
			_setEnvironment(Marshal.GetFunctionPointerForDelegate(_env));
			_init();
			_inited = true;
			_setVideoRefresh(Marshal.GetFunctionPointerForDelegate(_video));
			_setAudioSample(Marshal.GetFunctionPointerForDelegate(_audio));
			_setAudioSampleBatch(Marshal.GetFunctionPointerForDelegate(_audioBatch));
			_setInputPoll(Marshal.GetFunctionPointerForDelegate(_poll));
			_setInputState(Marshal.GetFunctionPointerForDelegate(_input));

			// 64 bytes covers retro_system_info, which is three pointers and two bools.
			var info = Marshal.AllocHGlobal(64);
			try {
				_getSystemInfo(info);
				Name         = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(info))                 ?? "";
				Version      = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(info, IntPtr.Size))     ?? "";
				// need_fullpath follows three pointers: offset 24 with 8-byte words, 12 with
				// 4-byte ones.
				NeedFullPath = Marshal.ReadByte(info, IntPtr.Size * 3) != 0;
			} finally { Marshal.FreeHGlobal(info); }
		}

		static nint Ansi(string s) => Bytes(Encoding.Default.GetBytes(s + "\0"));

		nint PathText(string s) => Utf8Paths ? Bytes(Encoding.UTF8.GetBytes(s + "\0")) : Ansi(s);

		static nint Bytes(byte[] b) {
			var p = Marshal.AllocHGlobal(b.Length);
			Marshal.Copy(b, 0, p, b.Length);
			return p;
		}

		/// <summary>Loads the game: its bytes, unless the core wants only the full path,
		/// and the path it came from.</summary>
		public bool LoadGame(byte[] rom, string path) {
			UnloadGame();

			int size = 0;
			// When the core wants the full path, data stays null and size stays 0, and the core
			// reads the file itself.
			if(rom != null && !NeedFullPath) {
				size = rom.Length;
				_gameData = Marshal.AllocHGlobal(size);
				Marshal.Copy(rom, 0, _gameData, size);
			}

			// Binding comes before retro_load_game because the core asks for its hardware context
			// from inside that call. If binding fails, this only logs and the load still goes
			// ahead.
			if(UsesGraphicsCard && !LibretroGl.Bind())
				Log?.Invoke(RETRO_LOG_WARN, "OpenGL isn't available: " + (LibretroGl.Problem ?? "no context"));

			var pathPtr = PathText(path);
			// retro_game_info is path, data, size and meta, one word each. meta is left null.
			_game = Marshal.AllocHGlobal(IntPtr.Size * 4);
			Marshal.WriteIntPtr(_game, 0,             pathPtr);
			Marshal.WriteIntPtr(_game, IntPtr.Size,   _gameData);
			Marshal.WriteIntPtr(_game, IntPtr.Size*2, (IntPtr)size);
			Marshal.WriteIntPtr(_game, IntPtr.Size*3, IntPtr.Zero);

			// These are cleared before the load because SetHardware, reached from inside
			// _loadGame, may set _hwActive to true again.
			_hwActive = false; ShutdownAsked = false; LastError = null;
			_gameLoaded = _loadGame(_game);
			// On failure, _game and _gameData stay allocated until the next UnloadGame or Dispose
			// frees them.
			if(!_gameLoaded) { _hwActive = false; ReleaseGraphicsCard(); return false; }

			// Port 0 is set to the joypad after every successful load.
			_setPortDevice(0, DeviceJoypad);
			// Read after the load, because av info describes the loaded game.
			ReadAvInfo();
			if(_hwActive) {
				// The offscreen context is sized for the biggest frame, and at least 1920x1088.
				LibretroGl.Size(Math.Max(MaxWidth, 1920), Math.Max(MaxHeight, 1088));
				// The core's context_reset runs only after the context is sized, so it creates its
				// objects on a context of the final size.
				_hwReset?.Invoke();
			}
			return true;
		}

		/// <summary>Hand the card back, so another loader - or a different core - can take it.</summary>
		void ReleaseGraphicsCard() { if(UsesGraphicsCard) LibretroGl.Release(); }

		/// <summary>Reads the frame the core most recently rendered onto the card.</summary>
		internal bool ReadGraphicsCard(int width, int height, ref uint[] into, out int gotWidth, out int gotHeight)
			=> LibretroGl.Read(width, height, _hwBottomLeft, ref into, out gotWidth, out gotHeight);

		void ReadAvInfo() {
			var info = Marshal.AllocHGlobal(64);
			try {
				// The block is zeroed first, so any field the core leaves unwritten reads as 0 and
				// fails the checks below.
				for(int i=0; i<64; i+=4) Marshal.WriteInt32(info, i, 0);
				_getAvInfo(info);
				//A core's maximum is what its geometry says - and what the host must size its
				//picture for. Read it first: the sanity checks below may give up on the timing,
				//and the picture must not give up with them.
				ReadGeometry(info);
				//The timing follows the geometry: at 24 where doubles are aligned, at 20 where
				//they are packed. The first that looks sane is taken.
				foreach(int off in new[] { 24, 20 }) {
					// For example, the geometry is four ints and a float, 20 bytes, so fps is at
					// 24 when doubles are aligned and at 20 when packed. The rate is 8 bytes
					// later, and reading it stays inside the 64 bytes.
					double fps = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(info, off));
					double rate = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(info, off+8));
					// If neither offset passes, Fps and SampleRate keep their defaults or the last
					// sane values.
					if(fps > 30 && fps < 120 && rate > 8000 && rate < 200000) { Fps = fps; SampleRate = rate; break; }
				}
			} finally { Marshal.FreeHGlobal(info); }
		}

		/// <summary>Reads max_width and max_height out of a retro_game_geometry, ignoring
		/// sizes that make no sense.</summary>
		void ReadGeometry(IntPtr geometry) {
			// Layout: base_width at 0, base_height at 4, max_width at 8, max_height at 12.
			int maxW = Marshal.ReadInt32(geometry, 8), maxH = Marshal.ReadInt32(geometry, 12);
			int baseW = Marshal.ReadInt32(geometry, 0), baseH = Marshal.ReadInt32(geometry, 4);
			// Sizes out of range leave MaxWidth and MaxHeight as they were.
			if(maxW <= 0 || maxW > 4096 || maxH <= 0 || maxH > 4096) return;
			// A base bigger than the max still wins. For example, max 240x160 with base 256x224
			// gives 256x224.
			int w = Math.Max(maxW, Math.Max(baseW, 1)), h = Math.Max(maxH, Math.Max(baseH, 1));
			MaxWidth = w; MaxHeight = h;
		}

		/// <summary>Unloads the game and gives back the memory it was loaded from.</summary>
		public void UnloadGame() {
			if(_gameLoaded) {
				if(_hwActive) _hwDestroy?.Invoke(); //must run before the core is gone: it frees the
				                                    //objects the context's reset callback recreates
				_unloadGame(); _gameLoaded = false;
				// The render targets are freed only after the core has unloaded.
				if(_hwActive) LibretroGl.FreeTargets();
				_hwActive = false;
				ReleaseGraphicsCard();
			}
			if(_game != IntPtr.Zero) {
				// The first word of _game is the path text made by PathText.
				Marshal.FreeHGlobal(Marshal.ReadIntPtr(_game));
				Marshal.FreeHGlobal(_game);
				_game = IntPtr.Zero;
			}
			if(_gameData != IntPtr.Zero) {
				Marshal.FreeHGlobal(_gameData);
				_gameData = IntPtr.Zero;
			}
		}

		/// <summary>Runs one frame. Ends by calling the video and audio callbacks -
		/// after that, and not a moment later, the native memory must be copied:
		/// the same pointers are written into on the next frame.</summary>
		public void Run() => _run();
		public void Reset() => _reset();

		/// <summary>The core's own serialized state, byte for byte. Only correct back
		/// into the same core.</summary>
		public byte[] Serialize() {
			int size = (int)_serializeSize();
			// A size of zero means the core has nothing to save, and the answer is null.
			if(size <= 0) return null;
			var mem = Marshal.AllocHGlobal(size);
			try {
				// A failed serialize also answers null. The buffer is freed either way.
				if(!_serialize(mem, (nuint)size)) return null;
				var bytes = new byte[size];
				Marshal.Copy(mem, bytes, 0, size);
				return bytes;
			} finally { Marshal.FreeHGlobal(mem); }
		}

		public bool Unserialize(byte[] state) {
			var mem = Marshal.AllocHGlobal(state.Length);
			try { Marshal.Copy(state, 0, mem, state.Length); return _unserialize(mem, (nuint)state.Length); }
			finally { Marshal.FreeHGlobal(mem); }
		}

		/// <summary>
		/// The pointer is the core's own save memory, not a copy. It is zero when the core reports
		/// no save memory.
		/// </summary>
		public IntPtr SaveRam(out int size) {
			size = (int)_memorySize(MemorySaveRam);
			return size > 0 ? _memoryData(MemorySaveRam) : IntPtr.Zero;
		}

		// ------- environment callback ---------------------------------------------------

		// libretro.h
		const int RETRO_LOG_WARN = 2, RETRO_LOG_ERROR = 3;
		/// <summary>
		/// Only the low 16 bits pick the case, so flag bits above them don't change which command
		/// matches.
		/// </summary>
		const uint Mask = 0xFFFF;
		/// <summary>
		/// Set by SetOption and read and cleared in the environment callback.
		/// </summary>
		volatile bool _optionsChanged;

		/// <summary>
		/// Every exception ends here as false, so none crosses back into the core's native frames.
		/// </summary>
		bool Environment(uint cmd, IntPtr data) {
			try {
				switch(cmd & Mask) {

				case 3: /*can_dupe*/
					Marshal.WriteByte(data, 1); return true;

				case 9: /*get_system_directory*/
					Marshal.WriteIntPtr(data, _systemDir); return true;

				case 31: /*ENVIRONMENT_GET_SAVE_DIRECTORY*/
					Marshal.WriteIntPtr(data, _saveDir); return true;

				case 10: /*set_pixel_format*/
					int f = Marshal.ReadInt32(data);
					// Any other format is declined, and PixelFormat keeps its last value.
					if(f != 0 && f != 1 && f != 2) return false;    //0RGB1555, XRGB8888 or RGB565 only
					PixelFormat = f; return true;

				case 15: /*get_variable: the user's (or the defaults') settings, by key*/
					return GetVariable(data);

				case 16: /*set_variables*/
					ReadOffered(data);
					return true;

				case 17: /*get_variable_update*/
					// Each change is reported once. Reading clears it.
					lock(Options) {
						Marshal.WriteByte(data, (byte)(_optionsChanged ? 1 : 0));
						_optionsChanged = false;
					}
					return true;

				case 51:
					return true;

				case 7:  /*shutdown*/
					ShutdownAsked = true; return true;

				case 14: /*set_hw_render: the renderer is the graphics card, or this is declined*/
					return SetHardware(data);

				case 56:
					if(!UsesGraphicsCard || !LibretroGl.Available) return false;
					Marshal.WriteInt32(data, HardwareOpenGl);
					return true;

				case 27: /*ENVIRONMENT_GET_LOG_INTERFACE*/
					if(Log == null) return false;
					// Kept in a field, so the delegate outlives this call and the core always gets
					// the same pointer.
					if(_log == null) _log = OnLog;
					Marshal.WriteIntPtr(data, Marshal.GetFunctionPointerForDelegate(_log));
					return true;

				case 47:
					Marshal.WriteInt32(data, 3);
					return true;

					//Notifications the host has nothing to do with:
				case 1:
				case 6:
				case 8:
				case 11:
				case 18:
				case 36:
					return true;

				case 32: /*set_system_av_info*/
				case 37: /*set_geometry*/
					//The core changed its geometry, so it has to be read again.
					ReadGeometry(data);
					return true;

				case 35:
					return true;

				default:
					return false;
				}
			}
			catch { return false; }
		}

		/// <summary>Declares the core's renderer and hands it the context's callbacks.
		/// Declined unless the host renders on the card and the core asks for OpenGL.</summary>
		bool SetHardware(IntPtr data) {
			// context_type is the first field.
			int type = Marshal.ReadInt32(data);
			if(!UsesGraphicsCard || !LibretroGl.Available || (type != HardwareOpenGl && type != HardwareOpenGlCore))
				return false;
			int WordSize = IntPtr.Size;
			//retro_hw_render_callback: context_type, context_reset, get_current_framebuffer, get_proc_address, ...
			var reset = Marshal.ReadIntPtr(data, WordSize);
			// retro_hw_render_callback holds context_reset at one word, get_current_framebuffer at
			// two and get_proc_address at three. The host fills in the last two and keeps the
			// core's reset.
			_hwReset = reset == IntPtr.Zero ? null : (VoidFn)Marshal.GetDelegateForFunctionPointer(reset, typeof(VoidFn));
			Marshal.WriteIntPtr(data, WordSize * 2, LibretroGl.CurrentFramebufferPointer);
			Marshal.WriteIntPtr(data, WordSize * 3, LibretroGl.ProcAddressPointer);
			_hwBottomLeft = Marshal.ReadByte(data, WordSize*4 + 2) != 0; //bottom_left_origin
			//The rest of the struct is left as the core wrote it.
			var destroy = Marshal.ReadIntPtr(data, WordSize * 4 + 16);
			_hwDestroy = destroy == IntPtr.Zero ? null : (VoidFn)Marshal.GetDelegateForFunctionPointer(destroy, typeof(VoidFn));
			_hwActive = true;
			return true;
		}

		/// <summary>
		/// The core calls this as a printf-style function. Only the first four argument words are
		/// received.
		/// </summary>
		void OnLog(int level, IntPtr format, IntPtr a, IntPtr b, IntPtr c, IntPtr d) {
			try {
				string message = FormatLog(Marshal.PtrToStringAnsi(format) ?? "", new[] { a, b, c, d });
				//An error is kept as the reason the core failed.
				if(level >= RETRO_LOG_ERROR) LastError = message;
				Log?.Invoke(level, message);
			} catch { }
		}

		/// <summary>A small printf: the core's log interface hands back a format and up to four
		/// arguments as machine words - enough for "%s", "%d" and "%x".</summary>
		static string FormatLog(string format, IntPtr[] args) {
			var sb = new StringBuilder();
			int ai = 0;
			for(int i=0; i<format.Length; i++) {
				char c = format[i];
				// A lone '%' at the end is copied as it is.
				if(c != '%' || i+1 >= format.Length) { sb.Append(c); continue; }
				int j = i+1;
				while(j < format.Length && "-+ #0123456789.lhzt".IndexOf(format[j]) >= 0) j++;
				char conv = j < format.Length ? format[j] : '%';
				// "%%" gives '%', and so does a format that ends after flags, such as "%5".
				if(conv == '%') { sb.Append('%'); i = j; continue; }
				// A fifth conversion has no argument and prints '?'.
				if(ai >= args.Length) { sb.Append('?'); i = j; continue; }
				switch(conv) {
					case 's': sb.Append(Marshal.PtrToStringAnsi(args[ai++]) ?? ""); break;
					case 'd': case 'i': sb.Append(unchecked((int)args[ai++].ToInt64())); break;
					case 'u': sb.Append(unchecked((uint)args[ai++].ToInt64())); break;
					case 'x': case 'X': sb.Append(unchecked((uint)args[ai++].ToInt64()).ToString("x")); break;
					case 'p': sb.Append(args[ai++].ToInt64().ToString("x")); break;
					// The size of an unknown argument can't be known, so all remaining arguments
					// are dropped. For example, "%f %d" gives "? ?".
					default:  sb.Append('?'); ai = args.Length; break;
				}
				i = j;
			}
			// The trailing newline is trimmed because each message is handed on as one line.
			return sb.ToString().TrimEnd('\n', '\r');
		}

		/// <summary>An option as libretro asks it: retro_variable, whose key names the option
		/// and whose value gets the chosen label.</summary>
		bool GetVariable(IntPtr data) {
			// retro_variable: key at word 0, value at word 1.
			string key = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(data));
			if(key == null) return false;
			string value;
			lock(Options) {
				// A chosen value always wins. The offered default is used only with
				// AnswerDefaults.
				if(!Options.TryGetValue(key, out value)) {
					value = AnswerDefaults ? DefaultOf(key) : null;
					if(value == null) return false;
				}
			}
			var wanted = key + "=" + value;
			// Cached by "key=value", so the same native string is handed out again for a repeated
			// answer. The strings stay allocated because the core may keep the pointer.
			if(!_optionText.TryGetValue(wanted, out var text)) { text = Ansi(value); _optionText[wanted] = text; }
			Marshal.WriteIntPtr(data, IntPtr.Size, text);
			return true;
		}

		/// <summary>What the core offered for a key: the first value of its
		/// "description; first|second|..." list.</summary>
		string DefaultOf(string key) {
			if(key == null || !Offered.TryGetValue(key, out var raw)) return null;
			// For example, "Palette; Default|Gray" gives "Default". Without "; " there is no
			// default. Without '|' the whole rest is the default.
			var cut = raw.IndexOf("; ", StringComparison.Ordinal);
			if(cut < 0) return null;
			var all = raw.Substring(cut + 2);
			int bar = all.IndexOf('|');
			return bar >= 0 ? all.Substring(0, bar) : all;
		}

		readonly Dictionary<string, IntPtr> _optionText = new Dictionary<string, IntPtr>();

		/// <summary>What the core offers: retro_variable entries, keys and values side by side.</summary>
		void ReadOffered(IntPtr data) {
			if(data == IntPtr.Zero) return;
			int stride = IntPtr.Size * 2; //retro_variable: key, value
			// The list ends at a null key. 512 entries bound the read.
			for(int i=0; i<512; i++) {
				var entry = data + i*stride;
				var key = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(entry));
				if(key == null) break;
				// A null value is stored as "", so DefaultOf finds no "; " and answers null.
				Offered[key] = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(entry + IntPtr.Size)) ?? "";
			}
		}

		// ------- teardown ---------------------------------------------------------------

		public void Dispose() {
			try {
				UnloadGame();
				// retro_deinit runs only if retro_init did. Dispose swallows every exception.
				if(_inited) { _deinit(); _inited = false; }
			} catch { }
		}

		// ------- delegates and exports (libretro.h, cdecl) ------------------------------

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void VoidFn();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate uint UIntFn();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void InfoFn(IntPtr info);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void SetCallbackFn(IntPtr callback);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool LoadGameFn(IntPtr gameInfo);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool SerializeFn(IntPtr data, nuint size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint SizeFn();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nint MemoryDataFn(uint id);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate nuint MemorySizeFn(uint id);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void PortDeviceFn(uint port, uint device);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool EnvironmentFn(uint cmd, IntPtr data);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void VideoRefreshFn(IntPtr data, uint width, uint height, nuint pitch);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void AudioSampleFn(short left, short right);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate nuint AudioSampleBatchFn(IntPtr data, nuint frames);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void InputPollFn();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate short InputStateFn(uint port, uint device, uint index, uint id);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate void LogFn(int level, IntPtr format, IntPtr a, IntPtr b, IntPtr c, IntPtr d);
	}
}
