/*
 * Immediate-mode drawing helpers for the music player window: each call draws one control this
 * frame and, for interactive ones, returns whether it was clicked. They share per-frame and
 * per-panel state imported from MusicPlayerWindow (HoveredControl, PendingTooltip, FocusedField,
 * WheelDelta, ScrollOffsets, ContentHeights). Buttons check Visible and MouseIn, call Hover when
 * the mouse is over them, and return hover && Clicked. Most text is localized through
 * Languages.L10n.T before it is measured and drawn, while RawText draws as given. Scrollable
 * panels need BeginScroll before their rows and EndScroll after, with the same key.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using ReLogic.Graphics;
using System;
using Terraria;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.UI.Chat;
using static IxbeLia.Music.MusicPlayerWindow;

namespace IxbeLia.Music
{
    // Primitives: text/box/icon/button/field/bars plus the covers and the thin scrollbar.
    public static class MusicDrawing
    {
        /// <summary>
        /// Mouse-text font used for all normal-size text; the big-title helpers use DeathText
        /// instead.
        /// </summary>
        static DynamicSpriteFont Font => FontAssets.MouseText.Value;

        /// <summary>
        /// ImmediateLoad blocks until the asset is loaded, so .Value can be read straight away.
        /// </summary>
        internal static Texture2D Tex(string path)
            => Main.Assets.Request<Texture2D>(path, AssetRequestMode.ImmediateLoad).Value;
        /// <summary>
        /// A stretchable pixel texture; Fill scales it to any rectangle to draw a solid color.
        /// </summary>
        static Texture2D Pixel => TextureAssets.MagicPixel.Value;

        // Width of the localized text in the mouse-text font.
        internal static float Measure(string text, float scale) => RawMeasure(Languages.L10n.T(text), scale);
        static float RawMeasure(string text, float scale)
            => ChatManager.GetStringSize(Font, text ?? "", new Vector2(scale)).X;

        // Truncate with "..." so a label never overruns its button (vanilla's
        // chat text doesn't clip - it just writes off the edge).
        static string Fit(string text, float maxWidth, float scale)
        {
            text = text ?? "";
            if (RawMeasure(text, scale) <= maxWidth)
                return text;
            // Binary search for the longest prefix that still fits with "..." appended; mid rounds
            // up so lo = mid always moves forward. For "Hello world" (11 chars) the first probe is
            // mid = 6, "Hello ...". If even "..." alone is too wide, lo ends at 0 and only "..."
            // is returned.
            int lo = 0, hi = text.Length;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (RawMeasure(text.Substring(0, mid) + "...", scale) <= maxWidth)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            // TrimEnd keeps a cut at a space from giving "Hello ..."; it becomes "Hello...".
            return text.Substring(0, lo).TrimEnd() + "...";
        }

        // Localized big-font text ellipsized to fit maxWidth at the given scale.
        internal static string FitBig(string text, float maxWidth, float scale)
        {
            var font = FontAssets.DeathText.Value;
            text = Languages.L10n.T(text) ?? "";
            // The big font is measured at scale 1 and then multiplied, unlike Fit, which passes
            // the scale to GetStringSize. The text is localized here, so callers pass the
            // untranslated key.
            if (font.MeasureString(text).X * scale <= maxWidth)
                return text;
            int lo = 0, hi = text.Length;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (font.MeasureString(text.Substring(0, mid) + "...").X * scale <= maxWidth)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return text.Substring(0, lo).TrimEnd() + "...";
        }

        // Big title with a border: shrinks towards minScale to fit, then ellipsizes the rest.
        internal static void BigTitle(SpriteBatch sb, string text,
            Vector2 pos, float maxWidth, float scale, float minScale, Color color)
        {
            var font = FontAssets.DeathText.Value;
            text = Languages.L10n.T(text) ?? "";
            // Six pixels come off maxWidth before both the shrink and the ellipsis decisions.
            maxWidth -= 6f;
            float w = font.MeasureString(text).X;
            // Shrinks only as far as minScale. Example: w = 400, scale 1, maxWidth 200 gives scale
            // 0.5; with minScale 0.6 the scale stays 0.6, 240 > 200, so FitBig also ellipsizes.
            // Math.Max(1f, w) keeps empty text from dividing by zero.
            if (w * scale > maxWidth) scale = Math.Max(minScale, maxWidth / Math.Max(1f, w));
            // The y offset moves the text up as the scale grows: 0 at scale 0.55, -13.5 at scale
            // 1.
            Utils.DrawBorderStringBig(sb, FitBig(text, maxWidth, scale),
                pos + new Vector2(0f, (0.55f - scale) * 30f), color, scale, 0f, 0f);
        }

        // Top-left anchored; maxWidth > 0 ellipsizes so it never runs past its button.
        internal static void Text(SpriteBatch sb, string text, float x, float y, Color color,
            float scale = 0.8f, float maxWidth = 0f)
            => RawText(sb, Languages.L10n.T(text), x, y, color, scale, maxWidth);

        // Text that is already at its display string; drawn as-is without localizing.
        internal static void RawText(SpriteBatch sb, string text, float x, float y, Color color,
            float scale = 0.8f, float maxWidth = 0f)
        {
            // Null or empty text draws nothing, so callers need no check.
            if (string.IsNullOrEmpty(text))
                return;
            if (maxWidth > 0f)
                text = Fit(text, maxWidth, scale);
            ChatManager.DrawColorCodedStringWithShadow(sb, Font,
                new[] { new TextSnippet(text, color) }, new Vector2(x, y),
                0f, Vector2.Zero, new Vector2(scale), out _, -1f, 1.2f);
        }

        static void TextCentered(SpriteBatch sb, string text, Rectangle r, Color color, float scale = 0.8f)
        {
            // Text is localized and ellipsized before measuring, so centering uses the truncated
            // width, with 6px of margin.
            text = Fit(Languages.L10n.T(text), r.Width - 6, scale);
            var size = ChatManager.GetStringSize(Font, text, new Vector2(scale));
            // Calls RawText so the already-localized string is not localized again; the 3 * scale
            // term nudges it down.
            RawText(sb, text, r.X + (r.Width - size.X) / 2f, r.Y + (r.Height - size.Y) / 2f + 3f * scale, color, scale);
        }

        /// <summary>
        /// Draws the game's inventory-style panel background tinted by c.
        /// </summary>
        internal static void Box(SpriteBatch sb, Rectangle r, Color c) => Utils.DrawInvBG(sb, r, c);

        internal static void Fill(SpriteBatch sb, Rectangle r, Color c) => sb.Draw(Pixel, r, c);

        // Fixed display area; the image keeps its aspect and is centered, capped at maxScale.
        internal static void Icon(SpriteBatch sb, Texture2D tex, Rectangle? source, Rectangle area,
            Color color, float maxScale = 2f)
        {
            var src = source ?? tex.Bounds;
            // Example: a 32x16 source in an 80x40 area gives min(2.5, 2.5, 2) = 2, drawn as 64x32
            // at an inset of (8, 4). A null source uses the whole texture.
            float scale = Math.Min(Math.Min((float)area.Width / src.Width, (float)area.Height / src.Height), maxScale);
            var size = new Vector2(src.Width, src.Height) * scale;
            var pos = new Vector2(area.X + (area.Width - size.X) / 2f, area.Y + (area.Height - size.Y) / 2f);
            sb.Draw(tex, pos, src, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Each interactive control calls this while the mouse is over it, so the last one drawn in
        /// a frame owns HoveredControl. A null tooltip leaves PendingTooltip unchanged.
        /// </summary>
        internal static void Hover(string id, string tooltip = null)
        {
            HoveredControl = id;
            if (tooltip != null)
                PendingTooltip = Languages.L10n.T(tooltip);
            // Keep game clicks from going through the (transparent) window body.
            if (Main.LocalPlayer != null)
                Main.LocalPlayer.mouseInterface = true;
        }

        // Square-ish icon button on the faint panel backdrop, highlighted while active/hovered.
        internal static bool IconButton(SpriteBatch sb, string id, Rectangle r, Texture2D tex,
            Rectangle? src, string tooltip, bool active = false, bool enabled = true, Color? tint = null)
        {
            if (!Visible(r))
                return false;
            bool hover = enabled && MouseIn(r);
            if (hover) Hover(id, tooltip);
            // Active outranks hover. A disabled button never hovers and its panel is drawn at half
            // alpha.
            var accent = active ? SelectedColor : hover ? RowHoverColor : PanelColor;
            Box(sb, r, accent * (enabled ? 0.95f : 0.5f));
            var color = tint ?? Color.White;
            if (!enabled) color *= 0.4f;
            else if (hover) color = Color.Lerp(color, Color.White, 0.3f);
            // Icon inset by a fifth of the height on each side, capped at 2x.
            int pad = Math.Max(4, r.Height / 5);
            // A 40x40 button gets pad 8, so its icon is fitted into a 24x24 area.
            Icon(sb, tex, src, new Rectangle(r.X + pad, r.Y + pad, r.Width - pad * 2, r.Height - pad * 2), color);
            // True only on the frame a click lands on an enabled, hovered button; callers act on
            // the return value at once.
            return hover && Clicked;
        }

        // Just the icon with a click hitbox (no panel/fill); it swells ~15% on hover.
        internal static bool BareIcon(SpriteBatch sb, string id, Rectangle r, Texture2D tex,
            Rectangle? src, string tooltip, Color? tint = null)
        {
            Color color = tint ?? Color.White;
            if (!Visible(r))
                return false;
            bool hover = MouseIn(r);
            if (hover)
            {
                Hover(id, tooltip);
                color = Color.Lerp(color, Color.White, 0.35f);
            }
            float grow = hover ? 1.15f : 1f;
            // The drawn rectangle grows about its center (20x20 becomes 23x23); hit testing still
            // uses r, so the clickable area does not change.
            var rr = new Rectangle((int)(r.Center.X - r.Width * grow / 2f), (int)(r.Center.Y - r.Height * grow / 2f),
                (int)(r.Width * grow), (int)(r.Height * grow));
            Icon(sb, tex, src, rr, color, maxScale: 3f);
            return hover && Clicked;
        }

        // Tinted text button (accent color, hover brighten).
        internal static bool TextButton(SpriteBatch sb, string id, Rectangle r, string label,
            Color color, string tooltip = null, bool enabled = true)
        {
            if (!Visible(r))
                return false;
            bool hover = enabled && MouseIn(r);
            if (hover) Hover(id, tooltip);
            // Enabled and hovered is 18% toward white, enabled is the plain color, disabled is the
            // color at 45%.
            Color fill = enabled ? hover ? Color.Lerp(color, Color.White, 0.18f) : color : color * 0.45f;
            Box(sb, r, fill * 0.95f);
            TextCentered(sb, label, r, enabled
                ? hover ? Color.White : new Color(230, 234, 245)
                : MutedColor, 0.78f);
            return hover && Clicked;
        }

        // Text input: vanilla's CurrentInputTextTakerOverride routing (field per id).
        internal static string Field(SpriteBatch sb, string id, Rectangle r, string value,
            string placeholder, int maxLength = 100, bool searchIcon = false, bool clearButton = true, bool multiline = false)
        {
            // Focus is held by id in the shared FocusedField. A click on an unfocused field takes
            // focus and clears pending input so earlier typing is not carried in. Within this
            // method only Escape drops focus.
            bool focused = FocusedField == id;
            if (Visible(r))
            {
                if (MouseIn(r))
                {
                    Hover("field:" + id);
                    if (Clicked && !focused)
                    {
                        FocusedField = id;
                        focused = true;
                        Main.clrInput();
                    }
                }
                Box(sb, r, focused ? new Color(40, 55, 110) : PanelDarkColor * 0.95f);
            }
            // Input is read even when the field is scrolled out of view, so a focused field keeps
            // taking keys.
            if (focused)
            {
                PlayerInput.WritingText = true;
                Main.CurrentInputTextTakerOverride = InputMarker;
                Main.chatRelease = false;
                Main.instance.HandleIME();
                // GetInputText applies this frame's typing to the current value; the result is
                // then cut to maxLength.
                string text = Main.GetInputText(value ?? "");
                if (text.Length > maxLength)
                    text = text.Substring(0, maxLength);
                value = text;
                // Escape is consumed here so it is not handled again elsewhere, and the field
                // loses focus.
                if (Main.inputTextEscape)
                {
                    Main.inputTextEscape = false;
                    FocusedField = null;
                    focused = false;
                }
            }
            if (Visible(r))
            {
                float x = r.X + 8;
                if (searchIcon)
                {
                    Icon(sb, MusicDrawing.Tex("Images/UI/Cursor_2"), null,
                        new Rectangle(r.X + 6, r.Y + (r.Height - 18) / 2, 18, 18), Color.White);
                    x = r.X + 30;
                }
                // 30px on the right is kept free for the clear button.
                float maxW = r.Right - x - 30f;
                string shown = string.IsNullOrEmpty(value) ? Languages.L10n.T(placeholder) : value;
                var color = string.IsNullOrEmpty(value) ? new Color(120, 130, 160) : Color.White;
                // Drops leading characters until the text plus a caret fits, so the end of long
                // input stays visible.
                while (shown.Length > 0 && RawMeasure(shown + "|", 0.8f) > maxW)
                    shown = shown.Substring(1);
                // The caret blinks: GameUpdateCount / 30 flips parity every 30 updates.
                if (focused && (Main.GameUpdateCount / 30u) % 2 == 0)
                {
                    // On an empty field the placeholder is swapped for a lone caret during the
                    // blink-on phase.
                    shown = (string.IsNullOrEmpty(value) ? "" : shown) + "|";
                    color = Color.White;
                }
                RawText(sb, shown, x, r.Y + (r.Height - 18) / 2f + 1f, color);
                // The clear button appears only while there is a value; clearing also resets the
                // game's pending input.
                if (clearButton && !string.IsNullOrEmpty(value) && BareIcon(sb, "clear:" + id,
                    new Rectangle(r.Right - 24, r.Y + (r.Height - 18) / 2, 18, 18),
                    MusicDrawing.Tex("Images/UI/SearchCancel"), null,
                    "Clear", Color.White))
                {
                    value = "";
                    Main.clrInput();
                }
            }
            return value;
        }

        // Cover: a 64px cell from Images/UI/Achievements chosen by key (first cell if out of
        // range), inset and framed by the achievement border, at alpha.
        internal static void Cover(SpriteBatch sb, string key, Rectangle r, float alpha = 1f)
        {
            if (!Visible(r))
                return;
            // A null key is mapped through "?" so IconFor always gets a string.
            int icon = MusicLibrary.IconFor(key ?? "?");
            var tex = Tex("Images/UI/Achievements");
            // Cells are 64px on a 66px stride, 8 per row: icon 10 is column 2, row 1, at (132,
            // 66). An index past the texture's bottom falls back to the first cell.
            var src = new Rectangle((icon % 8) * 66, (icon / 8) * 66, 64, 64);
            if (src.Bottom > tex.Height)
                src = new Rectangle(0, 0, 64, 64);
            // Inset is a fourteenth of the width, at least 2px; a 70px cover gets pad 5, and the
            // border is drawn over the full rectangle.
            int pad = Math.Max(2, r.Width / 14);
            sb.Draw(tex, new Rectangle(r.X + pad, r.Y + pad, r.Width - pad * 2, r.Height - pad * 2),
                src, Color.White * alpha);
            sb.Draw(Tex("Images/UI/Achievement_Borders"), r, Color.White * alpha);
        }

        internal static void ProgressBar(SpriteBatch sb, Rectangle r, float value, Color fill, bool hover)
        {
            Fill(sb, r, new Color(15, 20, 40) * 0.9f);
            Fill(sb, new Rectangle(r.X, r.Y, (int)(r.Width * MathHelper.Clamp(value, 0f, 1f)), r.Height), fill);
            if (hover)
                Fill(sb, new Rectangle(r.X, r.Y, r.Width, 1), Color.White * 0.25f);
            // The 5px marker sits on the fill edge and overhangs 3px above and below. Width 200
            // with value 0.25 puts fillX at X + 50 and the marker at X + 48.
            int fillX = r.X + (int)(r.Width * MathHelper.Clamp(value, 0f, 1f));
            Fill(sb, new Rectangle(fillX - 2, r.Y - 3, 5, r.Height + 6), hover ? Color.White : new Color(230, 230, 240));
        }

        // A scrollable panel: call BeginScroll before drawing rows (returns the scroll offset to
        // subtract), it applies the wheel and remembers the offset for next frame; EndScroll
        // stores the content height and draws the thin scrollbar. "key" is the panel id.
        internal static float BeginScroll(string key, Rectangle area)
        {
            // Content height comes from the previous frame's EndScroll, since this frame's rows
            // are not drawn yet; a new key starts at offset 0 and height 0.
            if (!ScrollOffsets.TryGetValue(key, out float offset))
                offset = 0f;
            float contentHeight = ContentHeights.TryGetValue(key, out var h) ? h : 0f;
            // The wheel scrolls only while the mouse is inside the area and MenuEntries is null.
            if (WheelDelta != 0 && area.Contains(MousePoint) && MenuEntries == null)
            {
                // A wheel notch of 120 moves 48px; a negative delta (wheel down) increases the
                // offset.
                offset -= WheelDelta / 2.5f;
                WheelDelta = 0;  // one consumer per frame
            }
            // Content 500 in a 300 area clamps the offset to 0..200; content that fits pins it to
            // 0.
            offset = MathHelper.Clamp(offset, 0f, Math.Max(0f, contentHeight - area.Height));
            ScrollOffsets[key] = offset;
            return offset;
        }

        internal static void EndScroll(SpriteBatch sb, string key, Rectangle area, float height)
        {
            // Stored for the next frame's BeginScroll clamp.
            ContentHeights[key] = height;
            // No scrollbar when the content fits, with 1px of slack.
            if (height <= area.Height + 1f)
                return;
            var bar = new Rectangle(area.Right - 6, area.Y + 2, 4, area.Height - 4);
            Fill(sb, bar, new Color(15, 20, 40) * 0.7f);
            float ratio = area.Height / height;
            int thumbHeight = Math.Max(20, (int)(bar.Height * ratio));
            float maxOffset = height - area.Height;
            // Needs BeginScroll to have run for this key first. Example: area 300, height 600
            // gives a 296px bar and a 148px thumb; offset 150 of 300 puts the thumb at bar.Y + 74.
            int thumbY = bar.Y + (int)((bar.Height - thumbHeight) * (ScrollOffsets[key] / Math.Max(1f, maxOffset)));
            Fill(sb, new Rectangle(bar.X, thumbY, bar.Width, thumbHeight), new Color(150, 170, 230));
        }
    }
}
