using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.Map;

namespace IxbeLia.Building
{
    /// <summary>
    /// The block color map.
    /// 
    /// Each block's own texture is drawn at a fixed frame through <see cref="TreePaintingSettings.ApplyShader"/>,
    /// once per paint, and the drawn cell is averaged into a color. How much the cell's pixels stray from that
    /// average is kept as the block's noise.
    /// </summary>
    internal static class BlockColors
    {
        /// <summary>How many paints are measured for each block, no paint included.</summary>
        public const int Paints = 31;

        /// <summary>How many blocks are drawn into the atlas at once.</summary>
        private const int RowsPerBatch = 64;

        /// <summary>
        /// One color per measured paint of each block, measured on the game's thread the first time it is asked for.
        /// </summary>
        public static List<BlockColor> All
        {
            get
            {
                // Fast path without the lock; the second check inside the lock covers a thread
                // that finished measuring while this one waited for it.
                if (_all != null)
                    return _all;

                lock (_lock)
                {
                    if (_all != null)
                        return _all;

                    List<BlockColor> measured = null;
                    Exception error = null;
                    // Drawing and reading render targets is done on the game's thread, so the
                    // measuring is handed there and this thread waits for it.
                    Task task = Main.RunOnMainThread(delegate ()
                    {
                        try
                        {
                            measured = Measure();
                        }
                        catch (Exception ex)
                        {
                            // The error is kept and rethrown below on the calling thread, so it is
                            // not lost inside the task.
                            error = ex;
                        }
                    });
                    // Waits at most 60,000 ms. On a timeout or an error _all stays null, so a
                    // later call measures again.
                    if (!task.Wait(60_000))
                        throw new TimeoutException("the game didn't measure the block colors in time");
                    if (error != null)
                        throw new InvalidOperationException("could not measure the block colors: " + error.Message, error);
                    _all = measured;
                }
                return _all;
            }
        }

        /// <summary>Whether the game's colors have been measured yet.</summary>
        public static bool IsMeasured => _all != null;

        /// <summary>One entry per block being measured.</summary>
        private struct Source
        {
            public bool Wall;
            public ushort Type;
            public Texture2D Texture;
            public Rectangle Frame;
            public TreePaintingSettings Settings;
        }

        /// <summary>
        /// Whether the block has at most one map option, so its map color does not depend on which variant is shown.
        /// </summary>
        private static bool OneColor(bool wall, int type)
        {
            int[] counts = wall ? MapHelper.wallOptionCounts : MapHelper.tileOptionCounts;
            // Without an option count table every block counts as having one color.
            return counts == null || counts[type] <= 1;
        }

        /// <summary>
        /// Colors as the map helper reports them, one per paint, for the same tiles and walls as
        /// the measured list. This is built without the lock.
        /// </summary>
        public static List<BlockColor> Map
        {
            get
            {
                if (_map != null)
                    return _map;
                var found = new List<BlockColor>();
                for (int type = 0; type < TileID.Count; type++)
                {
                    if (!CharacterArt.Usable(type) || !OneColor(false, type))
                        continue;
                    for (byte paint = 0; paint < Paints; paint++)
                    {
                        // Each tile is asked for at light 255 with the paint as its color.
                        var c = MapHelper.GetMapTileXnaColor(MapTile.Create(MapHelper.tileLookup[type], 255, paint), 0, 0);
                        found.Add(new BlockColor { Type = (ushort)type, Paint = paint, Rgb = new Vector3(c.R, c.G, c.B) });
                    }
                }
                // Walls start at type 1, and a wall with no map lookup entry is left out.
                for (int type = 1; type < WallID.Count; type++)
                {
                    if (MapHelper.wallLookup[type] == 0 || !CharacterArt.WallUsable(type) || !OneColor(true, type))
                        continue;
                    for (byte paint = 0; paint < Paints; paint++)
                    {
                        var c = ColorMatching.MapTileWallColor((ushort)type, paint);
                        found.Add(new BlockColor { Wall = true, Type = (ushort)type, Paint = paint, Rgb = new Vector3(c.R, c.G, c.B) });
                    }
                }
                _map = found;
                return found;
            }
        }

        private static List<BlockColor> _map;
        private static List<BlockColor> _all;
        private static readonly object _lock = new object();

        /// <summary>
        /// The tiles and walls to measure, each with its texture, the frame to draw from it and its paint settings.
        /// </summary>
        private static List<Source> Sources()
        {
            var sources = new List<Source>();
            // The frame at (18, 18) needs a tile texture of at least 18 + 16 = 34 pixels each way,
            // which is checked below.
            const int Size = 16;
            for (int type = 0; type < TileID.Count; type++)
            {
                if (!CharacterArt.Usable(type) || !OneColor(false, type))
                    continue;
                var texture = Load(TextureAssets.Tile[type]);
                if (texture == null || texture.Width < 34 || texture.Height < 34)
                    continue;
                var settings = TreePaintSystemData.GetTileSettings(type);
                sources.Add(new Source
                {
                    Type = (ushort)type,
                    Texture = texture,
                    Frame = new Rectangle(18, 18, Size, Size),
                    Settings = settings,
                });
            }
            for (int type = 1; type < WallID.Count; type++)
            {
                if (MapHelper.wallLookup[type] == 0 || !CharacterArt.WallUsable(type) || !OneColor(true, type))
                    continue;
                var texture = Load(TextureAssets.Wall[type]);
                // The wall frame at (44, 44) needs 44 + 16 = 60 pixels each way.
                if (texture == null || texture.Width < 60 || texture.Height < 60)
                    continue;
                var settings = TreePaintSystemData.GetWallSettings(type);
                sources.Add(new Source
                {
                    Wall = true,
                    Type = (ushort)type,
                    Texture = texture,
                    Frame = new Rectangle(44, 44, Size, Size),
                    Settings = settings,
                });
            }
            return sources;
        }

