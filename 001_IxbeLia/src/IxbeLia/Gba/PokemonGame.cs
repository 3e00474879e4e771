using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Gba.Trainer;
using IxbeLia.Music;
using Ionic.Zip;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.IO;

namespace IxbeLia.Gba
{
	/// <summary>
	/// Game Boy Advance and DS games you've added, run inside the game and, where a game allows it, dressed as your character.
	/// </summary>
	public static class PokemonGame
	{
		/// <summary>The body the character is built in: 0 leaves it to the ROM, 1 and 2 pick one.</summary>
		[Setting("GbaBody", Min = 0, Max = 2)]
		public static int Body;
		[Setting("GbaSmooth")]
		public static bool Smooth;
		[Setting("GbaRomPath")]
		public static string RomPath = "";
		[Setting("GbaCharacter")]
		public static string Character = "auto";
		[Setting("GbaScale", Min = 2, Max = 4)]
		public static int Scale = 3;
		[Setting("GbaVolume", Min = 0, Max = 100)]
		public static int Volume = 70;
		[Setting("GbaResume")]
		public static bool Resume = true;

		static byte[] _rom;
		static string _romLoadedFrom;
		static GbaMachine _machine;
		static GbaAudio _audio;
		static Texture2D _screen;
		static Task<TrainerResult> _building;
		static string _buildingKey;
		static TrainerResult _trainer;
		static string _trainerKey;
		public static string Problem;
		public static string Toast;
		public static double ToastAt = -10d;
		static byte[] _runningPal;
		static byte[] _originalPal;
		static byte[] _originalPalOf;
		public static int Held;
		static bool _focusHooked;
		public static bool DsSwap;
		static bool _swapHeld;
		static double _speedAt;
		static DateTime _dsStartedAt;
		/// <summary>
		/// 240 by 160 pixels, the Game Boy Advance screen, to start with; it's passed by ref to
		/// CopyFrame.
		/// </summary>
		static uint[] _pixels = new uint[38400];
		static int _serial = -1;
		public static DsLayout DsLayout = DsLayout.Single;
		public static string DsEngineId = DsEngine.MelonDS.Id;
		static readonly Stopwatch _speedClock = Stopwatch.StartNew();
		static long _speedFrames = -1L;

		public static string RomName { get; private set; } = "";
		public static string RomCode { get; private set; } = "";
		public static int SpeedPercent { get; private set; } = 100;

		/// <summary>
		/// On an arm64 Mac this is "IxbeLia.Gba.mgba_libretro.arm64.dylib.gz".
		/// </summary>
		static string CoreResource
		{
			get
			{
				string os;
				switch (HostOS.Kind)
				{
					case HostKind.Linux: os = "so"; break;
					case HostKind.Mac: os = (LibretroCores.IsArm64 ? "arm64" : "x86_64") + ".dylib"; break;
					default: os = "dll"; break;
				}
				return "IxbeLia.Gba.mgba_libretro." + os + ".gz";
			}
		}

		/// <summary>Where the bios and the saves go.</summary>
		public static string Folder => Path.Combine(ClientSettings.IxbeLiaFolder, "GBA");

		/// <summary>The machine, while it's running.</summary>
		public static GbaMachine Machine { get { return _machine != null && _machine.Running ? _machine : null; } }
		public static bool Playing { get { return Machine != null; } }

		/// <summary>The current frame.</summary>
		public static Texture2D Screen => _screen;

		/// <summary>In the middle of rebuilding.</summary>
		public static bool Building => _building != null && !_building.IsCompleted;

		/// <summary>The character last built into the ROM.</summary>
		public static TrainerResult Trainer => _trainer;

		/// <summary>
		/// Reading this loads the ROM, with file reads and Problem set on failure.
		/// </summary>
		public static bool HasRom { get { return LoadRom(); } }

		/// <summary>The cartridge, old and DS both.</summary>
		internal static byte[] OriginalRom { get { return LoadRom() ? _rom : null; } }

		/// <summary>There is a character builder for this game.</summary>
		public static bool SupportsTrainer { get { return LoadRom() && !IsDs && TrainerGame.For(_rom) != null; } }
		/// <summary>
		/// Null for a DS game or a game with no builder.
		/// </summary>
		public static TrainerGame TrainerFamily { get { return LoadRom() && !IsDs ? TrainerGame.For(_rom) : null; } }
		public static bool LoadRom()
		{
			GbaConfig.EnsureLoaded();
			// The path comparison is ordinal and case-sensitive, unlike the ones in SelectGame and
			// RemoveGame.
			if (_rom != null && _romLoadedFrom == RomPath) return true;
			// Cleared before any check, so a failed load never leaves the previous game's bytes
			// behind.
			_rom = null;
			IsDs = false;
			if (string.IsNullOrEmpty(RomPath) || !File.Exists(RomPath)) return false;
			try
			{
				byte[] head = ReadHead(RomPath);
				if (head != null && DsRom.IsDs(head))
				{
					// A DS game keeps only its first 512 bytes here, so OriginalRom, KeyOf and the
					// trainer checks see the header alone; LaunchDs reads the whole file itself.
					_rom = head;
					_romLoadedFrom = RomPath;
					IsDs = true;
					RomCode = DsRom.Code(head);
					RomName = DsRom.Title(RomPath, head);
					_trainer = null;
					_trainerKey = null;
					return true;
				}
				IsDs = false;
				byte[] rom = File.ReadAllBytes(RomPath);
				string problem = CheckRom(rom);
				// _rom stays null, so every later call reads and checks the file again.
				if (problem != null) { Problem = problem; return false; }
				_rom = rom;
				_romLoadedFrom = RomPath;
				RomCode = FireRedRom.GameCode(rom);
				RomName = GameTitle(rom);
				_trainer = null;
				_trainerKey = null;
				return true;
			}
			catch (Exception e) { Problem = "Couldn't read the ROM: " + e.Message; return false; }
		}

