/*
 * Draws the casino's table scenes from primitives and one sprite atlas: cards, chip piles, price
 * tags, the room, the felt table, the dealer shoe and rack, chairs, plates, clocks and buttons. It
 * also draws the Moon Lord dealer and the seated bot players. The atlas is loaded lazily from an
 * embedded PNG on first use. If loading fails, every atlas-based helper quietly draws nothing
 * while the fill, gradient and text parts still appear. The Moon Lord's arm layout goes through
 * Reachable, and HandOnScreen repeats the same math, so dealt cards land where the hand is drawn.
 * Bot players are built once per index from a fixed seed, then cached; Seated borrows a bot, poses
 * it, draws it and puts its state back.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using ReLogic.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Casino
{
    /// <summary>
    /// Shared casino table art drawn from the embedded Casino.png atlas: cards, chips, the
    /// dealer button, price tags, the room, the table, chairs, plates and buttons, plus the
    /// Moon Lord dealer and the seated bot players.
    /// </summary>
    public static class CasinoArt
    {
        /// <summary>
        /// Card size in atlas pixels; the scale arguments of the card helpers multiply these.
        /// </summary>
        public const int CardW = 40, CardH = 56;
        /// <summary>
        /// Cached atlas texture; stays null until the first successful load.
        /// </summary>
        private static Texture2D _atlas;
        /// <summary>
        /// Set after a failed load so later frames don't retry the stream and log the same
        /// exception again.
        /// </summary>
        private static bool _failed;
        public static Texture2D Atlas
        {
            get
            {
                // Loads once, on the first access that finds no texture and no earlier failure; it
                // needs Main.instance.GraphicsDevice to exist by then.
                if (_atlas == null && !_failed)
                {
                    try
                    {
                        using (var f = typeof(CasinoArt).Assembly.GetManifestResourceStream(
                            "IxbeLia.Assets.Casino.png"))
                            _atlas = Texture2D.FromStream(Main.instance.GraphicsDevice, f);
                    }
                    catch (Exception x) { _failed = true; ClientLog.LogException(x); }
                }
                // Null when the load failed; every caller checks for null and skips its atlas
                // drawing.
                return _atlas;
            }
        }

        /// <summary>
        /// Atlas source rectangles below are fixed pixel regions; moving art inside Casino.png
        /// means updating these coordinates.
        /// </summary>
        private static readonly Rectangle CardFace = new Rectangle(0, 0, 40, 56);
        /// <summary>
        /// The back sits one pixel to the right of the face, leaving a one-pixel gap so sampling
        /// doesn't bleed between them.
        /// </summary>
        private static readonly Rectangle CardBack = new Rectangle(41, 0, 40, 56);
        /// <summary>Suit and rank marks on the atlas.</summary>
        private static Rectangle BigSuit(int suit) => new Rectangle(suit * 12, 57, 11, 11);
        /// <summary>
        /// Rank marks sit on a 10-pixel stride at row 69; rank 8's mark is 9 pixels wide, every
        /// other one is 7.
        /// </summary>
        private static Rectangle Glyph(int rank) =>
            new Rectangle(rank * 10, 69, rank == 8 ? 9 : 7, 9);
        /// <summary>Chip values, 1,000 down to 1.</summary>
        private static readonly int[] Values = { 1000, 500, 100, 25, 5, 1 };
        /// <summary>
        /// Chip tops and side slices share a 19-pixel column stride, one column per kind from
        /// KindOf (0 for 1 up to 5 for 1,000).
        /// </summary>
        private static Rectangle ChipTop(int kind) => new Rectangle(kind * 19, 79, 18, 18);
        /// <summary>
        /// A side slice is one 5-pixel-tall layer of a chip; stacks are built by repeating it.
        /// </summary>
        private static Rectangle ChipSide(int kind) => new Rectangle(kind * 19, 98, 18, 5);
        private static readonly Rectangle ButtonSrc = new Rectangle(82, 0, 18, 18);
        private static readonly Rectangle Carpet = new Rectangle(150, 0, 32, 32);
        private static readonly Rectangle PillSrc = new Rectangle(0, 104, 24, 14);
        private static readonly Rectangle ChipShadowSrc = new Rectangle(25, 104, 20, 6);
        /// <summary>
        /// The 44-pixel ring is centred by BetRing's 22-pixel offset, half its size.
        /// </summary>
        private static readonly Rectangle RingSrc = new Rectangle(46, 104, 44, 44);
        /// <summary>
        /// Also used, stretched and tinted gold, as the outline of a lit card.
        /// </summary>
        private static readonly Rectangle CardShadowSrc = new Rectangle(91, 104, 40, 56);

        public static readonly Color Cream = new Color(255, 244, 222);
        public static readonly Color Gold = new Color(255, 208, 96);
        public static readonly Color SoftRed = new Color(255, 120, 110);
        public static readonly Color SoftGreen = new Color(130, 236, 140);
        public static readonly Color Ink = new Color(28, 28, 36);
        public static readonly Color RedInk = new Color(204, 28, 44);
        public static readonly Color PillFill = new Color(18, 22, 44);

        /// <summary>Draws an atlas region at a pixel-snapped position.</summary>
        private static void Px(SpriteBatch sb, Rectangle src, Vector2 at, float scale, Color color,
            SpriteEffects fx = SpriteEffects.None)
        {
            // Rounds the position to whole pixels so scaled pixel art doesn't shimmer between
            // sub-pixel positions.
            var tex = Atlas;
            if (tex == null) return;
            sb.Draw(tex, new Vector2((float)Math.Round(at.X), (float)Math.Round(at.Y)), src,
                color, 0f, Vector2.Zero, scale, fx, 0f);
        }

        public static Vector2 CardSize(float scale) => new Vector2(CardW * scale, CardH * scale);

        /// <summary>
        /// One playing card -- face up or its back -- with a drop shadow. <paramref name="turn"/>
        /// squeezes the card horizontally (1 = full width) for flips, so a flipping card keeps
        /// its height; <paramref name="lit"/> draws a gold outline behind it.
        /// </summary>
        public static void Card(SpriteBatch sb, Vector2 at, float scale, byte card, bool faceUp,
            float alpha = 1f, float turn = 1f, bool lit = false)
        {
            // With no atlas the card isn't drawn at all, not even its shadow.
            var tex = Atlas;
            if (tex == null) return;
            // Clamped so a zero or negative turn still leaves a sliver 2% wide instead of a
            // vanished or mirrored card.
            turn = Math.Max(0.02f, Math.Min(1f, turn));
            float w = CardW * scale;
            // Shifts the left edge right by half the width lost, so the card narrows toward its
            // own centre. Example: scale 1, turn 0.5: w = 40, the shift is 10 px, and the card is
            // drawn 20 px wide.
            var origin = new Vector2((float)Math.Round(at.X + w * (1 - turn) / 2),
                (float)Math.Round(at.Y));
            // X scale carries the flip squeeze, Y scale stays full, so the card keeps its height
            // while it turns.
            var c = new Vector2(scale * turn, scale);
            // Shadow is offset down-right by 1.5 and 2 scaled pixels and fades with alpha.
            sb.Draw(tex, origin + new Vector2(scale * 1.5f, scale * 2), CardShadowSrc,
                Color.Black * (0.32f * alpha), 0, Vector2.Zero, c, SpriteEffects.None, 0);
            if (lit)
            {
                // A gold outline behind the card.
                float ring = 2f;
                // The stretch is the card's on-screen size plus 2 px on each side, divided by the
                // 40x56 source, so the gold shape shows as a 2-px rim around the card.
                sb.Draw(tex, origin - new Vector2(ring, ring), CardShadowSrc, Gold * alpha, 0,
                    Vector2.Zero, new Vector2((w * turn + ring * 2) / CardW,
                        (CardH * scale + ring * 2) / CardH), SpriteEffects.None, 0);
            }
            var tint = Color.White * alpha;
            // Byte 255 always shows the back even when faceUp is true; Shoe relies on this for its
            // peeking card.
            if (!faceUp || card == 255)
            {
                sb.Draw(tex, origin, CardBack, tint, 0, Vector2.Zero, c, SpriteEffects.None, 0);
                return;
            }
            sb.Draw(tex, origin, CardFace, tint, 0, Vector2.Zero, c, SpriteEffects.None, 0);
            int r = Cards.Rank(card), s = Cards.Suit(card);
            var ink = (Cards.Red(card) ? RedInk : Ink) * alpha;
            // Places a mark in card-local pixels; x and the width are multiplied by turn too, so
            // marks squeeze with the card while it flips.
            void Part(Rectangle src, float x, float y, float size) => sb.Draw(tex,
                origin + new Vector2((float)Math.Round(x * scale * turn), (float)Math.Round(y * scale)),
                src, ink, 0f, Vector2.Zero,
                new Vector2(scale * turn * size, scale * size), SpriteEffects.None, 0f);
            // Rank mark at double size in the top-left corner, then a small suit below it and a
            // double-size suit to the right.
            Part(Glyph(r), 4, 4, 2);
            Part(BigSuit(s), 4, 25, 1);
            Part(BigSuit(s), 17, 30, 2);
        }

        /// <summary>The dealer button, with its shadow.</summary>
        public static void DealerButton(SpriteBatch sb, Vector2 center, float scale)
        {
            // The shadow is offset down-left of the button's centre; the button's 18-pixel source
            // is centred by the 9-pixel offset.
            Px(sb, ChipShadowSrc, center + new Vector2(-10, 6) * scale, scale, Color.Black * 0.35f);
            Px(sb, ButtonSrc, center - new Vector2(9, 9) * scale, scale, Color.White);
        }

        /// <summary>A ring around a wager, in the given colour.</summary>
        public static void BetRing(SpriteBatch sb, Vector2 center, float scale, Color color)
        {
            Px(sb, RingSrc, center - new Vector2(22, 22) * scale, scale, color);
        }

        /// <summary>A chip pile: <paramref name="amount"/> split into up to four stacks, the big
        /// values first, each at most <paramref name="tallest"/> high, centred with its bottom
        /// edge on <paramref name="bottom"/>. Returns the pile's width.</summary>
        public static float Chips(SpriteBatch sb, Vector2 bottom, int amount, float scale,
            int tallest = 8, float alpha = 1f)
        {
            // Nothing is drawn and the width is 0 for an empty or negative amount or a missing
            // atlas.
            if (amount <= 0 || Atlas == null) return 0;
            // Greedy split over Values from largest down, keeping at most four stacks. Example:
            // 1337 gives one 1,000, three 100s, one 25 and two 5s; the loop then stops at four
            // stacks and the last 2 is not shown.
            var stacks = new List<(int kind, int n)>();
            int left = amount;
            foreach (int v in Values)
            {
                int n = left / v;
                // The stack height is capped at tallest, but the whole value of n chips is taken
                // from the remainder, so a capped stack still stands for its full share.
                if (n > 0) { stacks.Add((KindOf(v), Math.Min(n, tallest))); left -= n * v; }
                // The cap is checked after each value, so the fourth stack found ends the split.
                if (stacks.Count == 4) break;
            }
            float step = 17 * scale;
            // Stacks overlap by one pixel: each adds 17 scaled pixels and the last adds its full
            // 18. Four stacks at scale 1 give 69 px.
            float width = (stacks.Count - 1) * step + 18 * scale;
            float cx = bottom.X - width / 2;
            var tint = Color.White * alpha;
            // All shadows are drawn before any chips so no shadow ever covers a neighbouring
            // stack.
            for (int i = 0; i < stacks.Count; i++) Px(sb, ChipShadowSrc, new Vector2(cx + i * step - scale, bottom.Y - 3 * scale),
                scale, Color.Black * (0.4f * alpha));
            foreach (var st in stacks)
            {
                // Side slices rise 3 scaled pixels each, starting 5 above the bottom edge, so each
                // 5-pixel slice overlaps the one below it.
                for (int i = 0; i < st.n; i++)
                    Px(sb, ChipSide(st.kind), new Vector2(cx, bottom.Y - 5 * scale - i * 3 * scale),
                        scale, tint);
                // The 18-pixel top caps the column and sits just above the highest slice.
                Px(sb, ChipTop(st.kind), new Vector2(cx, bottom.Y - 5 * scale - st.n * 3 * scale - 15 * scale),
                    scale, tint);
                cx += step;
            }
            return width;
        }

        /// <summary>
        /// Maps a chip value to its atlas column; any value not in Values falls through to the
        /// 1-chip column.
        /// </summary>
        private static int KindOf(int value)
        {
            switch (value)
            {
                case 1000: return 5;
                case 500: return 4;
                case 100: return 3;
                case 25: return 2;
                case 5: return 1;
                default: return 0;
            }
        }

        /// <summary>One chip of the given value, centred on <paramref name="center"/>.</summary>
        public static void Chip(SpriteBatch sb, Vector2 center, int value, float scale,
            float alpha = 1f) =>
            Px(sb, ChipTop(KindOf(value)), center - new Vector2(9, 9) * scale, scale, Color.White * alpha);

        /// <summary>
        /// Largest chip value not above the amount. Example: 420 gives 100. Amounts below 1, zero
        /// and negatives included, give 1.
        /// </summary>
        public static int ChipFor(int amount)
        {
            foreach (int v in Values)
                if (amount >= v) return v;
            return 1;
        }

        /// <summary>A price tag: a dark pill with angled ends, an optional chip on the left,
        /// and the text. Returns its rectangle.</summary>
        public static Rectangle Pill(SpriteBatch sb, Vector2 center, string text, Color color,
            float scale = 0.62f, bool chip = true, Color? fill = null)
        {
            // Size is worked out even without the atlas, so the returned rectangle and the text
            // stay the same either way.
            var tex = Atlas;
            float tw = MusicDrawing.Measure(text, scale);
            int h = 22;
            // The width is the text plus 22 px of padding, plus 12 more for the chip when one is
            // shown; the height is fixed at 22.
            int w = (int)tw + (chip ? 34 : 22);
            var rect = new Rectangle((int)Math.Round(center.X - w / 2f),
                (int)Math.Round(center.Y - h / 2f), w, h);
            if (tex != null)
            {
                // The pill is drawn between GameArt.Sharp and GameArt.Smooth; these two calls must
                // stay paired around it.
                GameArt.Sharp(sb);
                var rim = new Color(6, 6, 12) * 0.9f;
                var body = (fill ?? PillFill) * 0.92f;
                // s converts the 14-pixel source height to the 22-pixel pill, about 1.57, so the
                // end caps come out about 11 px wide.
                float s = h / 14f;
                int cut = (int)Math.Round(7 * s);   // the angled end caps
                // Drawn twice: the rim fills the whole rectangle, then the body is drawn 1 px
                // inside it, leaving a 1-pixel rim.
                foreach (var (c, inset) in new[] { (rim, 0), (body, 1) })
                {
                    var r = new Rectangle(rect.X + inset, rect.Y + inset, rect.Width - inset * 2,
                        rect.Height - inset * 2);
                    // The caps shrink to half the width for very short pills, so the two caps
                    // never overlap and the middle width never goes negative.
                    int slice = Math.Min(cut - inset, r.Width / 2);
                    // Three-slice stretch: a 6-pixel left cap, an 8-pixel middle and a 6-pixel
                    // right cap, each skipping the source's outer 1-pixel border.
                    sb.Draw(tex, new Rectangle(r.X, r.Y, slice, r.Height),
                        new Rectangle(PillSrc.X + 1, PillSrc.Y + 1, 6, PillSrc.Height - 2), c);
                    sb.Draw(tex, new Rectangle(r.X + slice, r.Y, r.Width - slice * 2, r.Height),
                        new Rectangle(PillSrc.X + 8, PillSrc.Y + 1, 8, PillSrc.Height - 2), c);
                    sb.Draw(tex, new Rectangle(r.Right - slice, r.Y, slice, r.Height),
                        new Rectangle(PillSrc.X + 17, PillSrc.Y + 1, 6, PillSrc.Height - 2), c);
                }
                // The chip always uses the 1,000 art at 0.8 scale, whatever the price.
                if (chip)
                    Chip(sb, new Vector2(rect.X + 12, rect.Center.Y), 1000, 0.8f);
                GameArt.Smooth(sb);
            }
            // The text starts after the chip area when there is one; it is drawn even if the atlas
            // failed.
            MusicDrawing.RawText(sb, text, chip ? rect.X + 24 : rect.X + 11,
                rect.Y + 4, color, scale);
            return rect;
        }

        /// <summary>The room: a dark wall with faint stripes, a wooden rail, and the casino
        /// carpet tiled across the darkened floor.</summary>
        public static void Room(SpriteBatch sb, Rectangle r, float wallPart)
        {
            // wallPart is the fraction of the height given to the wall, truncated to whole pixels;
            // the floor takes the rest.
            int wall = (int)(r.Height * wallPart);
            var w = new Rectangle(r.X, r.Y, r.Width, wall);
            GameArt.Gradient(sb, w, new Color(40, 22, 18), new Color(66, 38, 28));
            // Vertical stripes every 86 px starting 30 px in: a dark 2-pixel line with a faint
            // warm 1-pixel line beside it, ending 12 px above the wall's bottom.
            for (int x = r.X + 30; x < r.Right; x += 86)
            {
                MusicDrawing.Fill(sb, new Rectangle(x, w.Y, 2, wall - 12), Color.Black * 0.22f);
                MusicDrawing.Fill(sb, new Rectangle(x + 2, w.Y, 1, wall - 12),
                    new Color(255, 200, 150) * 0.05f);
            }
            // The rail is a 6-pixel wooden band 10 px above the wall's bottom, with a 1-pixel gold
            // highlight on top and a 4-pixel dark strip below.
            MusicDrawing.Fill(sb, new Rectangle(r.X, w.Bottom - 10, r.Width, 6),
                new Color(120, 82, 36));
            MusicDrawing.Fill(sb, new Rectangle(r.X, w.Bottom - 10, r.Width, 1),
                new Color(255, 214, 120) * 0.6f);
            MusicDrawing.Fill(sb, new Rectangle(r.X, w.Bottom - 4, r.Width, 4),
                new Color(26, 14, 10));
            var floor = new Rectangle(r.X, w.Bottom, r.Width, r.Bottom - w.Bottom);
            var tex = Atlas;
            if (tex != null)
            {
                GameArt.Sharp(sb);
                // 64-pixel tiles drawn from the 32-pixel carpet source at double size.
                for (int y = floor.Y; y < floor.Bottom; y += 64)
                    for (int x = floor.X; x < floor.Right; x += 64)
                    {
                        // Edge tiles are clipped, and their source is halved to match so the scale
                        // stays 2x. Example: 50 px left gives a 25-pixel source.
                        int tw = Math.Min(64, floor.Right - x);
                        int th = Math.Min(64, floor.Bottom - y);
                        sb.Draw(tex, new Rectangle(x, y, tw, th),
                            new Rectangle(Carpet.X, Carpet.Y, tw / 2, th / 2), Color.White);
                    }
                GameArt.Smooth(sb);
            }
            // The carpet is darkened as a whole, then the top 36 px fade from darker to clear so
            // the floor meets the rail in shadow.
            MusicDrawing.Fill(sb, floor, Color.Black * 0.38f);
            GameArt.Gradient(sb, new Rectangle(floor.X, floor.Y, floor.Width,
                Math.Min(36, floor.Height)), Color.Black * 0.5f, Color.Transparent);
        }

        /// <summary>A horizontal stadium -- straight banks, semicircular heads -- one colour per
        /// row.</summary>
        private static void Stadium(SpriteBatch sb, Rectangle r, Func<float, Color> colorAt)
        {
            // The end caps are semicircles with a radius of half the height, drawn one 1-pixel row
            // at a time.
            float ry = r.Height / 2f;
            for (int row = 0; row < r.Height; row++)
            {
                // dy is measured from the row's centre. Example: height 10, row 0: dy = -4.5, dx ≈
                // 2.18, so the row starts about 3 px in from the left edge.
                float dy = row + 0.5f - ry;
                float dx = (float)Math.Sqrt(Math.Max(0, ry * ry - dy * dy));
                int x0 = (int)Math.Round(r.X + ry - dx);
                int x1 = (int)Math.Round(r.Right - ry + dx);
                // colorAt gets the row's fraction of the height, from 0 at the top to just under 1
                // at the bottom.
                MusicDrawing.Fill(sb, new Rectangle(x0, r.Y + row, x1 - x0, 1),
                    colorAt(row / (float)r.Height));
            }
        }

        /// <summary>A card table: a felt stadium -- dark wood rail, lighter varnish, felt --
        /// with an inlaid gold line inside it. Returns the felt, where the seats sit.</summary>
        public static Rectangle Table(SpriteBatch sb, Rectangle r, Color felt, Color feltEdge)
        {
            // A drop shadow, the dark wood rail, the lighter varnish, then the felt's dark border.
            Stadium(sb, new Rectangle(r.X + 2, r.Y + 10, r.Width - 4, r.Height), _ => Color.Black * 0.35f);
            // Wood darkens from top to bottom; the varnish layer is inset 4 px at the sides and
            // shortened at the bottom so the darker rail shows as a lip.
            Stadium(sb, r, t => Color.Lerp(new Color(92, 52, 30), new Color(42, 22, 14), t));
            Stadium(sb, new Rectangle(r.X + 4, r.Y + 3, r.Width - 8, r.Height - 10), t =>
                Color.Lerp(new Color(132, 78, 42), new Color(70, 38, 22), (float)Math.Pow(t, 0.85)));
            // The felt is inset 20 px on each side and 18 px at the top and bottom; it is
            // returned, so callers place seats against this rectangle, not r.
            var f = new Rectangle(r.X + 20, r.Y + 18, r.Width - CardW, r.Height - 36);
            // A stadium 2 px larger in dark brown, drawn first, forms the felt's border.
            Stadium(sb, new Rectangle(f.X - 2, f.Y - 2, f.Width + 4, f.Height + 4),
                _ => new Color(30, 16, 10));
            // The felt's own depth: deeper toward the top and bottom rim.
            float cy = f.Center.Y;
            // Blends from the felt colour at the vertical centre to feltEdge at the rim, using the
            // squared normalised distance. Example: halfway out gives a 25% blend.
            Func<float, Color> feltAt = y =>
            {
                float d = Math.Abs((y - cy) / (f.Height / 2f));
                return Color.Lerp(felt, feltEdge, d * d);
            };
            // The y passed in is in screen pixels, so the felt inside the gold line reuses the
            // same shading and the two areas match.
            Stadium(sb, f, t => feltAt(f.Y + t * f.Height));
            var inner = new Rectangle(f.X + 30, f.Y + 26, f.Width - 60, f.Height - 52);
            // Gold line: a solid 55% felt-to-gold stadium, then the felt redrawn 2 px inside it,
            // leaving a 2-pixel ring.
            Stadium(sb, inner, t => Color.Lerp(felt, Gold, 0.55f));
            // The inner gold line, with the felt again inside it.
            inner = new Rectangle(inner.X + 2, inner.Y + 2, inner.Width - 4, inner.Height - 4);
            Stadium(sb, inner, t => feltAt(inner.Y + t * inner.Height));
            // The varnish's lit band along the top edge.
            Stadium(sb, new Rectangle(r.X + CardW, r.Y + 4, r.Width - 80, 4),
                _ => new Color(255, 214, 160) * 0.16f);
            return f;
        }

        /// <summary>Text laid along an arc below <paramref name="center"/>'s circle top.
        /// A <paramref name="radius"/> of zero or less draws a straight, centred line.</summary>
        public static void Print(SpriteBatch sb, string text, Vector2 center, float scale,
            Color color, float radius = 0f)
        {
            // Uses the game's mouse-text font directly, not MusicDrawing.
            var font = FontAssets.MouseText.Value;
            if (radius <= 0f)
            {
                // Straight mode centres the measured text on center and rounds to whole pixels.
                var size = font.MeasureString(text) * scale;
                sb.DrawString(font, text, new Vector2((float)Math.Round(center.X - size.X / 2),
                        (float)Math.Round(center.Y - size.Y / 2)), color, 0f, Vector2.Zero,
                    scale, SpriteEffects.None, 0f);
                return;
            }
            // Straight pen advances mapped by arc length -- each glyph tangent to its own spot.
            var c = center - new Vector2(0, radius);
            float total = font.MeasureString(text).X * scale;
            // At pi/2 the angle points straight down on screen. Starting half the text's arc
            // length past it and moving to smaller angles runs the text left to right. Example:
            // radius 200 and width 100 span 0.5 rad, starting at pi/2 + 0.25.
            float angle = MathHelper.PiOver2 + total / radius / 2;
            foreach (char ch in text)
            {
                string one = ch.ToString();
                float w = font.MeasureString(one).X * scale;
                // Each glyph advances half its width before it is drawn and half after, so it sits
                // at the centre of its own slice of arc.
                angle -= w / 2 / radius;
                var p = c + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
                // Turned to lie tangent to the circle, with its origin at its horizontal centre
                // and 12 font pixels down.
                sb.DrawString(font, one, p, color, angle - MathHelper.PiOver2,
                    new Vector2(font.MeasureString(one).X / 2, 12), scale,
                    SpriteEffects.None, 0f);
                angle -= w / 2 / radius;
            }
        }

        /// <summary>The dealer's card shoe: a wooden box with a face-down card peeking out.</summary>
        public static void Shoe(SpriteBatch sb, Vector2 at)
        {
            // Box centred on at, 52x32 px.
            var body = new Rectangle((int)at.X - 26, (int)at.Y - 16, 52, 32);
            MusicDrawing.Fill(sb, new Rectangle(body.X + 3, body.Bottom, body.Width - 2, 4),
                Color.Black * 0.35f);
            // The back lip is drawn first, then the face-down card over it, then the front wall
            // over the card's lower part. That order makes the card look as if it sits inside the
            // box.
            MusicDrawing.Fill(sb, new Rectangle(body.X, body.Y, body.Width, 12),
                new Color(30, 16, 12));
            MusicDrawing.Fill(sb, new Rectangle(body.X + 2, body.Y + 2, body.Width - 4, 10),
                new Color(70, CardW, 24));
            GameArt.Sharp(sb);
            // Card 255 with faceUp false always gives a back; the card is drawn at 0.62 scale
            // under GameArt.Sharp.
            Card(sb, new Vector2(body.X + 13, body.Y - 12), 0.62f, 255, false);
            GameArt.Smooth(sb);
            var w = new Rectangle(body.X, body.Y + 10, body.Width, body.Height - 10);
            MusicDrawing.Fill(sb, new Rectangle(w.X, w.Y + 2, w.Width, w.Height - 2),
                new Color(30, 16, 12));
            GameArt.Gradient(sb, new Rectangle(w.X + 2, w.Y + 2, w.Width - 4, w.Height - 4),
                new Color(118, 70, CardW), new Color(62, 36, 22));
            MusicDrawing.Fill(sb, new Rectangle(w.X, w.Y, w.Width, 2), new Color(214, 170, 90));
            MusicDrawing.Fill(sb, new Rectangle(w.X + 6, w.Bottom - 7, w.Width - 12, 2),
                Gold * 0.6f);
        }

        /// <summary>The cashier's tray: a wooden rack holding a short stack of every chip kind,
        /// highest value first.</summary>
        public static void ChipRack(SpriteBatch sb, Vector2 center)
        {
            // Tray centred on center, 128x32 px.
            var body = new Rectangle((int)center.X - 64, (int)center.Y - 16, 128, 32);
            MusicDrawing.Fill(sb, new Rectangle(body.X + 3, body.Bottom, body.Width - 2, 4),
                Color.Black * 0.35f);
            MusicDrawing.Fill(sb, body, new Color(30, 16, 12));
            GameArt.Gradient(sb, new Rectangle(body.X + 2, body.Y + 2, body.Width - 4,
                body.Height - 4), new Color(100, 60, 34), new Color(CardH, 32, 20));
            GameArt.Sharp(sb);
            // Chip columns go from 1,000 down to 1, 20 px apart, each with four side slices
            // stepping up 4 px, at scale 1.
            int[] kinds = { 5, 4, 3, 2, 1, 0 };
            for (int i = 0; i < kinds.Length; i++)
                for (int row = 0; row < 4; row++)
                    Px(sb, ChipSide(kinds[i]), new Vector2(body.X + 5 + i * 20,
                        body.Y + 21 - row * 4), 1f, Color.White);
            GameArt.Smooth(sb);
        }

        // === the dealer and the seats =====================================================

        private static Texture2D T(string path) => MusicDrawing.Tex("Images/" + path);

        /// <summary>How far a hand may reach from its shoulder.</summary>
        private const float Reach = 600f;

        /// <summary>
        /// Shoulder, Rest and Reach are in the Moon Lord's unscaled local pixels around his core;
        /// callers multiply by scale.
        /// </summary>
        private static Vector2 Shoulder(bool left) => new Vector2(left ? -220 : 220, -60);
        /// <summary>Each hand's rest point relative to the core.</summary>
        public static Vector2 Rest(bool left) => new Vector2(left ? -330 : 330, 30);

        /// <summary>
        /// Keeps a hand at least 150 px out on its own side. It then pulls the wrist point, 76 px
        /// below the hand, back to within Reach of the shoulder. Example: a right hand at (900, 30)
        /// gives a wrist offset of about (680, 166), length about 700. That is scaled by 600/700,
        /// so the hand moves to about (803, 6).
        /// </summary>
        private static Vector2 Reachable(Vector2 hand, bool left)
        {
            var sh = Shoulder(left);
            hand.X = left ? Math.Min(hand.X, -150f) : Math.Max(hand.X, 150f);  // side limits
            var d = hand + new Vector2(0, 76) - sh;
            float len = d.Length();
            if (len > Reach) hand = sh + d * (Reach / len) - new Vector2(0, 76);
            return hand;
        }

        /// <summary>The Moon Lord drawn about his <paramref name="core"/>: the arms, the body
        /// halves, the animated core, both hands (moved from their rest points, limited in
        /// reach, their eyes following <paramref name="look"/>) and his head on top.</summary>
        public static void MoonLord(SpriteBatch sb, Vector2 core, float scale, Vector2 leftMove,
            Vector2 rightMove, int leftFrame, int rightFrame, Vector2 look)
        {
            // Maps core-local unscaled pixels to the screen.
            Vector2 P(Vector2 local) => core + local * scale;
            // Both hands pass through Reachable, the same limit HandOnScreen uses.
            var hands = new[] { Reachable(Rest(true) + leftMove, true),
                Reachable(Rest(false) + rightMove, false) };
            // The upper arms, swung from each shoulder toward its hand.
            var glove = T("Extra_14");
            for (int side = 0; side < 2; side++)
            {
                bool left = side == 0;
                float dir = left ? -1f : 1f;
                var sh = Shoulder(left);
                // dif is half the shoulder-to-wrist vector. The bend angle is acos(|dif|/340), so
                // the arm is straight once the half-distance reaches 340 px. Example: 170 gives a
                // 60-degree bend. The sign depends on the side.
                var dif = (hands[side] + new Vector2(0, 76) - sh) * 0.5f;
                float moon = (float)Math.Acos(Math.Min(1, dif.Length() / 340f)) * -dir;
                var pivot = left ? new Vector2(76, 66) : new Vector2(glove.Width - 76, 66);
                // Subtracting about pi/2 turns the downward-pointing sprite along dif; the right
                // arm uses a mirrored texture and a mirrored pivot.
                sb.Draw(glove, P(sh), null, Color.White, dif.ToRotation() - moon - 1.5708f, pivot,
                    scale, left ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0);
            }
            // The body, both halves, over his core.
            var body = T("Extra_13");
            // One body texture is drawn twice: its right edge at the core for the left half, then
            // mirrored with its left edge at the core for the right half.
            sb.Draw(body, core, null, Color.White, 0f, new Vector2(body.Width, 278), scale,
                SpriteEffects.None, 0);
            sb.Draw(body, core, null, Color.White, 0f, new Vector2(0, 278), scale,
                SpriteEffects.FlipHorizontally, 0);
            sb.Draw(T("Extra_16"), core, null, Color.White, 0f, new Vector2(112, 101), scale,
                SpriteEffects.None, 0);
            // The NPC texture is loaded before TextureAssets.Npc is read, so its Value is
            // available.
            Main.instance.LoadNPC(NPCID.MoonLordCore);
            var medal = TextureAssets.Npc[NPCID.MoonLordCore].Value;
            int mh = medal.Height / 5;
            // Five frames stacked vertically; the animation cycles frames 1 to 4 at five steps per
            // unit of GameArt.Now and never shows frame 0.
            int mi = 1 + (int)(GameArt.Now * 5) % 4;
            sb.Draw(medal, core, new Rectangle(0, mh * mi, medal.Width, mh), Color.White, 0,
                new Vector2(medal.Width / 2f, mh / 2f), scale, SpriteEffects.None, 0);
            // The forearms, hand sockets, hand eyes and the hands themselves.
            var socket = T("Extra_15");
            var cup = T("Extra_17");
            var eye = T("Extra_19");
            Main.instance.LoadNPC(NPCID.MoonLordHand);
            var hand = TextureAssets.Npc[NPCID.MoonLordHand].Value;
            int fh = hand.Height / 4;
            for (int side = 0; side < 2; side++)
            {
                bool left = side == 0;
                float dir = left ? -1f : 1f;
                var fx = left ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                var fc = hands[side];
                var sh = fc + new Vector2(0, 76);
                // The forearm runs from the wrist back toward the shoulder; its bend uses the
                // opposite sign from the upper arm, so the two pieces meet at the elbow.
                var dif = (Shoulder(left) - sh) * 0.5f;
                float moon = (float)Math.Acos(Math.Min(1, dif.Length() / 340f)) * -dir;
                sb.Draw(socket, P(sh), null, Color.White, dif.ToRotation() + moon - 1.5708f,
                    left ? new Vector2(60, 30) : new Vector2(socket.Width - 60, 30), scale, fx, 0);
                sb.Draw(cup, P(fc), null, Color.White, 0, left ? new Vector2(26, 42)
                    : new Vector2(cup.Width - 26, 42), scale, fx, 0);
                // The eye is nudged one pixel inward and shifted by look, scaled 10 px across and
                // 18 px down.
                sb.Draw(eye, P(fc + new Vector2(-dir, 3) + look * new Vector2(10, 18)), null,
                    Color.White, 0, new Vector2(16, 16), scale, SpriteEffects.None, 0);
                // Frame indices outside 0..3 are clamped to the four frames of the hand sheet.
                int fi = Math.Max(0, Math.Min(3, left ? leftFrame : rightFrame));
                sb.Draw(hand, P(fc), new Rectangle(0, fh * fi, hand.Width, fh), Color.White, 0,
                    left ? new Vector2(120, 180) : new Vector2(hand.Width - 120, 180), scale, fx, 0);
            }
            // His head, its eye following the look, and the head's animated frame over it.
            var neck = new Vector2(0, -400);
            sb.Draw(T("Extra_18"), P(neck), null, Color.White, 0, new Vector2(19, 34), scale,
                SpriteEffects.None, 0);
            sb.Draw(T("Extra_19"), P(neck + look * new Vector2(12, 26)), null, Color.White, 0,
                new Vector2(16, 16), scale, SpriteEffects.None, 0);
            Main.instance.LoadNPC(NPCID.MoonLordHead);
            var ench = TextureAssets.Npc[NPCID.MoonLordHead].Value;
            // Eight frames from a 3x3 sheet at 15 steps per unit of GameArt.Now; ei/3 picks the
            // column and ei%3 the row, so the ninth cell is never used. The head is drawn at twice
            // the scale.
            int ei = (int)(GameArt.Now * 15) % 8;
            var fr = Utils.Frame(ench, 3, 3, ei / 3, ei % 3, 0, 0);
            sb.Draw(ench, P(neck), fr, Color.White, 0, new Vector2(191, 130) / 2f, scale * 2,
                SpriteEffects.None, 0);
            var cards = T("Extra_25");
            // Uses only the first of the texture's three vertical frames, drawn centred 214 px
            // below the head.
            var zone = Utils.Frame(cards, 1, 3, 0, 0, 0, 0);
            sb.Draw(cards, P(neck + new Vector2(0, 214)), zone, Color.White, 0,
                zone.Size() / 2, scale, SpriteEffects.None, 0);
        }

        /// <summary>Where a deal lands: the same limited-reach hand as <see cref="MoonLord"/>.</summary>
        public static Vector2 HandOnScreen(Vector2 core, float scale, Vector2 move, bool left) =>
            core + Reachable(Rest(left) + move, left) * scale;

        /// <summary>A casino chair: wooden legs, a padded red seat and a red back with a gold
        /// cap on the side the sitter faces away from, and a soft shadow under it.</summary>
        public static void Chair(SpriteBatch sb, Vector2 feet, bool faceRight, float scale)
        {
            // Colours for the frame, the back and the seat.
            var gold = new Color(196, 148, 60);
            var dark = new Color(120, 82, 30);
            var red = new Color(150, 28, 44);
            var light = new Color(96, 16, 28);
            float z = scale;
            // The seat top sits 15 scaled pixels above the feet; the chair is 24x14 scaled pixels
            // and centred on feet.X.
            int seat = (int)(feet.Y - 15 * z);
            int w = (int)(24 * z), h = (int)(14 * z), x = (int)(feet.X - w / 2f);
            // The shadow uses the chip-shadow art at 1.5x.
            Px(sb, ChipShadowSrc, new Vector2(feet.X - 15 * z, feet.Y - 2 * z), 1.5f * z,
                Color.Black * 0.35f);
            MusicDrawing.Fill(sb, new Rectangle(x + (int)(2 * z), seat + (int)(4 * z), (int)(2 * z), (int)(11 * z)), dark);
            MusicDrawing.Fill(sb, new Rectangle(x + w - (int)(4 * z), seat + (int)(4 * z), (int)(2 * z), (int)(11 * z)), dark);
            MusicDrawing.Fill(sb, new Rectangle(x + (int)(3 * z), seat + (int)(9 * z), w - (int)(6 * z), (int)z), dark);
            // The backrest goes on the left edge for a right-facing sitter and on the right edge
            // otherwise. It is drawn before the seat so the seat covers its foot.
            int px = faceRight ? x - (int)(z) : x + w - (int)(4 * z);
            MusicDrawing.Fill(sb, new Rectangle(px, seat - (int)(22 * z), (int)(5 * z), (int)(26 * z)), dark);
            MusicDrawing.Fill(sb, new Rectangle(px + (int)z, seat - (int)(21 * z), (int)(3 * z), (int)(20 * z)), red);
            MusicDrawing.Fill(sb, new Rectangle(px + (int)z, seat - (int)(21 * z), (int)z, (int)(20 * z)), light);
            MusicDrawing.Fill(sb, new Rectangle(px, seat - (int)(23 * z), (int)(5 * z), (int)(2 * z)), gold);
            MusicDrawing.Fill(sb, new Rectangle(x, seat, w, (int)(5 * z)), dark);
            MusicDrawing.Fill(sb, new Rectangle(x + (int)z, seat - (int)(2 * z), w - (int)(2 * z), (int)(5 * z)), red);
            MusicDrawing.Fill(sb, new Rectangle(x + (int)z, seat - (int)(2 * z), w - (int)(2 * z), (int)z), new Color(214, 70, 86));
        }

        /// <summary>One betting plate: a dark glass panel, its rim green for a winner, a
        /// pulsing gold when <paramref name="lit"/>, dark otherwise.</summary>
        public static void Plate(SpriteBatch sb, Rectangle r, bool lit, bool winner,
            float dim = 1f)
        {
            // dim scales the fill's alpha.
            var fill = new Color(26, 32, 66) * (0.95f * dim);
            // The winner rim wins over lit; the lit rim pulses between gold and a little toward
            // white.
            var rim = winner ? SoftGreen
                : lit ? Color.Lerp(Gold, Color.White, 0.25f * GameArt.Pulse(0.9)) : new Color(8, 10, 22);
            GameOverlay.MenuPanel(sb, r, fill, rim);
        }

        /// <summary>A plate's clock bar, <paramref name="left"/> of the way along it
        /// (1 = full, 0 = run out).</summary>
        public static void Clock(SpriteBatch sb, Rectangle plate, float left)
        {
            // Clamped so out-of-range fractions still give a bar within the plate.
            left = Math.Max(0, Math.Min(1, left));
            // A 3-pixel bar 8 px above the plate's bottom with 10 px margins; its colour shifts
            // from SoftRed when empty to Gold when full.
            var run = new Rectangle(plate.X + 10, plate.Bottom - 8, plate.Width - 20, 3);
            MusicDrawing.Fill(sb, run, Color.Black * 0.55f);
            MusicDrawing.Fill(sb, new Rectangle(run.X, run.Y, (int)(run.Width * left), 3),
                Color.Lerp(SoftRed, Gold, left));
        }

        // === buttons ======================================================================

        /// <summary>The casino's button: a panel (<see cref="GameOverlay.MenuPanel"/>) with a
        /// gold rim on hover, or a pulsing one as a hint. Returns true when clicked.</summary>
        public static bool Button(SpriteBatch sb, string id, Rectangle r, string label,
            Color color, string tooltip = null, bool enabled = true, bool hint = false)
        {
            // A disabled button never counts as hovered, so it never shows its tooltip and never
            // reports a click.
            bool hover = enabled && MusicPlayerWindow.MouseIn(r);
            var fill = enabled
                ? (hover ? Color.Lerp(color, Color.White, 0.14f) : color)
                : Color.Lerp(color, new Color(30, 30, CardW), 0.6f);
            // Hover takes priority over the hint pulse; the pulse only shows on enabled buttons.
            var rim = hover ? Gold : hint && enabled
                ? Color.Lerp(new Color(120, 90, 30), Gold, GameArt.Pulse(1.1)) : new Color(8, 8, 16);
            GameOverlay.MenuPanel(sb, r, fill, rim);
            // The label shrinks to fit the button.
            string face = L10n.T(label);
            // Scale 0.82 for buttons at least 34 px tall, otherwise 0.72. It shrinks further only
            // if the text overflows the 7-pixel padding on each side. Example: 100 px wide and 120
            // px of text at 0.82 gives about 0.59.
            float ts = r.Height >= 34 ? 0.82f : 0.72f;
            float tw = MusicDrawing.Measure(face, ts);
            if (tw > r.Width - 14)
            {
                ts *= (r.Width - 14) / tw;
                tw = MusicDrawing.Measure(face, ts);
            }
            // The 11-pixel vertical offset scales with the text, so shrunken labels stay centred.
            MusicDrawing.RawText(sb, face, (float)Math.Round(r.Center.X - tw / 2f),
                (float)Math.Round(r.Center.Y - 11f * ts / 0.82f), enabled ? Color.White : Cream * 0.4f, ts);
            if (hover) MusicDrawing.Hover(id, tooltip);
            // True only when hovered and MusicPlayerWindow reports a click this frame.
            return hover && MusicPlayerWindow.Clicked;
        }

        // === bots: stock players seated at the table ======================================

        private static readonly Dictionary<int, Player> _bots =
            new Dictionary<int, Player>();

        /// <summary>The vanity hats bots wear, picked by index; 0 is bareheaded.</summary>
        private static readonly int[] Hats =
        {
            0, 239, 1988, 873, 0, 242, 3732, 238, 1277, 0, 876, 251, 237, 264, 263, 3627
        };
        /// <summary>A bot's stock player by index -- the same look every time.</summary>
        public static Player Bot(int bot)
        {
            // Each index is built only once; later calls return the same Player object, so changes
            // made to it persist.
            if (_bots.TryGetValue(bot, out var p)) return p;
            // A fixed seed per index makes the same bot look the same each time. The order of the
            // rnd calls below decides every value, so adding or reordering a call changes every
            // bot's look.
            var rnd = new Random(bot * 7919 + 17);
            Color Pick() => new Color(rnd.Next(CardW, 240), rnd.Next(CardW, 240), rnd.Next(CardW, 240));
            string name = PokerBot.Name(bot);
            bool male = rnd.Next(2) == 0;
            p = new Player
            {
                name = name,
                Male = male,
                hair = rnd.Next(1, Math.Min(TextureAssets.PlayerHair.Length, 160)),
                skinVariant = male ? rnd.Next(0, 4) : rnd.Next(4, 8),
                hairColor = Pick(),
                skinColor = Color.Lerp(new Color(255, 214, 180), new Color(120, 76, 50),
                    (float)rnd.NextDouble() * 0.8f),
                eyeColor = Pick(),
                shirtColor = Pick(),
                underShirtColor = Pick(),
                pantsColor = Pick(),
                shoeColor = Pick()
            };
            // The hat is chosen by index, wrapping every 16 entries; entries of 0 leave the bot
            // bareheaded.
            int hat = Hats[Math.Abs(bot) % Hats.Length];
            // Some bots get golden hair, a fair complexion and the same hat.
            if (rnd.NextDouble() < 0.4)
            {
                var gold = new[] { new Color(240, 204, 96), new Color(252, 228, 150),
                    new Color(224, 172, 70), new Color(255, 214, 120) };
                p.hairColor = gold[rnd.Next(gold.Length)];
                p.skinColor = Color.Lerp(new Color(255, 230, 206), new Color(246, 204, 172),
                    (float)rnd.NextDouble());
                hat = 873;
            }
            // The hat goes into armor slot 10.
            if (hat > 0)
                p.armor[10].SetDefaults(hat);
            // PlayerFrame is called once the look is set, before the bot is cached.
            p.PlayerFrame();
            _bots[bot] = p;
            return p;
        }

        /// <summary>Draws a player seated at a chair facing right or left, his frame reset to
        /// the rest pose and "sit" point, restored afterwards; <paramref name="resume"/>
        /// restarts the batch.</summary>
        public static void Seated(SpriteBatch sb, Player p, Vector2 seat, bool faceRight,
            float scale, Action<SpriteBatch> resume)
        {
            // Everything changed below is saved first and put back in the finally block, so a
            // borrowed Player leaves exactly as it came, even if drawing throws.
            if (p == null) return;
            bool wasSitting = p.sitting.isSitting;
            int index = p.sitting.sittingIndex;
            var offset = p.sitting.offsetForSeat;
            int dir = p.direction;
            var body = p.bodyFrame;
            var leg = p.legFrame;
            var head = p.headFrame;
            int itemAnim = p.itemAnimation;
            float rot = p.fullRotation;
            int slot = p.selectedItem;
            // A selected-item index outside the inventory leaves held null, so no swap happens.
            Item held = slot >= 0 && slot < p.inventory.Length ? p.inventory[slot] : null;
            bool wasLit = p.bellatroAlwaysLit;
            try
            {
                p.sitting.isSitting = true;
                p.sitting.sittingIndex = 0;
                p.sitting.offsetForSeat = Vector2.Zero;
                p.direction = faceRight ? 1 : -1;
                // Zeroing the frame rows gives the rest pose; itemAnimation and fullRotation are
                // cleared as well.
                p.bodyFrame.Y = p.legFrame.Y = p.headFrame.Y = 0;
                p.itemAnimation = 0;
                p.fullRotation = 0f;
                p.bellatroAlwaysLit = true;
                // A seated player draws without the held item.
                if (held != null)
                    p.inventory[slot] = new Item();
                // Restart the batch with the UI scale for the player renderer.
                sb.End();
                // The caller's batch is ended and restarted in Immediate mode with point sampling
                // and Main.UIScaleMatrix. The caller's settings are not restored here; resume must
                // restart them.
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                    SamplerState.PointClamp, DepthStencilState.None, GameArt.Raster,
                    null, Main.UIScaleMatrix);
                // seat is the bottom centre of the player's hitbox. Adding Main.screenPosition
                // turns the screen point into the world position passed to the renderer.
                var pos = new Vector2(seat.X - p.width / 2f, seat.Y - p.height);
                Main.PlayerRenderer.DrawPlayer(Main.Camera, p, pos + Main.screenPosition,
                    0f, Vector2.Zero, 0f, scale);
            }
            catch (Exception x) { ClientLog.LogOnce(x); }
            finally
            {
                // The held item goes back only if it was swapped out.
                if (held != null) p.inventory[slot] = held;
                p.sitting.isSitting = wasSitting;
                p.sitting.sittingIndex = index;
                p.sitting.offsetForSeat = offset;
                p.direction = dir;
                p.bodyFrame = body;
                p.legFrame = leg;
                p.headFrame = head;
                p.itemAnimation = itemAnim;
                p.fullRotation = rot;
                p.bellatroAlwaysLit = wasLit;
                // Ends the renderer's batch and always hands the batch back through resume, even
                // after a logged failure.
                sb.End();
                resume(sb);
            }
        }
    }
}
