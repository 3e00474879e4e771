using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace IxbeLia.Gba
{
    /// <summary>
    /// One running game: a core thread that runs the GBA, paced to its frame
    /// rate, plus the save writing and the input and sound hooks.
    /// </summary>
    public sealed class GbaMachine : IDisposable
    {
        public const int Width = 240, Height = 160;

        private static Libretro _core;

        // The GBA core, loaded once.
        private static Libretro _gbaCore;

        /// <summary>Loads the GBA core, if it isn't already.</summary>
        public static void EnsureCore(string corePath, string systemDir)
        {
            _gbaCore = LoadCore(corePath, systemDir, systemDir, null);
        }

        /// <summary>
        /// Loads a core once and keeps it: the same core serves both ends of a
        /// cable, and cores don't take kindly to being loaded again.
        /// </summary>
        internal static Libretro LoadCore(string corePath, string systemDir, string saveDir, IDictionary<string, string> options, Action<Libretro> prepare = null)
        {
            lock (CoreLock)
            {
                // Cores are keyed by path, ignoring case. A repeat path gets the first core, with
                // the first call's options and prepare step.
                if (Cores.TryGetValue(corePath, out var have)) return have;

                Directory.CreateDirectory(systemDir);
                Directory.CreateDirectory(saveDir);

                var l = new Libretro(corePath);
                if (options != null)
                    foreach (var kv in options) l.Options[kv.Key] = kv.Value;
                prepare?.Invoke(l);
                l.Init(systemDir, saveDir,
                    OnVideo, OnAudioBatch, OnAudioSample, OnInput);
                Cores[corePath] = l;
                return l;
            }
        }

        private static readonly Dictionary<string, Libretro> Cores = new(StringComparer.OrdinalIgnoreCase);
        private static readonly object CoreLock = new();
        public static GbaMachine Start(byte[] rom, string savePath, byte[] state = null, byte[] sram = null)
        {
            // EnsureCore has to come first.
            if (_gbaCore == null) throw new InvalidOperationException("The GBA core isn't loaded");
            return Start(_gbaCore, rom, "game.gba", savePath, state, sram);
        }

        internal static GbaMachine Start(Libretro core, byte[] rom, string romPath, string savePath, byte[] state = null, byte[] sram = null)
        {
            // The core's callbacks reach the machine only through the static _active, so the
            // previous machine is stopped before this one takes its place.
            _active?.Dispose();
            _core = core;

            var m = new GbaMachine { _savePath = savePath, _lib = core };
            // The core thread gets a 16 MiB stack (1 << 24). Being a background thread, it doesn't
            // keep the process alive.
            m._thread = new Thread(() => m.Loop(rom, romPath, state, sram), 1 << 24)
            {
                IsBackground = true, Name = "IxbeLia console", Priority = ThreadPriority.AboveNormal
            };
            // _running and _active are set before the thread starts, so the loop doesn't see false
            // and exit at once.
            m._running = true;
            _active = m;
            m._thread.Start();
            return m;
        }
        public volatile int Buttons; // bit per libretro button id
        public volatile int PointerX, PointerY;  // touch, the touch screen boxes
        public volatile bool Touching;
        public volatile int AnalogX, AnalogY;    // the stick

        public volatile int Speed = 1; // frames per pass, the speed-up button
        public volatile bool Paused;

        public string CoreName => _lib?.Name + " " + _lib?.Version;
        /// <summary>
        /// These are the defaults while no core is set: 59.7275 fps and 32768 Hz.
        /// </summary>
        public double Fps => _lib?.Fps ?? 59.7275;
        public double SampleRate => _lib?.SampleRate ?? 32768;
        public long FrameCount => Interlocked.Read(ref _frames);
        public int FrameSerial => Volatile.Read(ref _frameSerial);
        public string Error { get; private set; }
        public DateTime LastSaved { get; private set; }
        public bool Running => _running;

        // Audio: the core's sample by sample and its batches, into the game's.
        public Action<short[], int> AudioOut;
        public Func<double> AudioQueued; // how much the device is already holding

        private readonly ConcurrentQueue<Action> _jobs = new();

        private uint[] _back = new uint[240 * 160], _front = new uint[240 * 160];
        private int _frontW = Width, _frontH = Height;
        private readonly object _frameLock = new();
        public int FrameWidth => _frontW;
        public int FrameHeight => _frontH;

        private int _frameSerial; // to know when there's a frame to take
        private Libretro _lib;
        private Thread _thread;
        private volatile bool _running;
        private string _savePath;
        private byte[] _lastSram;
        private bool _dirty;
        private long _frames, _lastSramCheck;
        private int _sramChangedAt = -1;
        private readonly ManualResetEventSlim _loaded = new();

        /// <summary>Waits until the ROM is in and the core is running (or it failed).</summary>
        public bool WaitLoaded(int milliseconds) => _loaded.Wait(milliseconds);

        // ---- the thread -------------------------------------------------------

        private void Loop(byte[] rom, string romPath, byte[] state, byte[] sram)
        {
            try
            {
                // Every call into a core in this class is made under CoreLock, the queued jobs
                // included.
                lock (CoreLock)
                {
                    if (!_lib.LoadGame(rom, romPath)) throw new InvalidOperationException("The core couldn't load this ROM");

                    // The buffers are sized for the core's largest frame, which is known only
                    // after the game loads. They are swapped under _frameLock so a frame copy
                    // never sees a half-replaced pair.
                    int need = _lib.MaxWidth * _lib.MaxHeight;
                    if (need > _back.Length)
                        lock (_frameLock) { _back = new uint[need]; _front = new uint[need]; }

                    // The order matters: first the save from disk, then a save passed in overrides
                    // it, then the state.
                    LoadSram();
                    if (sram != null) PutSram(sram);
                    if (state != null) _lib.Unserialize(state);
                }
                _loaded.Set();

                var clock = Stopwatch.StartNew();
                double next = 0;
                while (_running)
                {
                    // The jobs first, on the thread that owns the core.
                    while (_jobs.TryDequeue(out var job))
                        lock (CoreLock) job();

                    double frame = 1d / Fps;
                    double now = clock.Elapsed.TotalSeconds;

                    if (Paused)
                    {
                        // next follows the clock while paused, so unpausing doesn't run the missed
                        // frames in a burst.
                        next = now; Thread.Sleep(10); continue;
                    }
                    if (now < next)
                    {
                        double wait = (next - now) * 1000;
                        // This sleeps a millisecond short so it wakes before the target. Under 2
                        // ms it only yields, and the loop checks the clock again.
                        if (wait > 2) Thread.Sleep((int)(wait - 1)); else Thread.Sleep(0);
                        continue;
                    }

                    // The speed-up runs several frames in one pass, eight at most.
                    int todo = Math.Max(1, Math.Min(8, Speed));

                    lock (CoreLock)
                        for (int i = 0; i < todo && _running; i++)
                        {
                            // With Speed above one, every frame of the pass is muted, the first as
                            // well. _mute is per thread, and the core calls the audio hooks on
                            // this thread inside Run.
                            _mute = i > 0 || todo > 1; // the skipped frames don't make sound
                            _lib.Run();
                            // A core asking to stop ends the loop through the catch below, which
                            // keeps the message in Error.
                            if (_lib.ShutdownAsked) throw new InvalidOperationException(_lib.LastError ?? "The game stopped.");
                            Interlocked.Increment(ref _frames);
                        }

                    // next moves by a fixed step, not from now, so a late wake-up is made up by
                    // frames that run without waiting.
                    next += frame;
                    // How much the device is margining now: too little and
                    // it pops, so run a touch faster; plenty, and it runs
                    // behind, so a touch slower. A small lean, not a lock.
                    double q = todo == 1 && AudioQueued != null ? AudioQueued() : -1;
                    // At 59.7275 fps a frame is about 16.74 ms. Under 35 ms queued, the next frame
                    // comes about 5 ms early; over 110 ms, about 5 ms late. This only applies when
                    // one frame runs per pass.
                    if (q >= 0)
                    {
                        if (q < 0.035) next -= frame * 0.3;
                        else if (q > 0.11) next += frame * 0.3;
                    }
                    if (now - next > 0.2) next = now; // it fell behind: don't chase forever.

                    // The save from the game's own memory, to the disk once it's quiet.
                    if (_frames - _lastSramCheck >= 30)
                    {
                        _lastSramCheck = _frames;
                        CheckSram(false);
                    }
                }

                lock (CoreLock)
                {
                    // On a clean stop, a pending change is written at once, before the game is
                    // unloaded.
                    CheckSram(true);
                    _lib.UnloadGame();
                }
            }
            catch (Exception e)
            {
                // _loaded is set here too, so a waiter doesn't sit out its whole timeout. Error
                // and Running tell the outcome.
                Error = e.Message; _running = false; _loaded.Set();
                try { lock (CoreLock) _lib.UnloadGame(); } catch { }
            }
        }

        // ---- the save -------------------------------------------------------

        private void PutSram(byte[] data)
        {
            var ptr = _lib.SaveRam(out var size);
            if (ptr == IntPtr.Zero || size <= 0 || data == null) return;
            Marshal.Copy(data, 0, ptr, Math.Min(size, data.Length));
            // Clearing the baseline makes the next check count the new contents as a change, so a
            // save put in this way reaches the disk too.
            _lastSram = null;
        }

        private byte[] CopySram()
        {
            var ptr = _lib.SaveRam(out var size);
            if (ptr == IntPtr.Zero || size <= 0) return null;
            var b = new byte[size];
            Marshal.Copy(ptr, b, 0, size);
            return b;
        }

        private void LoadSram()
        {
            var ptr = _lib.SaveRam(out var size);
            if (ptr == IntPtr.Zero || size <= 0) return;
            if (File.Exists(_savePath))
            {
                byte[] b = File.ReadAllBytes(_savePath);
                Marshal.Copy(b, 0, ptr, Math.Min(size, b.Length));
            }
            // The baseline is what memory holds after the file is read, so a save that matches the
            // disk isn't written back at start.
            _lastSram = new byte[size];
            Marshal.Copy(ptr, _lastSram, 0, size);
        }

        // A change in the game's save, written once it stops for a little
        // while. Flushing all the time would grind the disk away and it'd make
        // stutter every time someone blinked.
        private void CheckSram(bool now)
        {
            var ptr = _lib.SaveRam(out var size);
            if (ptr == IntPtr.Zero || size <= 0 || _savePath == null) return;

            var b = new byte[size];
            Marshal.Copy(ptr, b, 0, size);
            if (_lastSram == null || !Same(b, _lastSram))
            {
                _lastSram = b;
                _sramChangedAt = (int)_frames;
                _dirty = true;
            }

            // Checks come every 30 frames. A write happens once 60 frames pass with no further
            // change, counted from the check that saw it.
            if (_dirty && (now || _frames - _sramChangedAt >= 60 * 1)) // a second quiet
            {
                WriteSave(b);
                _dirty = false;
            }
        }

        private void WriteSave(byte[] data)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_savePath));
                string tmp = _savePath + ".tmp";
                File.WriteAllBytes(tmp, data);
                // copy the save away a level before replacing it: if the
                // replace gets cut short by a crash, the last good one stays
                if (File.Exists(_savePath))
                {
                    File.Copy(_savePath, _savePath + ".bak", true);
                    File.Delete(_savePath);
                }
                // File.Move won't replace an existing file on .NET Framework, hence the delete.
                // Between the two steps, the .bak holds the last good save.
                File.Move(tmp, _savePath);
                LastSaved = DateTime.Now;
            }
            catch (Exception e) { Error = "Couldn't write the save: " + e.Message; }
        }

        private static bool Same(byte[] a, byte[] b)
        {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        // ---- the things other threads ask for -------------------------------

        public void SaveState(Action<byte[]> done) => Queue(() => done(_lib.Serialize()));
        public void LoadState(byte[] state, Action<bool> done = null) => Queue(() =>
        {
            bool ok = _lib.Unserialize(state);
            done?.Invoke(ok);
        });
        public void Reset() => Queue(() => _lib.Reset());

        /// <summary>To run something on the thread that owns the core, when it's waiting.</summary>
        public void Queue(Action job) => _jobs.Enqueue(job);

        /// <summary>
        /// The machine's state, the save of the game and the frame on the
        /// screen, in one go, on the core's own thread.
        /// </summary>
        public void Snapshot(Action<byte[], byte[], uint[], int> done) => Queue(() =>
        {
            // Everything is done in one job between frames, so the state, the save and the picture
            // are of the same moment. The frame's height is frame.Length / frameWidth.
            var state = _lib.Serialize();
            var sram = CopySram();
            uint[] frame;
            int frameWidth;
            lock (_frameLock)
            {
                frameWidth = _frontW;
                frame = new uint[_frontW * _frontH];
                Array.Copy(_front, frame, frame.Length);
            }
            done(state, sram, frame, frameWidth);
        });

        /// <summary>Putting a whole saved moment back in: the machine, and the save with it.</summary>
        public void Restore(byte[] state, byte[] sram, Action<bool> done = null) => Queue(() =>
        {
            // Both happen in one job, so no frame runs between the save going in and the state.
            if (sram != null) PutSram(sram);
            bool ok = _lib.Unserialize(state);
            done?.Invoke(ok);
        });

        /// <summary>
        /// The current frame and its size. The bitmap is copied only when
        /// there's a new one, and the array is kept while the size stays the
        /// same. The size always comes with it, since the core can change it.
        /// </summary>
        public bool CopyFrame(ref uint[] into, ref int serial, out int width, out int height)
        {
            lock (_frameLock)
            {
                width = _frontW; height = _frontH;
                // The size is set even when there's no new frame to copy.
                if (_frameSerial == serial) return false;
                serial = _frameSerial;
                int need = width * height;
                if (into == null || into.Length != need) into = new uint[need];
                Array.Copy(_front, into, Math.Min(need, _front.Length));
                return true;
            }
        }

        /// <summary>
        /// The current frame into a buffer the caller already has, if there's
        /// a new one.
        /// </summary>
        public bool CopyFrame(uint[] into, ref int serial)
        {
            lock (_frameLock)
            {
                if (_frameSerial == serial) return false;
                serial = _frameSerial;
                Array.Copy(_front, into, Math.Min(_front.Length, into.Length));
                return true;
            }
        }

        // ---- what the core calls on this thread -----------------------------

        // One machine at a time, and the statics belong to it: the core only
        // talks through the functions, never with an object of its own.
        private static GbaMachine _active;

        private static unsafe void OnVideo(IntPtr data, uint width, uint height, UIntPtr pitch)
        {
            var m = _active;
            // A null data pointer is a repeated frame in libretro, so the front buffer and serial
            // stay as they are.
            if (m == null || data == IntPtr.Zero || width == 0) return;
            int w = (int)width, hh = (int)height;

            if (data == HardwareFrame)
            {
                // A hardware core drew on until now, and the picture is still
                // there, in the card's memory: up with it.
                m.TakeHardwareFrame(w, hh);
                return;
            }

            // A frame larger than the back buffer is cut to the rows that fit, so w * hh never
            // exceeds it.
            if (w * hh > m._back.Length) { w = Math.Min(w, m._lib.MaxWidth); hh = Math.Min(hh, m._back.Length / w); }
            // pitch is bytes per source row and can exceed the width times the pixel size, so rows
            // are stepped by it.
            int pit = (int)(uint)pitch;
            var dst = m._back;
            byte* src = (byte*)(void*)data;

            if (_core.PixelFormat == Libretro.PixFmt.Xrgb8888)
            {
                for (int y = 0; y < hh; y++)
                {
                    uint* row = (uint*)(src + y * pit);
                    int d = y * w;
                    for (int x = 0; x < w; x++)
                    {
                        uint p = row[x]; // (pad,r,g,b) little-endian: b,g,r,pad
                        // XRGB8888 is turned into the layout the buffers hold, red in the low byte
                        // and alpha forced on: 0x00112233 (r 0x11, g 0x22, b 0x33) becomes
                        // 0xFF332211.
                        dst[d + x] = 0xFF000000u | (p & 0xFF) << 16 | (p & 0xFF00) | (p >> 16 & 0xFF);
                    }
                }
            }
            else
            {
                bool r565 = _core.PixelFormat == Libretro.PixFmt.Rgb565;
                for (int y = 0; y < hh; y++)
                {
                    ushort* row = (ushort*)(src + y * pit);
                    int d = y * w;
                    for (int x = 0; x < w; x++)
                    {
                        uint p = row[x];
                        uint r, g, b;
                        // 5-bit channels are widened by repeating their top bits in the low ones,
                        // so full scale stays full: 31 gives 248|7 = 255, 16 gives 128|4 = 132.
                        // RGB565 green has 6 bits: 63 gives 252|3 = 255.
                        if (r565) { r = p >> 11 & 31; g = p >> 5 & 63; b = p & 31; g = g << 2 | g >> 4; }
                        else { r = p >> 10 & 31; g = p >> 5 & 31; b = p & 31; g = g << 3 | g >> 2; }
                        r = r << 3 | r >> 2; b = b << 3 | b >> 2;
                        dst[d + x] = 0xFF000000u | b << 16 | g << 8 | r;
                    }
                }
            }

            m.Publish(dst, w, hh);
        }

        // The only words that mean a hardware core's frame arrived: on no
        // account a picture at these addresses, there'd be no way to recognize
        // ourselves in one otherwise.
        private static readonly IntPtr HardwareFrame = new(-1);

        /// <summary>A frame drawn on the graphics card, and fetched off it.</summary>
        private void TakeHardwareFrame(int width, int height)
        {
            var dst = _back;
            // ReadGraphicsCard may hand back another array, and that array becomes the back buffer
            // either way.
            if (_lib.ReadGraphicsCard(width, height, ref dst, out int w, out int h))
                Publish(dst, w, h);
            else
            {
                // No card to read or no way to: the game goes on, on a screen
                // that didn't change. Worse than a picture, still something.
                _back = dst;
            }
        }

        private void Publish(uint[] back, int width, int height)
        {
            // Here the back screen becomes the front one, and whatever was in
            // front is reused as the next back: so the image being put onto
            // the texture is never the one that could be half drawn.
            lock (_frameLock)
            {
                _back = _front;
                _front = back;
                _frontW = width; _frontH = height;
                _frameSerial++;
            }
        }

        private static short[] _audioBuf = new short[8192];

        private static nuint OnAudioBatch(IntPtr data, nuint frames)
        {
            int n = (int)(uint)frames;
            var m = _active;
            if (m == null || m.AudioOut == null || _mute || n <= 0) return frames;
            // The frames are stereo pairs, so n frames are 2n shorts. The buffer is shared and
            // reused on the next batch, so AudioOut must take what it needs before returning.
            if (_audioBuf.Length < n * 2) _audioBuf = new short[n * 2];
            Marshal.Copy(data, _audioBuf, 0, n * 2);
            m.AudioOut(_audioBuf, n);
            // Every frame is reported as taken, even when muted or dropped.
            return frames;
        }

        [ThreadStatic]
        private static bool _mute;

        private static void OnAudioSample(short left, short right)
        {
            var m = _active;
            if (m == null || m.AudioOut == null || _mute) return;
            m.AudioOut(new short[] { left, right }, 1);
        }

        private static short OnInput(uint port, uint device, uint index, uint id)
        {
            var m = _active;
            // Only port 0 answers; everything else reads as zero.
            if (m == null || port != 0) return 0;

            if (device == Libretro.Device.Pointer)
            {
                if (index != 0) return 0;
                return id switch { 0 => (short)m.PointerX, 1 => (short)m.PointerY, 2 => (short)(m.Touching ? 1 : 0), _ => (short)0 };
            }
            if (device == Libretro.Device.Analog)
            {
                if (index != 0) return 0;
                return id switch { 0 => (short)m.AnalogX, 1 => (short)m.AnalogY, _ => (short)0 };
            }
            if (device != Libretro.Device.Joypad) return 0;

            int b = m.Buttons;
            // The mask id asks for every button at once, one bit per id, as Buttons holds them.
            if (id == Libretro.RetroId.JoypadMask) return (short)b; // the whole pad at once
            return (short)((b >> (int)id) & 1);
        }

        // ---------------------------------------------------------------------

        public void Dispose()
        {
            if (!_running && _thread == null) return;
            _running = false;
            // This waits up to three seconds for the loop to end and flush the save.
            try { _thread?.Join(3000); } catch { }
            _thread = null;
            // _active is cleared only if it's still this machine, so disposing an old one doesn't
            // cut off a newer one.
            if (_active == this) _active = null;
        }
    }
}