		/// <summary>Says what's wrong with a file, or null.</summary>
		public static string CheckRom(byte[] data)
		{
			if (DsRom.IsDs(data)) return null;
			// Offset 0xB2 (178) of a GBA cartridge header holds the fixed value 0x96; anything
			// under 512 bytes can't have a full header.
			if (data == null || data.Length < 512 || data[178] != 0x96)
				return "That file isn't a Game Boy Advance or DS game.";
			return null;
		}

		/// <summary>The game the code names, for the list.</summary>
		public static string GameTitle(byte[] data)
		{
			if (DsRom.IsDs(data)) return DsRom.HeaderTitle(data);
			string code = FireRedRom.GameCode(data);
			string language = code.Length == 4
				? (code[3]=='E'?"English":code[3]=='S'?"Spanish":code[3]=='F'?"French":
				   code[3]=='D'?"German":code[3]=='I'?"Italian":code[3]=='J'?"Japanese":code.Substring(3))
				: "";
			if (code.StartsWith("BPR")) return "Pokémon FireRed (" + language + ")";
			if (code.StartsWith("BPG")) return "Pokémon LeafGreen (" + language + ")";
			if (code.StartsWith("BPE")) return "Pokémon Emerald (" + language + ")";
			if (code.StartsWith("AX4")) return "Super Mario Advance 4";
			if (code.StartsWith("BZM")) return "Zelda: The Minish Cap";
			string title = Encoding.ASCII.GetString(data, 0xA0, 12).TrimEnd('\0', ' ');
			return title.Length > 0 ? title : "an unknown game";
		}

		/// <summary>Switches to another one you've added.</summary>
		public static bool SelectGame(string path)
		{
			if (string.Equals(path, RomPath, StringComparison.OrdinalIgnoreCase) && LoadRom()) return true;
			// Stop runs while _rom still holds the old game, so its resume state is written under
			// the old game's key; LoadRom replaces _rom only after this.
			Stop();
			GbaSaves.Forget();
			RomPath = path;
			// Forces LoadRom to read again even when the path is the same string in other letter
			// case.
			_romLoadedFrom = null;
			Problem = null;
			GbaConfig.Save();
			return LoadRom();
		}

		/// <summary>
		/// Takes games in: straight off disk, or out of a zip. Returns the path of one it added, so it can be started.
		/// </summary>
		public static string AddGames(System.Collections.Generic.IEnumerable<string> files)
		{
			string added = null;
			foreach (string file in files)
			{
				try
				{
					foreach (string rom in RomsIn(file))
					{
						if (CheckRom(ReadHead(rom)) != null) { Problem = Path.GetFileName(rom) + ": that isn't a Game Boy Advance or DS game."; continue; }
						if (!GbaConfig.Games.Exists(g => string.Equals(g, rom, StringComparison.OrdinalIgnoreCase)))
							GbaConfig.Games.Add(rom);
						// The first valid game is returned even if it was already on the list.
						if (added == null) added = rom;
					}
				}
				catch (Exception e)
				{
					// Each failure overwrites Problem, so only the last one is shown.
					Problem = "Couldn't add " + Path.GetFileName(file) + ": " + e.Message;
					ClientLog.LogException(e);
				}
			}
			GbaConfig.Save();
			return added;
		}

		/// <summary>A file to read games out of: itself, or every game in a zip.</summary>
		static IEnumerable<string> RomsIn(string file)
		{
			if (!file.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) return new[] { file };
			var found = new System.Collections.Generic.List<string>();
			string dir = Path.Combine(Folder, "Roms");
			Directory.CreateDirectory(dir);
			using (var zip = ZipFile.Read(file))
				foreach (ZipEntry entry in zip)
				{
					if (entry.IsDirectory) continue;
					if (!entry.FileName.EndsWith(".gba", StringComparison.OrdinalIgnoreCase) &&
						!DsRom.IsDsFile(entry.FileName)) continue;
					// Entries of the same name from different folders share one destination.
					string name = Path.GetFileName(entry.FileName); // out of whatever folders it's filed under
					string to = Path.Combine(dir, name);
					// Extracted again only when missing or of another size; a file of the same
					// size is kept as it is.
					if (!File.Exists(to) || new FileInfo(to).Length != entry.UncompressedSize)
						using (FileStream f = File.Create(to)) entry.Extract(f);
					found.Add(to);
				}
			if (found.Count == 0) Problem = Path.GetFileName(file) + " has no .gba or .nds inside.";
			return found;
		}

