using IxbeLia.Core;
using IxbeLia.Community;
using IxbeLia.Music;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Terraria;

namespace IxbeLia.Video
{
    /// <summary>The client's videos: from YouTube or any other site, or from a file you keep on your computer.</summary>
    public static class VideoPlayer
    {
        /// <summary>The volume of videos, 0..1.</summary>
        [Setting("VideoVolume", Min = 0, Max = 1)]
        public static float Volume = 0.8f;
        public static bool Muted;
        public static bool Loop;

        /// <summary>The picture quality asked for when a video opens = up to this many p.</summary>
        [Setting("VideoQuality", Min = 144, Max = 2160)]
        public static int Quality = 720;

        [Setting("VideoAudioLanguage")]
        public static string AudioLanguage = "";

        public static float Speed = 1f;
        public static readonly float[] Speeds = { 0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f };

        static VideoPlayback _playback;
        /// <summary>
        /// Every start, reopen and close bumps this. Background work and playback events capture it
        /// and act only if it still matches, so results from an older request are dropped.
        /// </summary>
        static int _generation;

        /// <summary>The video that is open.</summary>
        public static VideoInfo Current { get; private set; }
        /// <summary>The height the screen is showing right now (0 = a file you have).</summary>
        public static int CurrentHeight { get; private set; }
        /// <summary>Waiting for the engine, or for the site.</summary>
        public static bool Loading { get; private set; }
        public static string LoadingWhat { get; private set; } = "";
        /// <summary>Set = the screen shows the words instead of playing. Paused and finished are not errors (Ended).</summary>
        public static string Error { get; private set; }
        /// <summary>The last bit of the video finished, and it sits there waiting: click the picture to play it again.</summary>
        public static bool Ended { get; private set; }

        public static string VideosFolder => Path.Combine(ClientSettings.IxbeLiaFolder, "Videos");
        internal static string CacheFolder => Path.Combine(VideosFolder, "Cache");

        public static bool HasVideo => Current != null;
        public static bool IsPlaying => _playback != null && !_playback.IsPaused && !Ended;
        public static bool IsPaused => _playback != null && _playback.IsPaused;
        public static bool IsBuffering => _playback != null && _playback.IsBuffering;
        public static TimeSpan Position => _playback?.Position ?? TimeSpan.Zero;
        public static TimeSpan Length
        {
            // The engine reports zero until it knows the length. Until then the site's duration
            // stands in, so the seek bar works at once.
            get { var l = _playback?.Duration ?? TimeSpan.Zero; return l > TimeSpan.Zero || Current == null ? l : TimeSpan.FromSeconds(Current.Duration); }
        }
        /// <summary>The seconds that are downloaded, for the strip under the timeline.</summary>
        public static List<KeyValuePair<float, float>> Buffered()
        {
            // The picture cache is always added first, so index 0 is the picture stream. An empty
            // list means nothing is cached yet.
            lock (_caches) return _caches.Count > 0 ? _caches[0].Ranges() : new List<KeyValuePair<float, float>>();
        }
        public static int VideoWidth => _playback?.VideoWidth ?? 0;
        public static int VideoHeight => _playback?.VideoHeight ?? 0;

        static readonly List<RangeCache> _caches = new List<RangeCache>();
        /// <summary>MaxValue = fine. Otherwise the picture froze at this moment: the player puts the video back by itself.</summary>
        static DateTime _stuckSince = DateTime.MaxValue;

        /// <summary>The picture you are looking at, for any screen to draw (or null when there is none).</summary>
        public static Texture2D Frame()
        {
            // _playback can be swapped by another call; the local copy keeps the check and the
            // draw on one object.
            var P = _playback;
            return P != null && P.HasPicture ? P.Frame(Main.instance.GraphicsDevice) : null;
        }

        // ------------------------------------------------------------ Open one