        /// <summary>A game texture, loaded now if it has not been loaded yet.</summary>
        private static Texture2D Load(Asset<Texture2D> asset)
        {
            try
            {
                return asset.IsLoaded ? asset.Value : Main.Assets.Request<Texture2D>(asset.Name, AssetRequestMode.ImmediateLoad).Value;
            }
            catch
            {
                // a texture that cannot be loaded is left out
                return null;
            }
        }

        private static List<BlockColor> Measure()
        {
            var sources = Sources();
            var found = new List<BlockColor>();
            var device = Main.instance.GraphicsDevice;
            var shader = Main.tileShader;
            // put back the render targets that were set
            var previous = device.GetRenderTargets();
            // one 16x16 cell per paint across, one row per block down
            var atlas = new RenderTarget2D(device, Paints * 16, RowsPerBatch * 16, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            var colors = new Color[atlas.Width * atlas.Height];
            try
            {
                // Blocks are drawn in batches of 64 rows, and the atlas is cleared and read back
                // for each batch.
                for (int row = 0; row < sources.Count; row += RowsPerBatch)
                {
                    int count = Math.Min(RowsPerBatch, sources.Count - row);
                    device.SetRenderTarget(atlas);
                    device.Clear(Color.Transparent);
                    for (int i = 0; i < count; i++)
                    {
                        var source = sources[row + i];
                        for (int paint = 0; paint < Paints; paint++)
                        {
                            // The sprite batch is begun and ended again for each paint, so that
                            // every paint's shader settings apply to its own draw only.
                            Main.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                            source.Settings.ApplyShader(paint, shader);
                            Main.spriteBatch.Draw(source.Texture, new Rectangle(paint * 16, i * 16, 16, 16), source.Frame, Color.White);
                            Main.spriteBatch.End();
                        }
                    }
                    // The atlas is unbound before GetData reads it.
                    device.SetRenderTarget(null);
                    atlas.GetData(colors);
                    for (int i = 0; i < count; i++)
                    {
                        var source = sources[row + i];
                        for (int paint = 0; paint < Paints; paint++)
                        {
                            var measured = Read(colors, atlas.Width, paint * 16, i * 16);
                            if (measured == null)
                            {
                                // too little was drawn; without paint the whole block is skipped
                                if (paint == 0)
                                    break;
                                continue;
                            }
                            measured.Wall = source.Wall;
                            measured.Type = source.Type;
                            measured.Paint = (byte)paint;
                            found.Add(measured);
                        }
                    }
                }
            }
            finally
            {
                // Without a saved target set, the back buffer is bound again.
                if (previous != null && previous.Length > 0)
                    device.SetRenderTargets(previous);
                else
                    device.SetRenderTarget(null);
                atlas.Dispose();
            }
            return found;
        }

        /// <summary>
        /// The average color of a 16x16 cell of the atlas, with how far its pixels stray from it in OkLab on
        /// average. Null where less than 97% of the cell is covered.
        /// </summary>
        private static BlockColor Read(Color[] data, int stride, int x0, int y0)
        {
            const int Size = 16;
            float r = 0, g = 0, b = 0, a = 0;
            var pixels = new Vector3[Size * Size];
            int count = 0;
            for (int dy = 0; dy < Size; dy++)
            {
                for (int dx = 0; dx < Size; dx++)
                {
                    // Every one of the 256 pixels is summed and kept, transparent ones included.
                    var c = data[(y0 + dy) * stride + x0 + dx];
                    r += c.R;
                    g += c.G;
                    b += c.B;
                    a += c.A;
                    // the color with its alpha divided out
                    float alpha = Math.Max(1, (int)c.A) / 255f;
                    pixels[count++] = new Vector3(Math.Min(255, c.R / alpha), Math.Min(255, c.G / alpha), Math.Min(255, c.B / alpha));
                }
            }
            // 97% of full coverage is 0.97 * 256 pixels * 255 = 63321.6 summed alpha.
            if (a < 63321.6f)
                return null;
            // Dividing by the summed alpha gives the alpha-weighted average. Fully covered, a =
            // 65280 and the factor is 1/256, which is the plain mean.
            var rgb = new Vector3(r, g, b) * (255f / a);
            var lab = ColorSpace.OkLab(rgb);
            float noise = 0f;
            for (int i = 0; i < count; i++)
                noise += Vector3.Distance(ColorSpace.OkLab(pixels[i]), lab);
            // The noise is the mean OkLab distance of the 256 pixels from the cell's average.
            return new BlockColor { Rgb = rgb, Noise = noise / count };
        }

    }
}
