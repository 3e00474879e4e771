/*
 * checks an update server for a newer client build once the menu has finished loading, and, if any
 * listed file differs from the local copy, shows a blocking menu modal with notes, an optional
 * preview and update or later buttons. BeginMenuFrame must run before Draw each menu frame: it
 * starts the one-time cleanup and check, and while the modal is up it moves the mouse button state
 * into captured fields that only the drawing code reads. the check, the preview fetch and the
 * download each run on a background task and report back through shared static fields that Draw
 * reads every frame, mainly _state, _progress, _progressText and _mediaState. a download fetches
 * each changed file in chunks, checks its SHA-256, stages it, installs it by renaming in place or
 * through one elevated command batch, and then queues a restart on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using ReLogic.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI.Chat;

namespace IxbeLia.Core
{
    /// <summary>
    /// client updater: asks the update server for the latest build and blocks the menu with a modal until the
    /// player decides. the player gets an optional preview picture, animated if the server sends one. changed
    /// files are downloaded as verified chunks and moved into place before a restart; when the game folder is
    /// admin only the install is one elevated script run
    /// </summary>
    public static class Updater
    {
        /// <summary>
        /// every request is this base plus a path starting with a slash, such as /api/latest or
        /// /api/blob/&lt;hash&gt;/&lt;chunk&gt;.
        /// </summary>
        [Setting("UpdateServer")] public static string ServerUrl = "https://updates.example";
        /// <summary>
        /// the previous copy of a replaced file gets this suffix in Install and in the admin batch,
        /// and CleanupOldFiles deletes every file ending in it on the next start.
        /// </summary>
        private const string OldSuffix = ".isaold";

        /// <summary>
        /// Path is relative to the game folder and goes through SafePath; Sha256 is compared with
        /// HashFile's hex ignoring case; Chunks is how many blob requests make up the file, and
        /// Size only feeds the progress total.
        /// </summary>
        private class ManifestFile
        {
            [JsonProperty("path")] public string Path;
            [JsonProperty("sha256")] public string Sha256;
            [JsonProperty("size")] public long Size;
            [JsonProperty("chunks")] public int Chunks;
        }

        /// <summary>
        /// Sha256, Size and Chunks are passed to UpdateMedia.Download, while Width and Height only
        /// shape the placeholder box in FitMedia until the preview arrives.
        /// </summary>
        private class ManifestMedia
        {
            [JsonProperty("type")] public string Type;
            [JsonProperty("sha256")] public string Sha256;
            [JsonProperty("size")] public long Size;
            [JsonProperty("chunks")] public int Chunks;
            [JsonProperty("width")] public int Width;
            [JsonProperty("height")] public int Height;
        }

        /// <summary>
        /// the JSON body of /api/latest; Version must parse as System.Version, Hotfix breaks ties
        /// between equal versions, and a null Files list makes the check report up to date.
        /// </summary>
        private class Manifest
        {
            [JsonProperty("name")] public string Name;
            [JsonProperty("version")] public string Version;
            [JsonProperty("hotfix")] public int Hotfix;
            [JsonProperty("notes")] public string Notes;
            [JsonProperty("published")] public string Published;
            [JsonProperty("files")] public List<ManifestFile> Files;
            [JsonProperty("media")] public ManifestMedia Media;
        }

        /// <summary>
        /// Checking, Downloading and Restarting are the busy states that stop a new check;
        /// Available, Downloading, Restarting and Failed are the ones that show the modal.
        /// </summary>
        private enum State { Idle, Checking, UpToDate, Available, Downloading, Restarting, Failed }

        /// <summary>
        /// written by background tasks and read by Draw on the game thread; only the switch into
        /// Checking is made under _sync.
        /// </summary>
        private static State _state = State.Idle;
        /// <summary>
        /// the last manifest that passed the version checks; StartDownload, the retry button and
        /// the drawing code all work from it.
        /// </summary>
        private static Manifest _manifest;
        private static string _error;
        /// <summary>
        /// fill of the bar from 0 to 1; the download keeps it at most 0.99 until installing
        /// finishes, then sets 1.
        /// </summary>
        private static float _progress;
        private static string _progressText = "";
        /// <summary>
        /// set by Later or Close; hides the modal until a later check finds an update and clears
        /// it.
        /// </summary>
        private static bool _dismissed;
        /// <summary>
        /// makes the startup cleanup and check happen once per process.
        /// </summary>
        private static bool _started;
        /// <summary>
        /// mouse state copied from Main by BeginMenuFrame; a control clears the release flag when
        /// it acts on it, so one click triggers one control.
        /// </summary>
        private static bool _capturedLeft, _capturedLeftRelease, _capturedRight, _capturedRightRelease;
        /// <summary>
        /// the control hovered in the previous frame, compared each frame so the tick sound plays
        /// once per new hover.
        /// </summary>
        private static string _hovered;
        private static readonly object _sync = new object();

        private static UpdateMedia _media;
        /// <summary>
        /// 0 not started, 1 loading, 2 loaded into _media, 3 failed; it never goes back to 0, so at
        /// most one preview download happens per process.
        /// </summary>
        private static int _mediaState;
        /// <summary>
        /// _lightbox is the enlarged-view flag and _lightboxTicks counts frames since it opened,
        /// driving its fade-in and its click delay.
        /// </summary>
        private static bool _lightbox;
        private static int _lightboxTicks;

        /// <summary>
        /// shows "?" until a manifest is loaded.
        /// </summary>
        private static string RemoteVersion => _manifest == null ? "?" : ClientInfo.FormatVersion(_manifest.Version, _manifest.Hotfix);
        /// <summary>
        /// the modal shows only in the main menu, only while not dismissed, and only in the four
        /// states listed; idle, checking and up to date show nothing.
        /// </summary>
        public static bool IsModal => !_dismissed && Main.gameMenu &&
            (_state == State.Available || _state == State.Downloading || _state == State.Restarting || _state == State.Failed);

        /// <summary>
        /// the folder of the entry assembly, or the app domain base folder when there is no entry
        /// assembly; staging, SafePath and cleanup are all relative to it.
        /// </summary>
        private static string GameDirectory => Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>runs once per menu frame: starts the check after loading, keeps the modal interactive</summary>
        public static void BeginMenuFrame()
        {
            // the cleanup runs before the check so leftovers from the previous update are gone
            // before local files are hashed.
            if (!_started && Main._isAsyncLoadComplete)
            {
                _started = true;
                CleanupOldFiles();
                CheckForUpdates();
            }
            if (IsModal)
            {
                // hide clicks from the menu behind it so its buttons don't react; the modal reads the captured ones
                _capturedLeft = Main.mouseLeft;
                // to keep the menu from reacting, this call has to come before the menu reads
                // these flags in the same frame.
                _capturedLeftRelease = Main.mouseLeftRelease;
                _capturedRight = Main.mouseRight;
                _capturedRightRelease = Main.mouseRightRelease;
                Main.mouseLeft = false;
                Main.mouseLeftRelease = false;
                Main.mouseRight = false;
                Main.mouseRightRelease = false;
            }
        }

        /// <summary>asks the server for the newest build</summary>
        public static void CheckForUpdates()
        {
            // the lock makes the test and the switch to Checking one step, so two callers can't
            // both start a check; a call while checking, downloading or restarting does nothing.
            lock (_sync)
            {
                if (_state == State.Checking || _state == State.Downloading || _state == State.Restarting)
                    return;
                _state = State.Checking;
            }
            Task.Run(() =>
            {
                try
                {
                    // TLS 1.2 is enabled process-wide before the first request.
                    EnableTls();
                    using (WebClient client = CreateClient())
                    {
                        Manifest latest = JsonConvert.DeserializeObject<Manifest>(client.DownloadString(ServerUrl + "/api/latest"));
                        // anything unusable ends as up to date without an error: a null body, no
                        // file list, or a version System.Version can't parse, such as "1" or
                        // "1.2-beta".
                        if (latest == null || latest.Files == null || !Version.TryParse(latest.Version, out Version remote) ||
                            !Version.TryParse(ClientInfo.BaseVersion, out Version ours))
                        {
                            _state = State.UpToDate;
                            return;
                        }
                        // stored before the decision, so even an up-to-date result leaves this
                        // manifest for RemoteVersion.
                        _manifest = latest;
                        // same version but a higher hotfix counts as newer too, but only when a file actually changed
                        bool newer = (remote > ours || (remote == ours && latest.Hotfix > ClientInfo.Hotfix));
                        _state = newer && NeedsAnyFile(latest) ? State.Available : State.UpToDate;
                        if (_state == State.Available)
                        {
                            // clearing the dismissal lets a later check reopen a modal the player
                            // had closed; the preview starts loading now so it can arrive while
                            // the modal is already shown.
                            _dismissed = false;
                            SoundEngine.PlaySound(SoundID.MenuOpen);
                            LoadMedia(latest);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // network and JSON failures are only logged and shown as up to date, so a
                    // failed check doesn't block the menu.
                    Console.WriteLine("[PelmeRen] check failed: " + ex.Message);
                    _state = State.UpToDate;
                }
            });
        }

        /// <summary>
        /// starts the preview download in the background; Draw shows a loading placeholder until
        /// _mediaState reaches 2, or drops the preview box at 3.
        /// </summary>
        private static void LoadMedia(Manifest manifest)
        {
            ManifestMedia media = manifest.Media;
            // only the first manifest with media in this process starts a download, since
            // _mediaState never returns to 0.
            if (media == null || _mediaState != 0)
                return;
            _mediaState = 1;
            Task.Run(() =>
            {
                try
                {
                    using (WebClient client = CreateClient())
                    {
                        // UpdateMedia.Download is handed a fetcher that turns a path into bytes
                        // from ServerUrl with retries, plus the expected hash, size and chunk
                        // count; a null result counts as failed.
                        _media = UpdateMedia.Download(path => DownloadWithRetry(client, ServerUrl + path),
                            media.Sha256, media.Size, media.Chunks);
                        // state 3 makes Draw leave out the preview box, so the modal shrinks back.
                        _mediaState = _media != null ? 2 : 3;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[PelmeRen] media failed: " + ex.Message);
                    _mediaState = 3;
                }
            });
        }

        /// <summary>
        /// returns true at the first file that needs replacing, skipping .dll entries off Windows;
        /// a missing local file and a path SafePath rejects both count as needing it.
        /// </summary>
        private static bool NeedsAnyFile(Manifest manifest)
        {
            foreach (ManifestFile file in manifest.Files)
                if ((HostOS.IsWindows || !(file.Path?.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ?? false)) &&
                    (!SafePath(file.Path, out string path) || !string.Equals(HashFile(path), file.Sha256, StringComparison.OrdinalIgnoreCase)))
                    return true;
            // an empty file list gives false, so no update is offered.
            return false;
        }

        /// <summary>downloads and verifies every changed file into a staging folder, then installs them</summary>
        private static void StartDownload()
        {
            // read once so the whole task works from one manifest.
            Manifest manifest = _manifest;
            if (manifest == null) return;
            // entering Downloading makes CheckForUpdates do nothing until this ends in Restarting
            // or Failed.
            _state = State.Downloading;
            _progress = 0f;
            _progressText = "Preparing...";
            Task.Run(() =>
            {
                try
                {
                    EnableTls();
                    // stage inside the game folder when writable so the final move never crosses a drive; otherwise in temp for the elevated batch to pick up
                    bool inPlace = AdminFiles.CanWrite(GameDirectory);
                    string staging = inPlace
                        ? Path.Combine(GameDirectory, ".isaupdate")
                        : Path.Combine(Path.GetTempPath(), "IxbeLia", ".isaupdate");
                    // an in-game staging folder left behind is removed by CleanupOldFiles on the
                    // next start.
                    Directory.CreateDirectory(staging);

                    // off windows the .dll files are left as they are
                    List<ManifestFile> changed = manifest.Files
                        .Where(f => HostOS.IsWindows || !f.Path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                        .Where(f => !SafePath(f.Path, out string path) || !string.Equals(HashFile(path), f.Sha256, StringComparison.OrdinalIgnoreCase)).ToList();
                    // at least 1 so the progress division can't divide by zero when every size is
                    // 0.
                    long totalBytes = Math.Max(1L, changed.Sum(f => f.Size));
                    long doneBytes = 0;
                    // pairs of staged file and final target, added only after a file's hash checks
                    // out, so nothing is installed until every file has downloaded.
                    List<KeyValuePair<string, string>> staged = new List<KeyValuePair<string, string>>();

                    using (WebClient client = CreateClient())
                    {
                        foreach (ManifestFile file in changed)
                        {
                            // an entry with an unsafe path stays in the changed list and fails the
                            // whole update here, before anything is installed.
                            if (!SafePath(file.Path, out string targetPath))
                                throw new InvalidDataException("Invalid path in manifest: " + file.Path);
                            // the index keeps entries with the same content apart: two files with
                            // hash abc become abc.0.part and abc.1.part.
                            string stagedPath = Path.Combine(staging, file.Sha256 + "." + staged.Count + ".part");
                            using (FileStream stream = new FileStream(stagedPath, FileMode.Create, FileAccess.Write))
                            {
                                // chunks are appended in order from 0; with Chunks of 0 the file
                                // stays empty and must still match its hash.
                                for (int chunk = 0; chunk < file.Chunks; chunk++)
                                {
                                    _progressText = "Downloading " + file.Path + " (" + (chunk + 1) + "/" + file.Chunks + ")";
                                    byte[] bytes = DownloadWithRetry(client, ServerUrl + "/api/blob/" + file.Sha256 + "/" + chunk);
                                    stream.Write(bytes, 0, bytes.Length);
                                    doneBytes += bytes.Length;
                                    // e.g. 3 MB of 4 MB done gives 0.75; the cap keeps the bar
                                    // below 100% until install finishes.
                                    _progress = Math.Min(.99f, doneBytes / (float)totalBytes);
                                }
                            }
                            // hashed after the stream is closed; a mismatch fails the update with
                            // nothing installed.
                            if (!string.Equals(HashFile(stagedPath), file.Sha256, StringComparison.OrdinalIgnoreCase))
                                throw new InvalidDataException("Checksum mismatch for " + file.Path);
                            staged.Add(new KeyValuePair<string, string>(stagedPath, targetPath));
                        }
                    }

                    _progressText = "Installing...";
                    // in place, each file is renamed into its target in manifest order.
                    if (inPlace)
                    {
                        foreach (KeyValuePair<string, string> file in staged)
                            Install(file.Key, file.Value);
                    }
                    else if (HostOS.IsWindows)
                    {
                        InstallAsAdmin(staged);
                    }
                    else
                    {
                        // off Windows there is no elevated route, so a read-only folder fails the
                        // update with this message in the modal.
                        throw new UnauthorizedAccessException("The game folder can't be written (" + GameDirectory + "): run the IxbeLia installer again or fix the folder's permissions.");
                    }

                    _progress = 1f;
                    _progressText = "Update installed. Restarting...";
                    _state = State.Restarting;
                    // the restart is queued for the game's main thread rather than run from this
                    // background task.
                    Main.QueueMainThreadAction(Restart);
                }
                catch (Exception ex)
                {
                    // the message becomes the modal's error line; Retry runs StartDownload again
                    // with the same manifest.
                    _error = ex.Message;
                    _state = State.Failed;
                    ClientLog.LogException(ex);
                }
            });
        }

        /// <summary>retries the occasional dropped download</summary>
        private static byte[] DownloadWithRetry(WebClient client, string url)
        {
            // up to four tries, waiting 1, 2 and 3 seconds between them; the fourth failure's
            // exception reaches the caller because the filter is false then.
            for (int attempt = 1; ; attempt++)
            {
                try { return client.DownloadData(url); }
                catch when (attempt < 4)
                {
                    Thread.Sleep(1000 * attempt);
                }
            }
        }

        /// <summary>moves one staged file into place, keeping the old copy as .isaold</summary>
        private static void Install(string stagedPath, string targetPath)
        {
            // creates the folders of files that are new in this build.
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            if (File.Exists(targetPath))
            {
                // an older .isaold copy is deleted first because File.Move fails when the
                // destination exists.
                string old = targetPath + OldSuffix;
                if (File.Exists(old)) File.Delete(old);
                File.Move(targetPath, old);
            }
            // in place the staged file sits inside the game folder, so this move stays on one
            // drive.
            File.Move(stagedPath, targetPath);
        }

        /// <summary>windows path for a admin-only game folder: one batch, one elevation prompt</summary>
        private static void InstallAsAdmin(List<KeyValuePair<string, string>> staged)
        {
            // three commands per file in order: create the target folder if missing, the
            // AdminFiles.Replace command for the target and its .isaold name, then the copy of the
            // staged file onto the target.
            List<string> commands = new List<string>();
            foreach (KeyValuePair<string, string> file in staged)
            {
                commands.Add("if not exist \"" + Path.GetDirectoryName(file.Value) + "\" mkdir \"" + Path.GetDirectoryName(file.Value) + "\"");
                commands.Add(AdminFiles.Replace(file.Value, file.Value + OldSuffix));
                commands.Add(AdminFiles.Copy(file.Key, file.Value));
            }
            // all commands go to one AdminFiles.Run call, so a single prompt covers every file;
            // false is treated as permission refused.
            if (!AdminFiles.Run(commands))
                throw new UnauthorizedAccessException("The game folder needs administrator permission to update, and it wasn't given.");
            // the batch copies, so the staged files in temp are deleted afterwards, ignoring
            // failures.
            foreach (KeyValuePair<string, string> file in staged)
            {
                try { File.Delete(file.Key); } catch { }
            }
        }

        /// <summary>launches the new build and closes this one (same args so they still apply)</summary>
        private static void Restart()
        {
            try
            {
                // settings are saved first because the process exits below; a save error doesn't
                // stop the restart.
                ClientSettings.Save();
                Main.SaveSettings();
            }
            catch { }

            // the first element is the program itself and is skipped; e.g. the arguments -world
            // and my world become -world "my world".
            string args = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(QuoteArgument));
            // on mac/linux the launcher script is relaunched instead of the binary, and this process leaves through _exit
            string exe = HostOS.IsWindows ? Assembly.GetEntryAssembly().Location : UnixLauncher(ref args);
            // the new process starts in the same working directory before this one exits.
            Process.Start(new ProcessStartInfo(exe, args) { WorkingDirectory = Environment.CurrentDirectory, UseShellExecute = false });
            if (!HostOS.IsWindows)
            {
                Console.Out.Flush();
                // _exit ends the process at once without normal shutdown, so console output is
                // flushed first; Environment.Exit below is reached only on Windows.
                UnixExit(0);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// the launcher script of the running binary: its path without the .bin.* suffix, when that file exists;
        /// started as mono IxbeLia.exe, the mono program with the client's exe put before the arguments
        /// </summary>
        private static string UnixLauncher(ref string args)
        {
            // e.g. /game/App.bin.x86_64 gives /game/App when that file exists, otherwise the
            // binary itself, with args left as they are.
            string self = Process.GetCurrentProcess().MainModule.FileName;
            foreach (string suffix in new[] { ".bin.x86_64", ".bin.osx", ".bin.aarch64" })
                if (self.EndsWith(suffix, StringComparison.Ordinal))
                {
                    string candidate = self.Substring(0, self.Length - suffix.Length);
                    return File.Exists(candidate) ? candidate : self;
                }
            // with no known suffix the running binary is treated as the runtime host, so the
            // client's assembly path is put first in the arguments.
            args = QuoteArgument(Assembly.GetEntryAssembly().Location) + " " + args;
            return self;
        }

        /// <summary>
        /// a non-empty argument without spaces or quotes passes as is; others are wrapped with
        /// inner quotes escaped, e.g. a "b" becomes "a \"b\"", and an empty one becomes "".
        /// </summary>
        private static string QuoteArgument(string arg) =>
            arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '"' }) < 0 ? arg : "\"" + arg.Replace("\"", "\\\"") + "\"";

        /// <summary>clears the renamed-away previous files left behind by the last update</summary>
        private static void CleanupOldFiles()
        {
            try
            {
                // deletes every .isaold file under the game folder, subfolders included, then the
                // in-game staging folder; each failure is ignored, and one that stops the
                // enumeration ends the cleanup.
                foreach (string file in Directory.EnumerateFiles(GameDirectory, "*" + OldSuffix, SearchOption.AllDirectories))
                    try { File.Delete(file); } catch { }
                string staging = Path.Combine(GameDirectory, ".isaupdate");
                if (Directory.Exists(staging))
                    Directory.Delete(staging, true);
            }
            catch { }
        }

        /// <summary>maps a manifest path (forward slashes) onto the game folder, refusing anything that escapes it</summary>
        private static bool SafePath(string relative, out string fullPath)
        {
            fullPath = null;
            // rejects empty, rooted and any path containing "..", even inside a name such as a..b.
            if (string.IsNullOrWhiteSpace(relative) || Path.IsPathRooted(relative) || relative.Contains(".."))
                return false;
            // on windows the game can run from a copy with its own name; the updater follows it instead of clobbering a different exe
            if (string.Equals(relative.Replace('\\', '/'), "Terraria.exe", StringComparison.OrdinalIgnoreCase))
            {
                string running = Assembly.GetEntryAssembly()?.Location;
                if (!string.IsNullOrEmpty(running) && running.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    fullPath = Path.GetFullPath(running);
                    return true;
                }
            }
            fullPath = Path.GetFullPath(Path.Combine(GameDirectory, relative));
            // true only when the combined full path starts with the full game folder path,
            // compared ignoring case.
            return fullPath.StartsWith(Path.GetFullPath(GameDirectory), StringComparison.OrdinalIgnoreCase);
        }

        private static string HashFile(string path)
        {
            // a missing file gives "", which doesn't match a real hash, so it counts as changed.
            if (path == null || !File.Exists(path))
                return "";
            // lowercase hex without dashes, compared by callers ignoring case; the share flags let
            // a file that is open elsewhere still be read.
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// the |= adds TLS 1.2 while keeping the protocols already enabled.
        /// </summary>
        private static void EnableTls() => ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

        private static WebClient CreateClient()
        {
            // every request carries the client version as user agent and asks caches not to serve
            // a stored copy; each task makes its own client.
            return new WebClient { Headers = { [HttpRequestHeader.UserAgent] = "IxbeLia/" + ClientInfo.FullVersion, [HttpRequestHeader.CacheControl] = "no-cache" } };
        }

        [DllImport("libc", EntryPoint = "_exit")]
        private static extern void UnixExit(int status);

        #region drawing

        /// <summary>draws the modal over the menu while <see cref="IsModal"/> is true</summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            if (!IsModal)
                return;
            Main.LocalPlayer.mouseInterface = true;
            DynamicSpriteFont font = FontAssets.MouseText.Value;
            int screenW = Main.screenWidth;
            int screenH = Main.screenHeight;

            // dims the whole menu behind the modal.
            spriteBatch.Draw(TextureAssets.MagicPixel.Value, new Rectangle(0, 0, screenW + 2, screenH + 2), Color.Black * 0.55f);

            bool hasMedia = _manifest?.Media != null && _mediaState != 3;
            // e.g. a 1920 wide screen gives 620 with a preview, and a 500 wide screen gives 468.
            int width = Math.Min(hasMedia ? 620 : 560, screenW - 32);
            int noteLines;
            // the notes wrap to the box width minus 24 pixels of margin on each side.
            string[] notes = GetNoteLines(font, width - 48, out noteLines);

            // a fixed 190 pixels plus 24 per note line; e.g. 3 lines give 262.
            int height = 190 + noteLines * 24;
            Point fitted = Point.Zero;
            if (hasMedia)
            {
                // the animated media keeps whatever aspect ratio it was recorded with; shrink it to fit the remaining room
                int maxHeight = Math.Max(90, Math.Min(260, screenH - 80 - height - 24));
                fitted = FitMedia(width - 48, maxHeight);
                height += fitted.Y + 24;
            }
            Rectangle box = new Rectangle((screenW - width) / 2, (screenH - height) / 2, width, height);
            Utils.DrawInvBG(spriteBatch, box, new Color(33, 43, 79) * 0.96f);

            Vector2 titlePos = new Vector2(box.Center.X, box.Y + 30);
            string title = _state == State.Failed ? "Update failed" : _state == State.Available ? "Update available!" : "Updating IxbeLia";
            Utils.DrawBorderStringBig(spriteBatch, Languages.L10n.T(title), titlePos,
                _state == State.Failed ? new Color(255, 120, 120) : new Color(255, 231, 69), 0.55f, 0.5f, 0.5f);

            float y = box.Y + 62;
            DrawCentered(spriteBatch, font, ClientInfo.DisplayName + "  ->  v" + RemoteVersion, box.Center.X, y, Color.White, 1f);
            y += 30;

            Point mouse = new Point(Main.mouseX, Main.mouseY);
            string hover = null;

            if (hasMedia)
            {
                Rectangle mediaBox = new Rectangle(box.Center.X - fitted.X / 2, (int)y + 2, fitted.X, fitted.Y);
                DrawMediaThumbnail(spriteBatch, font, mediaBox, mouse, ref hover);
                y += fitted.Y + 24;
            }

            // the notes are left-aligned as a block, centred by the widest line measured at the
            // 0.9 scale they are drawn at.
            float widest = 0f;
            for (int i = 0; i < noteLines; i++)
                widest = Math.Max(widest, font.MeasureString(Languages.L10n.T(notes[i] ?? "")).X * 0.9f);
            float noteX = box.Center.X - widest / 2f;
            for (int i = 0; i < noteLines; i++)
            {
                ChatManager.DrawColorCodedStringWithShadow(spriteBatch, font, Languages.L10n.T(notes[i] ?? ""), new Vector2(noteX, y),
                    new Color(200, 205, 230), 0f, Vector2.Zero, new Vector2(0.9f), -1f, 2f);
                y += 24;
            }

            // move the mouse off the buttons while the lightbox is up so they can't be clicked through it
            if (_lightbox)
                mouse = new Point(-1000, -1000);

            switch (_state)
            {
                case State.Available:
                    // two 160 wide buttons 20 pixels apart, centred on the box and 62 pixels above
                    // its bottom.
                    Rectangle updateButton = new Rectangle(box.Center.X - 170, box.Bottom - 62, 160, 40);
                    Rectangle laterButton = new Rectangle(box.Center.X + 10, box.Bottom - 62, 160, 40);
                    if (DrawButton(spriteBatch, font, updateButton, "Update now", mouse, ref hover))
                    {
                        SoundEngine.PlaySound(SoundID.MenuOpen);
                        // StartDownload switches to Downloading right away, so these buttons give
                        // way to the progress bar from the next frame.
                        StartDownload();
                    }
                    if (DrawButton(spriteBatch, font, laterButton, "Later", mouse, ref hover))
                    {
                        SoundEngine.PlaySound(SoundID.MenuClose);
                        _dismissed = true;
                    }
                    break;
                case State.Downloading:
                case State.Restarting:
                    Rectangle bar = new Rectangle(box.X + 30, box.Bottom - 70, box.Width - 60, 22);
                    Utils.DrawInvBG(spriteBatch, bar, new Color(15, 20, 45) * 0.95f);
                    // the fill sits 4 pixels inside the bar and grows with _progress.
                    Rectangle fill = new Rectangle(bar.X + 4, bar.Y + 4, (int)((bar.Width - 8) * _progress), bar.Height - 8);
                    spriteBatch.Draw(TextureAssets.MagicPixel.Value, fill, new Color(255, 231, 69));
                    // the percent is truncated, so 0.99 shows 99% until installing finishes.
                    DrawCentered(spriteBatch, font, _progressText + "  " + ((int)(_progress * 100f)) + "%", box.Center.X, bar.Bottom + 8, Color.White, 0.85f);
                    break;
                case State.Failed:
                    DrawCentered(spriteBatch, font, _error ?? "Unknown error", box.Center.X, box.Bottom - 100, new Color(255, 160, 160), 0.85f);
                    Rectangle retryButton = new Rectangle(box.Center.X - 170, box.Bottom - 62, 160, 40);
                    Rectangle closeButton = new Rectangle(box.Center.X + 10, box.Bottom - 62, 160, 40);
                    if (DrawButton(spriteBatch, font, retryButton, "Retry", mouse, ref hover))
                    {
                        SoundEngine.PlaySound(SoundID.MenuOpen);
                        // retry reuses the manifest from the last check without asking the server
                        // again.
                        StartDownload();
                    }
                    if (DrawButton(spriteBatch, font, closeButton, "Close", mouse, ref hover))
                    {
                        SoundEngine.PlaySound(SoundID.MenuClose);
                        _dismissed = true;
                    }
                    break;
            }

            // drawn last so it covers the modal and its buttons.
            if (_lightbox)
                DrawLightbox(spriteBatch, font, ref hover);

            // the tick plays only when the hover moves to a different control, not while it stays
            // on one.
            if (hover != null && hover != _hovered)
                SoundEngine.PlaySound(SoundID.MenuTick);
            _hovered = hover;
        }

        /// <summary>the preview at its recorded aspect ratio, contained in box; falls back to a 16:9 slot while it loads</summary>
        private static Point FitMedia(int maxWidth, int maxHeight)
        {
            // while the preview is still downloading the box is only a placeholder, at the manifest's ratio if it has one
            float aspectW = _media != null ? _media.Width : Math.Max(1, _manifest.Media.Width);
            float aspectH = _media != null ? _media.Height : Math.Max(1, _manifest.Media.Height);
            // sizes of 1 or less, including the Math.Max default for a missing size, fall back to
            // 16:9.
            if (aspectW <= 1f || aspectH <= 1f) { aspectW = 16f; aspectH = 9f; }
            // the smaller ratio wins so both sides fit: 16:9 in 572 by 260 gives scale 28.9 and a
            // 462 by 260 box, with each side at least 1.
            float scale = Math.Min(maxWidth / aspectW, maxHeight / aspectH);
            return new Point(Math.Max(1, (int)(aspectW * scale)), Math.Max(1, (int)(aspectH * scale)));
        }

        /// <summary>
        /// yellow when hovered, blue otherwise.
        /// </summary>
        private static Color FrameColor(bool hover) => hover ? new Color(255, 231, 69) : new Color(89, 116, 213);

        /// <summary>a picture frame around the inner box</summary>
        private static void DrawFrame(SpriteBatch spriteBatch, Rectangle inner, bool hover, float alpha = 1f)
        {
            // an 8 pixel panel around the picture and a dark 2 pixel border behind it; alpha lets
            // the lightbox fade both in.
            Rectangle frame = inner;
            frame.Inflate(8, 8);
            Utils.DrawInvBG(spriteBatch, frame, FrameColor(hover) * 0.95f * alpha);
            Rectangle border = inner;
            border.Inflate(2, 2);
            spriteBatch.Draw(TextureAssets.MagicPixel.Value, border, new Color(10, 12, 28) * alpha);
        }

        /// <summary>the preview picture; clicking it opens it bigger; animated previews play with a progress line</summary>
        private static void DrawMediaThumbnail(SpriteBatch spriteBatch, DynamicSpriteFont font, Rectangle box, Point mouse, ref string hovered)
        {
            // ready needs both state 2 and a loaded _media; hover stays off while the lightbox is
            // open.
            bool ready = _mediaState == 2 && _media != null;
            bool hover = ready && !_lightbox && box.Contains(mouse);
            DrawFrame(spriteBatch, box, hover);

            if (!ready)
            {
                // cycles from 0 to 3 dots, about three steps a second of the game's wrapped timer.
                int dots = (int)(Main.GlobalTimeWrappedHourly * 3f) % 4;
                DrawCentered(spriteBatch, font, "Loading preview" + new string('.', dots), box.Center.X, box.Center.Y - 11, new Color(170, 180, 220), 0.85f);
                return;
            }
            // Update gives the texture to draw this frame; it is drawn only when HasPicture is
            // set.
            Texture2D frame = _media.Update();
            if (_media.HasPicture)
                spriteBatch.Draw(frame, box, Color.White);
            if (_media.Animated)
                DrawPlaybackLine(spriteBatch, box);

            if (!hover)
                return;
            hovered = "media";
            spriteBatch.Draw(TextureAssets.MagicPixel.Value, box, Color.White * 0.06f);
            string label = "Click to enlarge";
            Vector2 size = font.MeasureString(Languages.L10n.T(label)) * 0.75f;
            Rectangle tag = new Rectangle(box.Right - (int)size.X - 14, box.Bottom - (int)size.Y - 10, (int)size.X + 10, (int)size.Y + 4);
            Utils.DrawInvBG(spriteBatch, tag, new Color(33, 43, 79) * 0.9f);
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, font, Languages.L10n.T(label), new Vector2(tag.X + 5, tag.Y + 3),
                new Color(255, 231, 69), 0f, Vector2.Zero, new Vector2(0.75f), -1f, 2f);

            // a click on the thumbnail consumes the release and opens the lightbox with its fade
            // starting again from 0.
            if (_capturedLeft && _capturedLeftRelease)
            {
                _capturedLeftRelease = false;
                _lightbox = true;
                _lightboxTicks = 0;
                SoundEngine.PlaySound(SoundID.MenuOpen);
            }
        }

        /// <summary>how far through the repeating preview the image is, so the player sees the end is near</summary>
        private static void DrawPlaybackLine(SpriteBatch spriteBatch, Rectangle box)
        {
            // a 3 pixel dark strip along the bottom, overdrawn in yellow for the PlaybackProgress
            // share of the width.
            Rectangle line = new Rectangle(box.X, box.Bottom - 3, box.Width, 3);
            spriteBatch.Draw(TextureAssets.MagicPixel.Value, line, Color.Black * 0.45f);
            line.Width = (int)(box.Width * _media.PlaybackProgress);
            spriteBatch.Draw(TextureAssets.MagicPixel.Value, line, new Color(255, 231, 69) * 0.85f);
        }

        private static void DrawLightbox(SpriteBatch spriteBatch, DynamicSpriteFont font, ref string hovered)
        {
            // the lightbox closes itself when there is no media to show.
            if (_media == null)
            {
                _lightbox = false;
                return;
            }
            _lightboxTicks++;
            // t rises over 10 frames and appear eases out: at frame 5, t is 0.5 and appear is
            // 0.75.
            float t = MathHelper.Clamp(_lightboxTicks / 10f, 0f, 1f);
            float appear = 1f - (1f - t) * (1f - t);
            int screenW = Main.screenWidth;
            int screenH = Main.screenHeight;
            spriteBatch.Draw(TextureAssets.MagicPixel.Value, new Rectangle(0, 0, screenW + 2, screenH + 2), Color.Black * (0.7f * appear));

            float noLargerThan = screenW * 0.82f;
            float noTallerThan = screenH * 0.74f;
            // fits 82% of the screen width and 74% of its height, at most 3x, then grows from 88%
            // to full size as it appears; e.g. 320x180 on 1280x720 gives min(3.28, 2.96, 3) =
            // 2.96, about 947 by 532.
            float scale = Math.Min(Math.Min(noLargerThan / _media.Width, noTallerThan / _media.Height), 3f) * MathHelper.Lerp(0.88f, 1f, appear);
            int width = (int)(_media.Width * scale);
            int height = (int)(_media.Height * scale);
            // moved 12 pixels down to leave room for the title drawn 40 pixels above the picture.
            Rectangle box = new Rectangle((screenW - width) / 2, (screenH - height) / 2 + 12, width, height);
            Utils.DrawBorderStringBig(spriteBatch, Languages.L10n.T("IxbeLia v" + RemoteVersion), new Vector2(screenW / 2, box.Y - 40), new Color(255, 231, 69) * appear, 0.6f, 0.5f, 0.5f);

            Point mouse = new Point(Main.mouseX, Main.mouseY);
            DrawFrame(spriteBatch, box, false, appear);
            Texture2D frame = _media.Update();
            if (_media.HasPicture)
                spriteBatch.Draw(frame, box, Color.White * appear);
            if (_media.Animated)
                DrawPlaybackLine(spriteBatch, box);

            Rectangle closeBox = new Rectangle(box.Center.X - 70, box.Bottom + 20, 140, 36);
            bool closeHover = closeBox.Contains(mouse);
            Utils.DrawInvBG(spriteBatch, closeBox, closeHover ? new Color(73, 94, 171) : new Color(63, 82, 151) * 0.8f);
            DrawCentered(spriteBatch, font, "Close", closeBox.Center.X, closeBox.Y + 7, closeHover ? new Color(255, 231, 69) : Color.White, 1f);
            if (closeHover)
                hovered = "close media";

            // any left or right click closes it, anywhere on screen, not only on Close; clicks in
            // the first five frames are ignored so the opening click can't shut it.
            if (_lightboxTicks > 5 && ((_capturedLeft && _capturedLeftRelease) || (_capturedRight && _capturedRightRelease)))
            {
                _capturedLeftRelease = false;
                _capturedRightRelease = false;
                _lightbox = false;
                SoundEngine.PlaySound(SoundID.MenuClose);
            }
        }

        /// <summary>the server's notes if it sent any, otherwise a placeholder line</summary>
        private static string[] GetNoteLines(DynamicSpriteFont font, int width, out int count)
        {
            string notes = _manifest?.Notes;
            // empty or whitespace notes give one fixed line.
            if (string.IsNullOrWhiteSpace(notes))
            {
                count = 1;
                return new[] { "A new version of the client is ready." };
            }
            // wraps at width / 0.9 because lines are drawn at 0.9 scale, e.g. 512 becomes 568
            // unscaled pixels, with at most 8 lines.
            string[] lines = Utils.WordwrapString(Languages.L10n.T(notes.Replace("\r", "")), font, (int)(width / 0.9f), 8, out count);
            // count is raised by one and capped at the same 8; it sets both how many lines Draw
            // prints and the modal's height.
            count = Math.Min(count + 1, 8);
            return lines;
        }

        private static bool DrawButton(SpriteBatch spriteBatch, DynamicSpriteFont font, Rectangle box, string text, Point mouse, ref string hovered)
        {
            // hover uses the mouse passed in, which Draw moves off-screen while the lightbox is
            // up.
            bool hover = box.Contains(mouse);
            Utils.DrawInvBG(spriteBatch, box, hover ? new Color(73, 94, 171) : new Color(63, 82, 151) * 0.8f);
            DrawCentered(spriteBatch, font, text, box.Center.X, box.Y + 9, hover ? new Color(255, 231, 69) : Color.White, 1f);
            if (!hover)
                return false;
            hovered = text;
            // true once per click: the captured release is consumed so later controls in the same
            // frame see no click.
            if (_capturedLeft && _capturedLeftRelease)
            {
                _capturedLeftRelease = false;
                return true;
            }
            return false;
        }

        private static void DrawCentered(SpriteBatch spriteBatch, DynamicSpriteFont font, string text, float centerX, float y, Color color, float scale)
        {
            // measures the translated string, the same one that is drawn, so the centring matches
            // what appears.
            if (string.IsNullOrEmpty(text)) return;
            Vector2 size = font.MeasureString(Languages.L10n.T(text)) * scale;
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, font, Languages.L10n.T(text), new Vector2(centerX - size.X / 2f, y),
                color, 0f, Vector2.Zero, new Vector2(scale), -1f, 2f);
        }
        #endregion
    }
}
