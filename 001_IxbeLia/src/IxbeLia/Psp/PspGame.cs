using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Gba;
using IxbeLia.Music;
using Terraria;

namespace IxbeLia.Psp
{
    /// <summary>
    /// The PSP tab's game: the chosen game, run by the PSP emulator and shown through a texture.
    /// The emulator is downloaded the first time a game is started.
    /// </summary>
    public static class PspGame
    {
        /// <summary>The base screen size the launcher scales up.</summary>
        public const int ScreenW = 240, ScreenH = 136;
        /// <summary>
        /// Empty means no game is chosen, which is what HasGame checks.
        /// </summary>
        public static string RomPath = "";
        public static int Scale = 3;
        public static int Volume = 70;
        public static bool Resume = true;
        public static int Resolution = 2;

        /// <summary>Why the emulator couldn't be started, or the game stopped — kept until the next try.</summary>
        public static string Problem;

        /// <summary>A short note laid over the screen for a moment when something is done to the game.</summary>
        public static string Toast;
        public static double ToastAt = -10;

        /// <summary>Which buttons are reaching the game right this second, in PspRemote's own bits —
        /// kept so the on-screen controller can show them.</summary>
        public static int Held;

        /// <summary>The analog stick the player's last gave it, each way between -1 and 1 —
        /// kept for the same purpose as Held.</summary>
        public static Vector2 Stick;

        public static string Folder
        {
            get { return Path.Combine(ClientSettings.IxbeLiaFolder, "PSP"); }
        }
        public static string SaveFolder
        {
            get { return Path.Combine(Folder, "Saves"); }
        }

        /// <summary>How many seconds in a row the game's been running slower than it ought to.</summary>
        public static int SlowSeconds { get; private set; }

        /// <summary>How fast the game's actually going just now, as a share of full speed (100 is full speed).</summary>
        public static int SpeedPercent { get; private set; } = 100;

        /// <summary>
        /// -1 before any frame has been taken. It is reset with each launch.
        /// </summary>
        private static int _serial = -1;

        /// <summary>The clock the game's speed is measured against.</summary>
        private static readonly Stopwatch SpeedClock = Stopwatch.StartNew();
        /// <summary>
        /// -1 means there is no baseline yet; the next MeasureSpeed call sets one.
        /// </summary>
        private static long _speedFrames = -1;
        private static double _speedAt;
        /// <summary>
        /// Null once the machine has stopped running, while _machine may still hold it. Update uses
        /// that difference to notice a game that ended by itself.
        /// </summary>
        internal static PspRemote Machine
        {
            get
            {
                if (_machine == null || !_machine.Running)
                    return null;
                return _machine;
            }
        }

        public static bool Playing { get { return Machine != null; } }
        /// <summary>
        /// Also counts the first 8 frames, during which speed isn't measured.
        /// </summary>
        public static bool Booting { get { return _starting || (Machine != null && Machine.FrameSerial < 8); } }
        public static bool Stopping { get { return _stopping != null && !_stopping.IsCompleted; } }
        /// <summary>The game's own screen as a texture — null before the first frame.</summary>
        public static Texture2D Screen { get { return _screen; } }

        /// <summary>Whether the running machine says it is drawing on the graphics card.</summary>
        public static bool OnGraphicsCard { get { return _machine != null && _machine.OnGraphicsCard; } }
        public static bool HasGame
        {
            get
            {
                // Loaded first, so RomPath reflects the saved settings.
                PspConfig.EnsureLoaded();
                return !string.IsNullOrEmpty(RomPath);
            }
        }

        /// <summary>The chosen game's entry in PspLibrary — null with no game chosen.</summary>
        public static PspEntry Current
        {
            get { return HasGame ? PspLibrary.Entry(RomPath) : null; }
        }

        /// <summary>What the chosen game is called — or empty with none chosen.</summary>
        public static string Title
        {
            get { var e = Current; return e == null ? "" : (e.Title ?? ""); }
        }
        public static bool SoundOn
        {
            get { var m = Machine; return m != null && !m.Paused && Volume > 0; }
        }
        private static PspRemote _machine;
        private static Texture2D _screen;
        private static uint[] _pixels;
        private static bool _starting;

        /// <summary>The last shutdown, which a new start waits for.</summary>
        private static Task _stopping;
        private static string StatesFolder { get { return Path.Combine(Folder, "States"); } }

