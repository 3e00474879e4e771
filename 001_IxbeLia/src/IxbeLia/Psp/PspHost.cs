/*
 * Runs the PSP emulator as a child process that talks to its parent through a shared PspLink. Run
 * opens the link, loads the core and the game, writes the sample rate, frame rate and renderer to
 * the link, marks it Running, then hands control to Serve. Serve loops until a stop command, a
 * failed game or the parent's exit. On each pass it copies the inputs, pause, speed and resolution
 * from the link to the machine, carries out any new command and pushes out new frames. Saves and
 * loads run through machine callbacks, each waited on for up to ten seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IxbeLia.Gba;

namespace IxbeLia.Psp
{
    /// <summary>
    /// The emulator's own process (this program started with --ixbelia-psp-host &lt;link&gt; &lt;parent
    /// id&gt;): it runs the PSP core on a <see cref="GbaMachine"/>, takes the buttons and commands
    /// from the shared <see cref="PspLink"/> and gives back the pictures and the sound. It ends when
    /// told to stop, when the game fails, or when the program that started it is gone.
    /// </summary>
    public static class PspHost
    {
        public static void Run(string[] args)
        {
            PspLink link;
            // If the link can't be opened, the process ends with nothing reported.
            try { link = PspLink.Open(args[1]); }
            catch (Exception) { return; }
            // An unreadable parent id becomes -1, and Gone then never reports the parent as gone.
            int parent = int.TryParse(args[2], out int id) ? id : -1;
            // One line per entry: the core, its system folder, the save folder, the game, the
            // state to start from, the log and the language.
            string[] config = link.Config;
            StreamWriter log = null;
            // If the log file can't be opened, log stays null and Say writes nothing.
            try { log = new StreamWriter(config[5], false) { AutoFlush = true }; } catch (Exception) { }
            // Lines are written under the link's lock, so those from the core's log callback and
            // from this code don't interleave.
            void Say(string line) { lock (link) log?.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line); }
            GbaMachine machine = null;
            try
            {
                // A context of its own on the graphics card, where there is one; the core draws in
                // software otherwise.
                bool card = LibretroGl.Prepare();
                if (!card) Say("No OpenGL here (" + (LibretroGl.Problem ?? "no context") + "): drawing in software.");
                // Clamped to 1..3: 5 becomes 3 and 0 becomes 1.
                int resolution = Math.Max(1, Math.Min(3, link.Resolution));
                Libretro core = GbaMachine.LoadCore(config[0], config[1], config[2], PspEmulator.Options(card, resolution, config[6]), l =>
                {
                    l.UsesGraphicsCard = card;
                    l.Utf8Paths = true;
                    l.AnswerDefaults = true;
                    // Level 3 or higher is marked as an error and level 2 as a warning; lower
                    // levels are written bare.
                    l.Log = (level, text) => Say((level >= 3 ? "error: " : level == 2 ? "warning: " : "") + text);
                });
                Say(core.Name + " " + core.Version + (card ? " on " + LibretroGl.Renderer : "") + ", " + config[3]);
                // An empty or missing state path starts the game fresh.
                byte[] state = config[4].Length > 0 && File.Exists(config[4]) ? File.ReadAllBytes(config[4]) : null;
                // A core that needs the full path gets only config[3], not the game's bytes.
                byte[] game = core.NeedFullPath ? null : File.ReadAllBytes(config[3]);
                machine = GbaMachine.Start(core, game, config[3], null, state, null);
                machine.AudioOut = (samples, frames) => link.PutAudio(samples, frames);
                // Negative means the other side hasn't said yet.
                machine.AudioQueued = () => { int queued = link.QueuedMs; return queued < 0 ? -1 : queued / 1000.0; };
                // Polls every 250 ms so a parent that exits during loading ends the host; the
                // finally block still runs and marks the link Stopped.
                while (!machine.WaitLoaded(250))
                    if (Gone(parent)) return;
                if (!machine.Running) throw new InvalidOperationException(machine.Error ?? "The game didn't load.");
                link.SampleRate = (int)Math.Round(machine.SampleRate);
                // Sent in thousandths, so 59.94 fps is written as 59940.
                link.FpsMilli = (int)Math.Round(machine.Fps * 1000);
                link.OnGraphicsCard = core.OnGraphicsCard;
                // Running is set only after the rates and renderer above are written.
                link.State = PspLink.Running;
                Serve(link, machine, core, resolution, parent);
            }
            catch (Exception e)
            {
                link.Error = e.Message;
                link.State = PspLink.Failed;
                Say("failed: " + e);
            }
            finally
            {
                machine?.Dispose();
                // A Failed state is kept; any other ending, early returns included, becomes
                // Stopped.
                if (link.State != PspLink.Failed) link.State = PspLink.Stopped;
                Say("stopped");
                link.Dispose();
                log?.Dispose();
            }
        }

        /// <summary>Until a stop: the buttons in, the commands carried out, each new picture out.</summary>
        private static void Serve(PspLink link, GbaMachine machine, Libretro core, int resolution, int parent)
        {
            // Starts from the current serial, so a command already on the link before serving is
            // not run again.
            int handled = link.CommandSerial, frameSerial = -1;
            uint[] pixels = null;
            var sinceCheck = Stopwatch.StartNew();
            while (true)
            {
                // Checks the parent about every half second instead of on each pass.
                if (sinceCheck.ElapsedMilliseconds > 500)
                {
                    if (Gone(parent)) return;
                    sinceCheck.Restart();
                }
                machine.Buttons = link.Buttons;
                machine.AnalogX = link.AnalogX;
                machine.AnalogY = link.AnalogY;
                machine.Paused = link.Paused;
                // The speed is at least 1.
                machine.Speed = Math.Max(1, link.Speed);
                int wanted = link.Resolution;
                // Requests outside 1..3, or equal to the current resolution, leave the core's
                // option untouched.
                if (wanted != resolution && wanted >= 1 && wanted <= 3)
                {
                    resolution = wanted;
                    core.SetOption("ppsspp_internal_resolution", PspEmulator.ResolutionText(wanted));
                }
                int serial = link.CommandSerial;
                // A command counts as new whenever the serial differs, not only when it grows.
                if (serial != handled)
                {
                    handled = serial;
                    int kind = link.CommandKind;
                    string path = link.CommandPath;
                    // A stop with an empty path ends without saving; a stop with a path saves
                    // first, and DoneOk reports that save.
                    bool ok = kind == PspLink.CommandStop ? path.Length == 0 || Save(machine, path) : Carry(machine, kind, path);
                    link.DoneOk = ok;
                    // DoneOk is written before DoneSerial, so the result is already in place when
                    // the serial changes.
                    link.DoneSerial = serial;
                    if (kind == PspLink.CommandStop) return;
                }
                // Sends a frame only when CopyFrame reports one newer than frameSerial; the pixels
                // buffer is reused between passes.
                if (machine.CopyFrame(ref pixels, ref frameSerial, out int w, out int h))
                    link.PutFrame(pixels, w, h);
                link.FrameCount = (int)machine.FrameCount;
                LibretroGl.Pump();
                // A core that stops running ends the loop with an exception, which Run turns into
                // Failed.
                if (!machine.Running) throw new InvalidOperationException(machine.Error ?? "The game stopped.");
                // Pauses about 4 ms between passes.
                Thread.Sleep(4);
            }
        }

        private static bool Carry(GbaMachine machine, int kind, string path)
        {
            switch (kind)
            {
                case PspLink.CommandSave:
                    return Save(machine, path);
                case PspLink.CommandLoad:
                    // A missing state file fails without touching the machine.
                    if (!File.Exists(path)) return false;
                    byte[] state = File.ReadAllBytes(path);
                    bool loaded = false;
                    var done = new ManualResetEventSlim();
                    machine.LoadState(state, ok => { loaded = ok; done.Set(); });
                    // False on a 10-second timeout or when the core reports the load failed.
                    return done.Wait(10000) && loaded;
                case PspLink.CommandReset:
                    machine.Reset();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The state into the file, and the picture on the screen beside it.</summary>
        private static bool Save(GbaMachine machine, string path)
        {
            bool saved = false;
            var done = new ManualResetEventSlim();
            machine.Snapshot((state, sram, frame, width) =>
            {
                try
                {
                    // A snapshot without state leaves saved false.
                    if (state != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        // The state is written to a .tmp file first and then moved over the old
                        // one, so a write that breaks off never leaves a partial file at path.
                        File.WriteAllBytes(path + ".tmp", state);
                        if (File.Exists(path)) File.Delete(path);
                        File.Move(path + ".tmp", path);
                        // The screenshot is written next to the state, as path plus ".png".
                        GbaSaves.SavePng(path + ".png", frame, width);
                        saved = true;
                    }
                }
                catch (Exception) { }
                // Set even after an exception, so the waiter never sits out the full timeout
                // because of a failed write.
                done.Set();
            });
            // False on a 10-second timeout or when nothing was written.
            return done.Wait(10000) && saved;
        }

        private static bool Gone(int parent)
        {
            // -1 means no parent is known, so it is never treated as gone.
            if (parent < 0) return false;
            try
            {
                // GetProcessById throws ArgumentException when no process has that id, and that
                // case counts as gone.
                using (Process p = Process.GetProcessById(parent)) return p.HasExited;
            }
            catch (ArgumentException) { return true; }
        }
    }
}
