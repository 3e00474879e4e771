using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using IxbeLia.Music;

namespace IxbeLia.Video
{
    /// <summary>
    /// Recognises video links, describes local files and web videos, searches YouTube and
    /// downloads a playable copy through yt-dlp.
    /// </summary>
    static class VideoSource
    {
        /// <summary>Where the video site's pictures of its videos come from.</summary>
        [Core.Setting("VideoThumbnailSite")]
        public static string ThumbnailSite = "https://i.ytimg.com";

        /// <summary>
        /// True only for addresses whose host and path point at one video; see _videoPage.
        /// </summary>
        public static bool IsVideoPage(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            return _videoPage.IsMatch(url.Trim());
        }

        public static bool IsLink(string text)
        {
            text = (text ?? "").Trim();
            return text.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                   text.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                   text.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ||
                   text.StartsWith("youtu", StringComparison.OrdinalIgnoreCase) ||   // youtu.be, youtube.com
                   _bareAddress.IsMatch(text);
        }

        internal static readonly string[] FileExtensions = { ".mp4", ".m4v", ".mov", ".wmv", ".avi", ".mkv", ".webm", ".3gp", ".ts" };
        // host/path with no scheme
        static readonly Regex _bareAddress = new Regex(@"^(?:[a-z0-9-]+\.)+[a-z]{2,}/\S*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Pages whose host and path mean a video, while other pages on the same site stay a mere link.
        static readonly Regex _videoPage = new Regex(@"^(?:https?://)?(?:[a-z0-9-]+\.)*(?:youtube\.com/(?:watch\?|shorts/|live/|embed/)|youtu\.be/|tiktok\.com/(?:@[^/]+/video/|t/)|vm\.tiktok\.com/|vt\.tiktok\.com/|instagram\.com/(?:[^/]+/)?(?:reels?|p|tv)/|twitch\.tv/(?:videos/|[^/]+/clip/)|clips\.twitch\.tv/|vimeo\.com/\d|dailymotion\.com/video/|dai\.ly/|facebook\.com/(?:watch|reel/|[^/]+/videos/)|fb\.watch/|streamable\.com/\w|kick\.com/[^/]+/(?:videos|clips)/|bilibili\.com/video/|rumble\.com/v)|^(?:https?://)?[^?#\s]+\.(?:mp4|webm|mov|m4v)(?:[?#]|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // ----- local files ---------------------------------------------------

        public static VideoInfo FromFile(string path)
        {
            // The id is lower-cased so the same file reached with different letter case gets one
            // id.
            return new VideoInfo { Id = "file:" + path.ToLowerInvariant(), Title = Path.GetFileNameWithoutExtension(path), Channel = "On this computer", Source = path, LocalPath = path };
        }

        // ----- anything yt-dlp knows ---------------------------------------------

        private static VideoInfo ParseWeb(JObject root)
        {
            // The extractor key prefixes the id so equal ids on two sites stay apart. With no id,
            // a random one is used, which never matches a cached file.
            string tool = (string)root["extractor_key"] ?? "Web";
            return new VideoInfo
            {
                Id = tool + "-" + ((string)root["id"] ?? Guid.NewGuid().ToString("N")),
                Title = (string)root["title"] ?? (string)root["description"] ?? "Video",
                Channel = (string)root["channel"] ?? (string)root["uploader"] ?? tool,
                Duration = (double?)root["duration"] ?? 0,
                Source = (string)root["webpage_url"] ?? (string)root["original_url"],
                Thumbnail = (string)root["thumbnail"],
                IsLive = (bool?)root["is_live"] ?? false,
                Web = true
            };
        }

        /// <summary>
        /// What a link, a video id or words to search for stand for. A YouTube video comes back with
        /// its pictures by height and its sound tracks, to be streamed (those this computer can
        /// reach); any other site's, or one that can't be streamed, comes back to be downloaded
        /// (<see cref="VideoInfo.Web"/>).
        /// </summary>
        public static VideoInfo Resolve(string queryOrUrl)
        {
            string text = (queryOrUrl ?? "").Trim();
            if (File.Exists(text)) return FromFile(text);
            string url;
            if (IsLink(text)) url = text.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? text : "https://" + text;
            else if (Regex.IsMatch(text, "^[A-Za-z0-9_-]{11}$")) url = "https://www.youtube.com/watch?v=" + text;
            else
            {
                List<VideoInfo> found = Search(text, 1);
                if (found.Count == 0) throw new InvalidOperationException("Nothing found for \"" + text + "\".");
                url = found[0].Source;
            }
            string output, error;
            int exit = YtDlp.RunYtDlp(new List<string> { "-J", "--no-playlist", url }, 120000, out output, out error, true, null);
            string json = (output ?? "").Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.StartsWith("{"));
            if (exit != 0 || json == null) throw new InvalidOperationException(ErrorLine(error) ?? "That video couldn't be opened.");
            JObject root = JObject.Parse(json);
            VideoInfo info = ParseWeb(root);
            if (info.IsLive || !string.Equals((string)root["extractor_key"], "Youtube", StringComparison.OrdinalIgnoreCase)) return info;

            var formats = new List<VideoFormat>();
            foreach (JObject f in root["formats"] ?? new JArray())
            {
                string protocol = (string)f["protocol"] ?? "";
                if ((string)f["url"] == null || (protocol != "https" && protocol != "http")) continue;
                string note = (string)f["format_note"] ?? "";
                var format = new VideoFormat
                {
                    Id = (string)f["format_id"],
                    Url = (string)f["url"],
                    Height = (int?)f["height"] ?? 0,
                    Fps = (double?)f["fps"] ?? 0,
                    Bitrate = (double?)f["tbr"] ?? 0,
                    Size = (long?)f["filesize"] ?? (long?)f["filesize_approx"] ?? 0,
                    HasPicture = ((string)f["vcodec"] ?? "none") != "none",
                    HasSound = ((string)f["acodec"] ?? "none") != "none",
                    Drc = ((string)f["format_id"] ?? "").Contains("drc") || note.Contains("DRC"),
                    Language = (string)f["language"],
                    Original = note.Contains("original") || ((int?)f["language_preference"] ?? 0) >= 10,
                };
                format.LanguageName = TrackName(note, format.Language);
                if (f["http_headers"] is JObject headers)
                    foreach (JProperty header in headers.Properties()) format.Headers[header.Name] = (string)header.Value;
                if (format.HasPicture || format.HasSound) formats.Add(format);
            }
            formats = Reachable(formats);

            // One sound track a language, the MP4 one first; one picture a height: H.264 in MP4 before
            // anything else (every decoder here plays it), then the one with its sound in it.
            info.Sounds = formats.Where(f => f.HasSound && !f.HasPicture)
                .OrderBy(f => Field(root, f.Id, "ext") == "m4a" ? 0 : 1).ThenByDescending(f => f.Bitrate)
                .GroupBy(f => f.Language ?? "").Select(g => g.First()).ToList();
            info.Sound = ChooseSound(info.Sounds, VideoPlayer.AudioLanguage);
            info.Pictures = formats.Where(f => f.HasPicture && f.Height > 0 && (f.HasSound || info.Sound != null))
                .OrderBy(f => Field(root, f.Id, "vcodec").StartsWith("avc1") ? 0 : 1).ThenBy(f => f.HasSound ? 0 : 1).ThenByDescending(f => f.Fps)
                .GroupBy(f => f.Height).Select(g => g.First()).ToList();
            info.Web = info.Pictures.Count == 0;
            return info;
        }

        private static string Field(JObject root, string formatId, string name) =>
            (string)(root["formats"] ?? new JArray()).FirstOrDefault(f => (string)f["format_id"] == formatId)?[name] ?? "";

        /// <summary>yt-dlp picks the best single file whose height is at most the cap, picture and sound together, ready to play.</summary>
        public static void Fetch(VideoInfo info, int maxHeight, Action<long> progress, Func<bool> stop)
        {
            if (info.IsLive) throw new InvalidOperationException("Live streams can't be played here yet.");
            if (info.LocalPath != null && File.Exists(info.LocalPath)) return;

            Directory.CreateDirectory(VideoPlayer.CacheFolder);
            // The cached file name depends only on the id, which is what lets the check below find
            // an earlier download.
            string name = "web-" + SafeName(info.Id), video = Path.Combine(VideoPlayer.CacheFolder, name + ".mp4");

            // Same video already on disk? Never download it twice, for any website.
            foreach (string existing in new[] { video, Path.ChangeExtension(video, ".ts") })
                if (File.Exists(existing) && new FileInfo(existing).Length > 0) { info.LocalPath = existing; return; }

            // Every other cached web download is deleted before a new one starts, except the file
            // being watched now. Failed deletes are ignored.
            string watching = VideoPlayer.Current?.LocalPath;
            foreach (string old in Directory.GetFiles(VideoPlayer.CacheFolder, "web-*"))
                if (!string.Equals(old, watching, StringComparison.OrdinalIgnoreCase)) try { File.Delete(old); } catch { }

            // Invariant culture keeps the height as plain digits inside the format selector.
            string height = maxHeight.ToString(CultureInfo.InvariantCulture);
            // H.264 under the cap first, then any .mp4, then anything under the cap, then the same again without the cap
            string selection = "b[height<=" + height + "][vcodec^=avc1]/b[height<=" + height + "][vcodec^=h264]"
                + "/b[height<=" + height + "][ext=mp4]/b[height<=" + height + "]"
                + "/b[vcodec^=avc1]/b[vcodec^=h264]/b";

            bool finished = false;
            // TikTok and Shorts never say how big they are, so watch the file being written instead.
            Task watcher = Task.Run(delegate
            {
                // This sums every file whose name starts with the cache name, so files yt-dlp
                // writes beside the target count too. It reports every 250 ms until the download
                // returns.
                while (!finished)
                {
                    long size = 0;
                    try { size = Directory.GetFiles(VideoPlayer.CacheFolder, name + "*").Sum(f => new FileInfo(f).Length); } catch { }
                    if (progress != null) progress(size);
                    Thread.Sleep(250);
                }
            });
            int exit;
            string output, error;
            try
            {
                // The timeout of 3,600,000 ms is one hour. "%" in the path is doubled because
                // yt-dlp reads -o as a template in which % starts a field.
                exit = YtDlp.RunYtDlp(new List<string>
                {
                    "--no-playlist",
                    "--no-mtime",
                    "-f", selection,
                    "-o", video.Replace("%", "%%"),
                    info.Source
                }, 3600000, out output, out error, true, stop);
            }
            finally { finished = true; watcher.Wait(1000); }
            // A stop request wins over whatever yt-dlp returned.
            if (stop != null && stop()) throw new OperationCanceledException();

            if (exit != 0 || !File.Exists(video))
                throw new InvalidOperationException(ErrorLine(error) ?? "yt-dlp could not download that video.");

            // An MPEG transport stream starts with 0x47; give it the extension that says so
            byte[] signature = new byte[1];
            using (FileStream file = File.OpenRead(video)) file.Read(signature, 0, 1);
            if (signature[0] == 0x47)
            {
                string ts = Path.ChangeExtension(video, ".ts");
                File.Move(video, ts);
                video = ts;
            }
            info.LocalPath = video;
        }

        private static string SafeName(string text)
        {
            // Anything but a letter or digit becomes '_', capped at 60 characters, so
            // "Youtube-a.b" starts "Youtube_a_b". A hash of the whole id follows, so ids that
            // read alike after that still get their own names. A null id counts as "x".
            char[] safe = (text ?? "x").Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray();
            string hash;
            using (SHA256 sha = SHA256.Create())
                hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "x"))).Replace("-", "").Substring(0, 16);
            return new string(safe, 0, Math.Min(safe.Length, 60)) + "-" + hash;
        }

        // ----- which formats this particular computer can really get ---------------

        // A tiny ranged read decides whether the address answers at all.
        private static List<VideoFormat> Reachable(List<VideoFormat> formats)
        {
            if (formats.Count == 0) return formats;

            // Each check writes only its own slot, so no locking is needed.
            bool[] refused = new bool[formats.Count];
            Task[] checks = new Task[formats.Count];
            for (int i = 0; i < formats.Count; i++)
            {
                int index = i;
                checks[i] = Task.Run(delegate { refused[index] = Refuses(formats[index]); });
            }
            // Checks still running after 10 seconds count as not refused. Exceptions from the wait
            // are ignored.
            try { Task.WaitAll(checks, 10000); } catch { }

            List<VideoFormat> kept = formats.Where((f, i) => !refused[i]).ToList();
            // A host that refuses every single address can't be seeing this computer any better, so keep the list rather than delete it.
            List<VideoFormat> working = kept.Any(f => f.HasPicture && f.HasSound) || (kept.Any(f => f.HasPicture && !f.HasSound) && kept.Any(f => f.HasSound && !f.HasPicture)) ? kept : formats;

            // A compressed-range copy of a sound track is dropped wherever the same language also has a plain one.
            HashSet<string> plain = new HashSet<string>(working.Where(f => f.HasSound && !f.HasPicture && !f.Drc).Select(f => f.Language ?? ""));
            // With a plain and a DRC English track, only the plain one stays. A DRC track whose
            // language has no plain copy is kept. Tracks without a language compare as "".
            return working.Where(f => !f.Drc || !plain.Contains(f.Language ?? "")).ToList();
        }

        private static bool Refuses(VideoFormat format)
        {
            HttpWebResponse reply = null;
            try
            {
                // Adds TLS 1.2 to the protocols already allowed instead of replacing them.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                HttpWebRequest check = (HttpWebRequest)WebRequest.Create(format.Url);
                check.Timeout = 8000;
                check.ReadWriteTimeout = 8000;
                // Raises the per-host connection cap to at least 16 so parallel checks against one
                // host are not queued.
                check.ServicePoint.ConnectionLimit = Math.Max(check.ServicePoint.ConnectionLimit, 16);
                foreach (KeyValuePair<string, string> header in format.Headers)
                    RangeCache.SetHeader(check, header.Key, header.Value);
                // Only the first 1024 bytes are requested.
                check.AddRange(0, 1023);
                using (check.GetResponse()) return false;   // answered: this format is fine
            }
            catch (WebException ex) when ((reply = ex.Response as HttpWebResponse) != null)
            {
                int status = (int)reply.StatusCode;
                reply.Dispose();
                // Only 401, 403, 404 and 410 count as a refusal. Any other status keeps the
                // format.
                return status == 401 || status == 403 || status == 404 || status == 410;
            }
            catch { return false; }   // no answer isn't proof of a block: keep the format
        }

        // ----- the sound the dropdown asked for -----------------------------------

        // "original" keeps the video's own sound; any other value is a language the video offers a separate sound track in.
        public static VideoFormat ChooseSound(List<VideoFormat> sounds, string preference)
        {
            if (sounds.Count == 0) return null;
            // Falls back to the first track when none is marked original. With one track, or with
            // "original", no language is consulted.
            VideoFormat original = sounds.FirstOrDefault(s => s.Original) ?? sounds[0];
            if (sounds.Count == 1 || preference == "original") return original;

            // No preference means the language the game is running in.
            string wanted = string.IsNullOrEmpty(preference) ? GameLanguage() : preference;
            string primary = Primary(wanted);
            // Tracks match on primary language, so "pt-BR" accepts "pt" and "pt-PT". An original
            // "pt" beats a dubbed "pt-BR", and among dubbed tracks the exact "pt-BR" wins. With no
            // match, the original is returned.
            return sounds.Where(s => Primary(s.Language) == primary)
                         .OrderByDescending(s => s.Original)                                   // original wins over the same language dubbed
                         .ThenByDescending(s => string.Equals(s.Language, wanted, StringComparison.OrdinalIgnoreCase))
                         .FirstOrDefault() ?? original;
        }

        // The culture name of the language the game is running in.
        public static string GameLanguage()
        {
            // Falls back to "en-US" if the game's language can't be read.
            try { return Terraria.Localization.Language.ActiveCulture.Name; }
            catch { return "en-US"; }
        }

        private static string Primary(string language)
        {
            // "en_US" and "en-US" both give "en", and null gives "". The cut > 0 test keeps a
            // string that starts with a separator whole.
            language = (language ?? "").ToLowerInvariant();
            int cut = language.IndexOfAny(new[] { '-', '_' });
            return cut > 0 ? language.Substring(0, cut) : language;
        }

        private static string TrackName(string note, string language)
        {
            // "English (default), stereo" gives "English". An empty result falls back to the
            // language, then to "Default".
            string name = (note ?? "").Split(',')[0].Replace("(default)", "").Replace("original", "").Trim();
            return name.Length > 0 ? name : (language ?? "Default");
        }

        // yt-dlp announces the failure up front with WARNING and again at the end with ERROR; the end is the one that explains.
        internal static string ErrorLine(string error)
        {
            // Takes the last line starting with ERROR. With no such line it returns null, so
            // callers use their own message.
            string line = (error ?? "").Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.StartsWith("ERROR", StringComparison.Ordinal));
            if (line == null) return null;
            // "ERROR: [youtube] abc: Video unavailable" ends up as "abc: Video unavailable".
            line = line.Substring(5).TrimStart(':', ' ');
            int tag = line.IndexOf("] ", StringComparison.Ordinal);
            if (line.StartsWith("[", StringComparison.Ordinal) && tag > 0) line = line.Substring(tag + 2);   // drop yt-dlp's own [youtube] / [generic] prefix
            // Longer lines are cut to 157 characters plus "...", 160 in all.
            return line.Length > 160 ? line.Substring(0, 157) + "..." : line;
        }

        // ----- YouTube search ------------------------------------------------------

        public static List<VideoInfo> Search(string query, int count)
        {
            List<VideoInfo> videos = new List<VideoInfo>();
            string output, error;
            // The exit code and error output are ignored, so a failure shows up as an empty list.
            // The limit of 90,000 ms is 90 seconds.
            YtDlp.RunYtDlp(new List<string>
            {
                "--flat-playlist",
                "--print", "LORLANIA|%(id)s|%(duration)s|%(channel)s|%(title)s",
                "ytsearch" + count + ":" + query
            }, 90000, out output, out error, true, null);
            foreach (string raw in output.Split('\n'))
            {
                string it = raw.Trim();
                // Only lines carrying the LORLANIA| marker from --print are read; all other output
                // is skipped.
                if (!it.StartsWith("LORLANIA|")) continue;
                // At most five parts, so a "|" inside the title stays in the title.
                string[] part = it.Split(new[] { '|' }, 5);
                // Entries whose id is not 11 characters long are skipped.
                if (part.Length < 5 || part[1].Length != 11) continue;
                double length;
                // An unparsable duration such as "NA" leaves 0.
                double.TryParse(part[2], NumberStyles.Float, CultureInfo.InvariantCulture, out length);
                // yt-dlp prints "NA" for a missing channel, which is shown as empty.
                videos.Add(new VideoInfo
                {
                    Id = part[1],
                    Title = part[4],
                    Channel = part[3] == "NA" ? "" : part[3],
                    Duration = length,
                    Source = "https://www.youtube.com/watch?v=" + part[1],
                    Thumbnail = ThumbnailSite + "/vi/" + part[1] + "/mqdefault.jpg"
                });
            }
            return videos;
        }
    }
}