        /// <summary>The file a game's state in a slot is kept in.</summary>
        public static string StatePath(string key, string slot)
        {
            return Path.Combine(StatesFolder, key + "." + slot + ".state");
        }
        public static string ResumeFile
        {
            get
            {
                var e = Current;
                if (e == null || e.Reading)
                    return null; // the game's details are still being read
                string file = StatePath(e.Key, "resume");
                return File.Exists(file) ? file : null;
            }
        }

        /// <summary>Whether the chosen game has a state to resume from.</summary>
        public static bool HasResume { get { return ResumeFile != null; } }

        public static bool HasSave
        {
            get
            {
                var e = Current;
                // An empty DiscId returns false; a bare "*" pattern would match every save folder.
                if (e == null || e.DiscId.Length == 0)
                    return false;
                try
                {
                    string folder = Path.Combine(SaveFolder, "PSP", "SAVEDATA");
                    // Save folders start with the disc id without hyphens, e.g. "ABCD-12345" is
                    // looked up as "ABCD12345*".
                    return Directory.Exists(folder)
                        && Directory.GetDirectories(folder, e.DiscId.Replace("-", "") + "*").Length > 0;
                }
                catch { return false; }
            }
        }

        /// <summary>Shows a short note over the screen.</summary>
        public static void ShowToast(string text)
        {
            Toast = text;
            ToastAt = GameArt.Now;
        }

        /// <summary>Sets the game's loudness (0 = silent) and makes the running game pick it up at once.</summary>
        public static void SetVolume(int v)
        {
            // Kept between 0 and 100. Unlike SetResolution, this doesn't save the settings.
            Volume = Math.Max(0, Math.Min(100, v));
            var m = _machine;
            if (m != null)
                m.SetVolume(Volume);
        }

        /// <summary>Sets how many times the game's own resolution is rendered (1 to 3), saves it with the
        /// rest of the settings and passes it to the running game.</summary>
        public static void SetResolution(int times)
        {
            Resolution = Math.Max(1, Math.Min(3, times));
            PspConfig.Save();
            var m = _machine;
            if (m != null)
                m.SetResolution(Resolution);
        }

        /// <summary>Makes a different game the chosen one, stopping the running one first.</summary>
        public static void SelectGame(string path)
        {
            // Paths compare without case. Choosing the same game again leaves it running.
            if (string.Equals(path, RomPath, StringComparison.OrdinalIgnoreCase))
                return;
            // Stopped before RomPath changes, because Shutdown names the resume state after the
            // game that is chosen at that moment.
            Stop();
            PspSaves.Forget();
            RomPath = path;
            Problem = null;
            PspConfig.Save();
        }

        /// <summary>Takes a game off the list and out of the library, choosing the first remaining one
        /// if it was the chosen game.</summary>
        public static void RemoveGame(string path)
        {
            if (string.Equals(path, RomPath, StringComparison.OrdinalIgnoreCase))
            {
                // Same order as in SelectGame: the resume state is taken before the game stops
                // being chosen.
                Stop();
                RomPath = "";
                PspSaves.Forget();
            }
            PspConfig.Games.RemoveAll(g => string.Equals(g, path, StringComparison.OrdinalIgnoreCase));
            PspLibrary.Forget(path);
            // The first remaining game becomes the chosen one.
            if (RomPath.Length == 0 && PspConfig.Games.Count > 0)
                RomPath = PspConfig.Games[0];
            PspConfig.Save();
        }

        /// <summary>Starts the chosen game, resuming where it was or starting it over — nothing at all while
        /// it's already starting, on the main menu, or with no game chosen.</summary>
        public static void Start(bool resume)
        {
            StartFrom(resume ? ResumeFile : null);
        }
        public static void StartFrom(string statePath)
        {
            if (Main.gameMenu || !HasGame || _starting)
                return;
            Problem = null;
            if (!PspEmulator.Installed)
            {
                // Downloaded the moment someone reaches for the game, then started.
                if (!PspEmulator.Busy)
                    PspEmulator.Download(() => StartFrom(statePath));
                return;
            }
            // Captured so the deferred launch can check the same game is still chosen.
            string game = RomPath;
            if (!File.Exists(game))
            {
                Problem = "The game's file isn't there anymore.";
                return;
            }
            _starting = true;
            // Launched on the main thread once the last shutdown is done.
            (_stopping ?? Task.CompletedTask).ContinueWith(_ => Main.QueueMainThreadAction(() =>
            {
                // Cleared even when the launch is skipped, so a later Start isn't blocked.
                _starting = false;
                // Only if the window's still open and the same game is still chosen.
                if (PspWindow.IsOpen && string.Equals(game, RomPath, StringComparison.OrdinalIgnoreCase))
                    Launch(game, statePath);
            }));
        }
        private static void Launch(string game, string statePath)
        {
            try
            {
                _machine = PspRemote.Start(game, statePath, CoreLogPath,
                    Resolution, PokemonGame.DsLanguage, Volume);
                // Frame and speed tracking start over for the new machine.
                _serial = -1;
                SlowSeconds = 0;
                SpeedPercent = 100;
                _speedFrames = -1;
            }
            catch (Exception err)
            {
                Problem = "Couldn't start the PSP emulator: " + err.Message;
                ClientLog.LogException(err);
            }
        }

