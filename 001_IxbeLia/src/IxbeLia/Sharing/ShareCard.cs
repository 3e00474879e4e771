/*
 * Draws a shared character, style or schematic as an inline chat snippet: a tinted box with a
 * picture, a title, a status line and, while data is moving, a progress bar. UniqueDraw first
 * measures the card, then draws it. It recomputes Status on every call by polling ShareTransfer,
 * SchematicShare and ArchiveStore jobs, and Status can itself call ShareTransfer.Want to request
 * missing data. Hovering shows a tooltip, and for schematics also sets ShareChat.HoverPreview.
 * Clicking opens ShareDialog, which reuses DrawArt.
 */
using System;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI;
using Terraria.UI.Chat;

namespace IxbeLia.Sharing
{
    /// <summary>A shared character, style or schematic, as its chat message: the shape it's
    /// made of and its name, with the rest decorating it. Clicking opens a small dialog of
    /// the things you might do with it - hover says what those are.</summary>
    internal sealed class ShareCard : TextSnippet
    {
        /// <summary>
        /// Full box height in unscaled pixels. The size reported to chat uses 85% of it, while the
        /// drawn box uses all of it and starts 3 scaled pixels above the given position.
        /// </summary>
        private const float Height = 26f;

        private readonly ShareKind _kind;
        private readonly ShareInbox.Item _item;

        /// <summary>
        /// The base text is the name in brackets, for example "[Castle]". CheckForHover lets chat
        /// route OnHover and OnClick here, and DeleteWhole makes the snippet delete as one unit.
        /// </summary>
        public ShareCard(ShareKind kind, ShareInbox.Item item)
            : base("[" + (item != null ? item.Name : null) + "]")
        {
            _kind = kind;
            _item = item;
            CheckForHover = true;
            DeleteWhole = true;
        }

        /// <summary>
        /// Any kind other than Character or Style, Schematic included, gets the teal background.
        /// </summary>
        private static Color Back(ShareKind kind)
        {
            switch (kind)
            {
                case ShareKind.Character: return new Color(52, 72, 140);
                case ShareKind.Style: return new Color(98, 70, 150);
                default: return new Color(40, 110, 100);
            }
        }

        private string Title
        {
            get
            {
                // Blank or whitespace names count as absent, so the localized fallback label is
                // used instead.
                string named = string.IsNullOrWhiteSpace(_item.Name) ? null : _item.Name;
                switch (_kind)
                {
                    case ShareKind.Character: return named ?? L10n.T("Character");
                    case ShareKind.Style:
                        // A style whose name is exactly "Style" falls back to "Character style"
                        // rather than reading "Style's style".
                        return named != null && named != "Style"
                            ? L10n.F("{0}'s style", named)
                            : L10n.T("Character style");
                    default: return named ?? L10n.T("Schematic");
                }
            }
        }

