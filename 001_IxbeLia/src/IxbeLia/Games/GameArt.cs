/*
 * Shared drawing and animation helpers for the game windows. One sprite sheet is loaded lazily
 * from an embedded PNG and cached. It is cut into 16-pixel cells that Piece and the tile
 * rectangles address, and Sprite and Tile draw those cells but skip the draw when the sheet could
 * not be loaded. Sharp and Smooth restart a SpriteBatch that is already begun, with point or
 * linear sampling under the UI scale matrix, so callers must be inside Begin/End when they switch.
 * The vector primitives draw with a one-pixel texture, two textures held by CountryFlags, or
 * MusicDrawing.Fill, and the motion helpers turn a 0..1 progress value or the Stopwatch-based Now
 * clock into eased values.
 */
using System;
using System.Diagnostics;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Hub;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.Games
{
    internal static class GameArt
    {
        /// <summary>One atlas cell, in pixels.</summary>
        public const int Cell = 16;

        /// <summary>
        /// Shared by Sharp and Smooth; assigning another state here changes the culling of every
        /// batch they restart afterwards.
        /// </summary>
        public static RasterizerState Raster = RasterizerState.CullCounterClockwise;

        /// <summary>
        /// Started when the class is first used, so Now counts seconds from that point, independent
        /// of the game's frame counter.
        /// </summary>
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static Texture2D _atlas;
        /// <summary>
        /// Set once a load throws, so a broken resource is tried and logged once instead of on
        /// every frame.
        /// </summary>
        private static bool _failed;

        /// <summary>A monotonic clock in seconds: drives every animation.</summary>
        public static double Now { get => _clock.Elapsed.TotalSeconds; }

        /// <summary>The sprite sheet, loaded once from the embedded resource.</summary>
        public static Texture2D Atlas
        {
            get
            {
                // A cached texture is reused until it is disposed; a disposed one falls through
                // and is loaded again.
                if (_atlas != null && !_atlas.IsDisposed) return _atlas;
                // After a failed load the getter stops retrying and returns whatever _atlas still
                // holds, which is null when the first load failed; Sprite and Tile check for null.
                if (_failed) return _atlas;
                try
                {
                    using Stream stream = typeof(GameArt).Assembly.GetManifestResourceStream("IxbeLia.Assets.Games.png");
                    // Pixels.Decode turns the PNG stream into pixel data that becomes a texture on
                    // the game's graphics device; the stream is disposed when the using block
                    // ends.
                    _atlas = Pixels.Decode(stream).ToTexture(Main.instance.GraphicsDevice, true);
                }
                catch (Exception exception)
                {
                    _failed = true;
                    ClientLog.LogException(exception);
                }
                return _atlas;
            }
        }

        // Kind 6 sits in the first column, kind 1 in the sixth; white pieces
        // on the top row, black ones on the row below.
        public static Rectangle Piece(int kind, bool white) => new Rectangle((6 - kind) * Cell, white ? 0 : Cell, Cell, Cell);

        /// <summary>
        /// Ending and beginning again is how the sampler changes mid-frame, so this needs a batch
        /// already begun and flushes everything queued before it; point clamp keeps the 16-pixel
        /// cells crisp when scaled.
        /// </summary>
        public static void Sharp(SpriteBatch sb)
        {
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, Raster, null, Main.UIScaleMatrix);
        }
        public static void Smooth(SpriteBatch sb)
        {
            sb.End();
            // Linear filtering smooths scaled art, except on the main menu where point sampling is
            // used as in Sharp.
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.gameMenu ? SamplerState.PointClamp : SamplerState.LinearClamp, DepthStencilState.None, Raster, null, Main.UIScaleMatrix);
        }

        /// <summary>
        /// One sprite from the atlas, centred on <paramref name="center"/> and
        /// scaled to <paramref name="size"/> pixels across.
        /// </summary>
        public static void Sprite(SpriteBatch sb, Rectangle source, Vector2 center, float size, Color color, float rotation = 0, SpriteEffects effects = SpriteEffects.None)
        {
            Texture2D atlas = Atlas;
            if (atlas == null) return;
            // The origin is the middle of the source cell, so center is the sprite's centre, and
            // the uniform scale is size over the cell width: a 16-pixel cell drawn at size 48 is
            // scaled by 3, and a non-square source keeps its proportions.
            sb.Draw(atlas, center, source, color, rotation, new Vector2(source.Width, source.Height) / 2f, size / source.Width, effects, 0f);
        }

        /// <summary>The same sprite in its own colours.</summary>
        public static void Sprite(SpriteBatch sb, Rectangle source, Vector2 center, float size) => Sprite(sb, source, center, size, Color.White);

        /// <summary>An atlas tile stretched across a rectangle.</summary>
        public static void Tile(SpriteBatch sb, Rectangle source, Rectangle area, Color color, SpriteEffects effects = SpriteEffects.None)
        {
            Texture2D atlas = Atlas;
            // Unlike Sprite, the tile is stretched to the area's own width and height, so its
            // proportions follow the rectangle.
            if (atlas != null) sb.Draw(atlas, area, source, color, 0f, Vector2.Zero, effects, 0f);
        }

        /// <summary>
        /// The board tiles, the two marks and the felt share the third row of the atlas, y = 32,
        /// below the two rows of pieces, one cell each from column 0 to column 4.
        /// </summary>
        public static readonly Rectangle LightTile = new Rectangle(0, 32, Cell, Cell);
        public static readonly Rectangle DarkTile = new Rectangle(Cell, 32, Cell, Cell);
        public static readonly Rectangle MarkX = new Rectangle(Cell * 2, 32, Cell, Cell);
        public static readonly Rectangle MarkO = new Rectangle(Cell * 3, 32, Cell, Cell);
        public static readonly Rectangle Felt = new Rectangle(Cell * 4, 32, Cell, Cell);

        #region Vector primitives

        /// <summary>A filled ellipse of the given width and height.</summary>
        public static void Disc(SpriteBatch sb, Vector2 center, float width, float height, Color color)
        {
            Texture2D blob = CountryFlags.Disc;
            // The texture is scaled separately on each axis, so width 40 and height 20 give an
            // ellipse twice as wide as it is tall, centred on center.
            sb.Draw(blob, center, null, color, 0f, new Vector2(blob.Width, blob.Height) / 2f, new Vector2(width / blob.Width, height / blob.Height), SpriteEffects.None, 0f);
        }

        /// <summary>The matching outline, for a shadow or a hover ring.</summary>
        public static void Ring(SpriteBatch sb, Vector2 center, float size, Color color)
        {
            Texture2D ring = CountryFlags.Ring;
            // Scaled uniformly by size over the texture width, so the ring keeps the texture's
            // proportions.
            sb.Draw(ring, center, null, color, 0f, new Vector2(ring.Width, ring.Height) / 2f, size / ring.Width, SpriteEffects.None, 0f);
        }

        public static void Line(SpriteBatch sb, Vector2 a, Vector2 b, float thickness, Color color)
        {
            Vector2 delta = b - a;
            float length = delta.Length();
            // Segments shorter than half a pixel are skipped, which also keeps a zero length out
            // of the angle and the scale.
            if (length < 0.5f) return;
            // A 1×1 pixel is stretched to length by thickness and rotated to the segment's angle;
            // the origin at half the pixel's height centres the thickness on the line from a to b.
            sb.Draw(TextureAssets.MagicPixel.Value, a, new Rectangle(0, 0, 1, 1), color, (float)Math.Atan2(delta.Y, delta.X), new Vector2(0, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        /// <summary>A vertical gradient, drawn as up to 24 stacked bands.</summary>
        public static void Gradient(SpriteBatch sb, Rectangle r, Color top, Color bottom)
        {
            // One band per two pixels of height, capped at 24 and at least 1: a 10-pixel rectangle
            // gets 5 bands, a 100-pixel one gets 24.
            int bands = Math.Max(1, Math.Min(24, r.Height / 2));
            for (int i = 0; i < bands; i++)
            {
                // Edges come from integer division over the full height, so band heights differ by
                // at most one pixel and the last band ends exactly at r.Bottom with no gap.
                int y = r.Y + r.Height * i / bands;
                int y2 = r.Y + r.Height * (i + 1) / bands;
                // Each band takes the colour at its middle, (i + 0.5) / bands, so the first band
                // is not pure top and the last is not pure bottom.
                Music.MusicDrawing.Fill(sb, new Rectangle(r.X, y, r.Width, y2 - y), Color.Lerp(top, bottom, (i + 0.5f) / bands));
            }
        }

        public static void Frame(SpriteBatch sb, Rectangle r, Color color, int thickness = 1)
        {
            Music.MusicDrawing.Fill(sb, new Rectangle(r.X, r.Y, r.Width, thickness), color);
            Music.MusicDrawing.Fill(sb, new Rectangle(r.X, r.Bottom - thickness, r.Width, thickness), color);
            // The side bars start below the top bar and stop above the bottom one, so the corners
            // are not drawn twice, which keeps translucent colours even.
            Music.MusicDrawing.Fill(sb, new Rectangle(r.X, r.Y + thickness, thickness, r.Height - thickness * 2), color);
            Music.MusicDrawing.Fill(sb, new Rectangle(r.Right - thickness, r.Y + thickness, thickness, r.Height - thickness * 2), color);
        }
        #endregion

        #region Motion
        /// <summary>Clamps a value to 0..1.</summary>
        public static float Clamp01(double t) => (float)Math.Max(0.0, Math.Min(1.0, t));

        /// <summary>Cubic ease-out.</summary>
        public static float EaseOut(float t)
        {
            // Mirroring t makes the curve steep at the start and flat at the end: t = 0.5 gives 1
            // - 0.125 = 0.875.
            t = 1f - t;
            return 1f - t * t * t;
        }

        /// <summary>Cubic ease-in-out.</summary>
        public static float EaseInOut(float t) => t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2 * t + 2, 3) / 2f;

        /// <summary>An ease-out that overshoots its end and settles back.</summary>
        public static float EaseBack(float t)
        {
            const float overshoot = 1.70158f;
            // With t = 0 this gives 1 - 2.70158 + 1.70158 = 0, and with t = 1 exactly 1; in
            // between, the squared term pushes the value above 1 before it settles.
            return 1 + (overshoot + 1) * (float)Math.Pow(t - 1, 3) + overshoot * (float)Math.Pow(t - 1, 2);
        }

        /// <summary>0..1 over the period, eased at both ends.</summary>
        public static float Pulse(double period) => (float)(0.5 - 0.5 * Math.Cos(Now * Math.PI * 2 / period));

        #endregion
    }
}