		/// <summary>What's at the top of a file, enough to tell it.</summary>
		public static byte[] ReadHead(string path)
		{
			try
			{
				using (FileStream f = File.OpenRead(path))
				{
					// At most 512 bytes, fewer for a smaller file.
					byte[] head = new byte[Math.Min(512, (int)f.Length)];
					f.Read(head, 0, head.Length);
					return head;
				}
			}
			catch { return null; }
		}

		/// <summary>Takes a game out of the list. The file stays where you added it from.</summary>
		public static void RemoveGame(string path)
		{
			if (string.Equals(path, RomPath, StringComparison.OrdinalIgnoreCase)) { Stop(); RomPath = ""; _rom = null; _romLoadedFrom = null; GbaSaves.Forget(); }
			GbaConfig.Games.RemoveAll(g => string.Equals(g, path, StringComparison.OrdinalIgnoreCase));
			// The first remaining game is picked but not loaded here.
			if (RomPath.Length == 0 && GbaConfig.Games.Count > 0) RomPath = GbaConfig.Games[0];
			GbaConfig.Save();
		}

		/// <summary>Tells one game from another, so each keeps its own saves.</summary>
		public static string KeyOf(byte[] head)
		{
			if (DsRom.IsDs(head)) return DsRom.Key(head);
			uint hash = 0;
			// A multiply-by-31 hash over header bytes 0xA0 to 0xBF, wrapping in a uint; bytes 1
			// then 2 give 1 × 31 + 2 = 33. Two dumps sharing a game code but differing in the
			// header get separate saves.
			for (int i = 0xA0; i < 0xC0 && i < head.Length; i++) hash = hash * 31u + head[i];
			string code = FireRedRom.GameCode(head);
			// Without a four-letter code the key starts with GBA instead.
			return (code.Length == 4 ? code : "GBA") + "-" + hash.ToString("x8");
		}

		/// <summary>The picture taken of a game when it was last left.</summary>
		public static string ResumePicture(byte[] head) { return Path.Combine(Folder, "States", StateKey(head) + ".resume.state.png"); }

		/// <summary>The name the states are stored under. A DS game keeps one per engine because the two aren't compatible.</summary>
		static string StateKey(byte[] head) { return KeyOf(head) + (DsRom.IsDs(head) ? "." + DsEngine.ById(DsEngineId).Id : ""); }

		static string GameKey { get { return _rom != null ? KeyOf(_rom) : "GBA-00000000"; } }
		public static string SavePath { get { return Path.Combine(Folder, "Saves", GameKey + ".sav"); } }

		/// <summary>
		/// States use StateKey, which for a DS game adds the engine; saves use GameKey, which
		/// doesn't.
		/// </summary>
		public static string StatePath(string slot) { return Path.Combine(Folder, "States", (_rom != null ? StateKey(_rom) : GameKey) + "." + slot + ".state"); }
		public static bool HasResume { get { return _rom != null && File.Exists(StatePath("resume")); } }
		public static bool HasSave
		{
			get
			{
				if (_rom == null) return false;
				if (!IsDs) return File.Exists(SavePath);
				return DsHasSave;
			}
		}
		// The menu may not have loaded the characters yet, so they are loaded here if need be.
		public static List<PlayerFileData> Characters()
		{
			// An empty list makes it load; if that fails, the result is an empty list, never null.
			if (Main.PlayerList == null || Main.PlayerList.Count == 0)
				try { Main.LoadPlayers(); } catch { }
			return Main.PlayerList?.Where(p => p?.Player != null).ToList() ?? new List<PlayerFileData>();
		}

		/// <summary>The character whose look the game wears.</summary>
		public static PlayerFileData ChosenFile()
		{
			// "original" gives null, which leaves the ROM unchanged.
			if (Character == "original") return null;
			if (Character == "auto" || string.IsNullOrEmpty(Character)) return Main.ActivePlayerFileData;
			return Characters().FirstOrDefault(p => string.Equals(p.Path, Character, StringComparison.OrdinalIgnoreCase))
				?? Main.ActivePlayerFileData; // the one you picked has been deleted since
		}

		/// <summary>What a player looks like, and what the ROM has to be made into.</summary>
		public static TrainerLook LookOf(Player p)
		{
			Rgb C(Microsoft.Xna.Framework.Color c) { return new Rgb(c.R, c.G, c.B); }
			return new TrainerLook
			{
				Name = p.name,
				Hair = p.hair >= 0 && p.hair < 228 ? p.hair : 0,
				SkinVariant = p.skinVariant,
				HairColor = C(p.hairColor), SkinColor = C(p.skinColor), EyeColor = C(p.eyeColor),
				ShirtColor = C(p.shirtColor), UndershirtColor = C(p.underShirtColor),
				PantsColor = C(p.pantsColor), ShoeColor = C(p.shoeColor),
			};
		}