        /// <summary>What it's up to, without the name - the size of a schematic, or how far an
        /// image has got. <paramref name="bar"/> is set when it has something to show.</summary>
        private string Status(out float bar)
        {
            // -1 means no bar, and UniqueDraw draws the track only when bar >= 0. Styles, ready or
            // failed schematics, finished uploads and complete transfers all return with bar still
            // -1.
            bar = -1f;
            if (_kind == ShareKind.Style) return L10n.T("Style");
            if (_kind == ShareKind.Schematic)
            {
                SchematicShare.Entry entry = _item.Schematic;
                if (entry == null) return "";
                string dims = entry.Width + "x" + entry.Height;
                // Image progress is checked before upload progress. The (int) cast truncates the
                // percentage, so 0.999 shows as 99%.
                if (entry.Image != null && entry.Image.Busy && !entry.Ready)
                {
                    bar = entry.Image.Progress;
                    return L10n.T(entry.Mine ? "Uploading" : "Receiving") + " " + (int)(entry.Image.Progress * 100) + "%";
                }
                if (entry.Uploading) { bar = entry.Progress; return L10n.T("Uploading") + " " + (int)(entry.Progress * 100) + "%"; }
                if (entry.Mine || entry.Ready) return dims;
                if (entry.Failed) return L10n.T("Couldn't get it");
                // Got only its picture so far: keep asking after the bytes.
                ShareTransfer.Want(entry.Code, ShareKind.Schematic);
                // Want runs on every draw while the schematic is in this state, so the request
                // keeps being renewed for as long as the card is visible.
                ShareTransfer.Transfer wanted = ShareTransfer.Get(entry.Code);
                // Uses the larger of the entry's own progress and the transfer's fraction; the
                // transfer counts only once it knows its piece count. For example, entry 0.3 and
                // transfer 0.5 gives 50%.
                float frac = Math.Max(entry.Progress, wanted != null && wanted.Pieces > 0 ? wanted.Fraction : 0f);
                bar = frac;
                // The waiting message shows only while no progress at all is known; any positive
                // fraction switches it to a percentage.
                return entry.Status == "Waiting for archive.org" && frac <= 0
                    ? L10n.T("Waiting for archive.org")
                    : L10n.T("Receiving") + " " + (int)(frac * 100) + "%";
            }

            // Chat only rebuilds when something calls Recalculate(), so the bar has to
            // ask the transfer for its state each time it's drawn rather than be handed
            // a stale "80%" that never ticks again.
            ShareTransfer.Transfer t = ShareTransfer.Get(_item.Code);
            // No transfer exists for this code yet, so one is requested and an empty bar is shown.
            if (t == null)
            {
                ShareTransfer.Want(_item.Code, _kind);
                bar = 0f;
                return L10n.T("Waiting");
            }

            ArchiveStore.Job archive = t.Archive, full = t.Image;
            // Sending is our own share. Pushing pieces outranks the archive jobs, which are
            // checked next.
            if (t.Sending)
            {
                if (t.Pushing) { bar = t.Fraction; return L10n.T("Uploading") + " " + (int)(t.Fraction * 100) + "%"; }
                // The full image job is preferred when busy. The archive job counts only when
                // there is no full image job or that job failed.
                ArchiveStore.Job up = full != null && full.Busy ? full
                    : (full == null || full.Failed) && archive != null && archive.Busy ? archive : null;
                if (up != null) { bar = up.Progress; return L10n.T("Uploading") + " " + (int)(up.Progress * 100) + "%"; }
                if ((full == null || full.Failed) && archive != null && archive.Failed) return L10n.T("Upload failed");
                // Reads "Sent" once any piece went out or either upload job finished; otherwise
                // "Ready to send".
                return L10n.T(t.Done > 0 || (full != null && full.Done) || (archive != null && archive.Done) ? "Sent" : "Ready to send");
            }
            // On the receiving side the order matters: a busy full image first, then an archive
            // search with no pieces yet, then piece-by-piece progress.
            if (!t.Complete && full != null && full.Busy)
            {
                bar = full.Progress;
                return L10n.T("Receiving") + " " + (int)(full.Progress * 100) + "%";
            }
            if (!t.Complete && archive != null && t.Done == 0)
            {
                // Until the whole thing is here it's [Incomplete] and draws
                // nothing, so a card that has only just arrived and is still
                // looking for it has to say where it has got to, or the chat
                // shows an empty box and nothing else.
                if (archive.Failed) return L10n.T("Couldn't get it");
                bar = archive.Progress;
                return archive.Waiting && archive.Progress <= 0
                    ? L10n.T("Waiting for archive.org")
                    : L10n.T("Receiving") + " " + (int)(archive.Progress * 100) + "%";
            }
            if (!t.Complete)
            {
                // A transfer that fails before completing is reported as the sender having left.
                if (t.Failed) return L10n.T("The sender left");
                bar = t.Fraction;
                return L10n.T("Receiving") + " " + (int)(t.Fraction * 100) + "%";
            }
            // Once complete, a decodable character shows its maximum life and mana, for example
            // "400 HP  200 MP"; anything else shows "Received".
            Player character = ShareInbox.Character(_item);
            return character != null ? character.statLifeMax + " HP  " + character.statManaMax + " MP" : L10n.T("Received");
        }

