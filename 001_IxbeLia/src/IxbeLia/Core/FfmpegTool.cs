using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ionic.Zip;

namespace IxbeLia.Core
{
    /// <summary>
    /// ffmpeg, for the media the client cannot decode itself. A system copy is used
    /// when there is one; otherwise a private copy is downloaded on first use.
    /// </summary>
    public static class FfmpegTool
    {
        private static readonly object Gate = new object();
        private static string _path;
        private static bool _searched;
        private static Task _installing;

        /// <summary>The last download error, for the chat.</summary>
        public static string Error { get; private set; }

        /// <summary>Where the client keeps its own copy.</summary>
        public static string Folder => System.IO.Path.Combine(ClientSettings.IxbeLiaFolder, "Tools", HostOS.Tag);

        /// <summary>
        /// Download sources for the platform and architecture, tried in order.
        /// </summary>
        private static string[] Downloads
        {
            get
            {
                if (HostOS.Kind == HostKind.Mac)
                    return LibretroCores.IsArm64
                        ? new[]
                        {
                            "https://ffmpeg.martin-riedl.de/redirect/latest/macos/arm64/release/ffmpeg.zip",
                            "https://ffmpeg.martin-riedl.de/redirect/latest/macos/arm64/snapshot/ffmpeg.zip",
                            "https://ffmpeg.martin-riedl.de/redirect/latest/macos/amd64/release/ffmpeg.zip",
                            "https://ffmpeg.martin-riedl.de/redirect/latest/macos/amd64/snapshot/ffmpeg.zip"
                        }
                        : new[]
                        {
                            "https://ffmpeg.martin-riedl.de/redirect/latest/macos/amd64/release/ffmpeg.zip",
                            "https://ffmpeg.martin-riedl.de/redirect/latest/macos/amd64/snapshot/ffmpeg.zip"
                        };

                return LibretroCores.IsArm64
                    ? new[]
                    {
                        "https://ffmpeg.martin-riedl.de/redirect/latest/linux/arm64/release/ffmpeg.zip",
                        "https://johnvansickle.com/ffmpeg/releases/ffmpeg-release-arm64-static.tar.xz",
                        "https://github.com/BtbN/FFmpeg-Builds/releases/download/latest/ffmpeg-master-latest-linuxarm64-gpl.tar.xz"
                    }
                    : new[]
                    {
                        "https://ffmpeg.martin-riedl.de/redirect/latest/linux/amd64/release/ffmpeg.zip",
                        "https://ffmpeg.martin-riedl.de/redirect/latest/linux/amd64/snapshot/ffmpeg.zip",
                        "https://johnvansickle.com/ffmpeg/releases/ffmpeg-release-amd64-static.tar.xz",
                        "https://github.com/BtbN/FFmpeg-Builds/releases/download/latest/ffmpeg-master-latest-linux64-gpl.tar.xz"
                    };
            }
        }

        /// <summary>Full path of a working ffmpeg, or null if there is none yet.</summary>
        public static string Path
        {
            get
            {
                lock (Gate)
                {
                    if (_path != null && File.Exists(_path))
                        return _path;
                    if (!_searched || _path == null)
                    {
                        _searched = true;
                        _path = Find();
                    }
                    return _path;
                }
            }
        }

        public static bool Ready => Path != null;

