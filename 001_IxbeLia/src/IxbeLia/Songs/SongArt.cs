/*
 * Draws song visuals through a caller's SpriteBatch, so each method must run between Begin and
 * End. Fill stretches the one-pixel texture into rectangles and builds most of the shapes here,
 * while Item and Note draw game sprites. Roll maps song ticks to x and keys to y through Row.
 * Meters and Disc animate from the glow levels that SongPlayer exposes in KeyGlow and
 * InstrumentGlow. Play, pause and stop glyphs are built from rectangles as well.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Songs
{
    /// <summary>Pixel art made in code: notes floating on instrument rows, instruments, the roll under a song and the little equalizer.</summary>
    public static class SongArt
    {
        public static readonly Color Ink = new Color(14, 17, 34);
        public static readonly Color Grid = new Color(40, 48, 86);
        public static readonly Color IconGreen = new Color(126, 214, 96);

        public static Texture2D Pixel => TextureAssets.MagicPixel.Value;

        /// <summary>
        /// Rectangles with zero or negative width or height are skipped. Otherwise the 1x1 source
        /// region of the magic pixel is stretched over r and tinted with c.
        /// </summary>
        public static void Fill(SpriteBatch sb, Rectangle r, Color c)
        {
            if (r.Width > 0 && r.Height > 0) sb.Draw(Pixel, r, new Rectangle(0, 0, 1, 1), c);
        }

        /// <summary>
        /// Fits the item sprite, or its current animation frame, inside area while keeping its
        /// aspect ratio, caps the scale at maxScale and centers it. Example: a 32x32 sprite in a
        /// 20x40 area gives scale min(0.625, 1.25, 2) = 0.625, a 20x20 image, and a y offset of 10.
        /// Any exception is swallowed, so a failing type simply draws nothing.
        /// </summary>
        public static void Item(SpriteBatch sb, int type, Rectangle area, Color color, float maxScale = 2f)
        {
            try
            {
                // The item texture is loaded on demand before its asset value is read.
                Main.instance.LoadItem(type);
                var tex = TextureAssets.Item[type].Value;
                // Animated items show only their current frame, not the whole sheet.
                Rectangle source = Main.itemAnimations[type] != null ? Main.itemAnimations[type].GetFrame(tex) : tex.Bounds;
                float scale = Math.Min(Math.Min((float)area.Width / source.Width, (float)area.Height / source.Height), maxScale);
                Vector2 size = new Vector2(source.Width, source.Height) * scale;
                sb.Draw(tex, new Vector2(area.X + (area.Width - size.X) / 2f, area.Y + (area.Height - size.Y) / 2f),
                    source, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
            catch { }
        }

        /// <summary>The most played instrument of a song (what it is mostly played with).</summary>
        public static SongInstrument Lead(Song song) => song?.Tracks.GroupBy(t => t.Instrument).OrderByDescending(g => g.Sum(t => t.Notes.Count)).FirstOrDefault()?.Key ?? SongInstrument.Harp;

        /// <summary>
        /// Lays out at most max instrument icons left to right, each a size-by-size square with a 2
        /// px gap between them. Example: with size 16, the third icon starts at x + 36. The scale
        /// is capped at 1, so sprites are shrunk but never enlarged.
        /// </summary>
        public static void Instruments(SpriteBatch sb, Song song, int x, int y, int size, int max = 5)
        {
            int i = 0;
            foreach (var it in song.InstrumentsUsed.Take(max))
            {
                Item(sb, IxbeLia.Songs.Instruments.Item(it), new Rectangle(x + i * (size + 2), y, size, size), Color.White, 1f);
                i++;
            }
        }

        /// <summary>A little music note made of sprites, centered on a point.</summary>
        public static void Note(SpriteBatch sb, Vector2 center, Color color, float scale, int kind = 0)
        {
            // kind is added to the QuarterNote id, so 0 draws that sprite and other values select
            // the projectile ids after it.
            Main.instance.LoadProjectile(ProjectileID.QuarterNote + kind);
            var tex = TextureAssets.Projectile[ProjectileID.QuarterNote + kind].Value;
            // The origin is the texture's middle, so center is where the sprite's center lands.
            sb.Draw(tex, center, null, color, 0f, tex.Size() / 2f, scale, SpriteEffects.None, 0f);
        }

        /// <summary>Where a key's note head sits in an instrument's range (0..1 from the top).</summary>
        public static float Row(SongInstrument instrument, int key)
        {
            // key - low + 0.5 puts the head in the middle of its key slot, and 1 minus that
            // fraction puts higher keys nearer the top. Example: with low 48 and 24 keys, key 48
            // gives about 0.979 and key 71 about 0.021. Keys outside the range give values outside
            // 0..1.
            int low = IxbeLia.Songs.Instruments.LowKey(instrument), n = IxbeLia.Songs.Instruments.KeyCount(instrument);
            return 1f - (key - low + 0.5f) / n;
        }

        /// <summary>Song time inside ticks [from, to).</summary>
        public static void Roll(SpriteBatch sb, Song song, Rectangle area, double fromTick, double toTick, double playhead, float alpha = 1f)
        {
            // The background is drawn even when there is no song or the range is empty.
            Fill(sb, area, Ink * (0.85f * alpha));
            if (song == null || toTick <= fromTick) return;
            double span = toTick - fromTick;
            int barTicks = song.TicksPerBar;
            // Bar lines are drawn only while the bars in view are fewer than width/6, which keeps
            // lines more than 6 px apart on average. Example: at 600 px wide, lines show while the
            // span is under 100 bars.
            if (span / barTicks < area.Width / 6d)
            {
                // This starts at the first bar boundary at or after fromTick.
                for (long b = (long)(Math.Ceiling(fromTick / barTicks) * barTicks); b < toTick; b += barTicks)
                {
                    int x = area.X + (int)((b - fromTick) / span * area.Width);
                    Fill(sb, new Rectangle(x, area.Y, 1, area.Height), Grid * (0.7f * alpha));
                }
            }
            foreach (var track in song.Tracks)
            {
                Color c = IxbeLia.Songs.Instruments.Color(track.Instrument) * ((track.Muted ? 0.3f : 0.95f) * alpha);
                // notes that would draw on the same pixel collapse into one
                int start = track.FirstAtOrAfter((int)Math.Floor(fromTick));
                int lastX = int.MinValue, lastY = int.MinValue;
                for (int i = start; i < track.Notes.Count && track.Notes[i].Tick < toTick; i++)
                {
                    var n = track.Notes[i];
                    int x = area.X + (int)((n.Tick - fromTick) / span * area.Width);
                    int y = area.Y + 2 + (int)(Row(track.Instrument, n.Key) * (area.Height - 6));
                    // Only back-to-back notes of the same track that land on the same pixel are
                    // merged.
                    if (x == lastX && y == lastY) continue;
                    lastX = x; lastY = y;
                    // The key's sound length in ms divided by TickMs gives ticks, which are scaled
                    // to pixels and then shrunk to 35%, with a minimum of 2 px. Example: 500 ms at
                    // TickMs 5 is 100 ticks; over a span of 2000 ticks at 400 px that is 20 px,
                    // drawn 7 px wide.
                    int w = Math.Max(2, (int)(IxbeLia.Songs.Instruments.SoundLengthMs(track.Instrument, n.Key) / song.TickMs / span * area.Width * 0.35));
                    // The note is clipped at the right edge, but never narrower than 2 px.
                    w = Math.Min(w, Math.Max(2, area.Right - x));
                    // Velocity 0 draws at 45% strength and velocity 100 at full strength.
                    Fill(sb, new Rectangle(x, y, w, 2), c * (0.45f + 0.55f * n.Velocity / 100f));
                }
            }
            // The playhead is a faint 3 px band with a bright 1 px line in its middle.
            if (playhead >= fromTick && playhead <= toTick)
            {
                int x = area.X + (int)((playhead - fromTick) / span * area.Width);
                Fill(sb, new Rectangle(x - 1, area.Y, 3, area.Height), Color.White * (0.18f * alpha));
                Fill(sb, new Rectangle(x, area.Y, 1, area.Height), Color.White * (0.9f * alpha));
            }
        }

        /// <summary>
        /// Draws 61 columns, one per KeyGlow entry. Each column's height and alpha follow its glow,
        /// with the height at least 1 px, and a 2 px strip under each column is shaded like a piano
        /// key.
        /// </summary>
        public static void Meters(SpriteBatch sb, Rectangle area, float alpha = 1f)
        {
            Fill(sb, area, Ink * (0.8f * alpha));
            int cols = 61;
            float cw = (float)area.Width / cols;
            for (int i = 0; i < cols; i++)
            {
                float g = SongPlayer.KeyGlow[i];
                int x0 = area.X + (int)(i * cw), x1 = area.X + (int)((i + 1) * cw);
                // The + 36 offset makes column 0 pitch class 0. Pitch classes 1, 3, 6, 8 and 10
                // are the sharps, which get the dark strip.
                bool black = new[] { 1, 3, 6, 8, 10 }.Contains((i + 36) % 12);
                int h = Math.Max(1, (int)(g * (area.Height - 4)));
                // The hue sweeps 0.8 of the color wheel from 0.55 and wraps past 1. Example:
                // column 30 gets 30/61 × 0.8 + 0.55 ≈ 0.943.
                Color c = Main.hslToRgb((i / (float)cols * 0.8f + 0.55f) % 1f, 0.8f, 0.62f);
                Fill(sb, new Rectangle(x0, area.Bottom - 2 - h, Math.Max(1, x1 - x0 - 1), h), c * (g * alpha));
                Fill(sb, new Rectangle(x0, area.Bottom - 2, Math.Max(1, x1 - x0 - 1), 2), (black ? new Color(30, 34, 60) : new Color(120, 130, 170)) * alpha);
            }
            // one glowing bar per instrument at the equalizer's right end
            int rx = area.Right - 35 - 4;
            // Five bars, 5 px wide and 7 px apart, start 39 px from the right edge. Each index is
            // cast to SongInstrument for its color.
            for (int i = 0; i < 5; i++)
            {
                float g = SongPlayer.InstrumentGlow[i];
                int h = Math.Max(2, (int)(g * (area.Height - 6)));
                Fill(sb, new Rectangle(rx + i * 7, area.Bottom - 3 - h, 5, h), IxbeLia.Songs.Instruments.Color((SongInstrument)i) * ((0.25f + 0.75f * g) * alpha));
            }
        }

        /// <summary>A right-pointing triangle for play, drawn with rectangles (no font symbol needed).</summary>
        public static void PlayGlyph(SpriteBatch sb, Rectangle r, Color color)
        {
            // Each row's width rises linearly to 90% of size at the middle row and falls back,
            // which forms the triangle; it is nudged 2 px right. Example: with size 11, row 5 is 9
            // px wide and row 0 is 0 px.
            int size = Math.Min(r.Width, r.Height);
            for (int row = 0; row < size; row++)
            {
                float t = row / (float)Math.Max(1, size - 1);
                int w = (int)(size * (1f - Math.Abs(t - 0.5f) * 2f) * 0.9f);
                Fill(sb, new Rectangle(r.X + (r.Width - size) / 2 + 2, r.Y + (r.Height - size) / 2 + row, w, 1), color);
            }
        }

        /// <summary>The pause symbol: two bars.</summary>
        public static void PauseGlyph(SpriteBatch sb, Rectangle r, Color color)
        {
            // The bars are a third of the size, at least 2 px, and inset size/6 from each side.
            // Example: size 18 gives 6 px bars at x + 3 and x + 9.
            int size = Math.Min(r.Width, r.Height), bar = Math.Max(2, size / 3);
            int x = r.X + (r.Width - size) / 2, y = r.Y + (r.Height - size) / 2;
            Fill(sb, new Rectangle(x + size / 6, y, bar, size), color);
            Fill(sb, new Rectangle(x + size - size / 6 - bar, y, bar, size), color);
        }

        /// <summary>The stop button: a dark-bordered square with cut corners.</summary>
        public static void StopGlyph(SpriteBatch sb, Rectangle r, Color color)
        {
            // The square is 62% of the smaller side, at least 6 px. Two crossed rectangles, each
            // one pixel larger on one axis, leave the corner pixels empty for a rounded border,
            // and two smaller crossed rectangles fill the inside the same way.
            int size = Math.Max(6, (int)(Math.Min(r.Width, r.Height) * 0.62f));
            var s = new Rectangle(r.X + (r.Width - size) / 2, r.Y + (r.Height - size) / 2, size, size);
            // The border's alpha follows the alpha of color.
            Color border = new Color(16, 34, 18) * (color.A / 255f);
            Fill(sb, new Rectangle(s.X, s.Y - 1, s.Width, s.Height + 2), border);
            Fill(sb, new Rectangle(s.X - 1, s.Y, s.Width + 2, s.Height), border);
            Fill(sb, new Rectangle(s.X + 1, s.Y, s.Width - 2, s.Height), color);
            Fill(sb, new Rectangle(s.X, s.Y + 1, s.Width, s.Height - 2), color);
            Fill(sb, new Rectangle(s.X + 1, s.Y + 1, s.Width - 2, 1), Color.White * (0.35f * color.A / 255f));
        }

        /// <summary>A spinning disc of dots around the lead instrument of a song.</summary>
        public static void Disc(SpriteBatch sb, Song song, Rectangle box, float spin, float alpha = 1f)
        {
            // Draws three rings whose radius shrinks by 22% per layer, with 28, 22 and 16 dots.
            // The middle ring turns the other way 1.3 times as fast. Brightness mixes a wave
            // around the ring with the loudest instrument glow.
            Fill(sb, box, Ink * (0.6f * alpha));
            var center = box.Center.ToVector2();
            float outer = Math.Min(box.Width, box.Height) / 2f - 3f;
            SongInstrument lead = Lead(song);
            Color c = IxbeLia.Songs.Instruments.Color(lead);
            float loud = SongPlayer.InstrumentGlow.Max();
            for (int layer = 0; layer < 3; layer++)
            {
                float r = outer * (1f - layer * 0.22f);
                int pts = 28 - layer * 6;
                for (int i = 0; i < pts; i++)
                {
                    float a = spin * (layer % 2 == 0 ? 1f : -1.3f) + i * 6.2831855f / pts;
                    var p = center + new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * r;
                    float sparkle = 0.25f + 0.55f * (0.5f + 0.5f * (float)Math.Sin(a * 2 + spin * 3)) + loud * 0.3f;
                    Fill(sb, new Rectangle((int)p.X - 1, (int)p.Y - 1, 2, 2), c * (sparkle * alpha));
                }
            }
            // icon is half of outer, so the outer-sized box starts half its width before the
            // center and the lead instrument sits centered in the disc.
            int icon = (int)(outer * 0.5f);
            Item(sb, IxbeLia.Songs.Instruments.Item(lead), new Rectangle((int)center.X - icon, (int)center.Y - icon, (int)outer, (int)outer), Color.White * alpha, 1.5f);
        }
    }
}
