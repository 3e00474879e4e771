using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using IxbeLia.Core;

namespace IxbeLia.Psp {
    /// <summary>
    /// The emulator lives in its own process. The two share this block of memory and nothing else.
    ///
    /// Numbers are single words at fixed places, text is a length followed by its UTF-8 bytes,
    /// frames rotate through three slots, and sound is a ring of stereo samples.
    ///
    /// Commands are handed over one at a time by number: the answer belongs to the number it was asked
    /// with, so one that arrives later is taken as a different question than the one that was asked.
    /// </summary>
    internal sealed partial class PspLink : IDisposable {
        /// <summary>
        /// Values of State. PspRemote counts only Starting and Running as running.
        /// </summary>
        public const int Starting = 0;
        public const int Running = 1;
        public const int Stopped = 2;
        public const int Failed = 3;

        /// <summary>
        /// Values of CommandKind. Save and Load are answered through a callback; Reset never has
        /// one.
        /// </summary>
        public const int CommandSave = 1;
        public const int CommandLoad = 2;
        public const int CommandReset = 3;
        public const int CommandStop = 4;

        /// <summary>
        /// Pixels per frame slot. Each pixel is four bytes, so a slot is 4,700,160 bytes.
        /// </summary>
        public const int MaxPixels = 1175040;
        /// <summary>
        /// Size of the sound ring in stereo frames. It must stay a power of two: positions are
        /// wrapped with a mask of AudioFrames - 1, and because 65536 divides 2^32, the counters may
        /// run past int's range.
        /// </summary>
        public const int AudioFrames = 65536;

        /// <summary>
        /// Each text area is TextRoom bytes: a four-byte length, then up to 8188 bytes of text.
        /// Config ends at 12288, Error ends where Path begins at 24576, and Path ends at 32768,
        /// below the sound.
        /// </summary>
        private const int ConfigAt = 4096;
        private const int ErrorAt = 16384;
        private const int PathAt = 24576;
        private const int TextRoom = 8192;

        /// <summary>
        /// The ring holds one int per stereo frame: 65536 + 65536 * 4 = 327680, which is where the
        /// frames begin.
        /// </summary>
        private const int AudioAt = 65536;
        private const int FramesAt = 327680;        // three frames of MaxPixels, sixteen-byte aligned
        /// <summary>
        /// FramesAt plus three slots: 327680 + 3 * 4700160 = 14428160. Both sides must map this
        /// same size.
        /// </summary>
        private const int Total = 14428160;

        private readonly MemoryMappedFile _file;
        private readonly MemoryMappedViewAccessor _view;
        private readonly unsafe byte* _base;

        /// <summary>
        /// The pointer is acquired once and held until Dispose releases it, so _base stays valid
        /// for the object's whole life.
        /// </summary>
        private unsafe PspLink(MemoryMappedFile file) {
            _file = file;
            _view = file.CreateViewAccessor(0, Total);
            byte* b = null;
            _view.SafeMemoryMappedViewHandle.AcquirePointer(ref b);
            _base = b;
        }

        /// <summary>Windows' name is enough to find it again; elsewhere it is a file that has to be removed.</summary>
        private string _unixPath;