		/// <summary>The sex the look is built in, or nothing to let the ROM's own switches decide.</summary>
		static bool? BodyChoice { get { return Body == 1 ? true : Body == 2 ? false : (bool?)null; } }

		/// <summary>
		/// Makes the look into a ROM in the background, and remembers the last one made so the same look isn't built twice.
		/// </summary>
		public static Task<TrainerResult> BuildFor(TrainerLook look)
		{
			if (!LoadRom()) return Task.FromResult<TrainerResult>(null);
			if (IsDs || TrainerGame.For(_rom) == null) return Task.FromResult<TrainerResult>(null);
			// Body is in the key, so changing it alone makes a new build.
			string key = RomPath + "|" + KeyOf(_rom) + "|" + look.Key + "|" + Body;
			if (_trainerKey == key && _trainer != null) return Task.FromResult(_trainer);
			// Callers asking for the same look while it builds share one task.
			if (_buildingKey == key && _building != null) return _building;
			// Captured now, so a setting or a game changed while the build runs doesn't reach it.
			byte[] rom = _rom; bool? body = BodyChoice;
			_buildingKey = key;
			_building = Task.Run(() => TrainerBuilder.Build(rom, look, body));
			_building.ContinueWith(t =>
			{
				// Taken only if no build for another key has started since; otherwise the newer
				// one wins and this result is dropped.
				if (t.Status == TaskStatus.RanToCompletion && _buildingKey == key) { _trainer = t.Result; _trainerKey = key; }
				else if (t.Exception != null) { Problem = "Couldn't make your character: " + t.Exception.GetBaseException().Message; ClientLog.LogException(t.Exception.GetBaseException()); }
			});
			return _building;
		}

		/// <summary>What boots: the game with you already in it, or the old one.</summary>
		static async Task<byte[]> RomToRun()
		{
			PlayerFileData who = ChosenFile();
			// No character, or no builder for this game, boots the cartridge as it is.
			if (who?.Player == null || TrainerGame.For(_rom) == null) return _rom;
			try { return (await BuildFor(LookOf(who.Player)))?.Rom ?? _rom; }
			catch (Exception e) { ClientLog.LogOnce(e.GetBaseException()); return _rom; } // the original isn't at risk
		}

		/// <summary>Starts loading. <paramref name="resume"/> picks up where you left off.</summary>
		public static async void Start(bool resume)
		{
			// Nothing starts from the title menu.
			if (Main.gameMenu || !LoadRom()) return;
			if (IsDs) { StartDs(resume); return; }
			try
			{
				Problem = null;
				if (!EnsureCore()) return;
				byte[] rom = await RomToRun();
				byte[] state = null, statePal = null;
				// The palette saved with the resume is read too, so Recolor can find the colours
				// the state was made in.
				if (resume && HasResume) { state = File.ReadAllBytes(StatePath("resume")); statePal = ReadPal(StatePath("resume")); }
				Launch(rom, state, statePal);
			}
			catch (Exception e) { Problem = "Couldn't start the game: " + e.Message; ClientLog.LogException(e); }
		}

		/// <summary>The palettes the machine is running on, for recolouring a resume before it's used.</summary>
		internal static byte[] RunningPal => _runningPal;

		/// <summary>What the game ships with in the player's two palette slots, in the order we read them.</summary>
		static byte[] PalettesOf(byte[] rom)
		{
			try
			{
				var f = new FireRedRom(rom);
				var ours = new byte[64];
				Buffer.BlockCopy(f.RawPalette(0x1100), 0, ours, 0, 32);
				Buffer.BlockCopy(f.RawPalette(0x1101), 0, ours, 32, 32);
				return ours;
			}
			catch { return null; }
		}

		// The ROM's other palettes for this family, past the first one.
		static IEnumerable<byte[]> OriginalExtraPalettes()
		{
			TrainerGame family = _rom != null ? TrainerGame.For(_rom) : null;
			if (family == null || family.PaletteTags.Length < 2) yield break;
			FireRedRom f; try { f = new FireRedRom(_rom); } catch { yield break; }
			for (int i = 1; i < family.PaletteTags.Length; i++)
			{
				var pal = new byte[64];
				Buffer.BlockCopy(f.RawPalette(family.PaletteTags[i].Item1), 0, pal, 0, 32);
				Buffer.BlockCopy(f.RawPalette(family.PaletteTags[i].Item2), 0, pal, 32, 32);
				yield return pal;
			}
		}

		/// <summary>What a saved palette file holds, or nothing.</summary>
		static byte[] ReadPal(string statePath)
		{
			try { string p = statePath + ".pal"; return File.Exists(p) ? File.ReadAllBytes(p) : null; }
			catch { return null; }
		}

