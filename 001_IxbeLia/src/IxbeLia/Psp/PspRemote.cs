using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using IxbeLia.Core;
using IxbeLia.Gba;

namespace IxbeLia.Psp {
    /// <summary>
    /// The emulator in a process of its own: a copy of this program started with a switch that makes
    /// it host the emulator, and reached through a PspLink.
    /// </summary>
    internal sealed class PspRemote {
        private readonly PspLink _link;
        private readonly Process _process;

        private Action<bool> _pendingDone;
        private int _pendingSerial;
        private int _serial;

        private volatile bool _closing;
        private GbaAudio _audio;
        private Thread _sound;
        private volatile int _volume;

        /// <summary>When the emulator did not start, or stopped by itself.</summary>
        public string Error { get; private set; }

        /// <summary>
        /// Also false once Stop has begun or the helper process has exited, whatever State last
        /// said.
        /// </summary>
        public bool Running => !_closing && (_link.State == PspLink.Starting || _link.State == PspLink.Running) && !_process.HasExited;

        /// <summary>True once the game itself has loaded.</summary>
        public bool Loaded => _link.State == PspLink.Running;
        public int FrameSerial => _link.FrameSerial;
        public long FrameCount => _link.FrameCount;
        /// <summary>
        /// Never below 1, so the divisions by Fps in the sound thread cannot be by zero. 59940
        /// thousandths give 59.94.
        /// </summary>
        public double Fps => Math.Max(1, _link.FpsMilli / 1000.0);
        public bool OnGraphicsCard => _link.OnGraphicsCard;

        public bool Paused { get => _link.Paused; set => _link.Paused = value; }
        public int Speed { get => _link.Speed; set => _link.Speed = value; }

        private readonly System.Collections.Generic.Queue<(int kind, string path, Action<bool> done)> _waiting
            = new System.Collections.Generic.Queue<(int kind, string path, Action<bool> done)>();

        private PspRemote(PspLink link, Process process) { _link = link; _process = process; }

        // ------------------------------------------------------------------- Starting and the rest.

        public static PspRemote Start(string game, string statePath, string logPath, int resolution, string language, int volume) {
            int mine = Process.GetCurrentProcess().Id;
            // The process id and tick count keep the name apart from other copies of the program
            // and from earlier starts.
            string name = "IxbeLiaPsp-" + mine + "-" + Environment.TickCount;
            var link = PspLink.Create(name);
            // Config and Resolution are written before the helper process is started.
            link.Config = new[] { PspEmulator.CorePath, PspEmulator.SystemFolder, PspGame.SaveFolder,
                game, statePath ?? "", logPath, language };
            link.Resolution = resolution;
            link.Speed = 1;
            link.QueuedMs = -1000;

            // The helper is this same executable, given the link's name and this process's id.
            string program = Process.GetCurrentProcess().MainModule.FileName;
            string arguments = "--ixbelia-psp-host " + name + " " + mine;
            // Run by the system's own Mono, the process is the runtime: it is handed this program first.
            if (HostOS.IsMono && Path.GetFileName(program).StartsWith("mono", StringComparison.OrdinalIgnoreCase))
                arguments = "\"" + new Uri(typeof(PspRemote).Assembly.CodeBase).LocalPath + "\" " + arguments;
            var process = new Process {
                StartInfo = new ProcessStartInfo(program, arguments) {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Environment.CurrentDirectory
                }
            };
            process.Start();
            return new PspRemote(link, process) { _volume = volume };
        }

        // ------------------------------------------------------------------ From this program.

        /// <summary>The buttons and the analogue stick, set together.</summary>
        public void Input(int buttons, int analogX, int analogY) {
            _link.Buttons = buttons;
            _link.AnalogX = analogX;
            _link.AnalogY = analogY;
        }

        /// <summary>The machine's latest picture, if there is one newer than the serial handed in.</summary>
        public bool TakeFrame(ref uint[] into, ref int serial, out int width, out int height) =>
            _link.TakeFrame(ref into, ref serial, out width, out height);

        public void SetResolution(int times) => _link.Resolution = times;

        public void SetVolume(int volume) {
            _volume = volume;
            if (_audio != null) _audio.Volume = volume / 100f;
        }