        /// <summary>Starts the game over from the beginning.</summary>
        public static void Reset()
        {
            var m = Machine;
            if (m != null)
                m.Reset();
            ShowToast("Reset");
        }

        /// <summary>Stops the running game in the background; StopNow waits up to twelve seconds for the shutdown to finish.</summary>
        public static void Stop()
        {
            var m = _machine;
            if (m != null)
                _stopping = Shutdown(m);
        }
        public static void StopNow()
        {
            var m = _machine;
            // Stops a running machine, or waits on the shutdown already under way. After twelve
            // seconds it returns whether or not that finished.
            var going = m != null ? Shutdown(m) : _stopping;
            try { going?.Wait(12000); }
            catch (Exception err) { ClientLog.LogException(err); }
        }

        /// <summary>Forgets the running machine and stops it on another thread, leaving a resume state for the chosen game.</summary>
        private static Task Shutdown(PspRemote m)
        {
            // Cleared before the stop runs, so Update and Playing see no machine straight away.
            _machine = null;
            Held = 0;
            MediaFocus.ConsoleSoundScale = 1f;
            // No resume state while the game's details are still being read.
            var entry = Current;
            // Worked out now, on the calling thread, so choosing another game afterwards can't
            // redirect the state.
            string save = entry == null || entry.Reading ? null
                : StatePath(entry.Key, "resume");
            return Task.Run(() => m.Stop(save));
        }

        /// <summary>The emulator's log of the current run.</summary>
        private static string CoreLogPath { get { return Path.Combine(Folder, "emulator-log.txt"); } }
        public static void Update(bool hasKeys)
        {
            PspConfig.EnsureLoaded();
            var running = Machine;
            // The machine stopped by itself: its reason is kept and it is stopped without a resume
            // state.
            if (_machine != null && running == null)
            {
                var failed = _machine;
                Problem = failed.Why();
                _machine = null;
                _stopping = Task.Run(() => failed.Stop(null));
                return;
            }
            if (running == null)
            {
                Held = 0;
                Stick = Vector2.Zero;
                return;
            }
            running.Update();
            ReadInput(running, hasKeys);
            MeasureSpeed(running);
            // Paused while the game window has no focus or the PSP window is minimized.
            running.Paused = !Main.hasFocus || PspWindow.Minimized;
            int w, h;
            // Nothing more to do this tick when TakeFrame gives no new frame.
            if (!running.TakeFrame(ref _pixels, ref _serial, out w, out h))
                return;
            try
            {
                // Recreated when missing, disposed or of a new size, e.g. after a resolution
                // change.
                if (_screen == null || _screen.IsDisposed || _screen.Width != w || _screen.Height != h)
                {
                    if (_screen != null)
                        _screen.Dispose();
                    _screen = new Texture2D(Main.instance.GraphicsDevice, w, h);
                }
                // Unset first, so SetData isn't called on a texture still set on the device.
                Main.instance.GraphicsDevice.Textures[0] = null;
                _screen.SetData(_pixels, 0, w * h);
            }
            catch (Exception err)
            {
                ClientLog.LogException(err);
            }
        }