		/// <summary>
		/// Puts <paramref name="newPal"/> into the state wherever it holds one of the palettes it might have been saved with:
		/// the state's own saved palette, the ROM's original one, and the ROM's other palettes for this family.
		/// </summary>
		internal static void Recolor(byte[] state, byte[] statePal, byte[] newPal)
		{
			if (state == null || newPal == null || newPal.Length != 64) return;
			// Cached by array identity, so the palettes are read again only when _rom is a
			// different array.
			if (_originalPalOf != _rom) { _originalPal = _rom != null ? PalettesOf(_rom) : null; _originalPalOf = _rom; }
			var oldPals = new List<byte[]>(); var newPals = new List<byte[]>();
			// The state's own saved palette comes first, then the ROM's original, then the
			// family's other palettes.
			foreach (var pal in new List<byte[]> { statePal, _originalPal }.Concat(OriginalExtraPalettes()))
			{
				// A missing .pal file or a ROM that FireRedRom can't read gives null here and is
				// skipped, not failed on.
				if (pal == null || pal.Length != 64) continue;
				// Of each 64-byte palette, the first 32 bytes (one slot of 16 two-byte colours) go
				// to one list and the last 32 to the other, matching the two halves of newPal.
				oldPals.Add(pal.Take(32).ToArray()); newPals.Add(pal.Skip(32).ToArray());
			}
			StatePalette.Patch(state, newPal.Take(32).ToArray(), newPal.Skip(32).ToArray(), oldPals, newPals, out _);
		}

		/// <summary>Boots somebody else's round: a state, and the save they had, so they wake in their own world.</summary>
		internal static async void StartWith(byte[] state, byte[] sram, byte[] statePal)
		{
			if (Main.gameMenu || !LoadRom()) return;
			if (IsDs) { LaunchDs(state, sram); return; }
			try { Problem = null; if (!EnsureCore()) return; Launch(await RomToRun(), state, statePal, sram); }
			catch (Exception e) { Problem = "Couldn't start the game: " + e.Message; ClientLog.LogException(e); }
		}

		static void Launch(byte[] rom, byte[] state, byte[] statePal = null, byte[] sram = null)
		{
			// The running machine goes without writing a resume; a caller that wants its state
			// takes it first, as ApplyCharacter does.
			StopMachine(false);
			byte[] pal = PalettesOf(rom);
			// Cloned so the caller's array is never patched in place.
			if (state != null) { state = (byte[])state.Clone(); Recolor(state, statePal, pal); }
			GbaMachine m = GbaMachine.Start(rom, SavePath, state, sram);
			// Give it up to three seconds to load.
			m.WaitLoaded(3000);
			_runningPal = pal;
			Attach(m);
		}

		static void Attach(GbaMachine m)
		{
			_audio?.Dispose();
			// The lambdas hold this local, so they keep feeding the GbaAudio they were made with
			// even after _audio is replaced. If it can't be made, the game runs silent.
			try { _audio = new GbaAudio(m.SampleRate, m.Fps) { Volume = Volume / 100f }; var audio = _audio;
				  m.AudioOut = (s, n) => audio.Submit(s, n); m.AudioQueued = () => audio.Queued; }
			catch (Exception e) { ClientLog.LogException(e); _audio = null; }
			_machine = m;
			_serial = -1;
		}

		/// <summary>Puts the chosen character into the running game: the ROM is rebuilt and the machine restarted from its own state.</summary>
		public static async void ApplyCharacter()
		{
			GbaMachine m = Machine;
			if (m == null) return;
			byte[] rom = await RomToRun();
			// Taken before Launch overwrites _runningPal, because the state being saved was made
			// with the old colours and Recolor has to find those in it.
			byte[] oldPal = _runningPal;
			m.SaveState(state =>
			{
				Main.QueueMainThreadAction(() =>
				{
					if (Machine != m) return; // closed in the meantime
					Launch(rom, state, oldPal);
					ShowToast("New look!");
				});
			});
		}

		/// <summary>Closed for good: you left the game, not stepped back from it.</summary>
		public static void Stop() { StopMachine(true); }

		/// <summary>
		/// <paramref name="keepResume"/> is false when the run has failed: a state of a machine that can't carry on isn't what
		/// that slot is for, and it would boot straight into the same failure.
		/// </summary>
		static void StopMachine(bool keepResume)
		{
			GbaMachine m = _machine;
			if (m == null) return;
			// Cleared before the snapshot, so Machine and Playing already report nothing and a
			// second call returns early.
			_machine = null;
			if (keepResume && m.Running)
			{
				string path = StatePath("resume");
				byte[] pal = _runningPal;
				var done = new ManualResetEventSlim();
				m.Snapshot((state, sram, frame, stride) =>
				{
					// The state, the palette it was saved in, and a picture of the screen.
					if (WriteFile(path, state)) { if (pal != null) WriteFile(path + ".pal", pal); GbaSaves.SavePng(path + ".png", frame, stride); }
					done.Set();
				});
				// At most two seconds; after that the machine is disposed whether or not the state
				// was written.
				done.Wait(2_000);
			}
			m.Dispose();
			_audio?.Dispose();
			_audio = null;
			// Music comes back at once, not with a fade.
			MediaFocus.ConsoleSoundScale = 1f;
		}

		/// <summary>The game's own reset button.</summary>
		public static void Reset() { Machine?.Reset(); ShowToast("Reset"); }