        /// <summary>Open a file that is on the computer, or anything you can paste (a link, or words to search for).</summary>
        public static void Play(string query)
        {
            query = (query ?? "").Trim().Trim('"');
            if (query.Length == 0) return;
            Initialize();
            VideoWindow.ShowPlayer();
            // A path that exists on disk skips the lookup. Open goes through Start, which bumps
            // the generation itself.
            if (File.Exists(query)) { Open(VideoSource.FromFile(query), TimeSpan.Zero); return; }
            // Bumped before anything slow starts, so a lookup still running from an earlier Play
            // never opens its result.
            var generation = ++_generation;
            StopPlayback(release: false);
            Current = null; Error = null; Ended = false;
            Loading = true;
            LoadingWhat = VideoSource.IsLink(query) ? "Opening the link..." : "Searching \"" + query + "\"...";
            YtDlp.EnsureYtDlp(() =>
                Task.Run(() =>
                {
                    try
                    {
                        var info = VideoSource.Resolve(query);
                        FetchIfWeb(info, generation);
                        Main.QueueMainThreadAction(() => { if (generation == _generation) Open(info, TimeSpan.Zero); });
                    }
                    catch (Exception exception) { Main.QueueMainThreadAction(() => { if (generation == _generation) Fail(exception.Message); }); }
                }));
        }

        public static void Play(VideoInfo info, TimeSpan start = default)
        {
            Initialize();
            VideoWindow.ShowPlayer();
            if (info.Web && info.LocalPath != null && !File.Exists(info.LocalPath)) info.LocalPath = null; // the file is gone: stream it again
            if (info.IsLocal) { Open(info, start); return; }
            // Already resolved and not yet expired: the known formats are reused without asking
            // the site again.
            if (info.Pictures.Count > 0 && !info.Expired) { Open(info, start); return; }
            var generation = ++_generation;
            StopPlayback(release: false);
            Current = info; Error = null; Ended = false;
            Loading = true;
            LoadingWhat = "Opening " + info.Title + "...";
            YtDlp.EnsureYtDlp(() =>
                Task.Run(() =>
                {
                    try
                    {
                        var fresh = VideoSource.Resolve(info.Source);
                        FetchIfWeb(fresh, generation);
                        Main.QueueMainThreadAction(() => { if (generation == _generation) Open(fresh, start); });
                    }
                    catch (Exception exception) { Main.QueueMainThreadAction(() => { if (generation == _generation) Fail(exception.Message); }); }
                }));
        }

        /// <summary>Runs on the background thread: nothing can be started until the video is on the computer.</summary>
        static void FetchIfWeb(VideoInfo info, int generation)
        {
            if (!info.Web) return;
            // Queued to the main thread and gated by generation, so a stale download never
            // replaces the title of a newer video.
            Main.QueueMainThreadAction(() => { if (generation == _generation) Current = info; }); // the title shows now
            if (generation == _generation) LoadingWhat = "Downloading from " + SiteName(info) + "...";
            VideoSource.Fetch(info, Quality,
                bytes => { if (bytes > 0 && generation == _generation) LoadingWhat = "Downloading from " + SiteName(info) + "... " + (bytes / 1048576.0).ToString("0.0", CultureInfo.InvariantCulture) + " MB"; },
                () => generation != _generation);
        }

        static string SiteName(VideoInfo info)
        {
            // The part of Id before the first dash, e.g. "site-abc" gives "site". A missing dash,
            // or one at index 0, gives "the site".
            var dash = (info.Id ?? "").IndexOf('-');
            return dash <= 0 ? "the site" : info.Id.Substring(0, dash);
        }

        static void Open(VideoInfo info, TimeSpan start)
        {
            // The recovery count starts over for each video opened, except when the watchdog
            // reopens it. Restarts through Start keep it.
            if (_generation != _recoveryGeneration) _recoveries = 0;
            StopPlayback(release: false);
            Current = info; Error = null; Ended = false;
            Loading = true;
            LoadingWhat = "Loading...";
            Start(info, info.IsLocal ? 0 : Quality, start, false);
            VideoHistory.Note(info, start.TotalSeconds);
            Say("Playing: " + info.Title + (string.IsNullOrEmpty(info.Channel) ? "" : " (" + info.Channel + ")"));
        }

