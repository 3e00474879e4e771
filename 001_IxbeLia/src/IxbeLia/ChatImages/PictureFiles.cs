using System;
using System.IO;
using System.Linq; // Contains
using IxbeLia.Core;
using IxbeLia.Video;

namespace IxbeLia.ChatImages
{
    // Turns what the poster picked - a picture file or a video - into bytes with a content type Imgur
    // takes: a picture as the file when it is PNG, JPEG or GIF within the limits, and a PNG or JPEG of
    // its pixels otherwise; a video as a GIF.
    internal static class PictureFiles
    {
        /// <summary>
        /// 20 MiB.
        /// </summary>
        public const int MaxUploadBytes = 20 * 1024 * 1024;   // Imgur's limit for an upload

        // The files taken as pictures: what the bundled decoder reads, and what Windows Imaging
        // Component reads beyond it
        public static readonly string[] PictureExtensions =
            { ".png", ".jpg", ".jpeg", ".jfif", ".gif", ".bmp", ".dib", ".tif", ".tiff", ".ico",
              ".webp", ".heic", ".heif", ".avif", ".jxr", ".wdp" };
        public static readonly string[] VideoExtensions =
            { ".mp4", ".m4v", ".mov", ".webm", ".mkv", ".avi", ".wmv", ".3gp", ".mpg", ".mpeg", ".ts" };

        public static bool IsPicture(string path) { return PictureExtensions.Contains((Path.GetExtension(path) ?? "").ToLowerInvariant()); }
        public static bool IsVideo(string path)   { return VideoExtensions.Contains((Path.GetExtension(path) ?? "").ToLowerInvariant()); }

        // A prepared file: what gets posted
        internal sealed class Prepared { public byte[] Data; public string FileName; public string ContentType; }

        // The content type the bytes say, or null when only a decode tells
        public static string Sniff(byte[] data)
        {
            // Each check first makes sure there are enough bytes to index. Shorter data falls
            // through to null.
            if (data.Length > 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47) return "image/png";
            if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF) return "image/jpeg";
            if (data.Length > 6 && data[0] == 0x47 && data[1] == 0x49 && data[2] == 0x46 && data[3] == 0x38) return "image/gif";
            return null;
        }

        // A PNG, JPEG or GIF within the limits is posted as it is, and a GIF over them is refused;
        // anything else is decoded and written out again.
        public static Prepared FromPictureFile(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            string name = Path.GetFileNameWithoutExtension(path);

            // A PNG over 8 MiB is written out again too.
            string type = Sniff(data);
            // Posted as they are: JPEG and GIF up to 20 MiB, and PNG up to 8 MiB. A larger PNG or
            // JPEG is decoded and written again, while an oversize GIF is refused below.
            if (type != null && data.Length <= MaxUploadBytes && (type != "image/png" || data.Length <= 8 * 1024 * 1024))
                return new Prepared { Data = data, FileName = name + Extension(type), ContentType = type };
            if (type == "image/gif")
                throw new InvalidOperationException(Path.GetFileName(path) + " is over Imgur's 20 MB for a GIF.");

            return FromPixels(ReadPixels(data) ?? throw new InvalidOperationException(
                "IxbeLia can't read " + Path.GetFileName(path) + " as a picture."), name);
        }

        public static Prepared FromPixels(Pixels picture, string name)
        {
            Pixels shown = picture;
            int big = Math.Max(picture.Width, picture.Height);
            if (big > 4096)
            {
                double scale = 4096.0 / big;
                // The longest side goes to 4096 and the other scales with it, never below 1. For
                // example, 8000x3000 gives scale 0.512 and 4096x1536.
                shown = picture.Resized(Math.Max(1, (int) (picture.Width * scale)), Math.Max(1, (int) (picture.Height * scale)), true);
            }

            byte[] png = shown.ToPng();
            // The PNG is kept when it is at most 5 MiB, or when it has transparency, which JPEG
            // would lose. Otherwise it becomes a JPEG at quality 90.
            if (png.Length <= 5 * 1024 * 1024 || shown.HasTransparency)
            {
                if (png.Length > MaxUploadBytes)
                    throw new InvalidOperationException("The picture is too big for Imgur (over 20 MB).");
                return new Prepared { Data = png, FileName = name + ".png", ContentType = "image/png" };
            }

            return new Prepared { Data = shown.ToJpeg(90), FileName = name + ".jpg", ContentType = "image/jpeg" };
        }

        public static Prepared FromVideo(string path, int width, int fps, int seconds,
                                         Action<float> progress, Func<bool> cancelled)
        {
            // ReadFrames may change the rate through ref. The delays below use the rate it leaves.
            int rate = fps;
            int source;
            int longest;
            // Reading the frames is the first 60% of the progress, encoding them the rest.
            var frames = VideoToGif.ReadFrames(path, width, ref rate, seconds, 48L * 1024 * 1024,
                                               p => { if (progress != null) progress(p * 0.6f); }, cancelled,
                                               out source, out longest);

            // each frame's delay in hundredths of a second, counted by the end times rather than added
            // up, so the rounding does not add up
            var parts = new System.Collections.Generic.List<int>();
            for (int i = 0; i < frames.Count; i++)
                parts.Add((int) Math.Round((i + 1) * 100.0 / rate) - (int) Math.Round(i * 100.0 / rate));

            byte[] gif = GifEncoder.Encode(frames, source, longest, parts,
                                           p => { if (progress != null) progress(0.6f + p * 0.4f); }, cancelled);
            if (gif.Length > MaxUploadBytes)   // say why rather than have Imgur refuse it
                throw new InvalidOperationException("The GIF came out over 20 MB: try a shorter part, or a smaller GIF size in the chat image settings.");

            return new Prepared { Data = gif, FileName = Path.GetFileNameWithoutExtension(path) + ".gif", ContentType = "image/gif" };
        }

        // Reads a picture's pixels with the bundled decoder first and, on Windows, with Windows
        // Imaging Component for the rest
        public static Pixels ReadPixels(byte[] data)
        {
            Pixels decoded = Pixels.TryDecode(data);
            if (decoded != null || !HostOS.IsWindows) return decoded;
            // Any Windows Imaging Component failure reads as null, the same as an unreadable
            // picture.
            try { return WicDecoder.Decode(data); }
            catch { return null; }
        }

        // The bytes as they are when they are PNG, JPEG or GIF, a PNG of their pixels when only a
        // decode reads them, or null when neither does
        public static byte[] Readable(byte[] data)
        {
            // Sniffed bytes are returned as they are, with no size check.
            if (Sniff(data) != null) return data;
            Pixels p = ReadPixels(data);
            return p == null ? null : p.ToPng();
        }

        private static string Extension(string type)
        {
            if (type == "image/png")  return ".png";
            if (type == "image/gif")  return ".gif";
            // Only called with a sniffed type, so anything not PNG or GIF is JPEG.
            return ".jpg";
        }
    }
}