		/// <summary>States are total: half of one is a crash.</summary>
		static bool WriteFile(string path, byte[] data)
		{
			if (data == null) return false;
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Written aside and moved into place, so a crash mid-write leaves the previous
				// file whole.
				File.WriteAllBytes(path + ".tmp", data);
				if (File.Exists(path)) File.Delete(path);
				File.Move(path + ".tmp", path);
				return true;
			}
			catch (Exception e) { ClientLog.LogException(e); return false; }
		}
		public static void ShowToast(string text) { Toast = text; ToastAt = Games.GameArt.Now; }

		public static void SetVolume(int v)
		{
			// Clamped, so 150 becomes 100 and -5 becomes 0.
			Volume = Math.Max(0, Math.Min(100, v));
			if (_audio != null) _audio.Volume = Volume / 100f;
		}


		/// <summary>
		/// Unpacks the core built into the client into the libraries folder, writing it over one that differs, and loads it.
		/// </summary>
		static bool EnsureCore()
		{
			try
			{
				string dir = Path.Combine(ClientSettings.IxbeLiaFolder, "Libraries");
				string to = Path.Combine(dir, LibretroCores.FileName("mgba"));
				using (Stream src = Assembly.GetExecutingAssembly().GetManifestResourceStream(CoreResource))
				{
					if (src == null) { Problem = "The GBA core isn't in this build."; return false; }
					using (var gz = new Ionic.Zlib.GZipStream(src, Ionic.Zlib.CompressionMode.Decompress))
					using (var ms = new MemoryStream()) { gz.CopyTo(ms); byte[] dlb = ms.ToArray();
					Directory.CreateDirectory(dir);
					// A file that is already there may be an older core: only one that is the same byte for byte is left alone.
					if (!File.Exists(to) || new FileInfo(to).Length != dlb.Length ||
						!File.ReadAllBytes(to).SequenceEqual(dlb))
						try { File.WriteAllBytes(to, dlb); }
						catch (IOException) { /* in use, so it stays as it is */ }
					}
				}
				// Loaded from this path even when the write failed, so a core in use stays the one
				// loaded.
				GbaMachine.EnsureCore(to, Path.Combine(Folder, "System"));
				return true;
			}
			catch (Exception e)
			{
				Problem = "Couldn't load the GBA core: " + e.Message;
				ClientLog.LogException(e); return false;
			}
		}

		/// <summary>
		/// While a game makes sound, the music fades out a step at a time and is held silent; when it stops, the music fades back.
		/// </summary>
		static void UpdateGameSound()
		{
			// Hooked once; the delegate reads both consoles each time it's asked.
			if (!_focusHooked) { _focusHooked = true; MediaFocus.ConsolePlaying = () => SoundOn || Psp.PspGame.SoundOn; }
			bool playing = SoundOn || Psp.PspGame.SoundOn;
			float want = playing ? 0f : 1f;
			float now = MediaFocus.ConsoleSoundScale;
			// Steps of 0.05 per update: from 1 to 0 takes 20 updates, and it snaps to the target
			// once within a step of it.
			if (now != want) MediaFocus.ConsoleSoundScale = Math.Abs(want - now) < 0.05f ? want : now + Math.Sign(want - now) * 0.05f;
			if (playing && MediaFocus.ConsoleSoundScale == 0f)
				for (int i = 0; i < Main.musicFade.Length; i++) Main.musicFade[i] = 0f;
		}
		static bool SoundOn { get { GbaMachine m = Machine; return m != null && !m.Paused && Volume > 0; } }