        static void Start(VideoInfo info, int quality, TimeSpan start, bool paused)
        {
            // Events still queued by the playback being replaced carry the old number and are
            // ignored.
            var generation = ++_generation;
            // Saves the old position and releases the old caches before new ones are opened.
            StopPlayback(release: false);
            MediaInput picture, sound;
            if (info.IsLocal)
            {
                picture = MediaInput.File(info.LocalPath);
                sound = MediaInput.File(info.LocalPath);
                CurrentHeight = 0;
            }
            else
            {
                var format = info.PictureFor(quality);
                CurrentHeight = format.Height;
                var pictureCache = OpenCache(info, format);
                picture = new MediaInput { Cache = pictureCache, ContentType = "video/mp4" };
                // One container = one download and one reader: the sound is read from the same file. Sound-only formats come as separate containers.
                sound = format.HasSound
                    ? new MediaInput { Cache = pictureCache, ContentType = "video/mp4" }
                    : new MediaInput { Cache = OpenCache(info, info.Sound), ContentType = "audio/mp4" };
            }
            var playback = new VideoPlayback(picture, sound, start, Muted ? 0 : Volume, Speed, paused);
            playback.SetDuration(TimeSpan.FromSeconds(info.Duration)); // the site's number wins: the seek bar and the times are right at once
            // Playback events are marshalled to the main thread; only the current generation acts
            // on them.
            playback.Finished += () => Main.QueueMainThreadAction(() => { if (generation == _generation) OnFinished(); });
            playback.Failed += message => Main.QueueMainThreadAction(() => { if (generation == _generation) Fail(message); });
            _playback = playback;
            Loading = false;
            playback.Start();
            // Opening paused, e.g. after a quality change while paused, leaves the media focus
            // with its current owner.
            if (!paused) MediaFocus.Claim("video");
        }

        static RangeCache OpenCache(VideoInfo info, VideoFormat format)
        {
            // The hex tick count makes each open write a new file, e.g. "abc-137-1A2B.mp4", so a
            // file a downloading window still holds is never reused.
            var file = Safe(info.Id) + "-" + Safe(format.Id) + "-" + Environment.TickCount.ToString("X") + (format.HasPicture ? ".mp4" : ".m4a");
            var cache = new RangeCache(format.Url, format.Headers, Path.Combine(CacheFolder, file))
            {
                HideEditLists = format.HasPicture
            };
            lock (_caches) _caches.Add(cache);
            return cache;
        }

        /// <summary>What the downloading window may join instead of downloading again: the same stream that is playing, paid for once.</summary>
        internal static List<RangeCache> ShareCaches(VideoInfo info, int height)
        {
            lock (_caches)
            {
                // Sharing happens only for the same video at the same height; anything else
                // returns null and the caller downloads on its own.
                if (Current == null || info == null || Current.Id != info.Id || CurrentHeight != height || _caches.Count == 0) return null;
                // Each shared cache gains a reference, so the Release in StopPlayback does not end
                // it while the window still reads it.
                foreach (var cache in _caches) cache.AddReference();
                return new List<RangeCache>(_caches);
            }
        }

        static string Safe(string text)
        {
            // Null becomes "x", and anything not a letter or digit becomes '_', e.g. "a/b c" gives
            // "a_b_c". The result is cut to 40 characters.
            var clean = (text ?? "x").Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray();
            return new string(clean, 0, Math.Min(clean.Length, 40));
        }

        // ------------------------------------------------------------ Controls

        static void StopPlayback(bool release)
        {
            var playback = _playback;
            // Cleared first, so the properties read no playback while the old one is stopping.
            _playback = null;
            if (playback != null) { SavePosition(playback); playback.Stop(); playback.Dispose(); }
            lock (_caches) { foreach (var cache in _caches) cache.Release(); _caches.Clear(); }   // a stream a downloading window still holds runs on, and ends by itself
            if (release) MediaFocus.Release("video");
        }

        /// <summary>Remembers where things got at, so opening it again starts here (0 at the end).</summary>
        static void SavePosition(VideoPlayback playback)
        {
            if (Current != null && playback != null) VideoHistory.Note(Current, Ended ? 0 : playback.Position.TotalSeconds);
        }

        static void OnFinished()
        {
            // With Loop on, the end is never marked: playback jumps back to zero and keeps going.
            if (Loop && _playback != null) { _playback.Seek(TimeSpan.Zero); return; }
            Ended = true; _playback?.Pause();
            VideoHistory.Note(Current, 0); // watched: the next time it opens from the start
            MediaFocus.Release("video");
        }

