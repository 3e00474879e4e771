using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.UI.Chat;

namespace IxbeLia.ChatImages
{
    public enum PictureState
    {
        None,
        Loading,
        Ready,
        Failed,
    }

    /// <summary>A picture posted in the chat, by its link: downloaded once (kept in the cache folder), measured, and shown as a thumbnail.</summary>
    internal sealed class ChatPicture
    {
        public readonly string Url;
        public volatile PictureState State;
        public byte[] Data;
        public string Error;
        public int SourceWidth, SourceHeight;
        public bool Animated;
        /// <summary>When it was last drawn (the game's visual-effects clock).</summary>
        public double LastDrawn;
        private ImageFrames _thumbnail;
        private int _thumbnailHeight;

        public ChatPicture(string url) { Url = url; }

        /// <summary>The file the picture is kept in, named after its link.</summary>
        public string CacheFile
        {
            get
            {
                using (var sha = SHA1.Create())
                {
                    string hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Url))).Replace("-", "").ToLowerInvariant();
                    string extension = Path.GetExtension(new Uri(Url).AbsolutePath);
                    return Path.Combine(ChatImages.CacheFolder, hash + (extension.Length > 0 && extension.Length <= 5 ? extension : ".img"));
                }
            }
        }

        /// <summary>Starts loading it (from the cache, else from its link), once.</summary>
        public void Request()
        {
            if (State != PictureState.None)
                return;
            State = PictureState.Loading;
            ChatPictures.Run(() =>
            {
                try
                {
                    string file = CacheFile;
                    byte[] data = File.Exists(file) ? File.ReadAllBytes(file) : ImgurClient.Download(Url, 20 * 1024 * 1024, null);
                    var size = ImageFrames.Measure(data, out bool animated);
                    if (!File.Exists(file))
                    {
                        Directory.CreateDirectory(ChatImages.CacheFolder);
                        File.WriteAllBytes(file, data);
                    }
                    Data = data;
                    SourceWidth = size.X;
                    SourceHeight = size.Y;
                    Animated = animated;
                    State = PictureState.Ready;
                }
                catch (Exception e)
                {
                    Error = e is InvalidDataException ? "it is not a picture" : e.Message;
                    State = PictureState.Failed;
                }
            });
        }

        /// <summary>The picture at most <paramref name="lineHeight"/> tall and <paramref name="maxWidth"/> wide; null until it has loaded.</summary>
        public Texture2D Thumbnail(int lineHeight, int maxWidth)
        {
            if (State == PictureState.None && ChatImages.AutoLoad)
                Request();
            if (State != PictureState.Ready)
                return null;
            if (_thumbnail == null || _thumbnailHeight != lineHeight)
            {
                _thumbnail?.Dispose();
                _thumbnail = ImageFrames.Open(Data, maxWidth, lineHeight, ChatImages.Animate);
                _thumbnailHeight = lineHeight;
            }
            return _thumbnail.Update(ChatImages.Animate);
        }

        /// <summary>Lets the thumbnail go, so the next draw makes it again at the current size.</summary>
        public void DropThumbnail()
        {
            _thumbnail?.Dispose();
            _thumbnail = null;
        }
    }

    /// <summary>The chat's pictures by link, and the worker that loads them two at a time.</summary>
    internal static class ChatPictures
    {
        private static readonly Dictionary<string, ChatPicture> _pictures = new Dictionary<string, ChatPicture>(StringComparer.Ordinal);
        private static readonly SemaphoreSlim _workers = new SemaphoreSlim(2);

        public static ChatPicture Get(string link)
        {
            lock (_pictures)
            {
                if (!_pictures.TryGetValue(link, out ChatPicture picture))
                    _pictures[link] = picture = new ChatPicture(link);
                return picture;
            }
        }

        public static IEnumerable<ChatPicture> All
        {
            get { lock (_pictures) return new List<ChatPicture>(_pictures.Values); }
        }

        /// <summary>Runs work off the game thread, at most two at a time.</summary>
        public static void Run(Action work)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                _workers.Wait();
                try { work(); }
                catch (Exception e) { Core.ClientLog.LogException(e); }
                finally { _workers.Release(); }
            });
        }
    }

    /// <summary>
    /// A picture link in the chat, drawn as its framed thumbnail <see cref="ChatImages.ThumbLines"/> lines
    /// tall (the link's text until it has loaded); a click opens it in the viewer with the chat's other pictures.
    /// </summary>
    internal sealed class PictureSnippet : TextSnippet
    {
        private readonly ChatPicture _picture;
        private Rectangle _drawn;

        public PictureSnippet(string url) : base(url, new Color(110, 185, 255))
        {
            _picture = ChatPictures.Get(url);
            CheckForHover = true;
        }

        /// <summary>Shown in the chat as a picture: pictures are on and shown there, and the link is one.</summary>
        public static bool Shows(string url) => ChatImages.Enabled && ChatImages.ShowInChat && ChatImages.IsImageLink(url);

        public override void OnClick()
        {
            Main.mouseLeftRelease = false;
            var pictures = new List<ChatPicture>(ChatPictures.All);
            ImageViewer.Open(pictures, pictures.IndexOf(_picture), _drawn);
        }

        public override bool UniqueDraw(bool justCheckingSize, out Vector2 size, SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
        {
            // The height the viewer's fallback asks for too, so both share one thumbnail.
            int height = ChatImages.ThumbLines * 22 - 12;
            Texture2D thumbnail = _picture.Thumbnail((int)Math.Round(height * Main.UIScale), 4096);
            size = Vector2.Zero;
            if (thumbnail == null)
                return false;
            // At most four times as wide as tall, from the line's start.
            Rectangle shown = ChatImageLayout.Fit(thumbnail.Width, thumbnail.Height, new Rectangle((int)position.X + 2, (int)position.Y + 2, height * 4, height));
            shown.X = (int)position.X + 2;
            size = new Vector2(shown.Width + 6, height + 4);
            if (justCheckingSize)
                return true;
            _drawn = shown;
            _picture.LastDrawn = Main.timeForVisualEffects;
            spriteBatch.Draw(TextureAssets.MagicPixel.Value, new Rectangle(shown.X - 2, shown.Y - 2, shown.Width + 4, shown.Height + 4), new Color(73, 94, 171));
            spriteBatch.Draw(thumbnail, shown, Color.White);
            return true;
        }
    }

    /// <summary>How pictures sit in their frames.</summary>
    public static class ChatImageLayout
    {
        /// <summary>A w by h picture scaled to fit the box, keeping its shape, centred in it.</summary>
        public static Microsoft.Xna.Framework.Rectangle Fit(int w, int h, Microsoft.Xna.Framework.Rectangle box)
        {
            if (w <= 0 || h <= 0)
                return box;
            float scale = Math.Min(box.Width / (float)w, box.Height / (float)h);
            int width = Math.Max(1, (int)(w * scale)), height = Math.Max(1, (int)(h * scale));
            return new Microsoft.Xna.Framework.Rectangle(box.X + (box.Width - width) / 2, box.Y + (box.Height - height) / 2, width, height);
        }

        /// <summary>The chat's thumbnails are made again at the next draw (after the size or the UI scale changed).</summary>
        public static void Relayout()
        {
            foreach (ChatPicture picture in ChatPictures.All)
                picture.DropThumbnail();
        }
    }
}