        /// <summary>Queued and sent one at a time; the one asking is told afterwards whether it
        /// worked.</summary>
        public void SaveTo(string path, Action<bool> done) => _waiting.Enqueue((PspLink.CommandSave, path, done));
        public void LoadFrom(string path, Action<bool> done) => _waiting.Enqueue((PspLink.CommandLoad, path, done));
        public void Reset() => _waiting.Enqueue((PspLink.CommandReset, "", null));

        /// <summary>
        /// The path and kind go in before the serial, because a new serial is what the emulator
        /// looks for. Serials begin at 1, so a pending serial of 0 means nothing is outstanding.
        /// </summary>
        private void Send(int kind, string path) {
            _link.CommandPath = path;
            _link.CommandKind = kind;
            _link.CommandSerial = ++_serial;
            _pendingSerial = _serial;
        }

        /// <summary>Starts the sound once the game has loaded, hands back the answer to the command
        /// being waited on, and sends the next one.</summary>
        public void Update() {
            // The sound starts at most once: _sound is set even when the audio output fails.
            if (_sound == null && Loaded) StartSound();
            if (_pendingSerial != 0) {
                // Until the emulator echoes the serial, nothing else is sent and the queue waits.
                if (_link.DoneSerial != _pendingSerial) return;
                _pendingSerial = 0;
                var done = _pendingDone;
                _pendingDone = null;
                // The answer is handed on before the next command goes out, on the thread that
                // calls Update.
                done?.Invoke(_link.DoneOk);
            }
            // At most one command is sent per call.
            if (_waiting.Count > 0) {
                var c = _waiting.Dequeue();
                _pendingDone = c.done;
                Send(c.kind, c.path);
            }
        }

        private void StartSound() {
            try {
                // A rate below 8000, including an unreported 0, is raised to 8000.
                _audio = new GbaAudio(Math.Max(8000, _link.SampleRate), Fps) { Volume = _volume / 100f };
            } catch (Exception ex) {
                ClientLog.LogException(ex);
                _audio = null;
            }
            // The thread starts even without an output, so that the ring keeps being drained.
            _sound = new Thread(PlaySound) { IsBackground = true, Name = "IxbeLia PSP sound",
                Priority = ThreadPriority.AboveNormal };
            _sound.Start();
        }

        private void PlaySound() {
            // One frame's worth of sound per take, at least 256: 44100 / 60 gives 735 frames, 1470
            // shorts.
            int need = Math.Max(256, (int)(_link.SampleRate / Fps));
            var chunk = new short[need * 2];
            while (!_closing) {
                var audio = _audio;
                // With no output the sound is still taken and thrown away, so the ring keeps
                // moving.
                if (audio == null) { _link.TakeAudio(chunk, need); Thread.Sleep(10); continue; }
                // How much is still queued to play, told to the emulator before taking more.
                _link.QueuedMs = (int)(audio.Queued * 1000);
                int got = _link.TakeAudio(chunk, need);
                if (got > 0) audio.Submit(chunk, got);
                else Thread.Sleep(2);
            }
        }

        /// <summary>What it said before dying, or a sentence for when it died without saying anything.</summary>
        public string Why() {
            string why = _link.Error;
            return why.Length > 0 ? why : "The emulator closed unexpectedly. What it said is in IxbeLia/PSP/emulator-log.txt.";
        }

        public void Stop(string statePath) {
            // Set first so the sound thread leaves its loop. It gets up to three seconds before
            // the audio it uses is disposed.
            _closing = true;
            _sound?.Join(3000);
            _audio?.Dispose();
            _audio = null;
            try {
                if (!_process.HasExited) {
                    // Whatever is being asked for is waited out first: the machine cannot be asked
                    // two things at once, and a save still in flight is the one worth letting finish.
                    for (int i = 0; i < 500 && _pendingSerial != 0 && _link.DoneSerial != _pendingSerial
                                           && !_process.HasExited; i++) Thread.Sleep(10);
                    // After at most 500 waits of 10 ms, five seconds, the stop is sent anyway.
                    _link.Paused = false;
                    // Stop is sent like any other command, carrying statePath. The helper then has
                    // 15 seconds to exit before it is killed.
                    Send(PspLink.CommandStop, statePath ?? "");
                    if (!_process.WaitForExit(15000)) _process.Kill();
                }
            } catch (Exception ex) {
                ClientLog.LogException(ex);
            }
            // The link goes last, after the process has exited or been killed; on systems other
            // than Windows that also deletes its file.
            _process.Dispose();
            _link.Dispose();
        }

    }
}