        static void Fail(string message)
        {
            Loading = false; Error = message;
            StopPlayback(release: true);
            SayError("Video: " + message);
        }

        public static void TogglePause()
        {
            // The playback is gone, for example after an error, but the video is still known: it
            // opens again from the start.
            if (_playback == null) { if (Current != null && !Loading) Play(Current, TimeSpan.Zero); return; }
            if (Ended) { Replay(); return; }
            if (_playback.IsPaused) Resume(); else Pause();
        }

        public static void Pause()
        {
            _playback?.Pause();
            if (Current != null) VideoHistory.Note(Current, Position.TotalSeconds); // where it got at: click the spot again from the list, and it starts here
        }

        public static void Resume()
        {
            if (_playback == null) return;
            if (Ended) { Replay(); return; }
            // An expired web link cannot be resumed, so it is resolved again and reopened at the
            // same place.
            if (Current != null && !Current.IsLocal && Current.Expired) { Play(Current, Position); return; } // the stream died: open again where it stopped
            _playback.Resume();
            MediaFocus.Claim("video");
        }

        public static void Replay()
        {
            if (_playback == null) return;
            Ended = false;
            _playback.Seek(TimeSpan.Zero);
            _playback.Resume();
            MediaFocus.Claim("video");
        }

        public static void Seek(TimeSpan position)
        {
            if (_playback == null) return;
            var length = Length;
            // Seeks at or past the end are pulled back one second, e.g. length 300 s and a seek to
            // 310 s give 299 s.
            if (length > TimeSpan.Zero && position >= length) position = length - TimeSpan.FromSeconds(1);
            if (position < TimeSpan.Zero) position = TimeSpan.Zero;
            // Seeking after the end clears Ended and plays again.
            if (Ended) { Ended = false; _playback.Resume(); MediaFocus.Claim("video"); }
            _playback.Seek(position);
        }

        public static void SeekBy(double seconds) => Seek(Position + TimeSpan.FromSeconds(seconds));

        public static void Close()
        {
            // Bumped so a lookup or download still in flight is never opened after closing.
            _generation++;
            StopPlayback(release: true);
            Current = null; Loading = false; Ended = false; Error = null;
        }

        public static void SetVolume(float volume)
        {
            // Clamped to 0..1. Setting a volume always unmutes.
            Volume = Math.Max(0, Math.Min(1, volume));
            Muted = false;
            if (_playback != null) _playback.Volume = Volume;
        }

        public static void ToggleMute()
        {
            Muted = !Muted;
            // Volume itself is kept while muted, so unmuting restores it.
            if (_playback != null) _playback.Volume = Muted ? 0 : Volume;
        }

        public static void SetSpeed(float speed)
        {
            // Clamped to the range of Speeds, 0.25 to 2.
            Speed = Math.Max(0.25f, Math.Min(2f, speed));
            if (_playback != null) _playback.Speed = Speed;
        }

        public static void SetQuality(int height)
        {
            Quality = height;
            ClientSettings.Save();
            // The wanted quality is stored even when nothing plays; it applies to the next open.
            if (Current == null || Current.IsLocal || _playback == null || height == CurrentHeight) return;
            if (Current.Expired) { Play(Current, Position); return; }
            var paused = _playback.IsPaused;
            Start(Current, height, Position, paused); // the same place: the second opens from the key frame before it
        }

        /// <summary>Switch the sound to another track (one this video really has): the picture stays, and so does the place.</summary>
        public static void SetSoundTrack(VideoFormat sound, bool remember = true)
        {
            // An original track is stored as "original" rather than by its language.
            if (remember) AudioLanguage = sound.Original ? "original" : sound.Language;
            ClientSettings.Save();
            if (Current == null || Current.IsLocal || _playback == null || Current.Sound == sound) return;
            Current.Sound = sound;
            if (Current.Expired) { Play(Current, Position); return; }
            // The height being played is kept; only the sound changes.
            Start(Current, CurrentHeight > 0 ? CurrentHeight : Quality, Position, _playback.IsPaused);
        }

