/*
 * Draws the Hub page that turns an opened picture into pixel art made of walls and blocks. It
 * shows a header, an options column and a preview column beside it. Every option control writes
 * straight into PhotoImport or PixelArt settings and then calls Changed, which only stamps the
 * time. Draw calls Remake on every frame, and Remake acts only once the changes have settled. The
 * preview reads PhotoImport.Last, turns its before and after pixel arrays into two textures cached
 * by the result's Version, and draws the chosen one with point sampling over a checkerboard. All
 * state is static, so it carries over from frame to frame.
 */
using System;
using System.Globalization;
using IxbeLia.Building;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>"Pictures" of the Hub: a picture to pixel art made of walls and blocks, to paste into the world.
    /// Every option remakes it a moment after the last change (never while dragging a slider).</summary>
    internal static class HubPictureArt
    {
        private static readonly Color Tint = new Color(255, 150, 110);
        /// <summary>
        /// Version of the result the cached textures were built from; -1 makes the first result
        /// build them unless its Version is also -1.
        /// </summary>
        private static int _textureVersion = -1;
        private static Texture2D _before, _after;
        /// <summary>Which picture the stage shows: the converted one (default) or the original.</summary>
        private static bool _showBefore;
        /// <summary>
        /// MaxValue means no change is waiting for a remake; any other value is the time of the
        /// latest change.
        /// </summary>
        private static DateTime _changedAt = DateTime.MaxValue;
        private static HubTheme Theme { get { return HubTheme.Current; } }

        /// <summary>Draws Picture to pixel art. Returns the height used.</summary>
        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // Runs before anything is drawn, so a remake that is due this frame feeds the preview
            // below.
            Remake();

            Rectangle header = new Rectangle(x, y, width, 50);
            HubKit.Box(sb, header, Color.Lerp(Theme.Card, Tint, 0.12f) * HubPrefs.Opacity);
            HubIcon.Item(3059).Draw(sb, new Rectangle(header.X + 12, header.Y + 9, 32, 32), Color.White, 3);
            HubKit.Text(sb, "Picture to Blocks", header.X + 54, header.Y + 6, Color.White, 0.88f);
            HubKit.Text(sb, "Any picture made of real walls and blocks with their real colors. Open one, tune it, then paste it (.drawpic).", header.X + 54, header.Y + 27, Theme.Muted, 0.64f, width - 70);
            y = header.Bottom + 10;

            // Both columns under the same blurb: options beside the preview.
            Rectangle optionsArea = new Rectangle(x, y, 300, 0);
            int optionsBottom = Options(sb, optionsArea);
            // The preview is at least as tall as the options column, or fills the rest of the page
            // view. Example: top 100, y 160, PageViewHeight 600, options ending at 900 gives
            // Math.Max(740, 520) = 740.
            Rectangle previewArea = new Rectangle(x + 300 + 14, y, width - 300 - 14, Math.Max(optionsBottom - y, ClientHub.PageViewHeight - (y - top) - 20));
            DrawPreview(sb, previewArea);
            return Math.Max(optionsBottom, previewArea.Bottom) + 8 - top;
        }

        #region Options

        private static int Options(SpriteBatch sb, Rectangle area)
        {
            int x = area.X, w = area.Width;
            int y = area.Y;

            y = Header(sb, "Looks right on", x, y, w);
            // The button index is the stored value: 0 Map, 1 World, 2 Generator. The checks for 1
            // and 2 further down rely on this order.
            y = Choice(sb, "pic:target", new[] { "Map", "World", "Generator" },
                new[] { "Matches the colors the map shows (each block is one flat color there).", "Matches how blocks look in the world (their textures and paint), in full light.", "Block for block what the Terraria Pixel Art Generator (.tilemap) makes: its colors, its blocks, its math. Only Scale applies." },
                PhotoImport.Target, v => { PhotoImport.Target = v; }, x, y, w);

            y = Header(sb, "Made of", x, y + 4, w);
            y = Choice(sb, "pic:type", new[] { "Blocks", "Walls", "Both" },
                new[] { "Blocks only: solid, but each kind gets its own border next to another kind.", "Walls only: seamless and sharp, the best for pictures (default).", "Walls and blocks: more colors, with block borders where they meet." },
                PixelArt.DrawPhotoType, v => { PixelArt.DrawPhotoType = v; }, x, y, w);

            y = Header(sb, "Size", x, y + 4, w);
            // Maps slider position 0..1 to 1..100 percent in whole steps. Example: position 0.5
            // gives 50.5, which Math.Round takes to 50 (ties go to even), and 50 reads back as
            // 49/99, about 0.495.
            y = Slider(sb, "pic:scale", "Scale", PixelArt.DrawPhotoScale.ToString("0.#", CultureInfo.InvariantCulture) + "%",
                "Shrinks the picture first: 100% is one block per pixel.", (PixelArt.DrawPhotoScale - 1f) / 99f,
                v => { PixelArt.DrawPhotoScale = (float)Math.Round(1f + v * 99f); }, x, y, w);
            // Maps position to 16..4096 blocks in steps of 16. Example: 0.5 * 255 = 127.5, rounded
            // to 128, gives 16 + 2048 = 2064.
            y = Slider(sb, "pic:max", "Biggest side", PixelArt.DrawPhotoMaxSize.ToString() + " blocks", "Bigger pictures are fitted to this (every block of a paste is kept for undo).",
                (PixelArt.DrawPhotoMaxSize - 16) / 4080f,
                v => { PixelArt.DrawPhotoMaxSize = 16 + (int)Math.Round(v * 4080f / 16f) * 16; }, x, y, w);
            // Width of two cards side by side with a 6 px gap; the reset and recommended buttons
            // reuse the same split.
            int half = (w - 6) / 2;
            Toggle(sb, "pic:sharp", "Pixel art", "Shrinks keeping hard pixels (for pixel art). Off: smooth, for photos and drawings.", PhotoImport.SharpResize, v => { PhotoImport.SharpResize = v; }, new Rectangle(x, y, half, 30));
            Toggle(sb, "pic:flip", "Mirror", "Flips the picture left to right.", PhotoImport.Flip, v => { PhotoImport.Flip = v; }, new Rectangle(x + half + 6, y, half, 30));
            // Toggle returns nothing, so the row height is added here.
            y += 36;

            y = Header(sb, "Colors", x, y + 4, w);
            y = Choice(sb, "pic:match", new[] { "OKLab", "Redmean", "RGB" },
                new[] { "Compares colors as eyes see them (best).", "Weighted RGB: the old way, a bit warmer.", "Plain RGB distance." },
                PhotoImport.Match, v => { PhotoImport.Match = v; }, x, y, w);
            y = Slider(sb, "pic:dither", "Dithering", PhotoImport.Dither.ToString() + "%", "Mixes nearby colors to fake the missing ones (smoother gradients, grainier up close).",
                PhotoImport.Dither / 100f, v => { PhotoImport.Dither = (int)Math.Round(v * 100f); }, x, y, w);
            if (PhotoImport.Target == 1)
            {
                // Only offered for the world target.
                y = Slider(sb, "pic:plain", "Prefer plain textures", PhotoImport.Plain.ToString() + "%", "Avoids bricks, bubbles and other busy textures unless the color is much better.",
                    PhotoImport.Plain / 100f, v => { PhotoImport.Plain = (int)Math.Round(v * 100f); }, x, y, w);
            }
            Toggle(sb, "pic:paint", "Paint", "Uses paints (many more colors; the paste needs paint).", PhotoImport.UsePaint, v => { PhotoImport.UsePaint = v; }, new Rectangle(x, y, half, 30));
            // Greyed out and not clickable unless Paint is on; the stored value is left as it is.
            Toggle(sb, "pic:odd", "Shadow & Negative", "Also the Shadow and Negative paints.", PhotoImport.OddPaints, v => { PhotoImport.OddPaints = v; }, new Rectangle(x + half + 6, y, half, 30), PhotoImport.UsePaint);
            y += 36;
            Toggle(sb, "pic:glow", "Glow (Illuminant Coating)", "Looks the same in the dark: the picture is not shaded by the world's light (the paste needs Illuminant Coating).", PhotoImport.Glow, v => { PhotoImport.Glow = v; }, new Rectangle(x, y, w, 30));
            y += 36;
            // Gemspark only is not offered for the generator target.
            Toggle(sb, "pic:gemspark", "Gemspark only", "Only gemspark blocks or walls (as chosen in Made of) with every paint: a picture that shines on its own.", PhotoImport.GemsparkOnly, v => { PhotoImport.GemsparkOnly = v; }, new Rectangle(x, y, w, 30), PhotoImport.Target != 2);
            y += 36;

            y = Header(sb, "Filters", x, y + 4, w);
            // Brightness and contrast range over -100..100, mapped onto 0..1. Example: position
            // 0.25 gives 50 - 100 = -50.
            y = Slider(sb, "pic:bright", "Brightness", Signed(PhotoImport.Brightness), null, (PhotoImport.Brightness + 100) / 200f,
                v => { PhotoImport.Brightness = (int)Math.Round(v * 200f) - 100; }, x, y, w);
            y = Slider(sb, "pic:contrast", "Contrast", Signed(PhotoImport.Contrast), null, (PhotoImport.Contrast + 100) / 200f,
                v => { PhotoImport.Contrast = (int)Math.Round(v * 200f) - 100; }, x, y, w);
            // Saturation ranges over 0..200, so 100, the slider's middle, is the unchanged
            // picture.
            y = Slider(sb, "pic:sat", "Saturation", PhotoImport.Saturation.ToString() + "%", "0% is black and white.", PhotoImport.Saturation / 200f,
                v => { PhotoImport.Saturation = (int)Math.Round(v * 200f); }, x, y, w);
            y = Slider(sb, "pic:alpha", "See-through below", PhotoImport.AlphaCut.ToString(), "Pixels more transparent than this stay empty.", PhotoImport.AlphaCut / 255f,
                v => { PhotoImport.AlphaCut = (int)Math.Round(v * 255f); }, x, y, w);
            int reset = (w - 6) / 2;
            if (HubKit.Button(sb, "pic:reset", new Rectangle(x, y + 2, reset, 28), "Reset filters", Theme.Slot,
                "Brightness, contrast, saturation and transparency back to normal."))
            {
                // These are the values the Reset filters button restores, with saturation at 100
                // meaning no change.
                PhotoImport.Brightness = 0; PhotoImport.Contrast = 0; PhotoImport.Saturation = 100; PhotoImport.AlphaCut = 30;
                Changed();
            }
            // One button for the recommended options.
            if (HubKit.Button(sb, "pic:best", new Rectangle(x + reset + 6, y + 2, w - reset - 6, 28), "Recommended",
                Color.Lerp(Theme.Slot, Tint, 0.35f), "The options that look best on the map: map colors, walls and blocks, OKLab, no dithering (closest color per pixel), no filters."))
            {
                PhotoImport.Recommended();
                // Changed must follow so that the new options get a remake like any other edit.
                Changed();
            }
            return y + 36;
        }

        private static string Signed(int value)
        {
            // Only positive values get a plus sign; zero prints plain and negatives already carry
            // their minus.
            return value > 0 ? "+" + value.ToString() : value.ToString();
        }

        private static int Header(SpriteBatch sb, string text, int x, int y, int w)
        {
            HubKit.Text(sb, text, x + 2, y, Tint, 0.70f);
            HubKit.Line(sb, x, y + 20, w, Theme.Muted * 0.3f);
            return y + 26;
        }

        private static int Choice(SpriteBatch sb, string id, string[] labels, string[] tips, int value, Action<int> set, int x, int y, int w)
        {
            // Splits the width evenly with 5 px gaps. Example: w 300 and three labels gives cells
            // of 96 at x, x + 101 and x + 202.
            int cell = (w - (labels.Length - 1) * 5) / labels.Length;
            for (int i = 0; i < labels.Length; i++)
            {
                bool on = value == i;
                // Clicking the button that is already lit does nothing, so it neither sets the
                // value nor starts a remake.
                if (HubKit.Button(sb, id + ":" + i.ToString(), new Rectangle(x + i * (cell + 5), y, cell, 28), labels[i],
                    on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.45f) : Theme.Slot, tips[i]) && !on)
                {
                    set(i);
                    Changed();
                }
            }
            return y + 34;
        }

        private static int Slider(SpriteBatch sb, string id, string label, string value, string tip, float at, Action<float> set, int x, int y, int w)
        {
            Rectangle row = new Rectangle(x, y, w, 20);
            HubKit.Text(sb, label, x + 2, y, Theme.Muted, 0.64f);
            HubKit.RawText(sb, value, x + w - HubKit.Measure(value, 0.64f) - 2, y, Color.White, 0.64f);
            // The tooltip covers only the label row, and only when a tip is given; Brightness and
            // Contrast pass null.
            if (tip != null && HubInput.In(row)) HubInput.Hover(id + ":label", tip);
            // The slider shares ClientHub.SliderDrag with the rest of the Hub, and Remake reads
            // that same field to hold off while a drag is on.
            float? dragged = HubKit.Slider(sb, id, new Rectangle(x, y + 20, w, 16), at, true, ref ClientHub.SliderDrag);
            // Only a real move writes the value; a pointer held still on the slider neither sets
            // it again nor restamps the change time.
            if (dragged != null && Math.Abs(dragged.Value - at) > 0.0001f)
            {
                set(dragged.Value);
                Changed();
            }
            return y + 44;
        }

        private static void Toggle(SpriteBatch sb, string id, string label, string tip, bool value, Action<bool> set, Rectangle card, bool enabled = true)
        {
            // A disabled card gets no hover highlight and cannot be flipped.
            bool over = enabled && HubInput.In(card);
            float hover = HubInput.Anim(id + ":card", over, 0.2f);
            HubKit.Box(sb, card, Color.Lerp(Theme.Slot, Color.White, 0.08f * hover) * (enabled ? 0.9f : 0.5f));
            HubKit.Text(sb, label, card.X + 8, card.Y + 8, value && enabled ? Color.White : Theme.Muted, 0.64f, card.Width - 58);
            HubKit.Switch(sb, id, new Rectangle(card.Right - 50, card.Y + 4, 44, 22), value, over, enabled);
            // The value flips when HubInput.Hover returns true for this card while the pointer is
            // over it.
            if (over && HubInput.Hover(id + "card", tip))
            {
                set(!value);
                Changed();
            }
        }

        #endregion

        #region Remake and preview

        private static void Changed()
        {
            // Only records the time; the remake itself happens later in Remake, called from Draw.
            _changedAt = DateTime.UtcNow;
        }

        private static void Remake()
        {
            // The prefs are saved with every change and the picture remakes after the last one,
            // never while dragging a slider.
            if (_changedAt == DateTime.MaxValue || ClientHub.SliderDrag != null || (DateTime.UtcNow - _changedAt).TotalMilliseconds < 350) return;
            // Cleared first, so one burst of changes gives exactly one save and one refresh.
            _changedAt = DateTime.MaxValue;
            ClientSettings.Save();
            PhotoImport.Refresh(false);
        }

        private static void DrawPreview(SpriteBatch sb, Rectangle area)
        {
            HubKit.Box(sb, area, Theme.Card * HubPrefs.Opacity);
            PhotoResult last = PhotoImport.Last;

            int x = area.X + 10, y = area.Y + 10;
            int width = area.Width - 20;
            // Three buttons share the row and the last one takes the remainder. Example: width 400
            // gives 129, 129 and 130.
            int third = (width - 12) / 3;
            if (HubKit.Button(sb, "pic:open", new Rectangle(x, y, third, 32), "Open picture...", Color.Lerp(Theme.Slot, Tint, 0.35f),
                "Pick a picture (png, jpg, webp, gif...). You can also drop one on the game window.", !Main.gameMenu, HubIcon.Item(3059)))
            {
                PixelArt.LoadPhotosFromFile();
            }
            // Pasting needs a result, a world (not the game menu) and no conversion running.
            bool canPaste = last != null && !Main.gameMenu && !PhotoImport.Busy;
            if (HubKit.Button(sb, "pic:paste", new Rectangle(x + third + 6, y, third, 32), "Paste it", new Color(60, 140, 80),
                "Arms the paste: left click in the world to place it. Ctrl+Z undoes it.", canPaste, HubIcon.Item(1071)))
            {
                PhotoImport.Arm();
                SoundEngine.PlaySound(SoundID.MenuTick);
            }
            // Ends paste mode; what is already pasting keeps going.
            if (HubKit.Button(sb, "pic:stop", new Rectangle(x + (third + 6) * 2, y, width - (third + 6) * 2, 32), "Stop pasting", Color.Lerp(Theme.Slot, new Color(170, 60, 60), 0.5f),
                "Leaves paste mode: clicking the world no longer places the picture. What is already pasting keeps going (Building > Paste > Stop Paste stops it).", Selection.PasteMode, HubIcon.Item(348)))
            {
                // Turns off only the mode that places the picture on click; what is already
                // pasting is left running.
                Selection.PasteMode = false;
                SoundEngine.PlaySound(SoundID.MenuTick);
            }
            y += 40;

            // The two pictures the result has.
            string[] views = new[] { "Result", "Picture" };
            int viewCell = 90;
            for (int i = 0; i < views.Length; i++)
            {
                // The Result tab is lit while _showBefore is false, and the Picture tab while it
                // is true.
                bool on = _showBefore == (i == 1);
                if (HubKit.Button(sb, "pic:tab:" + i.ToString(), new Rectangle(x + i * (viewCell + 5), y, viewCell, 26), views[i],
                    on ? Color.Lerp(Theme.Slot, Theme.Accent, 0.45f) : Theme.Slot,
                    i == 0 ? "How the blocks will look (their average colors)." : "The picture after size and filters.")) _showBefore = i == 1;
            }

            // Loads a .tilemap made by another pixel art tool, to paste it and compare.
            if (HubKit.Button(sb, "pic:tilemap", new Rectangle(x + width - 130, y, 130, 26), "Open .tilemap", Theme.Slot,
                "Loads a .tilemap saved by the Terraria Pixel Art Generator (\"Guardar TileMap\") to paste it and compare. You can also drop it on the game window.", !Main.gameMenu))
            {
                TileMapFiles.Open(null);
            }
            string status = PhotoImport.Status;
            // The status text sits right after the two tabs, and its width leaves room for the
            // .tilemap button.
            if (status != null) HubKit.RawText(sb, status, x + 2 * (viewCell + 5) + 6, y + 6, Theme.Accent, 0.62f, width - 2 * (viewCell + 5) - 130 - 16);
            y += 34;

            // The stage: a checkerboard under the image (the picture may carry its own transparency).
            Rectangle stage = new Rectangle(x, y, width, Math.Max(120, area.Bottom - y - 70));
            Checker(sb, stage);

            // With no result there is only a hint, and the cached textures are left untouched.
            if (last == null)
            {
                HubIcon.Item(3059).Draw(sb, new Rectangle(stage.Center.X - 20, stage.Center.Y - 40, 40, 40), Color.White * 0.5f, 3);
                string hint = L10n.T("Open a picture to see it here.");
                HubKit.RawText(sb, hint, stage.Center.X - HubKit.Measure(hint, 0.72f) / 2f, stage.Center.Y + 10, Theme.Muted, 0.72f);
                return;
            }
            Textures(last);
            Texture2D shown = _showBefore ? _before : _after;
            // The texture is null when Make failed, and then the stage stays empty.
            if (shown != null)
            {
                // Whole multiples when upscaling: a nearest-neighbor zoom.
                float zoom = Math.Min((float)(stage.Width - 8) / shown.Width, (float)(stage.Height - 8) / shown.Height);
                if (zoom >= 1f) zoom = (float)Math.Floor(zoom);
                Vector2 size = new Vector2(shown.Width, shown.Height) * zoom;
                // Sharp restarts the batch with point sampling for this one draw, and
                // HubInput.Restart below puts the Hub's usual batch back.
                Sharp(sb);
                // Rounding the position keeps the texels on whole screen pixels.
                sb.Draw(shown, new Vector2((float)Math.Round(stage.Center.X - size.X / 2f), (float)Math.Round(stage.Center.Y - size.Y / 2f)), null, Color.White, 0f, Vector2.Zero, zoom, SpriteEffects.None, 0f);
                HubInput.Restart(sb, HubInput.Clipping);
            }

            y = stage.Bottom + 8;
            HubKit.RawText(sb, last.Name, x, y, Color.White, 0.76f, width * 0.6f);
            string sizeText = L10n.F("{0} x {1} blocks", last.Width, last.Height);
            HubKit.RawText(sb, sizeText, x + width - HubKit.Measure(sizeText, 0.72f), y, Theme.Accent, 0.72f);
            y += 22;
            string stats = L10n.F("{0} walls, {1} blocks · {2} kinds · {3} paints · made in {4} s",
                last.Walls, last.Blocks, last.Kinds, last.Paints, last.Seconds.ToString("0.0", CultureInfo.InvariantCulture));
            // Adds the original size when the picture was scaled down to fit the biggest side.
            if (last.Fitted) stats += "  ·  " + L10n.F("fitted from {0}x{1}", last.SourceWidth, last.SourceHeight);
            HubKit.RawText(sb, stats, x, y, Theme.Muted, 0.62f, width);
        }

        private static void Checker(SpriteBatch sb, Rectangle stage)
        {
            for (int cy = 0; cy < stage.Height; cy += 10)
                for (int cx = 0; cx < stage.Width; cx += 10)
                {
                    // Even tile parity picks the darker color, giving alternating 10 px squares.
                    bool dark = ((cx / 10) + (cy / 10)) % 2 == 0;
                    // Tiles in the last row and column are cut to what is left, so they never
                    // spill past the stage.
                    HubKit.Fill(sb, new Rectangle(stage.X + cx, stage.Y + cy, Math.Min(10, stage.Width - cx), Math.Min(10, stage.Height - cy)),
                        dark ? new Color(40, 44, 70) : new Color(50, 55, 86));
                }
        }

        /// <summary>Keeps two textures of the result and remakes them only when it changes (tab to tab is free).</summary>
        private static void Textures(PhotoResult last)
        {
            // Switching tabs costs nothing; both textures are rebuilt only when the result's
            // Version changes.
            if (_textureVersion == last.Version) return;
            _textureVersion = last.Version;
            // The old textures are disposed before they are replaced, so GPU memory does not pile
            // up on each remake.
            _before?.Dispose();
            _after?.Dispose();
            _before = Make(last.Before, last.PreviewWidth, last.PreviewHeight);
            _after = Make(last.After, last.PreviewWidth, last.PreviewHeight);
        }

        /// <summary>
        /// Uploads the pixel array to a new texture; any exception gives null, which the preview
        /// treats as nothing to draw.
        /// </summary>
        private static Texture2D Make(Color[] pixels, int width, int height)
        {
            try
            {
                Texture2D texture = new Texture2D(Main.instance.GraphicsDevice, width, height);
                texture.SetData(pixels);
                return texture;
            }
            catch
            {
                return null;
            }
        }

        private static void Sharp(SpriteBatch sb)
        {
            sb.End();
            // Keeps the scissor test when the Hub is clipping and the same transform matrix, but
            // switches to PointClamp sampling and non-premultiplied blending for the picture.
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None,
                HubInput.Clipping ? new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true } : RasterizerState.CullCounterClockwise, null, HubInput.Matrix);
        }

        #endregion
    }
}
