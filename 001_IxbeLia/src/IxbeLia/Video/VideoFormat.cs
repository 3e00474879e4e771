using System.Collections.Generic;
using System.Globalization;

namespace IxbeLia.Video {
    public sealed class VideoFormat {
        public string Id;
        public string Url;
        public int Height;
        public double Fps;
        public double Bitrate;
        public long Size;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public bool HasPicture;
        public bool HasSound;
        public bool Drc;              // dynamic range compressed copy of a sound track
        public string Language;       // a sound track's language; null for one that doesn't say
        public string LanguageName;   // the language as the track names it, for the selector
        public bool Original;         // the video's own sound track

        /// <summary>
        /// A height of 0 or less reads "Audio". The frame rate shows only above 31, so 1080 at 60
        /// fps is "1080p60" and at 30 fps is "1080p".
        /// </summary>
        public string Label { get { return this.Height <= 0 ? "Audio" : this.Height.ToString() + "p" + (this.Fps > 31 ? System.Math.Round(this.Fps).ToString(CultureInfo.InvariantCulture) : ""); } }
    }
}