        public static string SpeedLabel(float speed) => speed.ToString("0.##", CultureInfo.InvariantCulture) + "x";

        // ------------------------------------------------------------ Every frame

        public static void Update()
        {
            if (!_initialized) Initialize();
            VideoThumbnails.Update();
            WatchStream();
            // Position is written to history once every 600 units of Main.timeForVisualEffects
            // while something plays.
            if (_playback != null && Main.timeForVisualEffects - _historySavedAt > 600) // now and then, in case the game dies
            {
                _historySavedAt = Main.timeForVisualEffects;
                if (IsPlaying && Current != null) VideoHistory.Note(Current, Position.TotalSeconds);
            }
        }

        static int _recoveries;
        /// <summary>The generation of a reopen started by the watchdog; Open keeps the recovery count for it.</summary>
        static int _recoveryGeneration = -1;

        /// <summary>Some places cut a stream off after a few minutes: go back to the place it stopped at, up to three times.</summary>
        static void WatchStream()
        {
            var playback = _playback;
            // Paused, loading, ended or absent: nothing is stuck, and the timer restarts.
            if (playback == null || Loading || Ended || playback.IsPaused || Current == null) { _stuckSince = DateTime.MaxValue; return; }
            string broken;
            lock (_caches) broken = _caches.Select(c => c.Error).FirstOrDefault(e => e != null);
            if (!playback.IsBuffering && broken == null) { _stuckSince = DateTime.MaxValue; return; }

            if (_stuckSince == DateTime.MaxValue) _stuckSince = DateTime.UtcNow;
            // Buffering must last 8 seconds before anything happens; a cache error acts at once.
            if (broken == null && (DateTime.UtcNow - _stuckSince).TotalSeconds < 8) return; // a short hole is nothing
            _stuckSince = DateTime.MaxValue;

            // After three recoveries a broken cache ends in an error, while plain buffering is
            // left to go on by itself.
            if (_recoveries >= 3) { if (broken != null) Fail(broken); return; }
            _recoveries++;
            var place = playback.Position;
            Say("Video: the stream stopped, reconnecting...");
            // Retrying cannot help when the disk is full, so this fails at once.
            if (broken != null && broken.Contains("Not enough free disk space")) { Fail(broken); return; }
            // Web streams with a broken cache or an expired link go back through Play with the
            // resolve time cleared. Otherwise the same formats restart at the same place.
            if (!Current.IsLocal && (broken != null || Current.Expired)) { Current.ResolvedUtc = DateTime.MinValue; Play(Current, place); _recoveryGeneration = _generation; }
            else Start(Current, Current.IsLocal ? 0 : (CurrentHeight > 0 ? CurrentHeight : Quality), place, false); // the same link still works: back to the place it stopped at
        }

        static double _historySavedAt;
        internal static void Say(string text) => Main.QueueMainThreadAction(() => ClientChat.Info(text));
        internal static void SayError(string text) => Main.QueueMainThreadAction(() => ClientChat.Error(text));

        // ------------------------------------------------------------ Settings, and being able to start it

        static bool _initialized;

        /// <summary>Hooks the player up to chat links and the media focus, once.</summary>
        static void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            ChatLinks.IsVideoLink = VideoSource.IsVideoPage;
            ChatLinks.PlayVideo = Play;
            MediaFocus.VideoPlaying = () => IsPlaying;
            MediaFocus.VideoOpen = () => _playback != null && !Ended;
            // Another owner claiming the focus pauses a playing video.
            MediaFocus.Claimed += owner => { if (owner != "video" && IsPlaying) Pause(); };
            VideoWindow.Register();
            VideoDownloads.CleanCache();
        }

        // ------------------------------------------------------------ Commands

