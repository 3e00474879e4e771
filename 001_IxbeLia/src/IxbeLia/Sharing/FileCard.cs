/*
 * Draws a shared file as a small card inside a chat line, and turns hovers and clicks on it into a
 * tooltip, a download and the share dialog. UniqueDraw measures the card, then draws a background
 * tinted by file type, the item icon from DrawIcon, the title and the status line cut to fit by
 * Fit, and a progress bar when Status gives one. Status reads the entry's Mine, Here, Busy and
 * Error state each time it runs. For a small incoming file that has not started, Status starts the
 * download itself.
 */
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI.Chat;

namespace IxbeLia.Sharing
{
    /// <summary>
    /// A file in chat, drawn as a card with its icon, name and status, and a
    /// progress bar while it moves. Clicking opens it.
    /// </summary>
    internal sealed class FileCard : TextSnippet
    {
        /// <summary>
        /// Card height before scaling. The size given to the chat layout is 85% of it, and the card
        /// is drawn from 3 scaled pixels above the line.
        /// </summary>
        private const float Height = 26f;

        private readonly FileShare.Entry _entry;
        private readonly bool _pending;

        /// <summary>
        /// The base text is the name in brackets, and a null entry gives "[]". CheckForHover lets
        /// the chat call OnHover and OnClick, and DeleteWhole removes the snippet as one unit when
        /// text is erased.
        /// </summary>
        public FileCard(FileShare.Entry entry, bool pending = false) : base("[" + (entry?.Name) + "]")
        {
            _entry = entry;
            _pending = pending;
            CheckForHover = true;
            DeleteWhole = true;
        }

        /// <summary>
        /// Background tint per file type, with a blue-grey default for other types; the draw
        /// multiplies it by 0.92 and the alpha.
        /// </summary>
        private static Color Back(FileType type)
        {
            switch(type)
            {
                case FileType.RainbowLetters: return new Color(120, 60, 130);
                case FileType.World: return new Color(40, 90, 140);
                case FileType.TileMap: return new Color(40, 110, 100);
                case FileType.Song: return new Color(150, 110, 40);
                default: return new Color(70, 76, 120);
            }
        }

        /// <summary>
        /// A null name becomes "file", and a trailing ".rainbow.xml" in any case is removed, so
        /// "Logo.Rainbow.XML" shows as "Logo".
        /// </summary>
        internal static string Title(FileShare.Entry e)
        {
            string name = e.Name ?? "file";
            if (name.EndsWith(".rainbow.xml", System.StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - ".rainbow.xml".Length);
            }
            return name;
        }

        /// <summary>
        /// Returns the status line and sets bar to a 0 to 1 fill, or -1 for no bar. Progress is
        /// truncated, so 0.537 shows as 53%. Our own idle files show "Ready to send" when pending
        /// and "Sent" otherwise.
        /// </summary>
        internal static string Status(FileShare.Entry e, out float bar, bool pending = false)
        {
            bar = -1f;
            string size = FileShare.SizeText(e.Size);
            if(e.Mine)
            {
                if(e.Busy)
                {
                    bar = e.Progress;
                    return L10n.T("Uploading") + " " + ((int)(e.Progress * 100f)).ToString() + "%";
                }
                return e.Error != null ? L10n.T("Upload failed") : size + "  " + L10n.T(pending ? "Ready to send" : "Sent");
            }
            if(e.Here)
            {
                return size + "  " + L10n.T("Received");
            }
            if(e.Busy)
            {
                bar = e.Progress;
                return L10n.T("Receiving") + " " + ((int)(e.Progress * 100f)).ToString() + "%";
            }
            if(e.Error != null)
            {
                return L10n.T("Couldn't get it");
            }
            // A file this small comes down on its own.
            if(e.Size <= 8388608L)
            {
                // Status runs on every measure and draw, so an incoming file of at most 8 MiB that
                // has not arrived, started or failed begins downloading as soon as its card is
                // laid out, and shows an empty bar.
                FileShare.Download(e);
                bar = 0f;
                return L10n.T("Receiving") + " 0%";
            }
            // Larger files wait for a click, which OnClick turns into FileShare.Download.
            return size + "  " + L10n.T("Click to download");
        }