		public static void Update(bool hasKeys)
		{
			GbaConfig.EnsureLoaded();
			UpdateGameSound();
			GbaMachine m = Machine;
			// _machine set but Machine null means the machine stopped running by itself.
			if (_machine != null && m == null)
			{
				// The game finished on its own, so there's nothing to come back for; and a resume of a machine that
				// has failed is one that would fail again the instant it loaded.
				Problem = _machine.Error ?? "The game stopped.";
				StopMachine(false);
				return;
			}
			if (m == null) { Held = 0; return; }

			// Bits: B 0, Y 1, Select 2, Start 3, Up 4, Down 5, Left 6, Right 7, A 8, X 9, L 10, R 11.
			int pad = 0;
			void Map(bool down, int bit) { if (down) pad |= 1 << bit; }

			bool fast = false, swapHeld = false;
			if (hasKeys)

			{
				KeyboardState k = Main.keyState;
				Map(GbaConfig.Down(k, GbaButton.Up), 4);
				Map(GbaConfig.Down(k, GbaButton.Down), 5);
				Map(GbaConfig.Down(k, GbaButton.Left), 6);
				Map(GbaConfig.Down(k, GbaButton.Right), 7);
				Map(GbaConfig.Down(k, GbaButton.A), 8);
				Map(GbaConfig.Down(k, GbaButton.B), 0);
				Map(GbaConfig.Down(k, GbaButton.L), 10);
				Map(GbaConfig.Down(k, GbaButton.R), 11);
				Map(GbaConfig.Down(k, GbaButton.Start), 3);
				Map(GbaConfig.Down(k, GbaButton.Select), 2);
				// The DS has two more buttons of its own.
				Map(GbaConfig.Down(k, GbaButton.X), 9);
				Map(GbaConfig.Down(k, GbaButton.Y), 1);
				swapHeld = GbaConfig.Down(k, GbaButton.Swap);
				fast = GbaConfig.Down(k, GbaButton.Fast);

				try
				{
					// A failure reading the gamepad is ignored; the keyboard input already mapped
					// stays.
					GamePadState g = GamePad.GetState(PlayerIndex.One);
					if (g.IsConnected)
					{
						// The stick counts as the d-pad past half of its travel.
						Map(g.DPad.Up == ButtonState.Pressed || g.ThumbSticks.Left.Y > 0.5f, 4);
						Map(g.DPad.Down == ButtonState.Pressed || g.ThumbSticks.Left.Y < -0.5f, 5);
						Map(g.DPad.Left == ButtonState.Pressed || g.ThumbSticks.Left.X < -0.5f, 6);
						Map(g.DPad.Right == ButtonState.Pressed || g.ThumbSticks.Left.X > 0.5f, 7);
						Map(g.Buttons.A == ButtonState.Pressed, 8);
						// On the DS every button is its own; on the Game Boy the X is B too.
						if (IsDs)
						{
							Map(g.Buttons.B == ButtonState.Pressed, 0);
							Map(g.Buttons.X == ButtonState.Pressed, 9);
							Map(g.Buttons.Y == ButtonState.Pressed, 1);
							swapHeld = swapHeld || g.Triggers.Left > 0.5f;
						}
						else Map(g.Buttons.B == ButtonState.Pressed || g.Buttons.X == ButtonState.Pressed, 0);
						Map(g.Buttons.LeftShoulder == ButtonState.Pressed, 10);
						Map(g.Buttons.RightShoulder == ButtonState.Pressed, 11);
						Map(g.Buttons.Start == ButtonState.Pressed, 3);
						Map(g.Buttons.Back == ButtonState.Pressed, 2);
						fast = fast || g.Triggers.Right > 0.5f;
					}
				}
				catch { }
			}
			// X and Y are only the DS's.
			if (!IsDs) pad &= ~((1 << 9) | (1 << 1));

			// One press, one swap, whatever the key does while it stays down.
			if (swapHeld && !_swapHeld && IsDs) SwapScreens();
			// Stored whether or not the game is a DS one, so a press held while switching doesn't
			// fire a swap.
			_swapHeld = swapHeld;

			m.Buttons = pad;
			Held = pad;
			// Runs before Speed and Paused are set below, so it measures against last update's
			// values.
			MeasureSpeed(m);
			// Fast-forward asks for three times normal speed.
			m.Speed = fast ? 3 : 1;
			// Paused while the game is out of focus or its window is minimized.
			m.Paused = !Main.hasFocus || PokemonWindow.Minimized;

			if (m.CopyFrame(ref _pixels, ref _serial, out int w, out int h))
			{
				try
				{
					// Remade whenever the frame size changes, as between a Game Boy frame and a DS
					// layout.
					if (_screen == null || _screen.IsDisposed || _screen.Width != w || _screen.Height != h)
					{
						_screen?.Dispose();
						_screen = new Texture2D(Main.instance.GraphicsDevice, w, h);
					}
					// FNA, like XNA, refuses SetData on a texture that is set on the device, so
					// the sampler slot is cleared first.
					Main.instance.GraphicsDevice.Textures[0] = null;
					_screen.SetData(_pixels);
				}
				catch (Exception e) { ClientLog.LogException(e); } // a frame being missed is not worth dying for
			}
		}

		// ================================================================ Nintendo DS

		/// <summary>The game shown is a Nintendo DS one: <see cref="GbaMachine"/> runs it like any other, and the view draws two screens and takes a stylus.</summary>
		public static bool IsDs { get; private set; }

		/// <summary>The emulator behind a DS game.</summary>
		public static DsEngine Engine { get { return DsEngine.ById(DsEngineId); } }

		/// <summary>For how many seconds in a row the emulation has been lagging, now.</summary>
		public static int SlowSeconds { get; private set; }

		public static string DsSaveFolder { get { return Path.Combine(Folder, "Saves", "DS"); } }
		/// <summary>
		/// A DS save is named after the ROM's file, not its key, with the extension the engine
		/// uses; a renamed ROM file no longer finds its save.
		/// </summary>
		static string DsSaveFile { get { string ext = Engine == DsEngine.DeSmuME ? ".dsv" : ".sav"; return Path.Combine(DsSaveFolder, Path.GetFileNameWithoutExtension(RomPath ?? "") + ext); } }
		static bool DsHasSave { get { try { return File.Exists(DsSaveFile); } catch { return false; } } }

		/// <summary>When the game last saved since it was launched, or the default time if it hasn't.</summary>
		public static DateTime DsLastSaved
		{
			get
			{
				try
				{
					string file = DsSaveFile;
					if (File.Exists(file))
					{
						DateTime at = File.GetLastWriteTime(file);
						// Only writes after the last DS launch count; before any launch
						// _dsStartedAt is the default, so any write time counts.
						return at > _dsStartedAt ? at : default(DateTime);
					}
				}
				catch { }
				return default(DateTime);
			}
		}

