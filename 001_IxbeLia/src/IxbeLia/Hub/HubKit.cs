/*
 * Static immediate-mode helpers that draw panels, text and interactive controls into a SpriteBatch
 * and return per-frame results such as hover state, a new slider value, edited text or a scroll
 * offset. Public text entry points first pass strings through L10n.T, while the private Raw
 * helpers measure and draw strings as given. Controls ask HubInput whether a rectangle is visible,
 * under the pointer or hovered, and get an eased 0..1 animation value keyed by the caller's id
 * string, so ids must stay stable across frames. Drags persist between frames through ref fields
 * owned by the caller, and colours come from HubTheme.Current. The player-drawing helpers restart
 * the batch through HubInput.Restart afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using ReLogic.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.Localization;
using Terraria.UI.Chat;
using IxbeLia.Core;
using IxbeLia.Languages;

namespace IxbeLia.Hub
{
    internal static class HubKit
    {
        public static DynamicSpriteFont Font => FontAssets.MouseText.Value;
        public static DynamicSpriteFont BigFont => FontAssets.DeathText.Value;
        public static Texture2D Pixel => TextureAssets.MagicPixel.Value;

        /// <summary>
        /// ImmediateLoad blocks until the asset is ready, so .Value can be drawn in the same frame;
        /// Panel and Scrollbar call this on every draw.
        /// </summary>
        public static Texture2D Tex(string path)
        {
            return Main.Assets.Request<Texture2D>(path, AssetRequestMode.ImmediateLoad).Value;
        }

        /// <summary>
        /// Read on every access, so a change to HubTheme.Current shows on the next drawn frame.
        /// </summary>
        private static HubTheme Theme => HubTheme.Current;

        public static void Fill(SpriteBatch sb, Rectangle r, Color c)
        {
            sb.Draw(Pixel, r, c);
        }

        public static void Box(SpriteBatch sb, Rectangle r, Color c)
        {
            // Rectangles under 20 px in either dimension get a flat fill instead of the spliced
            // inventory background.
            if (r.Width < 20 || r.Height < 20)
            {
                Fill(sb, r, c);
                return;
            }
            Utils.DrawInvBG(sb, r, c);
        }

        public static void Panel(SpriteBatch sb, Rectangle r, Color back, Color border)
        {
            // Background and border are spliced with 12 px corners on the same rectangle, and the
            // border is drawn second so it sits on top.
            Utils.DrawSplicedPanel(sb, Tex("Images/UI/PanelBackground"), r.X, r.Y, r.Width, r.Height, 12, 12, 12, 12, back);
            Utils.DrawSplicedPanel(sb, Tex("Images/UI/PanelBorder"), r.X, r.Y, r.Width, r.Height, 12, 12, 12, 12, border);
        }

        public static void Slot(SpriteBatch sb, Rectangle r, Color c)
        {
            sb.Draw(TextureAssets.InventoryBack.Value, r, c);
        }

        public static void Line(SpriteBatch sb, int x, int y, int width, Color c)
        {
            Fill(sb, new Rectangle(x, y, width, 1), c);
            // A second row at 35% strength under the full-colour row gives a soft two-pixel rule.
            Fill(sb, new Rectangle(x, y + 1, width, 1), c * 0.35f);
        }

        public static Vector2 Size(string text, float scale)
        {
            return RawSize(L10n.T(text), scale);
        }

        private static Vector2 RawSize(string text, float scale)
        {
            // A null string is measured as empty; -1 disables wrapping so the result is the
            // single-line size.
            return ChatManager.GetStringSize(Font, text ?? "", new Vector2(scale), -1f);
        }

        private static float RawMeasure(string text, float scale)
        {
            return RawSize(text, scale).X;
        }

        public static float Measure(string text, float scale)
        {
            return Size(text, scale).X;
        }

        public static string Fit(string text, float maxWidth, float scale)
        {
            return RawFit(L10n.T(text), maxWidth, scale);
        }

        /// <summary>
        /// Works on text that is already translated; Fit is the entry point that translates first.
        /// </summary>
        private static string RawFit(string text, float maxWidth, float scale)
        {
            text = text ?? "";
            if (RawMeasure(text, scale) <= maxWidth)
            {
                return text;
            }
            // Binary search for the longest prefix that still fits with "..." appended; the prefix
            // of length low is taken as fitting, starting from an empty prefix.
            int low = 0;
            int high = text.Length;
            while (low < high)
            {
                // Rounding the midpoint up makes progress when high is low + 1; rounding down
                // would set low = mid and loop forever.
                int mid = (low + high + 1) / 2;
                if (RawMeasure(text.Substring(0, mid) + "...", scale) <= maxWidth)
                {
                    low = mid;
                }
                else
                {
                    high = mid - 1;
                }
            }
            // Trailing spaces are trimmed so the ellipsis sits against the last word; if not even
            // "..." fits, low stays 0 and "..." alone is returned.
            return text.Substring(0, low).TrimEnd() + "...";
        }

        /// <summary>
        /// A maxWidth of zero or less draws the full string with no truncation.
        /// </summary>
        public static void Text(SpriteBatch sb, string text, float x, float y, Color color, float scale = 0.8f, float maxWidth = 0f)
        {
            RawText(sb, L10n.T(text), x, y, color, scale, maxWidth);
        }

        public static void RawText(SpriteBatch sb, string text, float x, float y, Color color, float scale = 0.8f, float maxWidth = 0f)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            if (maxWidth > 0f)
            {
                text = RawFit(text, maxWidth, scale);
            }
            // The text goes in as a single snippet with one colour, unlike RichText, which hands
            // ChatManager the whole string.
            ChatManager.DrawColorCodedStringWithShadow(sb, Font, new TextSnippet[] { new TextSnippet(text, color) }, new Vector2(x, y), 0f, Vector2.Zero, new Vector2(scale), out _, -1f, 1.2f);
        }

        public static void RichText(SpriteBatch sb, string text, float x, float y, Color color, float scale = 0.8f, float maxWidth = 0f)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            text = L10n.T(text);
            // Strings containing '[' are not cut with an ellipsis, since a cut could split a
            // bracketed chat tag; those rely on the wrap width passed below instead.
            if (maxWidth > 0f && !text.Contains("[") && RawMeasure(text, scale) > maxWidth)
            {
                text = RawFit(text, maxWidth, scale);
            }
            // The string overload lets ChatManager handle the text, and maxWidth becomes its wrap
            // width, with -1 meaning no wrapping.
            ChatManager.DrawColorCodedStringWithShadow(sb, Font, text, new Vector2(x, y), color, 0f, Vector2.Zero, new Vector2(scale), maxWidth > 0f ? maxWidth : -1f, 1.2f);
        }

        public static Vector2 RichSize(string text, float scale)
        {
            return RawSize(L10n.T(text), scale);
        }

        public static void TextCentered(SpriteBatch sb, string text, Rectangle r, Color color, float scale = 0.8f)
        {
            // Six pixels of width are held back, three on each side of the rectangle.
            text = Fit(text, r.Width - 6, scale);
            Vector2 size = RawSize(text, scale);
            // Centred on both axes and then nudged down by 3 * scale pixels, which is 2.4 px at
            // the default scale of 0.8.
            RawText(sb, text, r.X + (r.Width - size.X) / 2f, r.Y + (r.Height - size.Y) / 2f + 3f * scale, color, scale);
        }

        /// <summary>
        /// Uses the large death-text font with a border, and shrinks the requested scale when the
        /// text is too wide.
        /// </summary>
        public static void Title(SpriteBatch sb, string text, float x, float y, float maxWidth, float scale, Color color)
        {
            text = L10n.T(text) ?? "";
            float width = BigFont.MeasureString(text).X;
            if (width * scale > maxWidth)
            {
                // The shrunken scale never drops below 75% of the request, so very long titles can
                // still overflow. For example, width 400, scale 1 and maxWidth 200 give max(0.75,
                // 0.5) = 0.75, so the title is 300 px wide. Math.Max(1, width) guards against an
                // empty title.
                scale = Math.Max(scale * 0.75f, maxWidth / Math.Max(1f, width));
            }
            Utils.DrawBorderStringBig(sb, text, new Vector2(x, y), color, scale, 0f, 0f, -1);
        }

        public static void Title(SpriteBatch sb, string text, float x, float y, float maxWidth, float font) => Title(sb, text, x, y, maxWidth, font, Color.White);

        public static void Highlighted(SpriteBatch sb, string text, string match, float x, float y, Color color, Color highlight, float scale, float maxWidth)
        {
            // The match is searched for in the fitted text, so a match cut off by the ellipsis is
            // drawn without a highlight.
            text = Fit(text, maxWidth, scale);
            // The case-insensitive match is not translated, and the highlighted slice keeps the
            // casing of the displayed text.
            int index = string.IsNullOrEmpty(match) ? -1 : text.IndexOf(match, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                RawText(sb, text, x, y, color, scale);
                return;
            }
            TextSnippet[] snippets = new TextSnippet[]
            {
                new TextSnippet(text.Substring(0, index), color),
                new TextSnippet(text.Substring(index, match.Length), highlight),
                new TextSnippet(text.Substring(index + match.Length), color)
            };
            ChatManager.DrawColorCodedStringWithShadow(sb, Font, snippets, new Vector2(x, y), 0f, Vector2.Zero, new Vector2(scale), out _, -1f, 1.2f);
        }

        /// <summary>
        /// Returns translated lines that each fit maxWidth where possible; null or empty input
        /// yields an empty array before any translation.
        /// </summary>
        public static string[] Wrap(string text, float maxWidth, float scale, int maxLines = int.MaxValue)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new string[0];
            }
            text = L10n.T(text);
            List<string> lines = new List<string>();
            // Each '\n' starts a new line, and an empty paragraph still adds an empty line.
            foreach (string paragraph in text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    List<string> pieces = Pieces(word);
                    for (int i = 0; i < pieces.Count; i++)
                    {
                        // Only the first piece of a word gets a separating space; later CJK pieces
                        // attach directly. For example, with "你好" the pieces are "你" and "好", so
                        // they join as "你好".
                        string candidate = line.Length == 0 ? pieces[i] : line + (i == 0 ? " " : "") + pieces[i];
                        // A break happens only when the line already holds text, so a single piece
                        // wider than maxWidth stays on its own overflowing line rather than being
                        // split further.
                        if (RawMeasure(candidate, scale) > maxWidth && line.Length > 0)
                        {
                            lines.Add(line);
                            line = pieces[i];
                        }
                        else
                        {
                            line = candidate;
                        }
                    }
                }
                lines.Add(line);
            }
            // Lines beyond maxLines are dropped, and the last kept line gets " ..." and is then
            // fitted to maxWidth.
            if (lines.Count > maxLines)
            {
                lines.RemoveRange(maxLines, lines.Count - maxLines);
                lines[maxLines - 1] = RawFit(lines[maxLines - 1] + " ...", maxWidth, scale);
            }
            return lines.ToArray();
        }

        private static bool IsCjk(char c)
        {
            // Ranges are the CJK symbols and kana blocks, CJK Extension A, CJK Unified Ideographs,
            // CJK Compatibility Ideographs and Halfwidth/Fullwidth Forms.
            return (c >= '\u3000' && c <= '\u30FF')
                || (c >= '\u3400' && c <= '\u4DBF')
                || (c >= '\u4E00' && c <= '\u9FFF')
                || (c >= '\uF900' && c <= '\uFAFF')
                || (c >= '\uFF00' && c <= '\uFFEF');
        }

        // Splits a word between CJK characters, keeping closing punctuation off line starts and opening brackets off line ends.
        private static List<string> Pieces(string word)
        {
            // A break goes before index i when either neighbour is CJK. For "你好。", the split comes
            // before '好' but not before '。', giving "你" and "好。"; words with no CJK characters
            // stay whole, and an empty word yields one empty piece.
            List<string> pieces = new List<string>();
            int start = 0;
            for (int i = 1; i < word.Length; i++)
            {
                if ((IsCjk(word[i]) || IsCjk(word[i - 1])) && NoLineStart.IndexOf(word[i]) < 0 && NoLineEnd.IndexOf(word[i - 1]) < 0)
                {
                    pieces.Add(word.Substring(start, i - start));
                    start = i;
                }
            }
            pieces.Add(word.Substring(start));
            return pieces;
        }

        public static void Head(SpriteBatch sb, Player player, Vector2 center, float scale)
        {
            try
            {
                // Offsets the head position by an amount scaled with the requested size, so the
                // head sits around the given centre.
                Vector2 position = new Vector2(center.X - 4f + 4f * scale, center.Y - 14f + 9f * scale);
                Main.PlayerRenderer.DrawPlayerHead(Main.Camera, player, position, 1f, scale, Color.Transparent);
            }
            catch (Exception ex)
            {
                // Drawing errors are logged, and the batch restart below still runs.
                ClientLog.LogException(ex);
            }
            // Restarts the batch with the current clipping flag so later widgets draw under the
            // expected batch state.
            HubInput.Restart(sb, HubInput.Clipping);
        }

        /// <summary>
        /// Poses and draws a full player in the box. The passed player's direction, gravity,
        /// lighting flags and animation frames are changed, and these changes are not undone
        /// afterwards.
        /// </summary>
        public static void Portrait(SpriteBatch sb, Player player, Rectangle box, float scale, bool walking = false)
        {
            if (player == null)
            {
                return;
            }
            int heldSlot = -1;
            Item held = null;
            try
            {
                player.bellatroAlwaysLit = true;
                player.socialIgnoreLight = true;
                player.direction = 1;
                player.gravDir = 1f;
                // The resets and updates recompute visible accessories, dyes and frames before the
                // frame rows are overridden below.
                player.ResetEffects();
                player.ResetVisibleAccessories();
                player.UpdateMiscCounter();
                player.UpdateDyes();
                player.PlayerFrame();
                // Without walking, body, legs and head all use row 0, the standing frame.
                player.bodyFrame.Y = player.legFrame.Y = player.headFrame.Y = 0;
                if (walking)
                {
                    // Walk cycle: frames six through nineteen of the strip.
                    int frame = (int)(Main.GlobalTimeWrappedHourly / 0.07f) % 14 + 6;
                    // Each frame lasts 0.07 s and rows are 56 px tall; for example, at 0.5 s the
                    // frame is (7 % 14) + 6 = 13, so Y = 728.
                    player.bodyFrame.Y = player.legFrame.Y = player.headFrame.Y = frame * 56;
                    player.WingFrame(false);
                }
                player.bellatroAlwaysLit = true;
                heldSlot = player.selectedItem;
                held = player.inventory[heldSlot];
                // The selected item is swapped for an empty Item so nothing is drawn in the hand;
                // it goes back right after the draw and again in the finally block if drawing
                // threw.
                player.inventory[heldSlot] = new Item();
                sb.End();
                // Immediate mode with PointClamp sampling; scissor testing is enabled only when
                // HubInput.Clipping is set, and HubInput.Matrix keeps the widget transform.
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, HubInput.Clipping ? new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true } : RasterizerState.CullCounterClockwise, null, HubInput.Matrix);
                Vector2 position = new Vector2(box.Center.X - player.width / 2f, box.Center.Y + player.height * scale / 2f - player.height);
                // Main.screenPosition is added because DrawPlayer takes a world position.
                Main.PlayerRenderer.DrawPlayer(Main.Camera, player, position + Main.screenPosition, 0f, Vector2.Zero, 0f, scale);
                player.inventory[heldSlot] = held;
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
            finally
            {
                if (held != null)
                {
                    player.inventory[heldSlot] = held;
                }
                HubInput.Restart(sb, HubInput.Clipping);
            }
        }

        /// <summary>
        /// Returns hover, not a click, so the caller decides what a press does. A disabled button
        /// never reports hover.
        /// </summary>
        public static bool IconButton(SpriteBatch sb, string id, Rectangle r, HubIcon icon, string tooltip, bool active = false, bool enabled = true)
        {
            if (!HubInput.Visible(r))
            {
                return false;
            }
            bool point = enabled && HubInput.In(r);
            bool hover = point && HubInput.Hover(id, tooltip);
            // Animates toward 1 while pointed at or active, so an active button stays lit.
            float anim = HubInput.Anim(id, point || active);
            Color back = Color.Lerp(Theme.Card, active ? Theme.Slot : Theme.CardHover, anim);
            Box(sb, r, back * (enabled ? 0.95f : 0.5f));
            // Padding is a fifth of the height with a minimum of 4; a 40 px button gives 8 px
            // padding and a 24 px icon, and Inflate adds up to 2 px on every side on hover.
            int pad = Math.Max(4, r.Height / 5);
            Rectangle iconRect = new Rectangle(r.X + pad, r.Y + pad, r.Width - pad * 2, r.Height - pad * 2);
            iconRect.Inflate((int)(anim * 2f), (int)(anim * 2f));
            icon.Draw(sb, iconRect, Color.White * (enabled ? 1f : 0.4f));
            return hover;
        }

        // Icons without a card; they grow and whiten on hover instead of taking a card behind them.
        public static bool BareIcon(SpriteBatch sb, string id, Rectangle r, HubIcon icon, string tooltip, Color color, float maxScale = 2f)
        {
            if (!HubInput.Visible(r))
            {
                return false;
            }
            bool point = HubInput.In(r);
            bool hover = point && HubInput.Hover(id, tooltip);
            // Scales up to 115% around the centre; a 16 px icon grows to 18 px (16 * 1.15 = 18.4,
            // truncated).
            float grow = 1f + 0.15f * HubInput.Anim(id, point);
            Rectangle rect = new Rectangle((int)(r.Center.X - r.Width * grow / 2f), (int)(r.Center.Y - r.Height * grow / 2f), (int)(r.Width * grow), (int)(r.Height * grow));
            icon.Draw(sb, rect, point ? Color.Lerp(color, Color.White, 0.35f) : color, maxScale);
            return hover;
        }

        public static bool BareIcon(SpriteBatch sb, string id, Rectangle r, HubIcon icon, string tooltip) => BareIcon(sb, id, r, icon, tooltip, Color.White);

        /// <summary>
        /// Returns hover; pressing is left to the caller. A default icon draws a centred label, and
        /// any other icon draws an 18 px icon followed by the label.
        /// </summary>
        public static bool Button(SpriteBatch sb, string id, Rectangle r, string label, Color color, string tooltip = null, bool enabled = true, HubIcon icon = default)
        {
            if (!HubInput.Visible(r))
            {
                return false;
            }
            bool point = enabled && HubInput.In(r);
            bool hover = point && HubInput.Hover(id, tooltip);
            float anim = HubInput.Anim(id, point);
            // When enabled, the button lightens up to 20% toward white on hover; when disabled, it
            // is drawn at 45%.
            Color back = enabled ? Color.Lerp(color, Color.White, 0.2f * anim) : color * 0.45f;
            Box(sb, r, back * 0.95f);
            Color ink = enabled ? Color.Lerp(new Color(230, 234, 245), Color.White, anim) : Theme.Muted;
            if (icon.IsEmpty)
            {
                TextCentered(sb, label, r, ink, 0.78f);
                return hover;
            }
            int icon_size = 18;
            float width = Measure(label, 0.78f) + icon_size + 4f;
            // The icon and label pair is centred as a group with at least 6 px of left margin, and
            // the label is truncated to the space left of the right edge.
            float x = r.X + Math.Max(6, (r.Width - width) / 2f);
            icon.Draw(sb, new Rectangle((int)x, r.Y + (r.Height - icon_size) / 2, icon_size, icon_size), Color.White * (enabled ? 1f : 0.5f));
            Text(sb, label, x + icon_size + 4f, r.Y + (r.Height - 18) / 2f + 2, ink, 0.78f, r.Right - x - icon_size - 8f);
            return hover;
        }

        public static void Switch(SpriteBatch sb, string id, Rectangle r, bool on, bool hover, bool enabled = true)
        {
            // The knob uses its own ":knob" animation key at speed 0.28, separate from any hover
            // animation on the same id.
            float anim = HubInput.Anim(id + ":knob", on, 0.28f);
            Color track = Color.Lerp(Theme.Off, Theme.On * 0.85f, anim);
            if (!enabled)
            {
                track = track * 0.5f;
            }
            Box(sb, r, Color.Lerp(track, Color.White, hover ? 0.12f : 0f));
            // The knob is a square of height minus 6 and slides from a 3 px inset on the left to a
            // 3 px inset on the right.
            int knob = r.Height - 6;
            int x = (int)MathHelper.Lerp(r.X + 3, r.Right - 3 - knob, anim);
            Rectangle knobRect = new Rectangle(x, r.Y + 3, knob, knob);
            Slot(sb, knobRect, Color.Lerp(new Color(200, 205, 225), Color.White, anim) * (enabled ? 1f : 0.6f));
            // The centre dot fades in over the second half of the slide; at anim 0.75 its alpha is
            // 0.5.
            if (anim > 0.5f)
            {
                Fill(sb, new Rectangle(knobRect.X + knob / 2 - 1, knobRect.Y + knob / 2 - 1, 3, 3), Theme.On * ((anim - 0.5f) * 2f));
            }
        }

        /// <summary>
        /// Returns a new 0..1 value only on frames where a drag is under way, and null otherwise.
        /// The caller keeps the dragged id in the ref string so the drag survives the pointer
        /// leaving the bar.
        /// </summary>
        public static float? Slider(SpriteBatch sb, string id, Rectangle r, float value, bool enabled, ref string dragging, System.Func<float, Color> gradient = null)
        {
            value = MathHelper.Clamp(value, 0f, 1f);
            // The hit area extends 4 px past each side and 6 px above and below the bar.
            bool point = enabled && HubInput.In(new Rectangle(r.X - 4, r.Y - 6, r.Width + 8, r.Height + 12));
            if (point)
            {
                HubInput.Hover(id);
            }
            if (point && HubInput.Clicked)
            {
                dragging = id;
            }
            bool drag = dragging == id;
            Texture2D color_bar = TextureAssets.ColorBar.Value;
            int w = 5;
            // The bar texture is drawn in three parts: unstretched 5 px end caps and a stretched
            // middle.
            sb.Draw(color_bar, new Rectangle(r.X, r.Y, w, r.Height), new Rectangle(0, 0, w, color_bar.Height), Color.White);
            sb.Draw(color_bar, new Rectangle(r.X + w, r.Y, r.Width - w * 2, r.Height), new Rectangle(w, 0, color_bar.Width - w * 2, color_bar.Height), Color.White);
            sb.Draw(color_bar, new Rectangle(r.Right - w, r.Y, w, r.Height), new Rectangle(color_bar.Width - w, 0, w, color_bar.Height), Color.White);
            Rectangle track = new Rectangle(r.X + w, r.Y + 4, r.Width - w * 2, Math.Max(2, r.Height - 8));
            Fill(sb, track, new Color(20, 24, 40));
            if (gradient != null)
            {
                for (int i = 0; i < track.Width; i += 2)
                {
                    // A gradient is drawn in 2 px strips, each sampled at its position from 0 at
                    // the left to 1 at the right.
                    Fill(sb, new Rectangle(track.X + i, track.Y, Math.Min(2, track.Width - i), track.Height), gradient(i / (float)Math.Max(1, track.Width - 1)));
                }
            }
            // A gradient replaces the accent fill entirely, leaving only the nub to show the
            // value.
            int fill = gradient != null ? 0 : (int)(track.Width * value);
            Color main = enabled ? Theme.Accent : Theme.Muted;
            for (int i = 0; i < fill; i += 2)
            {
                float k = i / (float)Math.Max(1, track.Width);
                // The fill fades from 55% of the accent colour at the left edge to full strength
                // at the right of the track.
                Fill(sb, new Rectangle(track.X + i, track.Y, Math.Min(2, fill - i), track.Height), Color.Lerp(main * 0.55f, main, k));
            }
            if (point || drag)
            {
                sb.Draw(TextureAssets.ColorHighlight.Value, new Rectangle(r.X, r.Y, r.Width, r.Height), Main.OurFavoriteColor * 0.8f);
            }
            Texture2D nub = TextureAssets.ColorSlider.Value;
            sb.Draw(nub, new Vector2(track.X + track.Width * value, track.Center.Y), null, Color.White, 0f, new Vector2(nub.Width, nub.Height) / 2f, 1f, SpriteEffects.None, 0f);
            if (drag)
            {
                if (!HubInput.Down)
                {
                    // Releasing the mouse ends the drag, and no value is returned on that frame.
                    dragging = null;
                    return null;
                }
                HubInput.Consume();
                // Maps the pointer across the track; with track.X 100, width 200 and the mouse at
                // 150, the value is 0.25.
                return MathHelper.Clamp((HubInput.Mouse.X - track.X) / (float)Math.Max(1, track.Width), 0f, 1f);
            }
            return null;
        }

        /// <summary>
        /// Used by Pieces: characters listed here may not begin a line, and characters in NoLineEnd
        /// may not end one.
        /// </summary>
        const string NoLineStart = "、。，．！？）」』】〕〉》：；ー・…ゃゅょっャュョッぁぃぅぇぉァィゥェォ,.!?):;";
        const string NoLineEnd = "（「『【〔〈《(";

        public static string Field(SpriteBatch sb, string id, Rectangle r, string value, string placeholder, int maxLength, HubIcon icon = default, bool secret = false, bool clearButton = true, bool acceptsColors = false, bool fill = false)
        {
            bool focused = HubInput.Focus == id;
            if (HubInput.Visible(r))
            {
                bool point = HubInput.In(r);
                // Focus is taken when HubInput.Hover reports true for the pointed field, without
                // waiting for a click.
                if (point && HubInput.Hover("field:" + id) && !focused)
                {
                    HubInput.SetFocus(id);
                    focused = true;
                }
                float anim = HubInput.Anim("field:" + id, focused || point);
                Box(sb, r, Color.Lerp(Theme.Sidebar, Theme.CardHover, anim * 0.6f) * 0.98f);
                if (focused)
                {
                    Fill(sb, new Rectangle(r.X + 8, r.Bottom - 4, r.Width - 16, 2), Theme.Accent * 0.8f);
                }
            }
            if (focused)
            {
                // Typing is applied even when the field is scrolled out of view. Focus is read
                // again afterwards because TypeInto can change it.
                value = HubInput.TypeInto(value, maxLength);
                focused = HubInput.Focus == id;
            }
            if (HubInput.Visible(r))
            {
                float text_x = r.X + 10;
                if (!icon.IsEmpty)
                {
                    icon.Draw(sb, new Rectangle(r.X + 8, r.Y + (r.Height - 18) / 2, 18, 18), Color.White * 0.9f);
                    text_x = r.X + 32;
                }
                // Space for the text: 28 px is held back on the right for the clear icon, or 8 px
                // without it.
                float space = r.Right - text_x - (clearButton ? 28 : 8);
                bool empty = string.IsNullOrEmpty(value);
                // A secret value shows as at most 24 bullets only while unfocused; the real text
                // shows while editing.
                string shown = empty ? L10n.T(placeholder) : secret && !focused ? new string('•', Math.Min(value.Length, 24)) : value;
                // Characters are dropped from the front until the text plus a caret fits, so the
                // end where typing happens stays visible.
                while (!empty && shown.Length > 0 && RawMeasure(shown + "|", 0.8f) > space)
                {
                    shown = shown.Substring(1);
                }
                Color ink = empty ? Theme.Muted * 0.9f : Color.White;
                // The caret blinks on for 30 game updates and off for 30.
                if (focused && (Main.GameUpdateCount / 30) % 2u == 0u)
                {
                    shown = (empty ? "" : shown) + "|";
                    ink = Color.White;
                }
                // Only the unfocused placeholder is truncated with an ellipsis; typed text has
                // already been trimmed from the front.
                RawText(sb, shown, text_x, r.Y + (r.Height - 18) / 2f + 2, ink, 0.8f, empty && !focused ? space : 0f);
                if (clearButton && !empty && BareIcon(sb, "clear:" + id, new Rectangle(r.Right - 24, r.Y + (r.Height - 16) / 2, 16, 16), HubIcon.Texture("Images/UI/SearchCancel"), "Clear", Color.White))
                {
                    // The value is emptied, and Main.clrInput is called, whenever BareIcon returns
                    // true for the clear icon.
                    value = "";
                    Main.clrInput();
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the drawn rectangle for the caller's layout. The height is fixed at 20 and the
        /// width is the text width plus 14, with a minimum of 24; "New" measuring 30 px gives 44.
        /// </summary>
        public static Rectangle Chip(SpriteBatch sb, string text, int x, int y, Color back, Color color, float scale = 0.7f, bool alignRight = false)
        {
            text = L10n.T(text);
            Vector2 size = RawSize(text, scale);
            int h = 20;
            int w = Math.Max(h + 4, (int)size.X + 14);
            // With alignRight set, x is the chip's right edge.
            Rectangle r = new Rectangle(alignRight ? x - w : x, y, w, h);
            Box(sb, r, back);
            RawText(sb, text, r.X + (w - size.X) / 2f, r.Y + (h - size.Y) / 2f + 3f * scale, color, scale);
            return r;
        }

        public static Rectangle Chip(SpriteBatch sb, string text, int x, int y, float font) => Chip(sb, text, x, y, Color.Lerp(Theme.Slot, Theme.Accent, 0.3f), Color.White, font);

        // Draws the list's own scrollbar and returns its offset. Grab the thumb or a track point; the
        // drag holds between frames.
        public static float Scrollbar(SpriteBatch sb, string id, Rectangle track, float offset, float content, float view, ref string dragging, ref float dragFrom)
        {
            // Content that fits the view draws no bar and resets the offset to 0.
            float slack = Math.Max(0f, content - view);
            if (slack <= 0f)
            {
                return 0f;
            }
            DrawBar(sb, Tex("Images/UI/Scrollbar"), track, Color.White);
            // The thumb is proportional to the visible share, with a minimum of 24 px. For
            // example, track 200, view 100 and content 400 give size 50 and slack 300, and offset
            // 150 puts the top at Y + 75.
            int size = Math.Max(24, (int)(track.Height * (view / content)));
            int top = track.Y + (int)((track.Height - size) * (offset / slack));
            Rectangle thumb = new Rectangle(track.X + 2, top, track.Width - 4, size);
            bool point = HubInput.In(new Rectangle(track.X - 2, track.Y, track.Width + 4, track.Height));
            if (point)
            {
                HubInput.Hover(id);
                if (HubInput.Clicked)
                {
                    dragging = id;
                    // Grabbing the thumb keeps the grab point under the cursor. Clicking the track
                    // centres the thumb on the cursor, and because the drag starts this same
                    // frame, the offset jumps there at once.
                    dragFrom = thumb.Contains(HubInput.Mouse) ? HubInput.Mouse.Y - top : size / 2f;
                }
            }
            if (dragging == id)
            {
                if (!HubInput.Down)
                {
                    dragging = null;
                }
                else
                {
                    // The thumb top is mapped back onto 0..slack; Math.Max(1, ...) avoids dividing
                    // by zero when the thumb fills the track.
                    offset = MathHelper.Clamp((HubInput.Mouse.Y - dragFrom - track.Y) / Math.Max(1f, track.Height - size), 0f, 1f) * slack;
                    HubInput.Consume();
                }
            }
            DrawBar(sb, Tex("Images/UI/ScrollbarInner"), thumb, Color.White * (point || dragging == id ? 1f : 0.85f));
            return offset;
        }

        /// <summary>
        /// Draws a 6 px top cap above the rectangle, texture rows 6 to 9 stretched over it, and a 6
        /// px bottom cap below it, so the drawing reaches 6 px past both ends.
        /// </summary>
        private static void DrawBar(SpriteBatch sb, Texture2D texture, Rectangle r, Color color)
        {
            sb.Draw(texture, new Rectangle(r.X, r.Y - 6, r.Width, 6), new Rectangle(0, 0, texture.Width, 6), color);
            sb.Draw(texture, new Rectangle(r.X, r.Y, r.Width, r.Height), new Rectangle(0, 6, texture.Width, 4), color);
            sb.Draw(texture, new Rectangle(r.X, r.Y + r.Height, r.Width, 6), new Rectangle(0, texture.Height - 6, texture.Width, 6), color);
        }
    }
}