        public override bool UniqueDraw(bool justCheckingString, out Vector2 size, SpriteBatch spriteBatch, Vector2 position = default, Color color = default, float scale = 1f)
        {
            DynamicSpriteFont font = FontAssets.MouseText.Value;
            string title = Title(_entry);
            float bar;
            string status = Status(_entry, out bar, _pending);
            float ts = 0.72f * scale;
            float ss = 0.6f * scale;
            float icon = 24f;
            float wide = System.Math.Max(font.MeasureString(title).X * ts, font.MeasureString(status).X * ss);
            // Icon and padding times scale, the text capped at 170.
            float width = (icon + 12f) * scale + System.Math.Min(170f * scale, wide) + 8f * scale;

            // At scale 1 with text 100 wide, the card is 36 + 100 + 8 = 144 pixels, reported as
            // 148 by 22.1; text wider than 170 is cut by Fit.
            size = new Vector2(width + 4f * scale, Height * scale * 0.85f);
            // Returning true tells the chat the snippet gives its own size. Measuring passes, a
            // missing batch and near-black tints with every channel under 20 stop here without
            // drawing.
            if(justCheckingString || spriteBatch == null || color.R < 20 && color.G < 20 && color.B < 20 && color != Color.White)
            {
                return true;
            }

            // The tint's alpha fades every part of the card.
            float a = color.A / 255f;
            // A drawing error is logged and swallowed, and the method still returns true.
            try
            {
                FileType type = _entry.Type;
                Rectangle card = new Rectangle((int)position.X, (int)(position.Y - 3f * scale), (int)width, (int)(Height * scale));
                Utils.DrawInvBG(spriteBatch, card, Back(type) * (0.92f * a));

                // The icon box sits 4 pixels in and 3 down, is 24 wide and 6 shorter than the
                // card, all scaled, and is drawn over a 25% black square.
                Rectangle box = new Rectangle(card.X + (int)(4f * scale), card.Y + (int)(3f * scale), (int)(icon * scale), card.Height - (int)(6f * scale));
                spriteBatch.Draw(TextureAssets.MagicPixel.Value, box, new Rectangle(0, 0, 1, 1), Color.Black * (0.25f * a));
                DrawIcon(spriteBatch, type, box, scale, a);

                float x = box.Right + 6f * scale;
                // Space for text runs from past the icon to 4 scaled pixels short of the right
                // edge; both lines are cut to it.
                float mostText = card.Right - 4f * scale - x;
                spriteBatch.DrawString(font, Fit(font, title, mostText, ts), new Vector2(x, card.Y + 1f * scale), Color.White * a, 0f, Vector2.Zero, ts, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, Fit(font, status, mostText, ss), new Vector2(x, card.Y + 13f * scale), new Color(200, 210, 230) * a, 0f, Vector2.Zero, ss, SpriteEffects.None, 0f);

                if(bar >= 0f)
                {
                    // The track spans the card less 4 pixels on each side and is at least 2 pixels
                    // tall. The fill is at least 2 pixels wide, so 0% still shows.
                    Rectangle track = new Rectangle(card.X + 4, card.Bottom - (int)(4f * scale), card.Width - 8, System.Math.Max(2, (int)(2f * scale)));
                    spriteBatch.Draw(TextureAssets.MagicPixel.Value, track, new Rectangle(0, 0, 1, 1), Color.Black * (0.45f * a));
                    float fill = MathHelper.Clamp(bar, 0f, 1f);
                    spriteBatch.Draw(TextureAssets.MagicPixel.Value, new Rectangle(track.X, track.Y, System.Math.Max(2, (int)(track.Width * fill)), track.Height), new Rectangle(0, 0, 1, 1), new Color(120, 230, 140) * a);
                    if(fill < 1f)
                    {
                        // While the bar is not full, a highlight one eighth of the track wide
                        // slides left to right, restarting every 90 units of
                        // Main.timeForVisualEffects.
                        float shimmer = (float)(Main.timeForVisualEffects % 90d / 90d);
                        spriteBatch.Draw(TextureAssets.MagicPixel.Value, new Rectangle(track.X + (int)(track.Width * shimmer), track.Y, System.Math.Max(2, track.Width / 8), track.Height), new Rectangle(0, 0, 1, 1), Color.White * (0.35f * a));
                    }
                }
            }
            catch (System.Exception e)
            {
                ClientLog.LogOnce(e);
            }
            return true;
        }

        /// <summary>
        /// Returns the text unchanged if it fits at this scale. Otherwise it drops one character at
        /// a time until the text plus "..." fits, keeping at least one character, so a very narrow
        /// space can still overflow.
        /// </summary>
        private static string Fit(DynamicSpriteFont font, string text, float max, float scale)
        {
            if(font.MeasureString(text).X * scale <= max)
            {
                return text;
            }
            while(text.Length > 1 && font.MeasureString(text + "...").X * scale > max)
            {
                text = text.Substring(0, text.Length - 1);
            }
            return text + "...";
        }

        /// <summary>
        /// LoadItem makes sure the item texture is loaded before it is read, and animated items use
        /// their current frame. The scale fits the frame in the box but is capped at 1.5 times the
        /// UI scale, never below 1.5. A 32 by 32 frame in a 24 by 20 box gives min(1.5, 0.75,
        /// 0.625) = 0.625, centred on the box.
        /// </summary>
        internal static void DrawIcon(SpriteBatch sb, FileType type, Rectangle box, float scale, float a)
        {
            int item = FileShare.Icon(type);
            Main.instance.LoadItem(item);
            Texture2D icon = TextureAssets.Item[item].Value;
            Rectangle frame = Main.itemAnimations[item] != null ? Main.itemAnimations[item].GetFrame(icon, -1) : icon.Frame();
            float iconScale = System.Math.Min(1.5f * System.Math.Max(1f, scale), System.Math.Min((float)box.Width / frame.Width, (float)box.Height / frame.Height));
            sb.Draw(icon, new Vector2(box.Center.X, box.Center.Y), frame, Color.White * a, 0f, frame.Size() / 2f, iconScale, SpriteEffects.None, 0f);
        }

        public override void OnHover()
        {
            // The tooltip gives the title, the type name and size, then a hint chosen by whether
            // the file is ours, already here, or still to fetch.
            string text = Title(_entry) + "\n" + L10n.T(FileShare.TypeName(_entry.Type)) + ", " + FileShare.SizeText(_entry.Size) + "\n" + L10n.T(_entry.Mine ? "Your file, linked in chat." : _entry.Here ? "Click: open, add or show it." : "Click to get it.");
            Main.instance.MouseText(text);
        }

        public override void OnClick()
        {
            // Clearing mouseLeftRelease uses up this click, so it is not handled again while the
            // button stays down.
            Main.mouseLeftRelease = false;
            SoundEngine.PlaySound(SoundID.MenuTick);
            // Incoming files not yet here start downloading. The dialog opens in every case,
            // including our own and received files.
            if(!_entry.Here && !_entry.Mine)
            {
                FileShare.Download(_entry);
            }
            FileShareDialog.Open(_entry);
        }
    }
}
