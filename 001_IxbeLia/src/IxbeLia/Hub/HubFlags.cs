/*
 * Draws small flag badges for chat-language codes out of solid rectangles, one-pixel scanlines and
 * a scaled one-pixel sprite; only the auto icon comes from HubIcon. Draw resolves the code, draws
 * a dark frame, hands the inside to Body, then lays a faint glaze over the top half. Body picks a
 * recipe per code from the shape helpers below. Later shapes paint over earlier ones, so each
 * recipe relies on its call order to cut rings, crescents and bordered crosses. Alpha is
 * multiplied into every colour, so one value fades the whole badge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace IxbeLia.Hub
{
    /// <summary>
    /// Chat-language flags drawn by math instead of bundled textures; "auto" is the vanilla Globe Icon.
    /// </summary>
    internal static class HubFlags
    {
        /// <summary>
        /// An off-white used by the flag bodies; Draw's glaze and icon tint use the framework's
        /// pure Color.White instead.
        /// </summary>
        static readonly Color White = new Color(245, 245, 245);

        /// <summary>
        /// The code selects the flag, r is the flag's area and alpha scales every colour drawn, the
        /// frame included.
        /// </summary>
        public static void Draw(SpriteBatch sb, string code, Rectangle r, float alpha = 1f)
        {
            // Resolved before the checks below, so "game" draws whatever flag its current code
            // maps to.
            if (code == "game") code = IxbeLia.Community.ChatLanguages.GameLanguage.Code;

            //Auto is the game's own Globe Icon, item sprite 4766.
            if (code == "auto")
            {
                // A square of side r.Height + 2, centred horizontally on r and raised one pixel,
                // so the icon keeps its shape on a wide rectangle; returning skips the frame and
                // glaze.
                HubIcon.Item(4766).Draw(sb, new Rectangle(r.Center.X - r.Height / 2 - 1, r.Y - 1, r.Height + 2, r.Height + 2), Color.White * alpha, 2f, 0f);
                return;
            }

            //A frame and a light glaze set the flags out from the panel around them, whatever they are.
            HubKit.Fill(sb, new Rectangle(r.X - 1, r.Y - 1, r.Width + 2, r.Height + 2), new Color(10, 12, 20) * (0.75f * alpha));
            // Drawn over the frame, which is one pixel larger on each side, so only a one-pixel
            // border of the frame stays visible.
            Body(sb, code, r, alpha);
            // The glaze goes last so it tints the upper half of whatever the body drew.
            HubKit.Fill(sb, new Rectangle(r.X, r.Y, r.Width, r.Height / 2), Color.White * (0.08f * alpha));
        }

        static void Body(SpriteBatch sb, string code, Rectangle r, float a)
        {
            // Sizes and most offsets are fractions of the height, so shapes keep their size when
            // only the width changes.
            float h = r.Height;
            switch (code)
            {
                case "en":
                    Fill(sb, r, new Color(1, 33, 105), a);
                    Diagonals(sb, r, White, h * 0.20f, a);
                    // The narrower red saltire over the white one leaves white edges on either
                    // side.
                    Diagonals(sb, r, new Color(200, 16, 46), h * 0.08f, a);
                    Cross(sb, r, r.Center.X, r.Center.Y, White, (int)Math.Round(h / 3f), a);
                    // Same layering for the upright cross; at h = 15 the white arms are 5 px and
                    // the red ones 3 px, and the red never drops below 2 px.
                    Cross(sb, r, r.Center.X, r.Center.Y, new Color(200, 16, 46), Math.Max(2, (int)Math.Round(h / 5f)), a);
                    break;
                // Weights 1, 2, 1 make the middle band twice as tall: at h = 16 the bands are 4, 8
                // and 4 px.
                case "es": Horizontal(sb, r, a, new float[] { 1, 2, 1 }, new Color(170, 21, 27), new Color(241, 191, 0), new Color(170, 21, 27)); break;
                // The rhombus is inset by 10% of the width and 14% of the height, with the disc
                // drawn over its centre.
                case "pt": Fill(sb, r, new Color(0, 151, 57), a); Rhombus(sb, r, (int)(r.Width * 0.1f), (int)(h * 0.14f), new Color(254, 221, 0), a); Disc(sb, r.Center.X, r.Center.Y, h * 0.25f, new Color(1, 33, 105), a); break;
                case "fr": Vertical(sb, r, a, new Color(0, 35, 149), White, new Color(237, 41, 57)); break;
                case "de": Horizontal(sb, r, a, null, new Color(20, 20, 20), new Color(221, 0, 0), new Color(255, 206, 0)); break;
                case "it": Vertical(sb, r, a, new Color(0, 146, 70), White, new Color(206, 43, 55)); break;
                case "ru": Horizontal(sb, r, a, null, White, new Color(0, 57, 166), new Color(213, 43, 30)); break;
                case "zh":
                    Fill(sb, r, new Color(238, 28, 37), a);
                    // Star x positions are also height fractions from the left edge, so the group
                    // stays put on any width. The four small stars become discs below radius 2.5;
                    // h = 20 gives radius 1.2.
                    Star(sb, r.X + h * 0.32f, r.Y + h * 0.32f, h * 0.20f, new Color(255, 222, 0), a);
                    Star(sb, r.X + h * 0.68f, r.Y + h * 0.14f, h * 0.06f, new Color(255, 222, 0), a);
                    Star(sb, r.X + h * 0.80f, r.Y + h * 0.30f, h * 0.06f, new Color(255, 222, 0), a);
                    Star(sb, r.X + h * 0.80f, r.Y + h * 0.50f, h * 0.06f, new Color(255, 222, 0), a);
                    Star(sb, r.X + h * 0.68f, r.Y + h * 0.66f, h * 0.06f, new Color(255, 222, 0), a);
                    break;
                case "ja": Fill(sb, r, White, a); Disc(sb, r.Center.X, r.Center.Y, h * 0.30f, new Color(188, 0, 45), a); break;
                case "ko":
                    Fill(sb, r, White, a);
                    Disc(sb, r.Center.X, r.Center.Y, h * 0.25f, new Color(0, 71, 160), a);
                    // Painted over the blue disc, turning its upper half red.
                    HalfDisc(sb, r.Center.X, r.Center.Y, h * 0.25f, new Color(205, 46, 58), a);
                    //One black trigram bar in each corner, tilted along its diagonal.
                    foreach (var (dx, dy) in new[] { (-1f, -1f), (1f, -1f), (-1f, 1f), (1f, 1f) })
                        Bar(sb, new Vector2(r.Center.X + dx * r.Width * 0.33f, r.Center.Y + dy * h * 0.3f), dx * dy > 0f ? -0.6f : 0.6f, h * 0.22f, h * 0.12f, new Color(20, 20, 20), a);
                    break;
                case "ar":
                    Fill(sb, r, new Color(0, 108, 53), a);
                    // Two centred white bands: this one spans 1/5 to 4/5 of the width, the lower
                    // one 1/4 to 3/4; both are at least 1 px tall and slightly translucent.
                    HubKit.Fill(sb, new Rectangle(r.X + r.Width / 5, r.Y + (int)(h * 0.30f), r.Width * 3 / 5, Math.Max(1, (int)(h * 0.10f))), White * (0.9f * a));
                    HubKit.Fill(sb, new Rectangle(r.X + r.Width / 4, r.Y + (int)(h * 0.66f), r.Width / 2, Math.Max(1, (int)(h * 0.08f))), White * (0.9f * a));
                    break;
                case "hi":
                    Horizontal(sb, r, a, null, new Color(255, 153, 51), White, new Color(19, 136, 8));
                    Disc(sb, r.Center.X, r.Center.Y, h * 0.13f, new Color(0, 0, 128), a);
                    // The smaller white disc over the blue one leaves a ring.
                    Disc(sb, r.Center.X, r.Center.Y, h * 0.07f, White, a);
                    break;
                case "tr":
                    Fill(sb, r, new Color(227, 10, 23), a);
                    Disc(sb, r.X + r.Width * 0.38f, r.Center.Y, h * 0.25f, White, a);
                    // A smaller disc in the background red, shifted right, covers most of the
                    // white one and leaves a crescent.
                    Disc(sb, r.X + r.Width * 0.42f, r.Center.Y, h * 0.20f, new Color(227, 10, 23), a);
                    Star(sb, r.X + r.Width * 0.62f, r.Center.Y, h * 0.12f, White, a);
                    break;
                case "pl": Horizontal(sb, r, a, null, White, new Color(220, 20, 60)); break;
                case "nl": Horizontal(sb, r, a, null, new Color(174, 28, 40), White, new Color(33, 70, 139)); break;
                case "uk": Horizontal(sb, r, a, null, new Color(0, 87, 183), new Color(255, 215, 0)); break;
                case "id": Horizontal(sb, r, a, null, new Color(206, 17, 38), White); break;
                case "vi":
                    Fill(sb, r, new Color(218, 37, 29), a);
                    // Nudged down by 3% of the height.
                    Star(sb, r.Center.X, r.Center.Y + h * 0.03f, h * 0.30f, new Color(255, 255, 0), a);
                    break;
                case "sv":
                    Fill(sb, r, new Color(0, 106, 167), a);
                    // The upright arm sits at 38% of the width rather than the centre.
                    Cross(sb, r, r.X + (int)(r.Width * 0.38f), r.Center.Y, new Color(254, 204, 0), Math.Max(2, (int)Math.Round(h * 0.20f)), a);
                    break;
                // Any unrecognised code gets a plain neutral fill.
                default: Fill(sb, r, new Color(90, 100, 130), a); break;
            }
        }

        static void Fill(SpriteBatch sb, Rectangle r, Color c, float a) => HubKit.Fill(sb, r, c * a);

        static void Horizontal(SpriteBatch sb, Rectangle r, float a, float[] weights, params Color[] colors)
        {
            // Null weights become an all-zero array, which the next loop turns into equal bands.
            if (weights == null)
                weights = new float[colors.Length];
            float total = 0f;
            // Any zero weight is replaced by 1 in place, in a caller's array too, before it is
            // added to the total.
            for (int i = 0; i < colors.Length; i++) total += weights[i] != 0f ? weights[i] : weights[i] = 1f;
            float y = r.Y;
            for (int i = 0; i < colors.Length; i++)
            {
                float next = y + r.Height * weights[i] / total;
                // Each band starts at the rounded end of the previous one, so bands never overlap
                // or leave gaps, and the last is pinned to r.Bottom. Three equal bands at h = 10
                // cover 0–3, 3–7 and 7–10.
                int from = (int)Math.Round(y), to = i == colors.Length - 1 ? r.Bottom : (int)Math.Round(next);
                HubKit.Fill(sb, new Rectangle(r.X, from, r.Width, to - from), colors[i] * a);
                y = next;
            }
        }

        static void Vertical(SpriteBatch sb, Rectangle r, float a, params Color[] colors)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                // Integer division with shared boundaries keeps the columns touching; a width of
                // 20 split three ways gives 6, 7 and 7 px.
                int from = r.X + r.Width * i / colors.Length, to = r.X + r.Width * (i + 1) / colors.Length;
                HubKit.Fill(sb, new Rectangle(from, r.Y, to - from, r.Height), colors[i] * a);
            }
        }

        /// <summary>A cross crossing at x/y, both arms of the given thickness and spanning the whole flag.</summary>
        static void Cross(SpriteBatch sb, Rectangle r, int x, int y, Color c, int thickness, float a)
        {
            // Halving rounds down, so an even thickness puts one more row above y than below it; 4
            // covers y - 2 to y + 1.
            HubKit.Fill(sb, new Rectangle(r.X, y - thickness / 2, r.Width, thickness), c * a);
            HubKit.Fill(sb, new Rectangle(x - thickness / 2, r.Y, thickness, r.Height), c * a);
        }

        /// <summary>Saltire bands of the given thickness. Each scanline directly reads the distance to
        /// both diagonals, so every pixel is inside a band or it is not and the arms stay crisp at any
        /// size. The width correction keeps the bands the given thickness on a panel that is not square.</summary>
        static void Diagonals(SpriteBatch sb, Rectangle r, Color c, float thickness, float a)
        {
            float aspect = (float)r.Width / r.Height;
            // Horizontal half-run that gives the band its thickness across the slanted line; a
            // square panel with thickness 4 gives 2 × √2 ≈ 2.83 px each side of the centre.
            float halfDrawn = thickness / 2f * (float)Math.Sqrt(1 + aspect * aspect);
            for (int y = r.Y; y < r.Bottom; y++)
            {
                // Sampled at the row's middle; each centre moves aspect pixels per row, and the
                // two cross at the panel's middle.
                float t = y + 0.5f - r.Y;
                float[] centres = { r.X + t * aspect /*TL to BR*/, r.Right - t * aspect /*TR to BL*/ };
                foreach (float centre in centres)
                {
                    // Runs are clipped to the panel, and rows that clipping empties are skipped.
                    int from = Math.Max(r.X, (int)Math.Round(centre - halfDrawn));
                    int to = Math.Min(r.Right, (int)Math.Round(centre + halfDrawn));
                    if (to > from)
                        HubKit.Fill(sb, new Rectangle(from, y, to - from, 1), c * a);
                }
            }
        }

        /// <summary>A flat-ended bar of the given length and thickness rotated about its centre.</summary>
        static void Bar(SpriteBatch sb, Vector2 center, float rotation, float length, float thickness, Color c, float a)
        {
            // A 1×1 pixel scaled to length × thickness; the origin is in source-pixel units, so
            // 0.5, 0.5 is the pixel's centre and the rotation turns about center.
            sb.Draw(HubKit.Pixel, center, new Rectangle(0, 0, 1, 1), c * a, rotation, new Vector2(0.5f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        /// <summary>A filled disc, one pixel row per diameter row so its edge is as crisp as the rest.</summary>
        static void Disc(SpriteBatch sb, float cx, float cy, float radius, Color c, float a)
        {
            // Rows span ±ceil(radius) around the truncated cy, each sampled at its middle, and
            // rows outside the circle are skipped. For radius 3, rows -3 to 2 are drawn, 3 px wide
            // at the ends and 6 px in the middle.
            for (int row = (int)-Math.Ceiling(radius); row <= (int)Math.Ceiling(radius); row++)
            {
                float y = row + 0.5f;
                float half = radius * radius - y * y;
                if (half <= 0) continue;
                half = (float)Math.Sqrt(half);
                // At least 1 px wide, so a row inside the circle never vanishes after rounding.
                HubKit.Fill(sb, new Rectangle((int)Math.Round(cx - half), (int)cy + row, Math.Max(1, (int)Math.Round(half * 2)), 1), c * a);
            }
        }

        /// <summary>Only the rows above the middle of a disc.</summary>
        static void HalfDisc(SpriteBatch sb, float cx, float cy, float radius, Color c, float a)
        {
            // Same row math as Disc, stopping before row 0, so it covers exactly the rows Disc
            // draws above cy.
            for (int row = (int)-Math.Ceiling(radius); row < 0; row++)
            {
                float y = row + 0.5f;
                float half = radius * radius - y * y;
                if (half <= 0) continue;
                half = (float)Math.Sqrt(half);
                HubKit.Fill(sb, new Rectangle((int)Math.Round(cx - half), (int)cy + row, Math.Max(1, (int)Math.Round(half * 2)), 1), c * a);
            }
        }

        static void Rhombus(SpriteBatch sb, Rectangle r, int padX, int padY, Color c, float a)
        {
            int top = r.Y + padY, bottom = r.Bottom - padY;
            // With padY taken off top and bottom, half is the distance from the middle to either
            // tip.
            float half = (bottom - top) / 2f;
            float across = (r.Width - padX * 2) / 2f;
            for (int y = top; y < bottom; y++)
            {
                // k is 1 at the middle and falls linearly toward 0 at the tips, giving this row's
                // half-width around r.Center.X.
                float k = 1 - Math.Abs(y + 0.5f - (top + half)) / half;
                int w = (int)Math.Round(across * k);
                HubKit.Fill(sb, new Rectangle(r.Center.X - w, y, w * 2, 1), c * a);
            }
        }

        static void Star(SpriteBatch sb, float cx, float cy, float radius, Color c, float a)
        {
            // Below radius 2.5, a disc of at least radius 1 is drawn instead of arms.
            if (radius < 2.5f)
            {
                Disc(sb, cx, cy, Math.Max(1, radius), c, a);
                return;
            }

            for (int i = 0; i < 5; i++)
            {
                // The first arm points straight up, -π/2 on a downward y axis, and each next one
                // is 72° further round.
                float angle = -MathHelper.PiOver2 + i * MathHelper.TwoPi / 5;
                var d = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                // Each bar is centred halfway out, so it runs from the centre to the tip at radius
                // and is 0.38 radius thick.
                Bar(sb, new Vector2(cx, cy) + d * radius * 0.5f, angle, radius, radius * 0.38f, c, a);
            }

            // The disc fills the gaps between the arm roots at the centre.
            Disc(sb, cx, cy, radius * 0.40f, c, a);
        }
    }
}
