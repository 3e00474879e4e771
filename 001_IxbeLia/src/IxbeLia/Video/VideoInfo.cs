using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Video {
    // What a video looks like once we know where its picture and sound live.
    public sealed class VideoInfo {
        public string Id;
        public string Title;
        public string Channel;
        public double Duration;          // seconds
        public string Source;            // the page URL, and the file path for local files
        public string Thumbnail;
        public string LocalPath;         // set once there is something on disk to play
        public bool IsLive;
        public VideoFormat Sound;        // set when the picture and the sound are two separate files
        public bool Web;                 // described by yt-dlp from a web page
        public bool IsLocal { get { return LocalPath != null; } }
        public bool IsYouTube { get { return Source != null && Music.MusicPlayer.YouTubeIdPattern.IsMatch(Source); } }

        // Stream addresses stop answering some hours after they were issued, so a menu or search opened
        // earlier in the session has to fetch a fresh one before anything can be played.
        public bool Expired { get { return !IsLocal && (DateTime.UtcNow - ResolvedUtc).TotalHours > 5; } }
        public List<VideoFormat> Pictures = new List<VideoFormat>();
        public List<VideoFormat> Sounds = new List<VideoFormat>();
        /// <summary>
        /// Set when the object is built, so Expired counts from creation. Local files never expire;
        /// web ones expire after 5 hours.
        /// </summary>
        public DateTime ResolvedUtc = DateTime.UtcNow;

        public List<int> Heights {
            get {
                // Each height appears once, tallest first.
                return Pictures.Select(p => p.Height).Distinct().OrderByDescending(h => h).ToList();
            }
        }

        /// <summary>The tallest picture no taller than the requested height, or the smallest one there is.</summary>
        public VideoFormat PictureFor(int maxHeight) {
            // With 1080, 720 and 360, a cap of 480 gives 360. A cap of 240 fits nothing, so the
            // smallest, 360, is used. No pictures gives null.
            VideoFormat format = Pictures.Where(p => p.Height <= maxHeight).OrderByDescending(p => p.Height).FirstOrDefault();
            return format ?? Pictures.OrderBy(p => p.Height).FirstOrDefault();
        }
    }
}