        /// <summary>Passes the keys and gamepad buttons held right now to the game, with the stick and fast-forward.</summary>
        private static void ReadInput(PspRemote m, bool hasKeys)
        {
            // Bits: Cross 0, Square 1, Select 2, Start 3, Up 4, Down 5, Left 6, Right 7, Circle 8,
            // Triangle 9, L 10, R 11. For example, Cross with Up is 17.
            int buttons = 0;
            void Map(bool down, int bit) { if (down) buttons |= 1 << bit; }
            float stickX = 0f, stickY = 0f;
            bool fast = false;
            // Without keys everything stays zero and is still sent, so buttons held before don't
            // stay pressed.
            if (hasKeys)
            {
                var ks = Main.keyState;
                Map(PspConfig.Down(ks, PspButton.Up), 4);
                Map(PspConfig.Down(ks, PspButton.Down), 5);
                Map(PspConfig.Down(ks, PspButton.Left), 6);
                Map(PspConfig.Down(ks, PspButton.Right), 7);
                Map(PspConfig.Down(ks, PspButton.Cross), 0);
                Map(PspConfig.Down(ks, PspButton.Circle), 8);
                Map(PspConfig.Down(ks, PspButton.Square), 1);
                Map(PspConfig.Down(ks, PspButton.Triangle), 9);
                Map(PspConfig.Down(ks, PspButton.L), 10);
                Map(PspConfig.Down(ks, PspButton.R), 11);
                Map(PspConfig.Down(ks, PspButton.Start), 3);
                Map(PspConfig.Down(ks, PspButton.Select), 2);
                fast = PspConfig.Down(ks, PspButton.Fast);
                // Opposite keys held together cancel out to 0.
                stickX = (PspConfig.Down(ks, PspButton.StickRight) ? 1f : 0f)
                         - (PspConfig.Down(ks, PspButton.StickLeft) ? 1f : 0f);
                stickY = (PspConfig.Down(ks, PspButton.StickDown) ? 1f : 0f)
                         - (PspConfig.Down(ks, PspButton.StickUp) ? 1f : 0f);
                // A gamepad on top of the keys, when one's plugged in.
                try
                {
                    var pad = GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One);
                    if (pad.IsConnected)
                    {
                        Map(pad.DPad.Up == ButtonState.Pressed, 4);
                        Map(pad.DPad.Down == ButtonState.Pressed, 5);
                        Map(pad.DPad.Left == ButtonState.Pressed, 6);
                        Map(pad.DPad.Right == ButtonState.Pressed, 7);
                        Map(pad.Buttons.A == ButtonState.Pressed, 0);
                        Map(pad.Buttons.B == ButtonState.Pressed, 8);
                        Map(pad.Buttons.X == ButtonState.Pressed, 1);
                        Map(pad.Buttons.Y == ButtonState.Pressed, 9);
                        Map(pad.Buttons.LeftShoulder == ButtonState.Pressed, 10);
                        Map(pad.Buttons.RightShoulder == ButtonState.Pressed, 11);
                        Map(pad.Buttons.Start == ButtonState.Pressed, 3);
                        Map(pad.Buttons.Back == ButtonState.Pressed, 2);
                        fast |= pad.Triggers.Right > 0.5f;
                        // A moved stick replaces the keyboard's stick values instead of adding to
                        // them.
                        if (pad.ThumbSticks.Left != Vector2.Zero)
                        {
                            stickX = pad.ThumbSticks.Left.X;
                            stickY = -pad.ThumbSticks.Left.Y; // XNA's stick is positive upwards — the game's is positive downwards
                        }
                    }
                }
                catch { /* No gamepad to ask. */ }
            }
            stickX = Math.Max(-1f, Math.Min(1f, stickX));
            stickY = Math.Max(-1f, Math.Min(1f, stickY));
            // Scaled to ±32767, e.g. a stick at 0.5 sends 16383.
            m.Input(buttons, (int)(stickX * 32767f), (int)(stickY * 32767f));
            // Fast-forward asks for three times speed.
            m.Speed = fast ? 3 : 1;
            Held = buttons;
            Stick = new Vector2(stickX, stickY);
        }

        /// <summary>Works out how fast the game's actually running against the machine's own frame rate,
        /// once a second, and counts the seconds in a row below 90 percent.</summary>
        private static void MeasureSpeed(PspRemote m)
        {
            double now = SpeedClock.Elapsed.TotalSeconds;
            // Paused, fast-forwarded or still booting — nothing to be measured against
            // (restarting from the same baseline afterwards).
            if (m.Paused || m.Speed != 1 || _speedFrames < 0 || Booting)
            {
                _speedFrames = m.FrameCount;
                _speedAt = now;
                return;
            }
            // At most one reading per second; SlowSeconds counts these readings.
            if (now - _speedAt < 1.0)
                return;
            long frames = m.FrameCount - _speedFrames;
            // For example, 54 frames in 1.2 seconds at 60 fps gives 75 percent, which adds one
            // slow second. A reading of 90 or more sets the count back to 0.
            SpeedPercent = (int)Math.Round(100.0 * frames / ((now - _speedAt) * m.Fps));
            SlowSeconds = SpeedPercent < 90 ? SlowSeconds + 1 : 0;
            _speedFrames = m.FrameCount;
            _speedAt = now;
        }
    }
}