        /// <summary>
        /// Chat calls this with justCheckingString to measure, so size is always filled in before
        /// any drawing and measuring matches drawing.
        /// </summary>
        public override bool UniqueDraw(bool justCheckingString, out Vector2 size, SpriteBatch spriteBatch,
            Vector2 position = default(Vector2), Color color = default(Color), float scale = 1f)
        {
            DynamicSpriteFont font = FontAssets.MouseText.Value;
            string title = Title;
            float bar;
            string status = Status(out bar);
            // Name and status are scaled separately; the status line is drawn smaller.
            float titleScale = 0.72f * scale, statusScale = 0.6f * scale;
            float artW = _kind == ShareKind.Schematic ? 40f : 24f;
            // Width is the wider of the two texts at their own scales, capped at 170, plus the art
            // width, a 12 margin and 8 padding. At scale 1, a schematic with 100 px of text gives
            // 40 + 12 + 100 + 8 = 160, and 164 reported.
            float width = Math.Max(font.MeasureString(title).X * titleScale, font.MeasureString(status).X * statusScale);
            width = (artW + 12f) * scale + Math.Min(170f * scale, width) + 8f * scale;
            size = new Vector2(width + 4f * scale, Height * scale * 0.85f);
            // Near-black colors, such as the ones chat uses for text shadows, skip drawing so the
            // card isn't stamped again in dark copies.
            if (justCheckingString || spriteBatch == null || color.R < 20 && color.G < 20 && color.B < 20 && color != Color.White)
                return true;
            // The incoming color's alpha fades the whole card together with the chat line.
            float a = color.A / 255f;
            // Any drawing error is logged once and swallowed, and true is still returned so chat
            // keeps laying out the line.
            try
            {
                Rectangle box = new Rectangle((int)position.X, (int)(position.Y - 3 * scale), (int)width, (int)(Height * scale));
                Utils.DrawInvBG(spriteBatch, box, Back(_kind) * (0.92f * a));
                Rectangle art = new Rectangle(box.X + (int)(4 * scale), box.Y + (int)(3 * scale), (int)(artW * scale), box.Height - (int)(6 * scale));
                spriteBatch.Draw(TextureAssets.MagicPixel.Value, art, new Rectangle(0, 0, 1, 1), Color.Black * (0.25f * a));
                DrawArt(spriteBatch, _kind, _item, art, scale, a);

                // The text column starts 6 scaled pixels right of the art and ends 4 scaled pixels
                // inside the box's right edge.
                float tx = art.Right + 6 * scale;
                float avail = box.Right - 4 * scale - tx;
                spriteBatch.DrawString(font, Fit(font, title, avail, titleScale), new Vector2(tx, box.Y + 1 * scale),
                    Color.White * a, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, Fit(font, status, avail, statusScale), new Vector2(tx, box.Y + 13 * scale),
                    new Color(200, 210, 230) * a, 0f, Vector2.Zero, statusScale, SpriteEffects.None, 0f);

                if (bar >= 0f)
                {
                    // The track runs along the bottom, inset 4 pixels on each side and at least 2
                    // pixels tall.
                    Rectangle track = new Rectangle(box.X + 4, box.Bottom - (int)(4 * scale),
                        box.Width - 8, Math.Max(2, (int)(2 * scale)));
                    spriteBatch.Draw(TextureAssets.MagicPixel.Value, track, new Rectangle(0, 0, 1, 1), Color.Black * (0.45f * a));
                    float frac = MathHelper.Clamp(bar, 0f, 1f);
                    // The fill is at least 2 pixels wide, so a 0% bar still shows a sliver.
                    spriteBatch.Draw(TextureAssets.MagicPixel.Value,
                        new Rectangle(track.X, track.Y, Math.Max(2, (int)(track.Width * frac)), track.Height),
                        new Rectangle(0, 0, 1, 1), new Color(120, 230, 140) * a);
                    // Still coming, so there's motion: a short bright bit sweeping along.
                    if (frac < 1f)
                    {
                        // The sweep repeats every 90 visual-effect ticks, moving from the track's
                        // start toward its end as a highlight one eighth of the track wide.
                        float sweep = (float)(Main.timeForVisualEffects % 90 / 90.0);
                        spriteBatch.Draw(TextureAssets.MagicPixel.Value,
                            new Rectangle(track.X + (int)(track.Width * sweep), track.Y, Math.Max(2, track.Width / 8), track.Height),
                            new Rectangle(0, 0, 1, 1), Color.White * (0.35f * a));
                    }
                }
            }
            catch (Exception e)
            {
                ClientLog.LogOnce(e);
            }
            return true;
        }

        /// <summary>
        /// Trims one character at a time until text plus "..." fits. It stops at one character, so
        /// a very narrow max can still overflow.
        /// </summary>
        private static string Fit(DynamicSpriteFont font, string text, float max, float scale)
        {
            if (font.MeasureString(text).X * scale <= max)
                return text;
            while (text.Length > 1 && font.MeasureString(text + "...").X * scale > max)
                text = text.Substring(0, text.Length - 1);
            return text + "...";
        }