        private static string Find()
        {
            var local = System.IO.Path.Combine(Folder, "ffmpeg");
            if (File.Exists(local))
                return local;

            // Games are launched from Finder and Steam, which give a process nothing
            // like a login shell's PATH: brew's own prefixes have to be searched too.
            var candidates = new List<string>();
            var onPath = Environment.GetEnvironmentVariable("PATH") ?? "";
            foreach (var directory in onPath.Split(System.IO.Path.PathSeparator))
            {
                if (directory.Length > 0)
                    candidates.Add(directory);
            }
            candidates.AddRange(new[] { "/usr/bin", "/usr/local/bin", "/opt/homebrew/bin", "/opt/local/bin", "/snap/bin" });

            foreach (var directory in candidates)
            {
                try
                {
                    var path = System.IO.Path.Combine(directory, "ffmpeg");
                    if (File.Exists(path))
                        return path;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Downloads a private ffmpeg if the system has none. The first attempt kicks
        /// the download off; 'then' runs once it is ready, or stays silent if there
        /// never will be, so the chat only ever says "downloading" the one time.
        /// </summary>
        public static void Ensure(Action<string> say, Action then)
        {
            if (Ready)
            {
                then?.Invoke();
                return;
            }

            lock (Gate)
            {
                if (_installing == null)
                {
                    say?.Invoke("Downloading ffmpeg (first time only)...");
                    _installing = Task.Run(() => Install(say));
                }
            }

            // Waiting on the task fires 'then' whether this attempt or another one
            // started the download.
            var waiting = _installing;
            Task.Run(() =>
            {
                waiting.Wait();
                if (Ready)
                    then?.Invoke();
            });
        }

        /// <summary>Blocks until ffmpeg is there or the download has failed for good.</summary>
        public static bool EnsureNow(Action<string> say)
        {
            if (Ready)
                return true;

            Task waiting;
            lock (Gate)
            {
                if (_installing == null || _installing.IsCompleted)
                {
                    say?.Invoke("Downloading ffmpeg (first time only)...");
                    _installing = Task.Run(() => Install(say));
                }
                waiting = _installing;
            }
            waiting.Wait();
            return Ready;
        }

        private static void Install(Action<string> say)
        {
            Directory.CreateDirectory(Folder);
            foreach (var url in Downloads)
            {
                var archive = System.IO.Path.Combine(Folder, url.EndsWith(".tar.xz", StringComparison.OrdinalIgnoreCase)
                    ? "ffmpeg.tar.xz" : "ffmpeg.zip");
                try
                {
                    using (var client = new WebClient())
                    {
                        // Some servers refuse a request without a user agent.
                        client.Headers[HttpRequestHeader.UserAgent] = "IxbeLia";
                        client.DownloadFile(url, archive);
                    }

                    var target = System.IO.Path.Combine(Folder, "ffmpeg");
                    if (archive.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var zip = ZipFile.Read(archive))
                        {
                            foreach (var entry in zip)
                            {
                                if (!entry.IsDirectory && System.IO.Path.GetFileName(entry.FileName) == "ffmpeg")
                                {
                                    using (var file = File.Create(target))
                                        entry.Extract(file);
                                }
                            }
                        }
                    }
                    else
                    {
                        // DotNetZip cannot read .tar.xz, so the system's tar unpacks it.
                        var unpack = System.IO.Path.Combine(Folder, "unpack");
                        Directory.CreateDirectory(unpack);
                        Run("tar", "-xJf \"" + archive + "\" -C \"" + unpack + "\"", 300000);
                        foreach (var found in Directory.GetFiles(unpack, "ffmpeg", SearchOption.AllDirectories))
                        {
                            File.Copy(found, target, true);
                            break;
                        }
                        try { Directory.Delete(unpack, true); } catch { }
                    }
                    File.Delete(archive);

                    if (File.Exists(target))
                    {
                        MakeExecutable(target);
                        lock (Gate)
                            _path = target;
                        if (Run(target, "-version", 20000).IndexOf("ffmpeg", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            say?.Invoke("ffmpeg installed.");
                            return;
                        }
                        File.Delete(target);
                        lock (Gate)
                            _path = null;
                    }
                }
                catch (Exception e)
                {
                    Error = e.Message;
                    ClientLog.LogException(e);
                    try { File.Delete(archive); } catch { }
                }
            }

            say?.Invoke("Could not download ffmpeg: " + (Error ?? "no download worked") +
                ". Install ffmpeg with your package manager.");
        }

        public static void MakeExecutable(string path)
        {
            if (HostOS.IsWindows)
                return;
            Run("chmod", "+x \"" + path + "\"", 10000);
            // A downloaded binary is quarantined on macOS and would not run.
            if (HostOS.IsMac)
                Run("xattr", "-d com.apple.quarantine \"" + path + "\"", 10000);
        }

        /// <summary>Runs a command and returns its output, for the small ffmpeg tasks.</summary>
        public static string Run(string program, string arguments, int timeout)
        {
            try
            {
                var start = new ProcessStartInfo(program, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(start))
                {
                    // Read both before waiting, so a full pipe cannot deadlock the wait.
                    var error = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEndAsync();
                    if (!process.WaitForExit(timeout))
                    {
                        try { process.Kill(); } catch { }
                    }
                    Task.WaitAll(new Task[] { output, error }, timeout);
                    return (output.Status == TaskStatus.RanToCompletion ? output.Result : "") +
                        (error.Status == TaskStatus.RanToCompletion ? error.Result : "");
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                return "";
            }
        }

        /// <summary>
        /// Quotes one argument for ffmpeg, so a path with a space or a quote in it
        /// stays one argument.
        /// </summary>
        public static string Quote(string argument)
        {
            return "\"" + (argument ?? "")
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Starts ffmpeg decoding 'input' to 'output', which goes to standard output.
        /// 'extraInput' holds further options placed before the input.
        /// </summary>
        public static Process Decode(string input, TimeSpan start, string output, string extraInput = null)
        {
            var exe = Path;
            if (exe == null)
                throw new InvalidOperationException("ffmpeg is not installed");

            // ffmpeg must never wait for input from a console.
            var args = new StringBuilder("-nostdin -hide_banner -loglevel error");
            if (input.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                args.Append(" -reconnect 1 -reconnect_streamed 1 -reconnect_delay_max 5");
            if (start > TimeSpan.Zero)
                args.Append(" -ss ").Append(start.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(extraInput))
                args.Append(' ').Append(extraInput);
            args.Append(" -i ").Append(Quote(input)).Append(' ').Append(output).Append(" -");

            var process = Process.Start(new ProcessStartInfo(exe, args.ToString())
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = false,
                CreateNoWindow = true
            });
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        public static void Kill(Process process)
        {
            if (process == null)
                return;
            try
            {
                if (!process.HasExited)
                    process.Kill();
            }
            catch { }
            try { process.Dispose(); }
            catch { }
        }

        public sealed class Info
        {
            public TimeSpan Duration;
            public int Width;
            public int Height;
            public bool HasVideo;
            public bool HasAudio;
            public int Channels;
            public int SampleRate;
            public int Rotation;
        }

        /// <summary>
        /// Reads what ffmpeg can say about a file: how long it is, how big, whether
        /// it has audio, and its rotation.
        /// </summary>
        public static Info Probe(string input)
        {
            var info = new Info();
            var exe = Path;
            if (exe == null)
                return info;

            // -i alone prints the stream map and exits non zero; that output is what
            // is parsed.
            var output = Run(exe, "-hide_banner -nostdin -i " + Quote(input), 30000);

            var duration = Regex.Match(output, @"Duration:\s*(\d+):(\d+):(\d+(?:\.\d+)?)");
            if (duration.Success)
                info.Duration = TimeSpan.FromSeconds(
                    int.Parse(duration.Groups[1].Value) * 3600 +
                    int.Parse(duration.Groups[2].Value) * 60 +
                    double.Parse(duration.Groups[3].Value, CultureInfo.InvariantCulture));

            var video = Regex.Match(output, @"Stream #[^\n]*Video:[^\n]*?\b(\d{2,5})x(\d{2,5})\b");
            if (video.Success)
            {
                info.HasVideo = true;
                info.Width = int.Parse(video.Groups[1].Value);
                info.Height = int.Parse(video.Groups[2].Value);
            }

            // ffmpeg reports a rotation in the display matrix, not as coded
            // dimensions: the drawn surface is the coded size swapped.
            var rotation = Regex.Match(output, @"rotation of (-?\d+(?:\.\d+)?) degrees");
            if (rotation.Success)
            {
                info.Rotation = ((int)Math.Round(double.Parse(
                    rotation.Groups[1].Value, CultureInfo.InvariantCulture)) % 360 + 360) % 360;
                if (info.Rotation == 90 || info.Rotation == 270)
                {
                    var swap = info.Width;
                    info.Width = info.Height;
                    info.Height = swap;
                }
            }

            var audio = Regex.Match(output, @"Stream #[^\n]*Audio:[^\n]*?(\d{4,6}) Hz,\s*([^,\n]+)");
            if (audio.Success)
            {
                info.HasAudio = true;
                info.SampleRate = int.Parse(audio.Groups[1].Value);
                var layout = audio.Groups[2].Value.Trim();
                info.Channels = layout.StartsWith("mono") ? 1 : 2;
            }
            return info;
        }
    }
}