        /// <summary>.video play "..." &amp;&amp; .video mini &amp;&amp; .video normal/full/close &amp;&amp; .video pause/resume &amp;&amp; .video seek 1:30 &amp;&amp; .video volume 80 &amp;&amp; .video speed 1.5 &amp;&amp; .video loop &amp;&amp; .video quiet &amp;&amp; .video quality 720 &amp;&amp; .video folder &amp;&amp; .video search &lt;words&gt; &amp;&amp; .video download [link] &amp;&amp; .video save = the window: .video; everything else is what you paste (a link, a video id, or words to search).</summary>
        internal static void VideoCommand(CommandContext command)
        {
            var action = command.ArgumentCount > 0 ? command.Parts[1].ToLowerInvariant() : "";
            // Everything after the first word, e.g. ".video seek 1:30" gives "1:30".
            var argument = command.ArgumentCount > 0 && command.Rest.Length > command.Parts[1].Length ? command.Rest.Substring(command.Parts[1].Length).Trim() : "";
            switch (action)
            {
                case "play": case "resume":
                    if (argument.Length > 0) Play(argument); else Resume(); break;
                case "pause": Pause(); break;
                case "stop": case "close": Close(); VideoWindow.Hide(); break;
                case "seek": if (TryParseTime(argument, out var time)) Seek(time); else ClientChat.Error("Usage: .video seek 1:30"); break;
                case "volume": case "vol":
                    // Given in percent, e.g. 80 gives 0.8; SetVolume clamps it.
                    if (float.TryParse(argument, out var v)) { SetVolume(v / 100f); ClientSettings.Save(); }
                    ClientChat.Info("Video volume: " + (int)Math.Round(Volume * 100) + "%");
                    break;
                case "speed":
                    // A trailing x is allowed, so "1.5x" reads as 1.5. Out-of-range values are
                    // clamped by SetSpeed.
                    if (float.TryParse(argument.TrimEnd('x', 'X'), NumberStyles.Float, CultureInfo.InvariantCulture, out var s)) SetSpeed(s);
                    ClientChat.Info("Video speed: " + SpeedLabel(Speed));
                    break;
                case "loop": Loop = !Loop; ClientChat.Info("Video loop " + (Loop ? "on." : "off.")); break;
                case "quiet": MediaFocus.QuietGame = !MediaFocus.QuietGame; ClientSettings.Save(); ClientChat.Info("Game sounds while a video or song plays: " + (MediaFocus.QuietGame ? "quiet." : "on.")); break;
                case "quality":
                {
                    var wanted = argument.ToLowerInvariant().TrimEnd('p');
                    // "best" and "max" ask for 1080. Numbers under 144 are ignored and only the
                    // current setting is shown.
                    if (wanted == "best" || wanted == "max") SetQuality(1080);
                    else if (int.TryParse(wanted, out var height) && height >= 144) SetQuality(height);
                    ClientChat.Info("Video quality: up to " + Quality + "p" + (CurrentHeight > 0 ? " (playing " + CurrentHeight + "p)" : "") + ".");
                    break;
                }
                case "folder": Directory.CreateDirectory(VideosFolder); Utils.OpenFolder(VideosFolder); break;
                case "search": VideoWindow.Search(argument); break;
                case "download": case "save":
                    if (argument.Length > 0) VideoDownloads.Start(argument);
                    else if (Current != null && (!Current.IsLocal || Current.Web)) VideoDownloads.Start(Current, CurrentHeight > 0 ? CurrentHeight : Quality);
                    else ClientChat.Error("Nothing to download: play a video first, or .video download <link>.");
                    break;
                case "mini": VideoWindow.SetMode(VideoWindow.WindowMode.Mini); break;
                case "normal": case "window": VideoWindow.SetMode(VideoWindow.WindowMode.Normal); break;
                case "max": case "full": case "fullscreen": VideoWindow.SetMode(VideoWindow.WindowMode.Maximized); break;
                case "": VideoWindow.Toggle(); break;
                // The whole rest, first word included, goes to Play as a link or search.
                default: Play(command.Rest); break; // anything else in the command = words to find, or a link
            }
        }

        static bool TryParseTime(string text, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            // Each colon part multiplies what came before by 60, e.g. "1:30" gives 90 s and
            // "1:02:03" gives 3723 s.
            var parts = text.Trim().Split(':');
            double seconds = 0;
            foreach (var part in parts)
                if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return false;
                else seconds = seconds * 60 + value;
            time = TimeSpan.FromSeconds(seconds);
            // Empty or blank text reads as 0 but counts as a failure.
            return parts.Length > 0 && text.Trim().Length > 0;
        }
    }
}
