/*
 * Holds the chat-picture settings, the folders pictures are saved and cached in, and the test for
 * which links count as pictures. It also keeps a list of uploads in sent.json: RememberSent,
 * FindSent and ForgetSent all lock the list that SentList returns, which reads the file on first
 * use. Each change to the list writes the whole list back through SaveSent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Net.Pipe;
using Newtonsoft.Json;

namespace IxbeLia.ChatImages
{
    /// <summary>
    /// The chat pictures' settings and folders, which links count as pictures, and the pictures
    /// you uploaded yourself (kept so the viewer can delete them from the host later).
    /// </summary>
    public static class ChatImages
    {
        [Setting("ChatImages")] public static bool Enabled = true;
        [Setting("ChatImagesAttachButton")] public static bool AttachButton = true;
        [Setting("ChatImagesGifButton")] public static bool GifButton = true;
        [Setting("ChatImagesPaste")] public static bool PasteImages = true;
        [Setting("ChatImagesAnimate")] public static bool Animate = true;
        [Setting("ChatImagesAutoLoad")] public static bool AutoLoad = true;
        [Setting("ChatImagesShow")] public static bool ShowInChat = true;
        /// <summary>1: pictures go through the pipe to IxbeLia players only; 0: in the server chat.</summary>
        [Setting("ChatImagesSendVia")] public static int SendVia = 0;
        [Setting("ChatImagesGifWidth")] public static int GifWidth = 320;
        [Setting("ChatImagesGifFps")] public static int GifFps = 12;
        [Setting("ChatImagesGifSeconds")] public static int GifSeconds = 10;
        [Setting("ChatImagesThumbLines")] public static int ThumbLines = 4;

        /// <summary>
        /// Lower case only; IsImageLink lowers the path before comparing.
        /// </summary>
        private static readonly string[] PictureEndings = { ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp" };
        /// <summary>
        /// Null until SentList first loads it; reach it through SentList, never directly, outside
        /// SaveSent.
        /// </summary>
        private static List<SentPicture> _sent;

        /// <summary>Pictures go through the pipe: chosen, and the pipe can send now.</summary>
        public static bool ViaPipe => SendVia == 1 && PipeNet.CanSend;

        public static string SavedFolder => Path.Combine(ClientSettings.IxbeLiaFolder, "ChatImages", "Saved");

        public static string CacheFolder => Path.Combine(ClientSettings.IxbeLiaFolder, "ChatImages", "Cache");

        private static string SentFile => Path.Combine(ClientSettings.IxbeLiaFolder, "ChatImages", "sent.json");

        /// <summary>A picture you uploaded: its link and what deleting it takes.</summary>
        public sealed class SentPicture
        {
            public string Link;
            public string Id;
            public string DeleteHash;
            public DateTime Time;
        }

        /// <summary>A web address whose path ends in a picture's extension.</summary>
        public static bool IsImageLink(string url)
        {
            // Null is read as an empty string and fails here, as do relative links and any scheme
            // other than http or https.
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return false;
            string path = uri.AbsolutePath.ToLowerInvariant();
            return PictureEndings.Any(path.EndsWith);
        }

        internal static void RememberSent(ImgurClient.Upload upload)
        {
            // Uploads without a link are not kept, since FindSent looks them up by link.
            if (upload?.Link == null)
                return;
            // Locking on the property loads the list on first use and locks the same object that
            // FindSent and ForgetSent use.
            lock (SentList)
            {
                _sent.Add(new SentPicture { Link = upload.Link, Id = upload.Id, DeleteHash = upload.DeleteHash, Time = DateTime.UtcNow });
                SaveSent();
            }
        }

        /// <summary>
        /// Matches links case-insensitively and takes the latest match, so a link uploaded twice
        /// gives its newest record; null if none matches.
        /// </summary>
        public static SentPicture FindSent(string url)
        {
            lock (SentList)
                return _sent.LastOrDefault(s => string.Equals(s.Link, url, StringComparison.OrdinalIgnoreCase));
        }

        public static void ForgetSent(SentPicture picture)
        {
            // Remove compares by reference, so the picture must be the one FindSent returned; the
            // file is written only if something was removed.
            lock (SentList)
                if (_sent.Remove(picture))
                    SaveSent();
        }

        private static List<SentPicture> SentList
        {
            get
            {
                if (_sent == null)
                {
                    // A missing, unreadable or malformed file is logged and ends as an empty list,
                    // as does a file holding JSON null.
                    try { _sent = File.Exists(SentFile) ? JsonConvert.DeserializeObject<List<SentPicture>>(File.ReadAllText(SentFile)) : null; }
                    catch (Exception e) { ClientLog.LogException(e); }
                    _sent = _sent ?? new List<SentPicture>();
                }
                return _sent;
            }
        }

        private static void SaveSent()
        {
            try
            {
                // The ChatImages folder may not exist yet on the first save.
                Directory.CreateDirectory(Path.GetDirectoryName(SentFile));
                File.WriteAllText(SentFile, JsonConvert.SerializeObject(_sent, Formatting.Indented));
            }
            catch (Exception e) { ClientLog.LogException(e); }
        }
    }
}