        /// <summary>Draws what this is. Internal static because the dialog above the chat
        /// line wants the same thing, a little bigger.</summary>
        internal static void DrawArt(SpriteBatch sb, ShareKind kind, ShareInbox.Item item, Rectangle box, float scale, float a)
        {
            if (kind == ShareKind.Schematic)
            {
                Texture2D picture = SchematicShare.PreviewOf(item.Schematic);
                if (picture != null)
                {
                    // The preview keeps its aspect ratio and may scale up or down; an 80x40
                    // picture in a 40x20 box gets fit 0.5 and draws at 40x20, centred.
                    float fit = Math.Min((float)box.Width / picture.Width, (float)box.Height / picture.Height);
                    int w = Math.Max(1, (int)(picture.Width * fit)), h = Math.Max(1, (int)(picture.Height * fit));
                    sb.Draw(picture, new Rectangle(box.Center.X - w / 2, box.Center.Y - h / 2, w, h), Color.White * a);
                    return;
                }
                // With no preview texture yet, the schematic kind's item icon stands in.
                DrawItem(sb, ShareKinds.Item(ShareKind.Schematic), box, scale, a);
                return;
            }

            // The decoded character is preferred, then the item's mannequin; with neither, the
            // kind's item icon is drawn.
            Player worn = ShareInbox.Character(item) ?? item.Mannequin;
            if (worn == null) { DrawItem(sb, ShareKinds.Item(kind), box, scale, a); return; }
            float headScale = 0.62f * scale;
            Vector2 centre = new Vector2(box.Center.X, box.Center.Y + 1 * scale);
            // The head position is an offset from the box centre that shifts with headScale, so
            // the head stays centred as the card scales.
            Vector2 at = new Vector2(centre.X - 4f + 4f * headScale, centre.Y - 14f + 9f * headScale);
            Main.PlayerRenderer.DrawPlayerHead(Main.Camera, worn, at, a, headScale, Color.Transparent);
            // Styles also get a small item badge in the bottom-right corner over the head.
            if (kind == ShareKind.Style)
                DrawItem(sb, ShareKinds.Item(ShareKind.Style), new Rectangle(box.Right - (int)(11 * scale), box.Bottom - (int)(11 * scale), (int)(12 * scale), (int)(12 * scale)), scale, a);
        }

        private static void DrawItem(SpriteBatch sb, int type, Rectangle box, float scale, float a)
        {
            // Loads the item's texture first so the asset's Value is available.
            Main.instance.LoadItem(type);
            Texture2D texture = TextureAssets.Item[type].Value;
            // Animated items use the frame chosen by Main.itemAnimations; others use the whole
            // texture.
            Rectangle frame = Main.itemAnimations[type] != null
                ? Main.itemAnimations[type].GetFrame(texture, -1)
                : texture.Frame();
            // The icon is only ever shrunk to fit the box, never enlarged past its natural size.
            float fit = Math.Min(1.0f, Math.Min((float)box.Width / frame.Width, (float)box.Height / frame.Height));
            sb.Draw(texture, new Vector2(box.Center.X, box.Center.Y), frame, Color.White * a,
                0f, frame.Size() / 2f, fit, SpriteEffects.None, 0f);
        }

        public override void OnHover()
        {
            string hint;
            switch (_kind)
            {
                case ShareKind.Character:
                    Player wearing = ShareInbox.Character(_item);
                    hint = Title + (wearing != null ? "\n" + IxbeLia.Menu.UiKit.Summary(wearing) : "")
                        + "\n" + L10n.T(_item.Mine ? "Your character, linked in chat." : "Click: wear it, save it, paste it as pixel art...");
                    break;
                case ShareKind.Style:
                    hint = Title + "\n" + L10n.T("Hair, clothes and colors. Click to try it on, keep it or copy it for character creation.");
                    break;
                default:
                    SchematicShare.Entry entry = _item.Schematic;
                    // Set on each hover call so chat can show this schematic's preview while the
                    // mouse is over the card.
                    ShareChat.HoverPreview = entry;
                    hint = Title + (entry != null ? "  (" + entry.Width + "x" + entry.Height + ")" : "") + "\n"
                        + L10n.T("Click: paste it, save it or send it on.");
                    break;
            }
            Main.instance.MouseText(hint, 0, 0, -1, -1, -1, -1, 0);
        }

        public override void OnClick()
        {
            // Clearing mouseLeftRelease consumes the click so other UI doesn't act on the same
            // press.
            Main.mouseLeftRelease = false;
            SoundEngine.PlaySound(SoundID.MenuTick);
            ShareDialog.Open(_kind, _item);
        }
    }
}
