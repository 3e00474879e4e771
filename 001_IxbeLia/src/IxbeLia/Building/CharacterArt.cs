/*
 * Turns a player's look into placeable tile art. Capture draws a prepared clone of the player onto
 * a 96x96 render target, makes every pixel fully opaque or fully transparent, halves the
 * resolution with Downsample and trims empty borders with Crop. LoadIntoPaste maps each remaining
 * pixel to the nearest painted block or wall from palettes that EnsurePalettes builds once. It
 * then repeats each pixel scale×scale times into Selection.CopiedTiles and turns on paste mode.
 * The first tile it adds is kept, so ClipboardIsArt can tell whether the clipboard still starts
 * with that art.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;
using Terraria.Map;
using IxbeLia.Core;

namespace IxbeLia.Building
{
    public static class CharacterArt
    {
        private const int CanvasWidth = 96;
        private const int CanvasHeight = 96;
        /// <summary>
        /// Used by Closest under walk-through: block colors are multiplied by this before
        /// comparing, so (200,100,50) is compared as (80,40,20).
        /// </summary>
        private const float ActuatedBrightness = 0.4f;

        /// <summary>
        /// Both stay null until the first LoadIntoPaste; each entry is one tile or wall type in one
        /// paint from 0 to 30.
        /// </summary>
        static List<PaletteEntry> _blocks, _walls;
        // first tile of the pasted art; marks the clipboard as art
        static TileCopy _artMarker;
        /// <summary>
        /// False before any art has been loaded, and whenever the clipboard is empty or its first
        /// entry no longer equals the stored marker.
        /// </summary>
        public static bool ClipboardIsArt => _artMarker != null && Selection.CopiedTiles.Count > 0 && Selection.CopiedTiles[0] == _artMarker;

        public static Color[] Capture(Player player, out int width, out int height)
        {
            var gd = Main.instance.GraphicsDevice;
            var p = player.SerializedClone();
            p.bellatroAlwaysLit = true;
            p.socialIgnoreLight = true;
            // Faces right, normal gravity, alive and not moving, so the clone is drawn in its
            // plain standing pose.
            p.direction = 1;
            p.gravDir = 1f;
            p.dead = false;
            p.ghost = false;
            p.velocity = Vector2.Zero;
            p.ResetEffects();
            p.ResetVisibleAccessories();
            p.UpdateMiscCounter();
            p.UpdateDyes();
            p.PlayerFrame();
            // Frame rows are forced to 0 after PlayerFrame so every part is drawn from its first
            // animation frame.
            p.bodyFrame.Y = p.legFrame.Y = p.headFrame.Y = 0;
            p.bellatroAlwaysLit = true;
            int slot = p.selectedItem;
            Item held = p.inventory[slot];
            // The held item slot is emptied only for drawing and is restored once the pixels have
            // been read back.
            p.inventory[slot] = new Item(); // draw without the held item
            var px = new Color[CanvasWidth * CanvasHeight];
            // The previous render targets are saved so the finally block can rebind them even if
            // DrawPlayer throws.
            var prev = gd.GetRenderTargets();
            using (var rt = new RenderTarget2D(gd, CanvasWidth, CanvasHeight, false, SurfaceFormat.Color, DepthFormat.None))
            {
                gd.SetRenderTarget(rt);
                gd.Clear(Color.Transparent);
                Main.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Matrix.Identity);
                try
                {
                    // Centers the hitbox on the canvas with integer division: a 20x42 hitbox gives
                    // an offset of (38, 27).
                    Vector2 center = new Vector2((CanvasWidth - p.width) / 2, (CanvasHeight - p.height) / 2);
                    Main.PlayerRenderer.DrawPlayer(Main.Camera, p, center + Main.screenPosition, 0f, Vector2.Zero, 0f, 1f);
                }
                finally
                {
                    Main.spriteBatch.End();
                    gd.SetRenderTargets(prev);
                }
                // Pixels are read only after the target has been unbound in the finally block.
                rt.GetData(px);
            }
            p.inventory[slot] = held;
            for (int i = 0; i < px.Length; i++)
            {
                var c = px[i];
                // Pixels below alpha 110 are dropped. Partly opaque ones have RGB divided by their
                // alpha fraction, capped at 255, and become opaque: A=128, R=64 gives f≈0.502 and
                // R=127. The mask is therefore strictly on/off before downsampling.
                if (c.A < 110)
                    px[i] = Color.Transparent;
                else if (c.A < 255)
                {
                    float f = c.A / 255f;
                    px[i] = new Color((int)Math.Min(255, c.R / f), (int)Math.Min(255, c.G / f), (int)Math.Min(255, c.B / f), 255);
                }
            }
            // Crop returns null with width and height 0 if nothing opaque survives.
            return Crop(Downsample(px, CanvasWidth, CanvasHeight, out int w0, out int h0), w0, h0, out width, out height);
        }

        // Pick the 2x2 phase (of four grid offsets) where the pose has the FEWEST transitions inside a cell
        // — i.e. the cells align with its flat regions instead of straddling them.
        internal static Color[] Downsample(Color[] data, int w, int h, out int outW, out int outH)
        {
            // For each of the four offsets, cost counts the pixels in every 2x2 cell that differ
            // from the cell's top-left pixel. Pixels outside the image read as transparent. The
            // lowest cost wins, and ties keep the earlier offset.
            int bx = 0, by = 0, best = int.MaxValue;
            for (int pbx = 0; pbx < 2; pbx++)
                for (int pby = 0; pby < 2; pby++)
                {
                    int cost = 0;
                    for (int y = -pby; y < h; y += 2)
                        for (int x = -pbx; x < w; x += 2)
                        {
                            var c = At(data, w, h, x, y);
                            if (At(data, w, h, x + 1, y) != c) cost++;
                            if (At(data, w, h, x, y + 1) != c) cost++;
                            if (At(data, w, h, x + 1, y + 1) != c) cost++;
                        }
                    if (cost < best) { best = cost; bx = pbx; by = pby; }
                }
            // A shifted grid adds a partial cell at the edge: w=96 gives 48 columns with bx=0 and
            // 49 with bx=1.
            outW = (w + bx + 1) / 2;
            outH = (h + by + 1) / 2;
            var res = new Color[outW * outH];
            var cells = new Color[4];
            for (int cy = 0; cy < outH; cy++)
                for (int cx = 0; cx < outW; cx++)
                {
                    int x0 = cx * 2 - bx, y0 = cy * 2 - by;
                    cells[0] = At(data, w, h, x0, y0);
                    cells[1] = At(data, w, h, x0 + 1, y0);
                    cells[2] = At(data, w, h, x0, y0 + 1);
                    cells[3] = At(data, w, h, x0 + 1, y0 + 1);
                    int opaque = 0;
                    foreach (var c in cells) if (c.A > 0) opaque++;
                    // Cells with fewer than two opaque pixels keep the array default, which is
                    // transparent.
                    if (opaque < 2) continue;
                    // most common opaque color (ties → first by scan order); transparent only when 3+ cells are empty
                    var common = Color.Transparent;
                    int bestCount = 0;
                    // For example, A,A,B,empty gives A; A,B,B,empty gives B; A,B,C,D gives A.
                    for (int k = 0; k < 4; k++)
                    {
                        if (cells[k].A == 0) continue;
                        int n = 0;
                        for (int m = 0; m < 4; m++) if (cells[m] == cells[k]) n++;
                        if (n > bestCount) { bestCount = n; common = cells[k]; }
                    }
                    res[cy * outW + cx] = common;
                }
            return res;
        }

        /// <summary>
        /// Bounds-checked read that pads the image with transparent pixels. Downsample's shifted
        /// cells and IsOutline's edge tests rely on it.
        /// </summary>
        static Color At(Color[] data, int w, int h, int x, int y) =>
            x < 0 || y < 0 || x >= w || y >= h ? Color.Transparent : data[y * w + x];

        internal static Color[] Crop(Color[] data, int w, int h, out int width, out int height)
        {
            // The bounding box of all pixels with alpha above 0; if no pixel qualifies, maxX stays
            // -1.
            int minX = w, minY = h, maxX = -1, maxY = -1;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (data[y * w + x].A > 0)
                    {
                        minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                        minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                    }
            if (maxX < 0) { width = height = 0; return null; }
            // Opaque pixels found from x=3 to 10 give a width of 8.
            width = maxX - minX + 1;
            height = maxY - minY + 1;
            var res = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    res[y * width + x] = data[(minY + y) * w + minX + x];
            return res;
        }

        /// <summary>
        /// pixels must hold width*height entries in row order; scale values outside 1..4 are
        /// clamped.
        /// </summary>
        public static void LoadIntoPaste(Color[] pixels, int width, int height, int scale, bool walkThrough, bool glow)
        {
            scale = Utils.Clamp(scale, 1, 4);
            EnsurePalettes();
            var mapped = new PaletteEntry?[width * height];
            // PackedValue keeps alpha in the top byte, so the low 24 bits are the RGB. The outline
            // flag in bit 32 keeps outline and inner matches for the same color apart.
            var cache = new Dictionary<ulong, PaletteEntry>(); // key: RGB | isOutline<<32
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    if (c.A == 0) continue;
                    // A pixel is an outline pixel when any of its four neighbours is transparent
                    // or lies past the image edge.
                    bool outline = IsOutline(pixels, width, height, x, y);
                    ulong k = (c.PackedValue & 0xFFFFFFu) | (outline ? 1UL << 32 : 0);
                    if (!cache.TryGetValue(k, out var pe))
                        cache[k] = pe = Closest(c, outline, walkThrough);
                    mapped[y * width + x] = pe;
                }
            // Brushes, selection, copy and photo modes are switched off and the clipboard is
            // cleared before refilling it.
            BrushState.DisableBrushes();
            Selection.SelectionMode = false;
            Selection.CopyMode = false;
            PixelArt.DrawPhotoMode = false;
            Selection.CopiedTiles.Clear();
            int outW = width * scale, outH = height * scale;
            // Tiles are added column by column, x outer and y inner, so tile (cx, cy) lands at
            // index cx*outH + cy.
            for (int cx = 0; cx < outW; cx++)
                for (int cy = 0; cy < outH; cy++)
                {
                    var tc = new TileCopy();
                    // Each source pixel covers a scale×scale block: with scale 2, output (5,3)
                    // reads source (2,1). Transparent pixels produce an empty TileCopy.
                    PaletteEntry? e = mapped[(cy / scale) * width + cx / scale];
                    if (e is PaletteEntry entry)
                    {
                        if (entry.IsWall)
                        {
                            tc.wall = entry.Type;
                            tc.wallColor(entry.Paint);
                            if (glow) tc.fullbrightWall(true);
                        }
                        else
                        {
                            tc.active(true);
                            tc.type = entry.Type;
                            tc.color(entry.Paint);
                            // Walk-through blocks are placed inactive, which is why Closest
                            // compares them at ActuatedBrightness.
                            if (walkThrough) tc.inActive(true);
                            if (glow) tc.fullbrightBlock(true);
                        }
                    }
                    Selection.CopiedTiles.Add(tc);
                }
            // Kept so ClipboardIsArt can recognise this clipboard later.
            _artMarker = Selection.CopiedTiles[0];
            Selection.SchematicSizeX = outW;
            Selection.SchematicSizeY = outH;
            Selection.PasteMode = true;
            // The counter is set to the paste delay as the paste starts.
            Selection.PasteDelayCounter = Selection.PasteDelay;
        }

        static bool IsOutline(Color[] pixels, int w, int h, int x, int y) =>
            At(pixels, w, h, x - 1, y).A == 0 || At(pixels, w, h, x + 1, y).A == 0
            || At(pixels, w, h, x, y - 1).A == 0 || At(pixels, w, h, x, y + 1).A == 0; // 4-neighborhood

        // Outlines match only blocks; inner pixels may also match walls.
        // Under walk-through, block colors are dimmed to ActuatedBrightness before comparing.
        // Ties favor blocks, which are checked first.
        static PaletteEntry Closest(Color c, bool outline, bool walkThrough)
        {
            var t = new Vector3(c.R, c.G, c.B);
            float best = float.MaxValue;
            // Starts from the first block, which EnsurePalettes guarantees to exist. Only strictly
            // smaller distances replace the current best.
            var bestItem = _blocks[0];
            float bMul = walkThrough ? ActuatedBrightness : 1f;
            foreach (var item in _blocks)
            {
                float d = Distance(t, item.Color * bMul);
                if (d < best) { best = d; bestItem = item; }
            }
            if (!outline)
                foreach (var item in _walls)
                {
                    float d = Distance(t, item.Color);
                    if (d < best) { best = d; bestItem = item; }
                }
            return bestItem;
        }

        // Red-mean weighted RGB distance.
        static float Distance(Vector3 a, Vector3 b)
        {
            // Red is weighted by 2 + mean/256, green by 4 and blue by 2 + (255 - mean)/256. For a
            // full difference of 255 on one channel at mean 127.5, red or blue costs about 162,435
            // and green costs 260,100.
            float redMean = (a.X + b.X) * 0.5f;
            float dr = a.X - b.X;
            float dg = a.Y - b.Y;
            float db = a.Z - b.Z;
            return (2f + redMean / 256f) * dr * dr + 4f * dg * dg + (2f + (255f - redMean) / 256f) * db * db;
        }

        static void EnsurePalettes()
        {
            // Built once; later calls reuse both lists.
            if (_blocks != null) return;
            var blocks = new List<PaletteEntry>();
            var walls = new List<PaletteEntry>();
            for (int type = 0; type < TileID.Count; type++)
            {
                if (!Usable(type)) continue;
                // 31 entries per usable tile type, one for each paint value from 0 to 30.
                for (byte paint = 0; paint <= 30; paint++)
                {
                    // Each entry's color is the map color for that tile type in that paint.
                    Color c = MapHelper.GetMapTileXnaColor(MapTile.Create(MapHelper.tileLookup[type], 255, paint), 0, 0);
                    blocks.Add(new PaletteEntry { Type = (ushort)type, Paint = paint, Color = new Vector3(c.R, c.G, c.B) });
                }
            }
            for (int wall = 1; wall < WallID.Count; wall++)
            {
                // Walls with no map lookup entry are skipped, as are those WallUsable rejects.
                if (MapHelper.wallLookup[wall] == 0 || !WallUsable(wall)) continue;
                for (byte paint = 0; paint <= 30; paint++)
                {
                    Color c = ColorMatching.MapTileWallColor((ushort)wall, paint);
                    walls.Add(new PaletteEntry { IsWall = true, Type = (ushort)wall, Paint = paint, Color = new Vector3(c.R, c.G, c.B) });
                }
            }
            // A gray type-1 fallback keeps _blocks non-empty, since Closest reads _blocks[0].
            if (blocks.Count == 0)
                blocks.Add(new PaletteEntry { Type = 1, Color = new Vector3(128f, 128f, 128f) });
            // The fields are set only after both lists are complete, so the null check in
            // EnsurePalettes stays valid.
            _blocks = blocks;
            _walls = walls;
        }

        internal static bool Usable(int type)
        {
            // Only solid, full, non-framed blocks can pass. Later checks also drop falling, grass,
            // moss, cracked, platform, leaf, cuttable, herb, stair-blocking and non-solid pixel
            // tiles.
            if (!Main.tileSolid[type] || Main.tileSolidTop[type] || Main.tileFrameImportant[type] || Main.tileNoAttach[type])
                return false;
            if (TileID.Sets.Falling[type] || Main.tileSand[type] || TileID.Sets.Conversion.Grass[type] || TileID.Sets.GrassSpecial[type]
                || TileID.Sets.Conversion.Moss[type] || Main.tileMoss[type] || TileID.Sets.CrackedBricks[type]
                || TileID.Sets.Platforms[type] || TileID.Sets.Leaves[type])
                return false;
            if (Main.tileCut[type] || Main.tileAlch[type] || TileID.Sets.BlocksStairs[type] || ColorMatching.IsNonSolidPixelTile(type))
                return false;
            // Any type that passed the set checks is accepted unless it is in this list.
            switch (type)
            {
                case 48:
                case 54:
                case 137:
                case 141:
                case 162:
                case 225:
                case 230:
                case 232:
                case 484:
                case 541:
                case 590:
                    return false;
                default:
                    return true;
            }
        }

        internal static bool WallUsable(int wall)
        {
            // Transparent walls are rejected, as are the IDs listed below.
            if (WallID.Sets.Transparent[wall])
                return false;
            switch (wall)
            {
                case 21:
                case 106:
                case 107:
                case 168:
                case 244:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Color holds RGB as 0–255 floats, so it can be scaled by ActuatedBrightness and passed
        /// straight to Distance.
        /// </summary>
        struct PaletteEntry
        {
            public bool IsWall;
            public ushort Type;
            public byte Paint;
            public Vector3 Color;
        }
    }
}