        /// <summary>
        /// Where /dev/shm exists the file stays in memory; otherwise an ordinary temporary file
        /// backs the mapping.
        /// </summary>
        private static string UnixPath(string name) {
            string dir = Directory.Exists("/dev/shm") ? "/dev/shm" : Path.GetTempPath();
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Only the creating side records the path, so only it deletes the file on Dispose.
        /// </summary>
        public static PspLink Create(string name) {
            if (HostOS.IsWindows) return new PspLink(MemoryMappedFile.CreateNew(name, Total));
            string path = UnixPath(name);
            return new PspLink(MemoryMappedFile.CreateFromFile(path, FileMode.Create, null, Total,
                MemoryMappedFileAccess.ReadWrite)) { _unixPath = path };
        }

        /// <summary>
        /// Create must have run first. On Windows the name must already exist, and elsewhere the
        /// file is opened, not made.
        /// </summary>
        public static PspLink Open(string name) {
            return HostOS.IsWindows
                ? new PspLink(MemoryMappedFile.OpenExisting(name))
                : new PspLink(MemoryMappedFile.CreateFromFile(UnixPath(name), FileMode.Open, null, Total,
                    MemoryMappedFileAccess.ReadWrite));
        }

        /// <summary>
        /// The pointer is released before the view it came from is disposed.
        /// </summary>
        public void Dispose() {
            _view.SafeMemoryMappedViewHandle.ReleasePointer();
            _view.Dispose();
            _file.Dispose();
            if (_unixPath != null) try { File.Delete(_unixPath); } catch { }
        }

        // --- Numbers: one word each, nobody else writes them, so no locking.

        /// <summary>What the emulator is doing: Starting, Running, Stopped or Failed.</summary>
        public int State  { get => Get(0);   set => Set(0, value); }

        /// <summary>
        /// Offsets 0 to 84 hold the numbers, four bytes each, well short of the text at 4096.
        /// </summary>
        public int Buttons { get => Get(4); set => Set(4, value); }

        public int AnalogX { get => Get(8);  set => Set(8, value); }
        public int AnalogY { get => Get(12); set => Set(12, value); }

        public bool Paused        { get => Get(16) != 0; set => Set(16, value ? 1 : 0); }

        public int  Speed         { get => Get(20);      set => Set(20, value); }

        /// <summary>Incremented each time the machine makes a frame: decides whether there is a new one to show.</summary>
        public int  FrameSerial   { get => Get(24);      set => Set(24, value); }
        public int  FrameCount    { get => Get(28);      set => Set(28, value); }

        /// <summary>The rate the machine is making frames at, in thousandths.</summary>
        public int  FpsMilli      { get => Get(32);      set => Set(32, value); }
        public int  SampleRate    { get => Get(36);      set => Set(36, value); }

        public bool OnGraphicsCard { get => Get(40) != 0; set => Set(40, value ? 1 : 0); }

        /// <summary>How much sound this side still has queued to play, in milliseconds.</summary>
        public int QueuedMs       { get => Get(44);      set => Set(44, value); }

        /// <summary>How many times the PSP's own size the renderer draws.</summary>
        public int Resolution     { get => Get(48);      set => Set(48, value); }

        // --- Commands: one at a time. The caller stamps a number on each and waits for the
        // emulator to echo it back, so the answer can never be for the wrong one.

        public int CommandSerial  { get => Get(52);      set => Set(52, value); }
        public int CommandKind    { get => Get(56);      set => Set(56, value); }
        public int DoneSerial     { get => Get(60);      set => Set(60, value); }
        public bool DoneOk        { get => Get(64) != 0; set => Set(64, value ? 1 : 0); }

        // --- Text, where a number or a few will not do.

        /// <summary>One string per line: the core, its system folder, the save folder, the game, the
        /// state to start from, the log and the language. Written once, before the machine starts.</summary>
        public string[] Config {
            // Entries are joined with newlines, so none may contain one, or every line after it
            // would shift.
            get => GetText(ConfigAt).Split('\n');
            set => SetText(ConfigAt, string.Join("\n", value));
        }

        /// <summary>If the machine stops by itself and says why. Read it and show it to its owner.</summary>
        public string Error {
            get => GetText(ErrorAt);
            set => SetText(ErrorAt, value);
        }

        /// <summary>The save-state that a save or load command takes or gives.</summary>
        public string CommandPath {
            get => GetText(PathAt);
            set => SetText(PathAt, value);
        }

        // ---------------------------------------------------------------- The picture.

        // int field numbers in use: State Buttons AnalogX AnalogY Paused Speed FrameSerial FrameCount
        // FpsMilli SampleRate OnGraphicsCard QueuedMs Resolution, the two commands, then the frame's
        // own numbers below.
        private int FrameIndex     { get => Get(68);  set => Set(68, value); }
        private int FrameW         { get => Get(72);  set => Set(72, value); }
        private int FrameH         { get => Get(76);  set => Set(76, value); }

        // Where the ring of sound is written and read.
        private int AudioWrite     { get => Get(80);  set => Set(80, value); }
        private int AudioRead      { get => Get(84);  set => Set(84, value); }

        /// <summary>
        /// A length of zero or less reads as an empty string.
        /// </summary>
        private unsafe string GetText(int at) {
            int n = Get(at);
            return n <= 0 ? "" : Encoding.UTF8.GetString(_base + at + 4, n);
        }

        /// <summary>
        /// Text longer than 8188 bytes is cut at that length. The length is written only after the
        /// bytes.
        /// </summary>
        private unsafe void SetText(int at, string text) {
            byte[] b = Encoding.UTF8.GetBytes(text ?? "");
            int n = Math.Min(b.Length, TextRoom - 4);
            for (int i = 0; i < n; i++) _base[at + 4 + i] = b[i];
            Set(at, n);
        }

        /// <summary>Writes a frame into the next of the three slots, then makes it the latest.</summary>
        public unsafe void PutFrame(uint[] pixels, int width, int height) {
            int n = width * height;
            if (n <= 0 || n > MaxPixels || n > pixels.Length) return;
            // Always writes the slot after the published one, so the latest frame is not
            // overwritten by the next write.
            int i = (FrameIndex + 1) % 3;
            fixed (uint* src = pixels) {
                Buffer.MemoryCopy(src, _base + FramesAt + (long)i * MaxPixels * 4, (long)MaxPixels * 4, (long)n * 4);
            }
            // Size, index and serial are set only after the pixels are copied, and the serial
            // last, since a changed serial is what tells the reader to copy.
            FrameW = width;
            FrameH = height;
            FrameIndex = i;
            FrameSerial += 1;
        }

        /// <summary>The latest frame, into the buffer the caller keeps.</summary>
        public unsafe bool TakeFrame(ref uint[] into, ref int serial, out int width, out int height) {
            int now = FrameSerial;
            width = FrameW;
            height = FrameH;
            // Nothing is copied when the serial has not moved or the size is out of range, and
            // serial is then left as it was.
            if (now == serial || width <= 0 || height <= 0 || width * height > MaxPixels) return false;
            serial = now;
            int n = width * height;
            // The caller's buffer is kept while the frame size stays the same, and replaced
            // otherwise.
            if (into == null || into.Length != n) into = new uint[n];
            int i = FrameIndex;
            fixed (uint* dst = into) {
                Buffer.MemoryCopy(_base + FramesAt + (long)i * MaxPixels * 4, dst, (long)n * 4, (long)n * 4);
            }
            return true;
        }

        // ------------------------------------------------------------------ The sound.

        /// <summary>The machine's sound, a stereo pair of samples to each frame. It is a ring, so
        /// writing more than fits simply does not.</summary>
        public unsafe void PutAudio(short[] samples, int frames) {
            int w = AudioWrite;
            // One slot always stays empty so a full ring differs from an empty one. unchecked
            // keeps the difference right after the counters wrap.
            int room = (AudioFrames - 1) - unchecked(w - AudioRead);
            // Whatever does not fit is dropped, never waited for.
            int n = Math.Min(frames, room);
            // Each int holds one stereo pair of shorts, so samples must have at least 2 * frames
            // entries.
            var at = (int*)(_base + AudioAt);
            fixed (short* src = samples) {
                var s = (int*)src;
                for (int i = 0; i < n; i++) at[(w + i) & (AudioFrames - 1)] = s[i];
            }
            AudioWrite = w + n;
        }

        /// <summary>Up to this many of them, oldest first.</summary>
        public unsafe int TakeAudio(short[] samples, int most) {
            // samples needs room for 2 * most shorts. Returns the number of frames copied, 0 when
            // the ring is empty.
            int r = AudioRead;
            int n = Math.Min(most, AudioWrite - r);
            if (n <= 0) return 0;
            int* at = (int*)(_base + AudioAt);
            fixed (short* dst = samples) {
                var d = (int*)dst;
                for (int i = 0; i < n; i++) d[i] = at[(r + i) & (AudioFrames - 1)];
            }
            AudioRead = r + n;
            return n;
        }
    }
}
