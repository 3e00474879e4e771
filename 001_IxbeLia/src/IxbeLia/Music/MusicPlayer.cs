/*
 * Runs the client's music queue. Commands and the window add Track entries to a shared queue. A
 * background worker thread turns upcoming entries into cached audio files through yt-dlp, and the
 * game thread starts them with Advance and Play. Sync guards the queue, recent ids, history and
 * search results; the worker waits on it, and callers that change the queue wake it with
 * Monitor.PulseAll. Player events and the worker hand work back to the game thread through
 * Main.QueueMainThreadAction, and a generation counter makes events from a replaced player do
 * nothing. Settings round-trip through a JSON preferences file in the music folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.IO;

namespace IxbeLia.Music
{
    /// <summary>Plays local files and links through yt-dlp.</summary>
    public static class MusicPlayer
    {
        /// <summary>Off posts nothing to chat. Commands posts errors and the replies to commands you typed yourself.
        /// All posts every automatic message too.</summary>
        public enum ChatMessageMode { Off, Commands, All }
        /// <summary>
        /// Read by ShouldSay on every Say call. Load and Save in this class do not store it with
        /// the other keys.
        /// </summary>
        [Setting("MusicChatMessages")] public static ChatMessageMode ChatMessages = ChatMessageMode.Commands;
        /// <summary>
        /// Command words and their aliases; nothing in this class reads the list.
        /// </summary>
        internal static readonly string[] CommandNames =
        {
            "play", "p", "firstplay", "playfirst", "pf", "playnext", "playnow", "skip", "next", "stop", "pause", "resume", "unpause",
            "queue", "q", "np", "nowplaying", "volume", "vol", "autoplay", "loop", "shuffle", "qremove", "qclear",
            "music", "loadcookies", "cookies", "ytdlp", "seek", "songs", "musicfolder", "musicui", "player", "mplayer", "miniplayer", "mini",
            "prev", "fav", "background", "bgplay"
        };
        /// <summary>
        /// Colour Say uses when no colour is passed; a caller passing ClientChat.ErrorColor is what
        /// marks a line as an error.
        /// </summary>
        private static readonly Color _musicColor = new Color(255, 170, 225);

        /// <summary>
        /// WorkerLoop keeps looping only while this is true, so clearing it lets the worker thread
        /// end after its current pass.
        /// </summary>
        public static bool Enabled;
        /// <summary>
        /// Kept in 0..1 by Load and SetVolume; Play hands it to each new AudioPlayer.
        /// </summary>
        public static float Volume = 0.6f;
        public static bool AutoplayEnabled;
        /// <summary>
        /// When false, Update pauses playback whenever FocusHelper.AllowMusic is false.
        /// </summary>
        public static bool PlayInBackground = true;
        /// <summary>
        /// Only consulted by SilencesGameMusic.
        /// </summary>
        public static bool MuteGameMusic = true;
        /// <summary>
        /// When true, Play posts a "Now playing" or "Autoplay" line for each started song.
        /// </summary>
        public static bool AnnounceSongs = true;

        /// <summary>
        /// Stored and loaded with the other settings; nothing else in this class reads the two
        /// cookie settings.
        /// </summary>
        public static string CookiesFile = "";
        public static string CookiesFromBrowser = "";
        /// <summary>
        /// Put in front of any query that is not a link; the trailing 1 makes yt-dlp take only the
        /// first search hit.
        /// </summary>
        public static string SearchPrefix = "ytsearch1:";
        /// <summary>
        /// Passed to yt-dlp's -f. The slash-separated choices are tried from left to right, ending
        /// at plain best.
        /// </summary>
        public static string AudioFormat = "bestaudio[ext=m4a]/bestaudio[acodec^=mp4a]/bestaudio/best";
        public static string ExtraYtDlpArguments = "";
        /// <summary>
        /// TrimCache's limit, in megabytes; Load keeps it within 50..100000.
        /// </summary>
        public static int MaxCacheMB = 1024;
        /// <summary>Off plays the queue once, Song repeats the current song, Queue puts each finished song on the back.</summary>
        public enum LoopMode { Off, Song, Queue }
        /// <summary>
        /// CycleLoop steps it Off, Song, Queue and back; Advance reads it to choose the next song.
        /// </summary>
        public static LoopMode Loop = LoopMode.Off;
        /// <summary>
        /// PlayList and ToggleShuffle read or flip it. Turning it off leaves the queue in its mixed
        /// order.
        /// </summary>
        public static bool Shuffle;
        /// <summary>
        /// End inserts ahead of the first autoplay pick. Next and Now insert at the front, and Now
        /// also skips the current song.
        /// </summary>
        internal enum QueuePosition { End, Next, Now }
        /// <summary>Longest video accepted, in minutes. Anything longer is rejected before its file is downloaded,
        /// so a stray ".play" of a 14-hour compilation cannot fill the disk.</summary>
        public static int MaxSongMinutes = 30;
        /// <summary>How many upcoming songs are fetched ahead of time so the next track starts instantly.</summary>
        public static int PrefetchCount = 3;
        /// <summary>Where yt-dlp's releases are downloaded from; the name of the OS's build follows.</summary>
        [Setting("YtDlpReleases")]
        public static string YtDlpReleases = "https://github.com/yt-dlp/yt-dlp/releases/latest/download/";
        // yt-dlp's own name on each OS, and the extension an executable carries there.
        public static string YtDlpUrl
        {
            // Builds the download address for the host: the releases base plus the build name for
            // that OS.
            get
            {
                string asset;
                // Any host that is neither Linux nor Mac gets the Windows executable.
                switch (HostOS.Kind)
                {
                    case HostKind.Linux:
                        // Linux is the only OS here with a separate ARM build; macOS gets one
                        // build whatever the CPU.
                        asset = LibretroCores.IsArm64 ? "yt-dlp_linux_aarch64" : "yt-dlp_linux";
                        break;
                    case HostKind.Mac:
                        asset = "yt-dlp_macos";
                        break;
                    default:
                        asset = "yt-dlp.exe";
                        break;
                }
                return YtDlpReleases + asset;
            }
        }
        // yt-dlp's YouTube N-challenge solver needs a JavaScript runtime, so this points at the standalone Deno build.
        public static string DenoUrl
        {
            // Builds the Deno zip address from a target triple. Unlike YtDlpUrl it is fixed and
            // ignores YtDlpReleases.
            get
            {
                string asset;
                switch (HostOS.Kind)
                {
                    case HostKind.Linux:
                        // ARM hosts get the aarch64 triple on Linux and Mac; any other host gets
                        // the x86_64 Windows one, whatever its CPU.
                        asset = LibretroCores.IsArm64 ? "aarch64-unknown-linux-gnu" : "x86_64-unknown-linux-gnu";
                        break;
                    case HostKind.Mac:
                        asset = LibretroCores.IsArm64 ? "aarch64-apple-darwin" : "x86_64-apple-darwin";
                        break;
                    default:
                        asset = "x86_64-pc-windows-msvc";
                        break;
                }
                return "https://github.com/denoland/deno/releases/latest/download/deno-" + asset + ".zip";
            }
        }
        /// <summary>
        /// Gives YtDlpPath and DenoPath the executable names each OS expects.
        /// </summary>
        private static string ExeSuffix
        {
            get { return HostOS.IsWindows ? ".exe" : ""; }
        }
        /// <summary>
        /// The settings file, the song cache and the helper binaries all live under this folder.
        /// </summary>
        public static string MusicFolder
        {
            get { return Path.Combine(ClientSettings.IxbeLiaFolder, "Music"); }
        }

        /// <summary>
        /// Cache folder that DownloadAudio writes into and TrimCache trims.
        /// </summary>
        public static string SongsFolder
        {
            get { return Path.Combine(MusicFolder, "Songs"); }
        }

        public static string BinFolder
        {
            get { return Path.Combine(MusicFolder, "bin"); }
        }

        /// <summary>
        /// Resolve, FetchAutoplay and SearchYouTube test for this file before relying on yt-dlp.
        /// </summary>
        public static string YtDlpPath
        {
            get { return Path.Combine(BinFolder, "yt-dlp" + ExeSuffix); }
        }

        public static string DenoPath
        {
            get { return Path.Combine(BinFolder, "deno" + ExeSuffix); }
        }
        /// <summary>One song in the queue or playing.</summary>
        public sealed class Track
        {
            /// <summary>
            /// Library key. It is a bare YouTube id, "extractor:id" for other sites, or "file:"
            /// plus a full path for unlisted local files. FetchAutoplay relies on this shape to
            /// choose seeds.
            /// </summary>
            public string Id;
            public string Title;
            /// <summary>
            /// Seconds; 0 when unknown, and Display then leaves the length off.
            /// </summary>
            public double Duration;
            /// <summary>
            /// The typed query or link. Resolve overwrites it with the real address when it follows
            /// a short link.
            /// </summary>
            public string Source;
            /// <summary>
            /// Null until the audio is on disk. The worker and Advance only start entries whose
            /// file is set.
            /// </summary>
            public string FilePath;
            /// <summary>
            /// Marks FetchAutoplay's picks. They stay behind requested songs and are not put back
            /// on the queue by Queue looping.
            /// </summary>
            public bool Autoplay;
            public string RequestedBy;
            /// <summary>
            /// Title, or Source when there is no title, plus the length when known: Title "Song"
            /// with Duration 225 gives "Song (3:45)".
            /// </summary>
            public string Display
            {
                get
                {
                    string duration = Duration > 0 ? " (" + FormatTime(TimeSpan.FromSeconds(Duration)) + ")" : "";
                    return (string.IsNullOrEmpty(Title) ? Source : Title) + duration;
                }
            }
        }
        // State is shared: the worker thread fills it while the game UI reads it.
        internal static readonly object Sync = new object();
        /// <summary>
        /// Index 0 is the next song. Only the head can start, and only once its FilePath is set.
        /// </summary>
        internal static readonly List<Track> TrackQueue = new List<Track>();
        /// <summary>
        /// Ids of started songs, newest last, capped at 50. FetchAutoplay seeds from it and skips
        /// ids already in it.
        /// </summary>
        private static readonly List<string> _recentIds = new List<string>();
        /// <summary>
        /// Songs that have finished or been skipped, newest last, capped at 100. Previous pops from
        /// the end.
        /// </summary>
        private static readonly List<Track> _history = new List<Track>();
        private static Preferences _config;
        /// <summary>
        /// Set only in Play and cleared by Advance and Stop. It is read without the lock, so
        /// readers copy it to a local first.
        /// </summary>
        internal static Track CurrentTrack;
        private static AudioPlayer _player;
        /// <summary>
        /// Changed only under Sync, so EnsureWorker cannot start a second worker thread.
        /// </summary>
        private static bool _workerRunning;
        /// <summary>
        /// Read without a lock by NowPlayingText, Loading and SearchYouTube.
        /// </summary>
        internal static volatile bool Installing;
        /// <summary>
        /// Stops the worker from starting a second autoplay fetch while one is running.
        /// </summary>
        private static bool _autoplayFetching;
        /// <summary>
        /// Bumped by Play and StopPlayer. Player callbacks compare it with the value they captured,
        /// so callbacks from an old player do nothing.
        /// </summary>
        private static int _generation;
        /// <summary>
        /// True only while Update has paused for lost focus, so Update resumes only a pause it made
        /// itself.
        /// </summary>
        private static bool _focusPaused;

        /// <summary>In Commands mode, how long after a typed .command its replies still go out.</summary>
        private const int TypedCommandWindowMs = 20000;
        /// <summary>
        /// Environment.TickCount of the last typed command. It is volatile because Say also runs on
        /// the worker thread.
        /// </summary>
        private static volatile int _typedCommandTick;
        private static volatile bool _typedCommandSeen;

        public static MusicPlayer.Track Current
        {
            get { return CurrentTrack; }
        }
        /// <summary>
        /// Both Load and Save use this file, and MusicPlayerWindow stores its settings in it too.
        /// </summary>
        private static string ConfigPath
        {
            get { return Path.Combine(MusicFolder, "CylaVel.json"); }
        }

        /// <summary>A song is loaded and not paused.</summary>
        public static bool IsPlaying
        {
            // False while paused for any reason, including focus and video pauses.
            get { return _player != null && _player.IsAlive && !_player.IsPaused; }
        }

        /// <summary>You paused it. Focus pausing does not count, because nothing was asked for.</summary>
        public static bool IsPaused
        {
            get { return _player != null && _player.IsAlive && _player.IsPaused && !_focusPaused; }
        }

        /// <summary>Whether the player is sounding, so the GUI can drop Terraria's own music while it runs.</summary>
        public static bool SilencesGameMusic
        {
            // Stays true through a focus pause but not through a user or video pause, so game
            // music only returns when the music was stopped on purpose.
            get { return MuteGameMusic && _player != null && _player.IsAlive && (!_player.IsPaused || _focusPaused); }
        }

        public static int QueueCount
        {
            // Takes the lock because the worker thread changes the queue.
            get { lock (Sync) return TrackQueue.Count; }
        }

        public static void Load()
        {
            // Keeps the MediaFocus handlers from being attached twice when Load runs again.
            if (!_listening)
            {
                _listening = true;
                // Another player (a video) claiming the output pauses this one, and it resumes when that player lets go.
                MediaFocus.Claimed += OnMediaClaimed;
                MediaFocus.Released += OnMediaReleased;
            }

            try
            {
                Directory.CreateDirectory(MusicFolder);
                _config = new Preferences(ConfigPath, false, false);
                // When there is no readable file (for example on first run), the current values
                // are written out as the defaults and nothing is read.
                if (!_config.Load())
                {
                    Save();
                    return;
                }

                Enabled = _config.Get("Enabled", false);
                // Values from the file are clamped to the same ranges the setters use: a stored
                // Volume of 1.5 becomes 1.
                Volume = MathHelper.Clamp(_config.Get("Volume", 0.6f), 0f, 1f);
                AutoplayEnabled = _config.Get("Autoplay", false);
                PlayInBackground = _config.Get("PlayInBackground", true);
                MuteGameMusic = _config.Get("MuteTerrariaMusic", true);
                AnnounceSongs = _config.Get("AnnounceSongs", true);
                // The ?? guards against a key stored as null, so later string code never sees
                // null.
                CookiesFile = _config.Get("CookiesFile", "") ?? "";
                CookiesFromBrowser = _config.Get("CookiesFromBrowser", "") ?? "";
                SearchPrefix = _config.Get("SearchPrefix", "ytsearch1:") ?? "ytsearch1:";
                AudioFormat = _config.Get("AudioFormat", AudioFormat) ?? AudioFormat;
                ExtraYtDlpArguments = _config.Get("ExtraYtDlpArguments", "") ?? "";
                // Ranges: cache 50..100000 MB, song length 1..600 minutes, prefetch 1..20 songs.
                MaxCacheMB = Utils.Clamp(_config.Get("MaxCacheMB", 1024), 50, 100000);
                MaxSongMinutes = Utils.Clamp(_config.Get("MaxSongMinutes", 30), 1, 600);
                PrefetchCount = Utils.Clamp(_config.Get("PrefetchSongs", 3), 1, 20);
                // Case-insensitive. An unknown name makes TryParse set Loop to its default, Off.
                Enum.TryParse(_config.Get("Loop", "Off"), true, out Loop);
                Shuffle = _config.Get("Shuffle", false);
                MusicPlayerWindow.LoadSettings(_config);
            }
            catch (Exception ex)
            {
                // A failure part way leaves the fields read so far at their new values and the
                // rest unchanged.
                ClientLog.LogException(ex);
            }
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(MusicFolder);
                // Lets Save run before Load has ever made the preferences object.
                if (_config == null)
                    _config = new Preferences(ConfigPath, false, false);

                // Clears the file's keys so only the values written below remain, the window's
                // included.
                _config.Clear();
                _config.Put("Enabled", Enabled);
                _config.Put("Volume", Volume);
                _config.Put("Autoplay", AutoplayEnabled);
                _config.Put("PlayInBackground", PlayInBackground);
                _config.Put("MuteTerrariaMusic", MuteGameMusic);
                _config.Put("AnnounceSongs", AnnounceSongs);
                _config.Put("CookiesFile", CookiesFile);
                _config.Put("CookiesFromBrowser", CookiesFromBrowser);
                _config.Put("SearchPrefix", SearchPrefix);
                _config.Put("AudioFormat", AudioFormat);
                _config.Put("ExtraYtDlpArguments", ExtraYtDlpArguments);
                _config.Put("MaxCacheMB", MaxCacheMB);
                _config.Put("MaxSongMinutes", MaxSongMinutes);
                _config.Put("PrefetchSongs", PrefetchCount);
                _config.Put("Loop", Loop.ToString());
                _config.Put("Shuffle", Shuffle);
                MusicPlayerWindow.SaveSettings(_config);
                _config.Save(true);
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
        }

        /// <summary>
        /// Hours are not wrapped into days: 3725 s gives "1:02:05", 225 s gives "3:45", and 25 h
        /// gives "25:00:00".
        /// </summary>
        public static string FormatTime(TimeSpan time)
        {
            return time.TotalHours >= 1
                ? ((int)time.TotalHours) + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00")
                : ((int)time.TotalMinutes) + ":" + time.Seconds.ToString("00");
        }

        #region Chat output

        internal static void MarkTypedCommand()
        {
            // Opens the window in which ShouldSay lets Commands-mode replies through.
            _typedCommandTick = Environment.TickCount;
            _typedCommandSeen = true;
        }

        private static bool ShouldSay(bool error)
        {
            switch (ChatMessages)
            {
                case ChatMessageMode.Off:
                    return false;
                case ChatMessageMode.All:
                    return true;
                default:
                    // The unchecked subtraction stays correct when TickCount wraps negative, as
                    // long as the gap is under int range. For example, typed at 5000 and asked at
                    // 12000 gives 7000 < 20000, so the reply is posted. _typedCommandSeen keeps
                    // the zero starting tick from counting as a command.
                    return error || (_typedCommandSeen && unchecked(Environment.TickCount - _typedCommandTick) < TypedCommandWindowMs);
            }
        }

        /// <summary>Posts a line; Commands mode repeats only your own commands. Errors go out in every mode but Off.</summary>
        internal static void Say(string text, Color? color = null)
        {
            // A line counts as an error only when its colour equals ClientChat.ErrorColor.
            if (!ShouldSay(color == ClientChat.ErrorColor))
                return;
            Color c = color ?? _musicColor;
            // Main.NewText is queued to the main thread because Say is also called from the worker
            // thread and from player callbacks.
            Main.QueueMainThreadAction(delegate
            {
                Main.NewText(IxbeLia.Languages.L10n.T("[Music] " + text), c.R, c.G, c.B);
            });
        }

        internal static void SayError(string text)
        {
            Say(text, ClientChat.ErrorColor);
        }

        #endregion

        public static string NowPlayingText
        {
            get
            {
                // Copies the shared fields to locals so they cannot become null between the check
                // and their use.
                Track track = CurrentTrack;
                AudioPlayer player = _player;
                if (track == null || player == null)
                {
                    if (Installing)
                        return "Installing yt-dlp...";
                    if (QueueCount > 0)
                        return "Loading next song...";
                    return "Nothing playing";
                }

                string title = string.IsNullOrEmpty(track.Title) ? track.Source : track.Title;
                // A title longer than 38 characters is cut to 36 characters plus "...".
                if (title.Length > 38)
                    title = title.Substring(0, 36) + "...";
                // Until the player has read the file's length, the length yt-dlp reported is
                // shown.
                TimeSpan length = player.Duration.Ticks > 0 ? player.Duration : TimeSpan.FromSeconds(track.Duration);
                return (player.IsPaused ? "Paused: " : "Playing: ") + title + "  " + FormatTime(player.Position) + " / " + FormatTime(length);
            }
        }

        /// <summary>
        /// Saves first, so the choice is kept even if what follows fails.
        /// </summary>
        public static void SetEnabled(bool enabled)
        {
            Enabled = enabled;
            Save();
            if (!enabled)
            {
                // Turning off also clears the queue. The worker sees Enabled false on its next
                // pass and ends.
                Stop(true);
                Say("Music module off.");
                return;
            }
            Say("Music module on. Use .play <song or link>.");
            // Passing no callback only makes sure yt-dlp is there; it does not start the worker.
            YtDlp.EnsureYtDlp(null);
        }

        /// <summary>
        /// Turns the module on if needed, queues the query at the given position, reports it, and
        /// then starts the worker. A query that needs downloading waits for yt-dlp first.
        /// </summary>
        internal static void Request(string query, QueuePosition position)
        {
            if (!Enabled)
            {
                Enabled = true;
                Save();
                Say("Music module on.");
            }

            query = MusicLinks.NormalizeQuery(query);
            Track track = new Track { Source = query };

            // A literal file path or a saved song never needs the network.
            string local = FindLocalFile(query);
            if (local != null)
            {
                track.FilePath = local;
                // Matches the library by full path, ignoring case, so a saved song keeps its
                // title, key and length.
                MusicLibrary.Song known = MusicLibrary.All().FirstOrDefault(delegate (MusicLibrary.Song s)
                {
                    return s.File != null && string.Equals(Path.GetFullPath(s.File), local, StringComparison.OrdinalIgnoreCase);
                });
                track.Title = (known != null ? known.Title : null) ?? Path.GetFileNameWithoutExtension(local);
                // A file not in the library gets a "file:" id, which FetchAutoplay never uses as a
                // seed.
                track.Id = (known != null ? known.Key : null) ?? "file:" + local;
                track.Duration = known != null ? known.Duration : 0;
            }

            lock (Sync)
            {
                switch (position)
                {
                    case QueuePosition.End:
                        // Requested songs go ahead of autoplay's picks.
                        int firstAuto = TrackQueue.FindIndex(delegate (Track t) { return t.Autoplay; });
                        TrackQueue.Insert(firstAuto < 0 ? TrackQueue.Count : firstAuto, track);
                        break;
                    default:
                        TrackQueue.Insert(0, track);
                        break;
                }
            }

            bool idle = CurrentTrack == null;
            // Now with a song playing skips it at once. If the new head has no file yet, Advance
            // finds nothing ready and the worker starts it once it is downloaded.
            if (position == QueuePosition.Now && !idle)
            {
                Say("Playing now: " + query);
                Advance(true);
            }
            else if (idle)
            {
                Say("Searching: " + query);
            }
            else
            {
                // Next always reports position 1, since it inserts at the front.
                Say((position == QueuePosition.Next ? "Queued first: " : "Queued: ") + query + "  (#" + (position == QueuePosition.End ? QueueCount : 1) + ")");
            }

            // A saved song plays even before yt-dlp finishes installing.
            if (track.FilePath != null)
            {
                EnsureWorker();
                return;
            }
            YtDlp.EnsureYtDlp(EnsureWorker);
        }

        /// <summary>Where a query already points at a file on disk or in the saved library.</summary>
        private static string FindLocalFile(string query)
        {
            try
            {
                // The invalid-character test comes first, so text that cannot be a path is not
                // passed to File.Exists.
                if (query.IndexOfAny(Path.GetInvalidPathChars()) < 0 && File.Exists(query))
                    return Path.GetFullPath(query);

                if (query.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    // A link is looked up by its YouTube id first, then by the exact address of a
                    // downloaded song.
                    Match id = YouTubeIdPattern.Match(query);
                    string file;
                    if (id.Success && MusicLibrary.TryGetFile(id.Groups[1].Value, out file))
                        return file;
                    MusicLibrary.Song byUrl = MusicLibrary.All().FirstOrDefault(delegate (MusicLibrary.Song s)
                    {
                        return s.Downloaded && string.Equals(s.Url, query, StringComparison.OrdinalIgnoreCase);
                    });
                    return byUrl == null ? null : byUrl.File;
                }

                // Plain text matches the exact title of a downloaded song, ignoring case.
                MusicLibrary.Song byTitle = MusicLibrary.All().FirstOrDefault(delegate (MusicLibrary.Song s)
                {
                    return s.Downloaded && string.Equals(s.Title, query, StringComparison.OrdinalIgnoreCase);
                });
                return byTitle == null ? null : byTitle.File;
            }
            catch
            {
            }
            // Any exception above counts as no local file.
            return null;
        }

        private static void EnsureWorker()
        {
            lock (Sync)
            {
                // A running worker is only woken, so it rechecks the queue before its one-second
                // wait is up.
                if (_workerRunning)
                {
                    Monitor.PulseAll(Sync);
                    return;
                }
                // Set under the lock before the thread starts, so two callers cannot both start
                // one.
                _workerRunning = true;
            }
            // A background thread, so it does not keep the game process alive.
            new Thread(WorkerLoop) { IsBackground = true, Name = "IxbeLia Music Worker" }.Start();
        }

        private static void WorkerLoop()
        {
            try
            {
                while (Enabled)
                {
                    // Prefetch off the game thread, and start the next song as soon as the last one ends.
                    Track toFetch = null;
                    bool startNext = false;
                    bool needSeed = false;
                    lock (Sync)
                    {
                        // Picks the first entry without a file among the first PrefetchCount. With
                        // a count of 3 and [ready, pending, pending, pending], the entry at index
                        // 1 is fetched and the one at index 3 waits.
                        for (int i = 0; i < Math.Min(PrefetchCount, TrackQueue.Count); i++)
                        {
                            if (TrackQueue[i].FilePath == null)
                            {
                                toFetch = TrackQueue[i];
                                break;
                            }
                        }
                        // A worker pass can only start the next song when nothing is playing, the
                        // head is downloaded, and no start is already queued.
                        startNext = !_advancePending && CurrentTrack == null && TrackQueue.Count > 0 && TrackQueue[0].FilePath != null;
                        if (startNext)
                        {
                            // Hold this off until the deferred Advance runs, or the next tick queues a second one and the
                            // second replaces the first once its file is ready, playing two songs at once.
                            _advancePending = true;
                        }
                        // Autoplay only looks for a song when the queue is empty and something has
                        // been played to seed from.
                        needSeed = AutoplayEnabled && TrackQueue.Count == 0 && !_autoplayFetching && _recentIds.Count > 0;
                    }

                    if (startNext)
                        Main.QueueMainThreadAction(delegate { if (CurrentTrack == null) Advance(false); });

                    if (toFetch != null)
                    {
                        Resolve(toFetch);
                        // Loops straight back after each download, so the next pending entry or a
                        // start is handled without waiting.
                        continue;
                    }

                    if (needSeed)
                    {
                        FetchAutoplay();
                        continue;
                    }

                    lock (Sync)
                        Monitor.Wait(Sync, 1000);
                }
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
            finally
            {
                // Cleared on any exit, so the next EnsureWorker call can start a fresh thread.
                lock (Sync)
                    _workerRunning = false;
            }
        }

        /// <summary>Turns a queued item into a local file, caching the audio.</summary>
        private static void Resolve(Track track)
        {
            // Without yt-dlp the entry is dropped and no message is posted.
            if (!File.Exists(YtDlpPath))
            {
                lock (Sync)
                    TrackQueue.Remove(track);
                return;
            }

            // A playlist is expanded into one queue item per video rather than downloaded as a single track.
            bool isLink = track.Source.StartsWith("http", StringComparison.OrdinalIgnoreCase);
            // Text that is not a link becomes a search, for example SearchPrefix plus "song name".
            string target = isLink ? track.Source : SearchPrefix + track.Source;

            // Short links hide the real address, so follow the redirects first.
            if (isLink && MusicLinks.IsShortLink(track.Source))
            {
                // Source is rewritten too, so the later playlist and service checks see the real
                // address.
                track.Source = MusicLinks.FollowRedirects(track.Source);
                target = track.Source;
            }

            // The playlist entry is replaced in the queue by its videos, and the worker then
            // fetches them one by one.
            if (isLink && MusicLinks.IsPlaylistLink(track.Source))
            {
                ExpandPlaylist(track);
                return;
            }

            // Music services host no audio, so their pages say what to search for instead.
            if (isLink && MusicLinks.IsLookupService(track.Source))
            {
                // Reads the song's name from the service page and searches for it instead of
                // downloading the link.
                string songName = MusicLinks.SongNameFromPage(track.Source);
                if (string.IsNullOrEmpty(songName))
                {
                    lock (Sync)
                        TrackQueue.Remove(track);
                    SayError("Could not read the song name from " + track.Source);
                    return;
                }
                target = SearchPrefix + songName;
            }

            string file, output, error;
            int code = DownloadAudio(target, track, out file, out output, out error);

            // Sites yt-dlp does not support can still name the song on their page.
            if ((file == null || !File.Exists(file)) && isLink && !MusicLinks.IsLookupService(track.Source) &&
                (error + output).IndexOf("Unsupported URL", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                string pageSong = MusicLinks.SongNameFromPage(track.Source);
                if (!string.IsNullOrEmpty(pageSong))
                    code = DownloadAudio(SearchPrefix + pageSong, track, out file, out output, out error);
            }

            // Any entry that ends with no file on disk is removed and reported.
            if (file == null || !File.Exists(file))
            {
                lock (Sync)
                    TrackQueue.Remove(track);
                SayError("Could not get \"" + track.Source + "\": " + DescribeError(code, output, error));
                return;
            }

            // The library may hand back a different path than the one downloaded; that path is the
            // one played. The cache is trimmed after each download.
            track.FilePath = MusicLibrary.Register(track.Id, track.Title, track.Duration, file, isLink ? track.Source : null);
            TrimCache();
        }

        /// <summary>Downloads into the Songs folder, going through the temp folder when yt-dlp cannot write there.</summary>
        private static int DownloadAudio(string target, Track track, out string file, out string output, out string error)
        {
            // Tries the Songs folder first. Only a write failure (see CouldNotWrite) triggers the
            // retry through the temp folder.
            Directory.CreateDirectory(SongsFolder);
            int code = DownloadAudioTo(SongsFolder, target, track, out file, out output, out error);

            if ((file == null || !File.Exists(file)) && CouldNotWrite(error + "\n" + output))
            {
                string temp = Path.Combine(Path.GetTempPath(), "IxbeLia-songs");
                try
                {
                    Directory.CreateDirectory(temp);
                    string tempFile;
                    code = DownloadAudioTo(temp, target, track, out tempFile, out output, out error);
                    if (tempFile != null && File.Exists(tempFile))
                    {
                        string moved = Path.Combine(SongsFolder, Path.GetFileName(tempFile));
                        // An existing file of the same name is deleted first, because File.Move
                        // will not overwrite.
                        if (File.Exists(moved))
                            File.Delete(moved);
                        File.Move(tempFile, moved);
                        file = moved;
                    }
                }
                catch (Exception ex)
                {
                    // The message is added to the error text so DescribeError can show it.
                    error += "\n" + ex.Message;
                }
            }
            return code;
        }

        private static bool CouldNotWrite(string text)
        {
            // Matches the write errors that yt-dlp or the OS print, without regard to case.
            return text.IndexOf("unable to open for writing", StringComparison.OrdinalIgnoreCase) >= 0
                || text.IndexOf("No such file or directory", StringComparison.OrdinalIgnoreCase) >= 0
                || text.IndexOf("Permission denied", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static int DownloadAudioTo(string folder, string target, Track track, out string file, out string output, out string error)
        {
            // Names the file by video id so it can be found by id later. --no-simulate is needed
            // because --print would otherwise skip the download. The match filter applies the
            // length limit. The two --print lines report the metadata before the download and the
            // final path after it.
            List<string> arguments = new List<string>
            {
                "--no-playlist", "-f", AudioFormat,
                "-o", Path.Combine(folder, "%(id)s.%(ext)s"),
                "--no-simulate", "--no-mtime", "--match-filters", "duration <? " + (MaxSongMinutes * 60),
                "--print", "before_dl:ISAMETA|%(id)s|%(duration)s|%(extractor_key)s|%(title)s",
                "--print", "after_move:ISAFILE|%(filepath)s",
                target
            };
            // Allows five minutes (300000 ms) per download.
            int code = YtDlp.RunYtDlp(arguments, 300000, out output, out error, true, null);
            file = null;
            string gotId = null;
            foreach (string line in output.Split('\n'))
            {
                string text = line.Trim();
                if (text.StartsWith("ISAMETA|"))
                {
                    // Splits into at most five parts so a title containing "|" stays whole:
                    // "ISAMETA|id|212|Youtube|A|B" gives the title "A|B".
                    string[] meta = text.Split(new[] { '|' }, 5);
                    gotId = meta[1];
                    string extractor = meta.Length > 3 ? meta[3] : "Youtube";
                    // YouTube ids, and those with no extractor ("NA"), stay bare. Other sites get
                    // their lowercased extractor key in front, such as "xyz:id".
                    track.Id = extractor.StartsWith("Youtube", StringComparison.OrdinalIgnoreCase) || extractor == "NA"
                        ? gotId : extractor.ToLowerInvariant() + ":" + gotId;
                    // A duration of "NA" fails to parse, which leaves Duration at 0, unknown.
                    double.TryParse(meta[2], NumberStyles.Any, CultureInfo.InvariantCulture, out track.Duration);
                    track.Title = meta.Length > 4 ? meta[4] : track.Source;
                }
                else if (text.StartsWith("ISAFILE|"))
                {
                    // 8 is the length of "ISAFILE|".
                    file = text.Substring(8);
                }
            }

            // Without a usable file line, look for the downloaded file by its id.
            if ((file == null || !File.Exists(file)) && gotId != null)
            {
                try
                {
                    // Falls back to the first file named after the id, skipping yt-dlp's partial
                    // .part and .ytdl files.
                    file = Directory.GetFiles(folder, gotId + ".*")
                        .FirstOrDefault(delegate (string f) { return !f.EndsWith(".part") && !f.EndsWith(".ytdl"); });
                }
                catch
                {
                    file = null;
                }
            }
            return code;
        }

        private static string DescribeError(int code, string output, string error)
        {
            // The checks run in order and the first match wins, so a login hint beats a timeout
            // message.
            string all = error + "\n" + output;
            if (all.Contains("Sign in to confirm") || all.Contains("cookies"))
                return "YouTube asks for a login. Use .loadcookies (cookies.txt) or .loadcookies firefox.";
            if (all.Contains("JavaScript") || all.Contains("js-runtime") || all.Contains("n challenge"))
                return "yt-dlp needs a JavaScript runtime for this video. Run .ytdlp deno once.";
            if (all.Contains("does not pass filter"))
                return "longer than " + MaxSongMinutes + " minutes (MaxSongMinutes in CylaVel.json).";
            // A code of -1 is reported as a timeout.
            if (code == -1)
                return "timed out.";

            // Prefers the last line that starts with ERROR, then the last non-empty line, then the
            // exit code, and caps the result at 200 characters.
            string line = error.Split('\n').Select(delegate (string l) { return l.Trim(); })
                .LastOrDefault(delegate (string l) { return l.StartsWith("ERROR"); });
            if (line == null)
                line = error.Split('\n').Select(delegate (string l) { return l.Trim(); })
                    .LastOrDefault(delegate (string l) { return l.Length > 0; }) ?? "exit code " + code;
            return line.Length > 200 ? line.Substring(0, 200) : line;
        }

        /// <summary>Replaces one queue entry with every video in it, downloading lazily through the prefetch loop.</summary>
        private static void ExpandPlaylist(Track playlist)
        {
            // For a music service, output stays empty, so the parse loop below adds nothing and
            // the service's own list is used.
            string output = "", error = "";
            List<Track> entries = new List<Track>();

            if (MusicLinks.IsLookupService(playlist.Source))
            {
                // Music services list their own tracks.
                try { entries = MusicLinks.ReadServiceCollection(playlist.Source); }
                catch (Exception ex) { error = ex.Message; }
            }
            else
            {
                // --flat-playlist lists the entries without downloading any of them, within a
                // two-minute limit.
                YtDlp.RunYtDlp(new List<string>
                {
                    "--flat-playlist",
                    "--print", "ISAITEM|%(id)s|%(duration)s|%(ie_key)s|%(url)s|%(title)s",
                    playlist.Source
                }, 120000, out output, out error, true, null);
            }

            foreach (string line in output.Split('\n'))
            {
                string text = line.Trim();
                if (!text.StartsWith("ISAITEM|"))
                    continue;
                // Splits into at most six parts so the title, the last field, can contain "|".
                // Shorter lines are skipped.
                string[] parts = text.Split(new[] { '|' }, 6);
                if (parts.Length < 6)
                    continue;
                double length;
                double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out length);
                // An entry from another site carries that site's name in its id.
                bool isYoutube = parts[3].StartsWith("Youtube", StringComparison.OrdinalIgnoreCase) || (parts[3] == "NA" && parts[1].Length == 11);
                string entryId = isYoutube ? parts[1] : parts[3].ToLowerInvariant() + ":" + parts[1];
                Track entry = new Track
                {
                    Id = entryId,
                    Title = parts[5],
                    Duration = length,
                    Source = isYoutube ? "https://www.youtube.com/watch?v=" + parts[1]
                        : (parts[4].StartsWith("http") ? parts[4] : playlist.Source)
                };
                string savedFile;
                // Songs already saved get their file now, so they can play without another
                // download.
                if (MusicLibrary.TryGetFile(entry.Id, out savedFile))
                    entry.FilePath = savedFile;
                // A non-YouTube entry with no address of its own and no saved file cannot be
                // fetched, so it is left out.
                if (entry.FilePath == null && !isYoutube && !parts[4].StartsWith("http"))
                    continue;
                entries.Add(entry);
            }

            lock (Sync)
            {
                // The entries take the playlist's old place. If the playlist was already gone from
                // the queue (for example, cleared), they go on the end.
                int position = TrackQueue.IndexOf(playlist);
                TrackQueue.Remove(playlist);
                if (position < 0)
                    position = TrackQueue.Count;
                TrackQueue.InsertRange(Math.Min(position, TrackQueue.Count), entries);
            }

            // DescribeError is given code 0, so an empty result never reads as a timeout.
            if (entries.Count == 0)
                SayError("The playlist is empty or could not be read: " + DescribeError(0, output, error));
            else
                Say("Queued " + entries.Count + " songs from the playlist.");
        }

        /// <summary>Picks one related, filter-passing video for autoplay.</summary>
        private static void FetchAutoplay()
        {
            string seed;
            lock (Sync)
            {
                // Set under the lock before any slow work, so the worker cannot start a second
                // fetch.
                _autoplayFetching = true;
                // File ids start with "file:" and other sites' ids carry a "site:" prefix. Neither
                // is a YouTube video, so they cannot seed the mix.
                seed = _recentIds.LastOrDefault(delegate (string id) { return !id.StartsWith("file:") && id.IndexOf(':') < 0; });
            }
            try
            {
                if (seed == null || !File.Exists(YtDlpPath))
                    return;

                string output, error;
                // The RD<id> playlist is YouTube's own related-songs mix.
                YtDlp.RunYtDlp(new List<string>
                {
                    "--flat-playlist", "--playlist-items", "2:15",
                    "--print", "ISAITEM|%(id)s|%(duration)s|%(title)s",
                    "https://www.youtube.com/watch?v=" + seed + "&list=RD" + seed
                }, 90000, out output, out error, true, null);

                foreach (string line in output.Split('\n'))
                {
                    string text = line.Trim();
                    if (!text.StartsWith("ISAITEM|"))
                        continue;
                    string[] parts = text.Split(new[] { '|' }, 4);
                    double length;
                    double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out length);
                    lock (Sync)
                    {
                        // A pick must not have played recently and must be within the length limit
                        // (unknown lengths pass). Autoplay must still be on and the queue still
                        // empty.
                        if (_recentIds.Contains(parts[1]) || (length > 0 && length > MaxSongMinutes * 60) || !AutoplayEnabled || TrackQueue.Count > 0)
                            continue;
                        Track pick = new Track
                        {
                            Id = parts[1],
                            Title = parts.Length > 3 ? parts[3] : parts[1],
                            Duration = length,
                            Source = "https://www.youtube.com/watch?v=" + parts[1],
                            Autoplay = true
                        };
                        string savedFile;
                        if (MusicLibrary.TryGetFile(pick.Id, out savedFile))
                            pick.FilePath = savedFile;
                        TrackQueue.Add(pick);
                        // Only one song is queued per fetch. The worker asks again once the queue
                        // is empty.
                        return;
                    }
                }
            }
            finally
            {
                lock (Sync)
                {
                    _autoplayFetching = false;
                    // Nothing was queued, so the seeds are dropped and a failing fetch does not repeat forever.
                    if (TrackQueue.Count == 0)
                        _recentIds.Clear();
                }
            }
        }

        /// <summary>
        /// Ends the current song and starts the next ready one, unless Song looping replays it. It
        /// runs on the game thread and clears the pending flag first so the worker can schedule the
        /// next start.
        /// </summary>
        private static void Advance(bool skipCurrent)
        {
            lock (Sync)
                _advancePending = false;

            Track old = CurrentTrack;
            // The old player is stopped before the next song is chosen, which also makes its late
            // events do nothing.
            StopPlayer();
            CurrentTrack = null;

            Track next = null;
            lock (Sync)
            {
                // Song looping replays the same track unless it is being skipped.
                if (old != null && !skipCurrent && Loop == LoopMode.Song)
                {
                    next = old;
                }
                else
                {
                    // Every started song is remembered (including ones requested at the front), which gives .previous its history.
                    if (old != null && !_goingBack)
                    {
                        _history.Add(old);
                        if (_history.Count > 100)
                            _history.RemoveAt(0);
                    }
                    // Whole-queue looping puts the song that just finished on the back.
                    if (old != null && Loop == LoopMode.Queue && !old.Autoplay && !_goingBack)
                        TrackQueue.Add(old);
                    // A head with no file yet is left in place. The worker starts it once it is
                    // downloaded.
                    if (TrackQueue.Count > 0 && TrackQueue[0].FilePath != null)
                    {
                        next = TrackQueue[0];
                        TrackQueue.RemoveAt(0);
                    }
                }
                Monitor.PulseAll(Sync);
            }

            if (next == null)
            {
                // "Queue finished." is posted only when a song ended by itself, autoplay is off
                // and nothing is queued.
                if (QueueCount == 0 && old != null && !AutoplayEnabled && !skipCurrent)
                    Say("Queue finished.");
                EnsureWorker();
                return;
            }
            Play(next);
        }

        private static bool _pausedForVideo;
        private static bool _listening;

        private static void Play(Track track)
        {
            // Captures this player's generation for its callbacks.
            int generation = ++_generation;
            CurrentTrack = track;
            AudioPlayer player = new AudioPlayer(track.FilePath, Volume);
            player.Finished += delegate
            {
                // Skipping stops the old player before the new one is made, so an event it fires late must not Advance again.
                Main.QueueMainThreadAction(delegate { if (generation == _generation) Advance(false); });
            };
            player.Failed += delegate(string message)
            {
                // Failed reports the error, then skips on to the next song under the same
                // generation check.
                SayError("Could not play " + track.Display + ": " + message);
                Main.QueueMainThreadAction(delegate { if (generation == _generation) Advance(true); });
            };
            _player = player;
            player.Start();
            _pausedForVideo = false;
            // Claims the output as "music". OnMediaClaimed ignores that owner, so this player does
            // not pause itself.
            MediaFocus.Claim("music");

            // Songs that are never played fall out of the cache first.
            try { File.SetLastAccessTimeUtc(track.FilePath, DateTime.UtcNow); }
            catch { }

            lock (Sync)
            {
                if (track.Id != null)
                {
                    // Moves the id to the end, so the list stays newest-last without duplicates,
                    // capped at 50.
                    _recentIds.Remove(track.Id);
                    _recentIds.Add(track.Id);
                    if (_recentIds.Count > 50)
                        _recentIds.RemoveAt(0);
                }
                // Wakes the worker so it can prefetch further ahead.
                Monitor.PulseAll(Sync);
            }

            if (AnnounceSongs)
                Say((track.Autoplay ? "Autoplay: " : "Now playing: ") + track.Display);

            if (track.Id != null)
            {
                string id = track.Id;
                // Recorded on a pool thread so library writes do not hold up the game thread.
                System.Threading.Tasks.Task.Run(delegate { MusicLibrary.NotePlayed(id); });
            }
            MusicPlayerWindow.OnSongStarted();
            EnsureWorker();
        }

        private static void StopPlayer()
        {
            // Bumps the generation even with no player, so any queued Finished or Failed action
            // becomes a no-op.
            _generation++;
            if (_player != null)
                _player.Stop();
            _player = null;
            _focusPaused = false;
        }

        #region Controls

        /// <summary>
        /// With clearQueue false the queue is kept, so the worker can start its ready head.
        /// </summary>
        public static void Stop(bool clearQueue)
        {
            StopPlayer();
            CurrentTrack = null;
            if (clearQueue)
            {
                lock (Sync)
                {
                    TrackQueue.Clear();
                    _recentIds.Clear();
                    Monitor.PulseAll(Sync);
                }
            }
        }

        public static void Skip(int count = 1)
        {
            lock (Sync)
            {
                // Removes count-1 entries, then Advance skips the current song. With count 3 and
                // [A, B, C, D], A and B go and C plays; a count of 1 or less removes nothing.
                for (int i = 1; i < count && TrackQueue.Count > 0; i++)
                    TrackQueue.RemoveAt(0);
            }
            if (CurrentTrack == null && QueueCount == 0)
            {
                Say("Nothing to skip.");
                return;
            }
            Say("Skipped" + (CurrentTrack != null ? ": " + CurrentTrack.Display : ".") );
            Advance(true);
        }

        public static void Pause()
        {
            if (_player == null) { Say("Nothing playing."); return; }
            // Both flags are cleared, so neither Update nor OnMediaReleased will resume a pause
            // the user asked for.
            _player.Pause();
            _focusPaused = false;
            _pausedForVideo = false;
            Say("Paused.");
        }

        public static void Resume()
        {
            if (_player == null) { Say("Nothing playing."); return; }
            _player.Resume();
            _focusPaused = false;
            _pausedForVideo = false;
            // Claims the output again, so a video holding it is paused in turn.
            MediaFocus.Claim("music");
            Say("Resumed.");
        }

        public static void TogglePause()
        {
            // IsPaused excludes focus pauses, so toggling a focus-paused song pauses it for real.
            if (IsPaused) Resume(); else Pause();
        }

        /// <summary>Takes effect at once.</summary>
        public static void SetVolume(float volume)
        {
            // Applied to the live player too, so the change is heard at once.
            Volume = MathHelper.Clamp(volume, 0f, 1f);
            if (_player != null)
                _player.Volume = Volume;
        }

        internal static void Seek(string args)
        {
            if (_player == null) { Say("Nothing playing."); return; }
            // Each colon part shifts the running total by 60. "1:30" gives 1*60+30 = 90 s,
            // "1:02:03" gives 3723 s, and decimals are accepted.
            string[] parts = args.Split(':');
            double total = 0;
            foreach (string part in parts)
            {
                double value;
                if (!double.TryParse(part, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    SayError("Usage: .seek 1:30  (or .seek 90)");
                    return;
                }
                total = total * 60 + value;
            }
            _player.Seek(TimeSpan.FromSeconds(total));
            Say("Seek to " + FormatTime(TimeSpan.FromSeconds(total)) + ".");
        }

        internal static void ShowQueue()
        {
            List<Track> snapshot;
            // Copies under the lock so the chat lines are built without holding it.
            lock (Sync)
                snapshot = TrackQueue.ToList();

            Say(NowPlayingText + (Loop != LoopMode.Off ? "  [loop " + Loop.ToString().ToLower() + "]" : ""));
            if (snapshot.Count == 0)
            {
                Say("The queue is empty." + (AutoplayEnabled ? " Autoplay will pick related songs." : ""), ClientChat.InfoColor);
                return;
            }
            // Shows at most 10 entries. "..." marks entries whose file is not downloaded yet.
            for (int i = 0; i < Math.Min(10, snapshot.Count); i++)
                Say((i + 1) + ". " + snapshot[i].Display + (snapshot[i].Autoplay ? "  (autoplay)" : "") + (snapshot[i].FilePath == null ? "  ..." : ""), ClientChat.InfoColor);
            if (snapshot.Count > 10)
                Say("... and " + (snapshot.Count - 10) + " more.", ClientChat.InfoColor);
        }

        internal static void ShowLibrary(string filter)
        {
            // Only downloaded songs, sorted by title; the first 12 are listed.
            List<MusicLibrary.Song> matches = new List<MusicLibrary.Song>(MusicLibrary.Search(filter).Where(delegate (MusicLibrary.Song s) { return s.Downloaded; })).OrderBy(delegate (MusicLibrary.Song s) { return s.Title; }).ToList();
            if (matches.Count == 0)
            {
                Say("No downloaded songs" + (filter.Length > 0 ? " match '" + filter + "'" : "") + ".");
                return;
            }
            Say(matches.Count + " downloaded song(s) (.play <title> plays the saved file, .musicui shows them all):");
            foreach (MusicLibrary.Song song in matches.Take(12))
                Say(song.Display, ClientChat.InfoColor);
        }

        #endregion

        #region Cache and autoplay

        /// <summary>
        /// Deletes the least recently used files until the Songs folder fits in MaxCacheMB. The
        /// playing song, queued files and files the library protects are never deleted.
        /// </summary>
        private static void TrimCache()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(SongsFolder);
                FileInfo[] files = dir.GetFiles();
                // 1024 MB gives a limit of 1073741824 bytes.
                long limit = (long)MaxCacheMB * 1024 * 1024;
                long size = files.Sum(delegate (FileInfo f) { return f.Length; });
                if (size <= limit)
                    return;

                string playing = CurrentTrack != null ? CurrentTrack.FilePath : null;
                HashSet<string> protectedFiles = MusicLibrary.ProtectedFiles();
                HashSet<string> queued;
                lock (Sync)
                    queued = new HashSet<string>(TrackQueue.Where(delegate (Track t) { return t.FilePath != null; }).Select(delegate (Track t) { return t.FilePath; }), StringComparer.OrdinalIgnoreCase);

                // Oldest access first, stopping once the total is under the limit.
                foreach (FileInfo file in files.OrderBy(delegate (FileInfo f) { return f.LastAccessTimeUtc; }))
                {
                    if (size <= limit)
                        break;
                    if (string.Equals(file.FullName, playing, StringComparison.OrdinalIgnoreCase) || queued.Contains(file.FullName) || protectedFiles.Contains(file.FullName))
                        continue;
                    size -= file.Length;
                    file.Delete();
                }
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
        }

        #endregion

        /// <summary>
        /// Captures the 11-character id that follows youtu.be/, v=, /shorts/, /live/ or /embed/,
        /// ignoring case.
        /// </summary>
        internal static readonly System.Text.RegularExpressions.Regex YouTubeIdPattern = new System.Text.RegularExpressions.Regex(@"(?:youtu\.be/|v=|/shorts/|/live/|/embed/)([A-Za-z0-9_-]{11})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        #region Search, window and media controls

        /// <summary>One YouTube search result, for the window.</summary>
        public sealed class SearchResult
        {
            public string Id;
            public string Title;
            public double Duration;
            public string Channel;
        }

        /// <summary>
        /// True from the start of SearchYouTube until its background search finishes.
        /// </summary>
        public static bool Searching { get; private set; }
        public static string SearchedFor { get; private set; } = "";
        private static List<SearchResult> _searchResults = new List<SearchResult>();
        /// <summary>
        /// Set by the worker when it queues a start and cleared by Advance, so only one deferred
        /// start is pending at a time.
        /// </summary>
        private static bool _advancePending;
        /// <summary>
        /// True only during Previous's call to Advance.
        /// </summary>
        private static bool _goingBack;

        public static List<SearchResult> SearchResults
        {
            // Returns a copy, so the window never iterates a list the search task is replacing.
            get { lock (Sync) return _searchResults.ToList(); }
        }

        /// <summary>The playing song's library key, which the window uses to tell which result is the one sounding now.</summary>
        public static string CurrentKey
        {
            get { return CurrentTrack != null ? CurrentTrack.Id : null; }
        }

        public static bool HasSong
        {
            // True only when both a player and a track exist.
            get { return _player != null && CurrentTrack != null; }
        }

        /// <summary>How far into the current song playback has got. Zero until the file has opened.</summary>
        public static TimeSpan Position
        {
            get { return _player != null ? _player.Position : TimeSpan.Zero; }
        }

        /// <summary>Falls back to the chosen track's duration while the file is still opening.</summary>
        public static TimeSpan Length
        {
            get
            {
                AudioPlayer player = _player;
                Track track = CurrentTrack;
                if (player != null && player.Duration.Ticks > 0) return player.Duration;
                if (track != null && track.Duration > 0) return TimeSpan.FromSeconds(track.Duration);
                return TimeSpan.Zero;
            }
        }

        /// <summary>A sound is coming, so the empty Now playing area should say so instead of claiming nothing is playing.</summary>
        public static bool Loading
        {
            get { return CurrentTrack == null && (QueueCount > 0 || Installing); }
        }

        /// <summary>A copy of the upcoming songs, in order.</summary>
        public static List<Track> QueueSnapshot()
        {
            lock (Sync)
                return TrackQueue.ToList();
        }

        /// <summary>How many songs can be skipped back to.</summary>
        public static int HistoryCount
        {
            get { lock (Sync) return _history.Count; }
        }

        public static Track TrackFor(MusicLibrary.Song song)
        {
            // FilePath is set only when the song is downloaded. Otherwise the worker fetches it
            // from Source.
            return new Track
            {
                Id = song.Key,
                Title = song.Title,
                Duration = song.Duration,
                Source = song.Source,
                FilePath = song.Downloaded ? song.File : null
            };
        }

        public static Track TrackFor(SearchResult result)
        {
            string file;
            // A result already in the library plays its saved file.
            return new Track
            {
                Id = result.Id,
                Title = result.Title,
                Duration = result.Duration,
                Source = "https://www.youtube.com/watch?v=" + result.Id,
                FilePath = MusicLibrary.TryGetFile(result.Id, out file) ? file : null
            };
        }

        /// <summary>
        /// Turns the module on like Request does, without the chat line.
        /// </summary>
        private static void EnableQuietly()
        {
            if (!Enabled)
            {
                Enabled = true;
                Save();
            }
        }

        /// <summary>Gets moving on a track, downloading it if it is not saved yet.</summary>
        private static void Kick(Track track)
        {
            // A downloaded track needs only the worker; anything else waits for yt-dlp first.
            if (track != null && track.FilePath != null)
                EnsureWorker();
            else
                YtDlp.EnsureYtDlp(EnsureWorker);
        }

        public static void PlayList(IList<Track> tracks, int start, string label = null)
        {
            if (tracks == null || tracks.Count == 0)
                return;
            EnableQuietly();
            start = Utils.Clamp(start, 0, tracks.Count - 1);
            // Rotates the list so the chosen song leads: [A, B, C, D] with start 2 becomes [C, D,
            // A, B].
            List<Track> ordered = tracks.Skip(start).Concat(tracks.Take(start)).ToList();
            // Shuffle keeps the chosen song first and mixes the rest.
            if (Shuffle && ordered.Count > 2)
            {
                Track first = ordered[0];
                ordered = new List<Track> { first }.Concat(ordered.Skip(1).OrderBy(delegate (Track _) { return Main.rand.Next(); })).ToList();
            }
            lock (Sync)
            {
                // Replaces the whole queue, autoplay picks included.
                TrackQueue.Clear();
                TrackQueue.AddRange(ordered);
                Monitor.PulseAll(Sync);
            }
            Say("Playing " + (label ?? ordered[0].Display) + (ordered.Count > 1 ? " (" + ordered.Count + " songs)" : ""));
            // Skips the current song. If the new head is not downloaded yet, nothing plays until
            // the worker has fetched it.
            if (CurrentTrack != null)
                Advance(true);
            Kick(ordered[0]);
        }

        public static void PlayNow(Track track)
        {
            if (track == null)
                return;
            EnableQuietly();
            lock (Sync)
            {
                // Goes in front of everything, then any current song is skipped.
                TrackQueue.Insert(0, track);
                Monitor.PulseAll(Sync);
            }
            if (CurrentTrack != null)
                Advance(true);
            Kick(track);
        }

        public static void Enqueue(IList<Track> tracks, bool next = false)
        {
            if (tracks == null || tracks.Count == 0)
                return;
            EnableQuietly();
            lock (Sync)
            {
                // Next puts the tracks at the front. Otherwise they go in ahead of the first
                // autoplay pick, as in Request.
                if (next)
                    TrackQueue.InsertRange(0, tracks);
                else
                {
                    int autoplayAt = TrackQueue.FindIndex(delegate (Track t) { return t.Autoplay; });
                    TrackQueue.InsertRange(autoplayAt < 0 ? TrackQueue.Count : autoplayAt, tracks);
                }
                Monitor.PulseAll(Sync);
            }
            Say(tracks.Count == 1 ? "Queued" + (next ? " next" : "") + ": " + tracks[0].Display
                : "Queued " + tracks.Count + " songs" + (next ? " next" : "") + ".");
            Kick(tracks[0]);
        }

        public static void RemoveQueued(int index)
        {
            lock (Sync)
            {
                // Out-of-range indexes are ignored.
                if (index >= 0 && index < TrackQueue.Count)
                {
                    TrackQueue.RemoveAt(index);
                    Monitor.PulseAll(Sync);
                }
            }
        }

        public static void MoveQueued(int from, int to)
        {
            lock (Sync)
            {
                // Removes then inserts at the target: [A, B, C, D] moving 0 to 2 gives [B, C, A,
                // D].
                if (from < 0 || from >= TrackQueue.Count || to < 0 || to >= TrackQueue.Count)
                    return;
                Track item = TrackQueue[from];
                TrackQueue.RemoveAt(from);
                TrackQueue.Insert(to, item);
                Monitor.PulseAll(Sync);
            }
        }

        public static void ClearQueue()
        {
            lock (Sync)
            {
                TrackQueue.Clear();
                Monitor.PulseAll(Sync);
            }
        }

        /// <summary>Plays a queued song now, and drops the songs that were ahead of it.</summary>
        public static void JumpTo(int index)
        {
            Track track;
            lock (Sync)
            {
                if (index < 0 || index >= TrackQueue.Count)
                    return;
                track = TrackQueue[index];
                // Drops the entries ahead of the chosen one so it becomes the head, then the
                // current song is skipped.
                TrackQueue.RemoveRange(0, index);
                Monitor.PulseAll(Sync);
            }
            Advance(true);
            Kick(track);
        }

        /// <summary>Skips back, unless more than three seconds have played, in which case the song starts over.</summary>
        public static void Previous()
        {
            AudioPlayer player = _player;
            // More than three seconds in restarts the song instead of going back.
            if (player != null && player.Position.TotalSeconds > 3)
            {
                player.Seek(TimeSpan.Zero);
                return;
            }
            Track previous;
            lock (Sync)
            {
                if (_history.Count == 0)
                    previous = null;
                else
                {
                    previous = _history[_history.Count - 1];
                    _history.RemoveAt(_history.Count - 1);
                    // The current song goes back in first and the previous one in front of it, so
                    // after going back the interrupted song comes next.
                    if (CurrentTrack != null)
                        TrackQueue.Insert(0, CurrentTrack);
                    TrackQueue.Insert(0, previous);
                }
            }
            if (previous == null)
            {
                // With no history the current song restarts.
                if (player != null)
                    player.Seek(TimeSpan.Zero);
                return;
            }
            // Tells Advance not to record the current song in history or re-add it for Queue
            // looping, since it has already been put back on the queue.
            _goingBack = true;
            try { Advance(true); }
            finally { _goingBack = false; }
            Kick(previous);
        }

        public static void SeekTo(TimeSpan position)
        {
            if (_player != null)
                _player.Seek(position);
        }

        /// <summary>Reorders what is still to play. The songs already past are not touched.</summary>
        public static void ToggleShuffle()
        {
            Shuffle = !Shuffle;
            // Only turning shuffle on reorders the queue. Autoplay picks are kept at the back.
            if (Shuffle)
            {
                lock (Sync)
                {
                    List<Track> mixed = TrackQueue.Where(delegate (Track t) { return !t.Autoplay; })
                        .OrderBy(delegate (Track _) { return Main.rand.Next(); }).ToList();
                    List<Track> autoplay = TrackQueue.Where(delegate (Track t) { return t.Autoplay; }).ToList();
                    TrackQueue.Clear();
                    TrackQueue.AddRange(mixed);
                    TrackQueue.AddRange(autoplay);
                    Monitor.PulseAll(Sync);
                }
            }
            Save();
        }

        public static void CycleLoop()
        {
            // Steps Off, Song, Queue and wraps back to Off.
            Loop = (LoopMode)(((int)Loop + 1) % 3);
            Save();
        }

        /// <summary>Searches YouTube in the background and keeps the results for the window.</summary>
        public static void SearchYouTube(string query)
        {
            query = (query ?? "").Trim();
            // A blank query or a search already running is ignored.
            if (query.Length == 0 || Searching)
                return;
            Searching = true;
            SearchedFor = query;
            // The search runs once yt-dlp is available, on a pool thread.
            YtDlp.EnsureYtDlp(delegate
            {
                System.Threading.Tasks.Task.Run(delegate
                {
                    List<SearchResult> results = new List<SearchResult>();
                    try
                    {
                        string output, error;
                        // "ytsearch15:" asks for up to 15 results, within a 90-second limit.
                        YtDlp.RunYtDlp(new List<string>
                        {
                            "--flat-playlist",
                            "--print", "ISAITEM|%(id)s|%(duration)s|%(channel)s|%(title)s",
                            "ytsearch15:" + query
                        }, 90000, out output, out error, true, null);
                        foreach (string line in output.Split('\n'))
                        {
                            string text = line.Trim();
                            if (!text.StartsWith("ISAITEM|"))
                                continue;
                            string[] parts = text.Split(new[] { '|' }, 5);
                            // Lines with too few fields, or ids that are not 11 characters, are
                            // skipped.
                            if (parts.Length < 5 || parts[1].Length != 11)
                                continue;
                            double length;
                            double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out length);
                            results.Add(new SearchResult { Id = parts[1], Duration = length, Channel = parts[3] == "NA" ? "" : parts[3], Title = parts[4] });
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLog.LogException(ex);
                    }
                    finally
                    {
                        // Results are replaced even when empty or after an error, and Searching is
                        // always cleared.
                        lock (Sync) _searchResults = results;
                        Searching = false;
                    }
                });
            });
            // Clears Searching when yt-dlp is absent and no install is running.
            if (!File.Exists(YtDlpPath) && !Installing)
                Searching = false;
        }

        /// <summary>Remembers a search result, so a chosen video can be labelled and cached even before it is played.</summary>
        public static void Remember(SearchResult result)
        {
            // Only unknown ids are registered, with no file and the watch address as source.
            if (MusicLibrary.Get(result.Id) == null)
                MusicLibrary.Register(result.Id, result.Title, result.Duration, null, "https://www.youtube.com/watch?v=" + result.Id);
        }

        public static void SetAutoplay(bool on)
        {
            AutoplayEnabled = on;
            Save();
            // Starts the worker so it can seed from recent songs right away.
            if (AutoplayEnabled)
                EnsureWorker();
        }

        public static void SetPlayInBackground(bool on)
        {
            PlayInBackground = on;
            Save();
        }

        /// <summary>Called every tick so the music stops when focus is lost, unless it may play in the background.</summary>
        public static void Update()
        {
            AudioPlayer player = _player;
            if (player == null)
                return;
            // A song the user paused is already paused, so the first branch skips it, and the
            // second resumes only a pause Update made itself.
            bool shouldPlay = PlayInBackground || FocusHelper.AllowMusic;
            if (!shouldPlay && !player.IsPaused)
            {
                player.Pause();
                _focusPaused = true;
            }
            else if (shouldPlay && _focusPaused)
            {
                player.Resume();
                _focusPaused = false;
            }
        }

        #endregion

        #region Sharing the output

        private static void OnMediaClaimed(string owner)
        {
            AudioPlayer player = _player;
            // Another owner's claim pauses sounding music. _focusPaused is cleared so Update does
            // not resume it during the video.
            if (owner != "music" && player != null && player.IsAlive && !player.IsPaused)
            {
                player.Pause();
                _focusPaused = false;
                _pausedForVideo = true;
                Say("Paused for the video.");
            }
        }

        private static void OnMediaReleased(string owner)
        {
            AudioPlayer player = _player;
            // Resumes only when this class paused for a video. The flag is cleared either way.
            if (owner != "music" && _pausedForVideo && player != null && player.IsAlive && player.IsPaused)
            {
                player.Resume();
                Say("Music back.");
            }
            _pausedForVideo = false;
        }

        #endregion

        public static void Shutdown()
        {
            // Stops the current song only; the queue and the worker thread are left as they are.
            StopPlayer();
        }
    }
}
