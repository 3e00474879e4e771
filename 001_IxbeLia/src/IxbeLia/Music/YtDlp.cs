/*
 * Manages yt-dlp and its helpers on background tasks and reports progress through MusicPlayer.Say
 * and SayError. EnsureYtDlp downloads the executable once and then runs a continuation, with
 * MusicPlayer.Installing making concurrent callers wait rather than start a second download.
 * InstallDeno and the cookie settings add flags that RunYtDlp later passes to every call that uses
 * the common arguments. RunYtDlp blocks until the process ends, times out or is cancelled, and
 * uses KillTree and Quote to stop the process tree and build a quoted command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxbeLia.Core;
using Ionic.Zip;
using Terraria;
using Terraria.Utilities.FileBrowser;

namespace IxbeLia.Music
{
    public static class YtDlp
    {
    internal static void EnsureYtDlp(Action then)
        {
            // With yt-dlp present, the continuation runs at once on the caller's thread. In every
            // other path it runs on a background thread, and only if the file exists afterwards.
            if (File.Exists(MusicPlayer.YtDlpPath))
            {
                then?.Invoke();
                return;
            }
            if (MusicPlayer.Installing)
            {
                MusicPlayer.Say("yt-dlp is still downloading, the song will start when it finishes.");
                if (then != null)
                    Task.Run(() =>
                    {
                        while (MusicPlayer.Installing)
                            Thread.Sleep(250);
                        if (File.Exists(MusicPlayer.YtDlpPath))
                            then();
                    });
                return;
            }
            // Set before Task.Run, so a call arriving while the task is still starting already
            // sees the install in progress.
            MusicPlayer.Installing = true;
            MusicPlayer.Say("Downloading yt-dlp (first time only, ~18 MB)...");
            Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(MusicPlayer.BinFolder);
                    // Downloads under a temporary name and moves it into place afterwards, so a
                    // broken download never stands at YtDlpPath.
                    string downloading = MusicPlayer.YtDlpPath + ".download";
                    Download(MusicPlayer.YtDlpUrl, downloading);
                    // The old file is deleted first because File.Move fails when the destination
                    // exists.
                    if (File.Exists(MusicPlayer.YtDlpPath))
                        File.Delete(MusicPlayer.YtDlpPath);
                    File.Move(downloading, MusicPlayer.YtDlpPath);
                    FfmpegTool.MakeExecutable(MusicPlayer.YtDlpPath);
                    MusicPlayer.Say("yt-dlp installed.");
                }
                catch (Exception ex)
                {
                    MusicPlayer.SayError("Could not download yt-dlp: " + ex.Message);
                    ClientLog.LogException(ex);
                }
                finally
                {
                    // Cleared in finally so that waiting callers stop polling even when the
                    // download failed.
                    MusicPlayer.Installing = false;
                }
                if (File.Exists(MusicPlayer.YtDlpPath))
                    then?.Invoke();
            });
        }

        private static void Download(string url, string path)
        {
            // ORs TLS 1.2 into the process-wide setting without removing protocols already
            // enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.UserAgent] = "IxbeLia";
                web.DownloadFile(url, path);
            }
        }

        internal static void UpdateYtDlp()
        {
            if (!File.Exists(MusicPlayer.YtDlpPath))
            {
                EnsureYtDlp(null);
                return;
            }
            MusicPlayer.Say("Updating yt-dlp...");
            Task.Run(() =>
            {
                // "-U" is passed alone, without the common flags or extra arguments, and the
                // process gets up to three minutes.
                RunYtDlp(new List<string> { "-U" }, timeoutMs: 180_000, out string output, out string error, addCommon: false);
                // Reports the last non-empty line of stdout followed by stderr, so a non-empty
                // stderr line wins; with no output at all it says "done".
                string last = ((output + "\n" + error).Split('\n').Select(line => line.Trim()).LastOrDefault(line => line.Length > 0)) ?? "done";
                MusicPlayer.Say("yt-dlp: " + last);
            });
        }

        /// <summary>Downloads deno, the JavaScript runtime yt-dlp uses for some YouTube videos.</summary>
        internal static void InstallDeno()
        {
            if (File.Exists(MusicPlayer.DenoPath))
            {
                MusicPlayer.Say("deno is already installed (yt-dlp uses it for YouTube).");
                return;
            }
            MusicPlayer.Say("Downloading deno (JavaScript runtime some YouTube videos need, ~45 MB)...");
            Task.Run(() =>
            {
                string zip = Path.Combine(MusicPlayer.BinFolder, "deno.zip");
                try
                {
                    Directory.CreateDirectory(MusicPlayer.BinFolder);
                    Download(MusicPlayer.DenoUrl, zip);
                    using (ZipFile archive = ZipFile.Read(zip))
                    {
                        foreach (ZipEntry entry in archive)
                        {
                            // Matches entries by bare file name ignoring case, whatever folder
                            // they sit in inside the archive; if several match, the last one
                            // extracted is what stays.
                            if (!entry.IsDirectory && string.Equals(Path.GetFileName(entry.FileName), Path.GetFileName(MusicPlayer.DenoPath), StringComparison.OrdinalIgnoreCase))
                            {
                                using (FileStream stream = File.Create(MusicPlayer.DenoPath))
                                    entry.Extract(stream);
                            }
                        }
                    }
                    FfmpegTool.MakeExecutable(MusicPlayer.DenoPath);
                    MusicPlayer.Say(File.Exists(MusicPlayer.DenoPath) ? "deno installed." : "deno was not found in the download.");
                }
                catch (Exception ex)
                {
                    MusicPlayer.SayError("Could not install deno: " + ex.Message);
                }
                finally
                {
                    // The zip is removed whether or not extraction worked, and a failed delete is
                    // ignored.
                    try { File.Delete(zip); } catch { }
                }
            });
        }

        internal static void LoadCookies(string args)
        {
            string[] browsers = { "chrome", "firefox", "edge", "brave", "opera", "vivaldi", "chromium", "safari" };
            // The part before any ':' picks the browser, so "firefox:default" is accepted and
            // stored whole; choosing a browser clears any cookie file.
            if (args.Length > 0 && browsers.Contains(args.Split(':')[0].ToLowerInvariant()))
            {
                MusicPlayer.CookiesFromBrowser = args.Trim();
                MusicPlayer.CookiesFile = "";
                MusicPlayer.Save();
                MusicPlayer.Say("yt-dlp will read the cookies from " + MusicPlayer.CookiesFromBrowser + " (the browser may need to be closed).");
                return;
            }
            if (args.ToLowerInvariant() == "off" || args.ToLowerInvariant() == "clear")
            {
                MusicPlayer.CookiesFile = "";
                MusicPlayer.CookiesFromBrowser = "";
                MusicPlayer.Save();
                MusicPlayer.Say("Cookies removed.");
                return;
            }
            // Any other argument is taken as a path, with surrounding double quotes removed.
            if (args.Length > 0)
            {
                SetCookiesFile(args.Trim('"'));
                return;
            }
            // With no argument a file picker opens on a background task; cancelling it returns
            // null and changes nothing.
            Task.Run(() =>
            {
                string picked = FileBrowser.OpenFilePanel(
                    "Select cookies.txt (Netscape format)",
                    new[] { new ExtensionFilter("Cookies", "txt") });
                if (picked != null)
                    SetCookiesFile(picked);
            });
        }

        private static void SetCookiesFile(string path)
        {
            if (!File.Exists(path))
            {
                MusicPlayer.SayError("File not found: " + path);
                return;
            }
            try
            {
                Directory.CreateDirectory(MusicPlayer.MusicFolder);
                string copy = Path.Combine(MusicPlayer.MusicFolder, "cookies.txt");
                // Picking the file already in place must not try to copy it onto itself.
                if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(copy), StringComparison.OrdinalIgnoreCase))
                    File.Copy(path, copy, true);
                // The copy, not the picked file, is recorded. A cookie file and a browser are
                // never both set by these methods, and RunYtDlp prefers the file when it exists.
                MusicPlayer.CookiesFile = copy;
                MusicPlayer.CookiesFromBrowser = "";
                MusicPlayer.Save();
                MusicPlayer.Say("Cookies loaded (copied to Music/cookies.txt).");
            }
            catch (Exception ex)
            {
                MusicPlayer.SayError("Could not load the cookies: " + ex.Message);
            }
        }

        public static void OpenFolder()
        {
            // SongsFolder and any missing parent folders are created before MusicFolder is opened.
            Directory.CreateDirectory(MusicPlayer.SongsFolder);
            Utils.OpenFolder(MusicPlayer.MusicFolder);
        }

        // ------------------------------------------------------------------ launching yt-dlp
        /// <summary>
        /// Runs yt-dlp synchronously and returns its stdout/stderr.
        /// The caller must already be on a background thread.
        /// </summary>
        internal static int RunYtDlp(List<string> arguments, int timeoutMs, out string output, out string error, bool addCommon = true, Func<bool> stop = null)
        {
            var full = new List<string>();
            if (addCommon)
            {
                // These flags keep output line-oriented and in UTF-8 and make yt-dlp ignore any
                // config file of its own.
                full.AddRange(new[] { "--no-warnings", "--no-progress", "--encoding", "utf-8", "--ignore-config" });
                // A cookie file is used only if it still exists; otherwise the browser setting, if
                // any, is used.
                if (!string.IsNullOrEmpty(MusicPlayer.CookiesFile) && File.Exists(MusicPlayer.CookiesFile))
                {
                    full.Add("--cookies");
                    full.Add(MusicPlayer.CookiesFile);
                }
                else if (!string.IsNullOrEmpty(MusicPlayer.CookiesFromBrowser))
                {
                    full.Add("--cookies-from-browser");
                    full.Add(MusicPlayer.CookiesFromBrowser);
                }
                // When deno is installed, yt-dlp is told to use it as its JavaScript runtime.
                if (File.Exists(MusicPlayer.DenoPath))
                {
                    full.Add("--js-runtimes");
                    full.Add("deno:" + MusicPlayer.DenoPath);
                }
                // The FfmpegTool path is passed to yt-dlp only off Windows, and only when
                // FfmpegTool.Ready is true.
                if (!HostOS.IsWindows && FfmpegTool.Ready)
                {
                    full.Add("--ffmpeg-location");
                    full.Add(FfmpegTool.Path);
                }
            }
            full.AddRange(arguments);

            var commandLine = new StringBuilder();
            foreach (string a in full)
                commandLine.Append(Quote(a)).Append(' ');
            // The extra arguments are inserted unquoted in front of all the others and are split
            // exactly as typed; they are skipped when addCommon is false.
            if (addCommon && !string.IsNullOrWhiteSpace(MusicPlayer.ExtraYtDlpArguments))
                commandLine.Insert(0, MusicPlayer.ExtraYtDlpArguments.Trim() + " ");

            var start = new ProcessStartInfo(MusicPlayer.YtDlpPath, commandLine.ToString())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
                WorkingDirectory = MusicPlayer.BinFolder,
            };
            // Makes Python write its output as UTF-8.
            start.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";
            start.EnvironmentVariables["PYTHONUTF8"] = "1";

            var stdout = new StringBuilder();
            var stderr = new StringBuilder();
            try
            {
                using (var process = new Process { StartInfo = start })
                {
                    // Output lines arrive on other threads, so each builder is locked while a line
                    // is appended.
                    process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (stdout) stdout.AppendLine(e.Data); };
                    process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (stderr) stderr.AppendLine(e.Data); };
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    var watch = Stopwatch.StartNew();
                    // With a stop check, waits in short steps so the caller can cancel before the timeout.
                    bool finished;
                    do
                    {
                        finished = process.WaitForExit(stop == null ? timeoutMs : 200);
                    }
                    while (!finished && stop != null && !stop() && watch.ElapsedMilliseconds < timeoutMs);
                    if (!finished)
                    {
                        KillTree(process);
                        output = stdout.ToString();
                        error = stderr.ToString();
                        return -1;
                    }
                    // The parameterless WaitForExit also waits for the redirected output to be
                    // fully read, so the builders are complete before they are returned.
                    process.WaitForExit();
                    output = stdout.ToString();
                    error = stderr.ToString();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                output = stdout.ToString();
                error = ex.Message;
                return -2;
            }
        }

        private static void KillTree(Process process)
        {
            try
            {
                // Kills the process's children first: taskkill /T /F on Windows, pkill -KILL -P
                // elsewhere, each given up to 5 s. The process itself is then killed below if it
                // is still running.
                Process killer = HostOS.IsWindows
                    ? Process.Start(new ProcessStartInfo("taskkill", "/T /F /PID " + process.Id) { UseShellExecute = false, CreateNoWindow = true })
                    : Process.Start(new ProcessStartInfo("pkill", "-KILL -P " + process.Id) { UseShellExecute = false, CreateNoWindow = true });
                using (killer)
                    killer?.WaitForExit(5000);
            }
            catch { }
            try
            {
                if (!process.HasExited)
                    process.Kill();
            }
            catch { }
        }

        private static string Quote(string argument)
        {
            // Arguments without spaces, tabs or quotes pass as they are. An empty argument becomes
            // "" so it still counts as one argument.
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '"', '\t' }) < 0)
                return argument;
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes are doubled only before a quote or the closing quote, and an
                // embedded quote is escaped: say "hi" becomes "say \"hi\"", and a b\ becomes "a
                // b\\".
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