		internal static string DsLanguage
		{
			get
			{
				string c = ""; try { c = Terraria.Localization.Language.ActiveCulture?.Name ?? ""; } catch { }
				// Any other language gives English.
				return c.StartsWith("es") ? "Spanish" : c.StartsWith("fr") ? "French" : c.StartsWith("de") ? "German" : c.StartsWith("it") ? "Italian" : c.StartsWith("ja") ? "Japanese" : "English";
			}
		}

		static void StartDs(bool resume)
		{
			Problem = null;
			// Without the engine it is downloaded and the start tried again when done; if a
			// download is already running, nothing happens.
			if (!Engine.Installed) { if (!DsDownload.Busy) DsDownload.Start(Engine, () => StartDs(resume)); return; }
			try
			{
				byte[] state = null;
				if (resume && HasResume) state = File.ReadAllBytes(StatePath("resume"));
				LaunchDs(state, null);
			}
			catch (Exception e) { Problem = "Couldn't start the game: " + e.Message; ClientLog.LogException(e); }
		}

		/// <summary>Boots a DS game from a state and the save it was made with (or no state, from the cartridge's own). The machine running before is closed first.</summary>
		static void LaunchDs(byte[] state, byte[] sram)
		{
			Problem = null;
			DsEngine engine = Engine;
			// The given state and save are dropped: the retry starts fresh.
			if (!engine.Installed) { StartDs(false); return; }
			if (!File.Exists(RomPath)) { Problem = "The game's file isn't there anymore."; return; }
			try
			{
				StopMachine(false);
				var core = GbaMachine.LoadCore(engine.Path, Path.Combine(Folder, "System"), DsSaveFolder, engine.Options(DsLanguage), null);
				// A core that wants the file path is given no bytes.
				byte[] rom = core.NeedFullPath ? null : File.ReadAllBytes(RomPath);
				GbaMachine m = GbaMachine.Start(core, rom, RomPath, null, state, sram);
				_runningPal = null; // a DS game has no palettes of ours to change
				_machine = m; _serial = -1;
				// _speedFrames at -1 makes the first measurement only take a baseline.
				_dsStartedAt = DateTime.Now; SlowSeconds = 0; SpeedPercent = 100; _speedFrames = -1L;
				// Loading is the slow part; the sound is hooked up once it's done.
				Task.Run(() => { m.WaitLoaded(60_000); Main.QueueMainThreadAction(() => { if (_machine == m && m.Running) Attach(m); }); });
			}
			catch (Exception e) { Problem = "Couldn't start the DS emulator: " + e.Message; ClientLog.LogException(e); }
		}

		/// <summary>Changes which emulator runs the DS games. A DS game that is running is closed (and saved) first.</summary>
		public static void SetEngine(DsEngine engine)
		{
			if (engine == Engine) return;
			// Stop has to come before DsEngineId changes, because StateKey reads the engine id and
			// the resume must go under the engine that made it.
			if (Playing && IsDs) Stop();
			DsEngineId = engine.Id;
			GbaSaves.Forget(); // a save of the old engine's isn't of the new one's
			GbaConfig.Save();
		}



		public static void SwapScreens() { DsSwap = !DsSwap; GbaConfig.Save(); }

		public static void SetLayout(DsLayout layout) { DsLayout = layout; GbaConfig.Save(); }

		/// <summary>The stylus on the touch screen, as 0..1 across it; the touch screen is the lower half of what the machine is told.</summary>
		public static void Touch(bool down, float u, float v)
		{
			GbaMachine m = Machine;
			if (m == null) return;
			if (down)
			{
				u = Math.Max(0, Math.Min(1, u)); v = Math.Max(0, Math.Min(1, v));
				// The pointer runs from -32767 to 32767.
				m.PointerX = (int)Math.Round(u * 65534.0 - 32767);
				// The touch screen is the lower half: v = 0 gives 0, v = 1 gives 32767.
				m.PointerY = (int)Math.Round((0.5 + v * 0.5) * 65534.0 - 32767);
			}
			m.Touching = down;
		}

		/// <summary>How fast the machine is really emulating, in whole percent.</summary>
		static void MeasureSpeed(GbaMachine m)
		{
			double now = _speedClock.Elapsed.TotalSeconds;
			// Paused, or fast-forwarded on purpose: neither of these is lagging.
			if (m.Paused || m.Speed != 1 || _speedFrames < 0L) { _speedFrames = m.FrameCount; _speedAt = now; return; }
			// Each measurement spans at least a second, so SlowSeconds counts roughly once a
			// second.
			if (now - _speedAt < 1.0) return;
			long frames = m.FrameCount - _speedFrames;
			// 54 frames over 1.0 s at 60 fps gives 100 × 54 / 60 = 90%.
			SpeedPercent = (int)Math.Round(100.0 * frames / ((now - _speedAt) * m.Fps));
			// Under 90% adds a slow second; 90% or more starts the count over.
			SlowSeconds = SpeedPercent < 90 ? SlowSeconds + 1 : 0;
			_speedFrames = m.FrameCount; _speedAt = now;
		}
	}
}
