/*
 * Turns a photo into a grid of painted blocks. Convert loads the image, shrinks it with Size and
 * Sample to one colour per block, matches each distinct colour to the closest tile and paint pair,
 * and returns the block list with two previews and usage counts. The palette of pairs is built
 * from two embedded binary assets on first use and then shared by later conversions under a lock.
 * Sampling and matching run in parallel and give up with null once the cancelled callback returns
 * true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Terraria.ID;

namespace IxbeLia.Building {
    internal static class GeneratorClone {
        /// <summary>
        /// Frame given on both axes to every block a conversion places, so all blocks of one
        /// palette entry share the same frame.
        /// </summary>
        private const short InnerTileFrame = 18;

        /// <summary>
        /// Guards the one-time palette build so that concurrent conversions do not build it twice.
        /// </summary>
        private static readonly object _lock = new object();
        private static Entry[] _palette;

        /// <summary>Tile × paint pairs with their rendered colours. Built once.</summary>
        private static Entry[] Palette {
            get {
                // If Build throws, _palette stays null and the next access tries again.
                lock (_lock) {
                    return _palette ?? (_palette = Build());
                }
            }
        }

        /// <summary>
        /// One palette entry: a tile type, a paint index and the colour that pair renders as.
        /// Nearest compares these channels with pixel bytes divided by 255.
        /// </summary>
        private struct Entry {
            public ushort Tile;
            public byte Paint;
            public float R;
            public float G;
            public float B;
        }

        /// <summary>
        /// Resources are looked up under the IxbeLia.Assets. prefix; a missing one raises
        /// FileNotFoundException carrying the short name.
        /// </summary>
        private static Stream Resource(string name) {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("IxbeLia.Assets." + name)
                ?? throw new FileNotFoundException(name);
        }

        /// <summary>
        /// Layout is an Int32 count followed by that many groups of four singles, read as X, Y, Z,
        /// W.
        /// </summary>
        private static Microsoft.Xna.Framework.Vector4[] ReadVectors(BinaryReader reader) {
            Microsoft.Xna.Framework.Vector4[] values = new Microsoft.Xna.Framework.Vector4[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
                values[i] = new Microsoft.Xna.Framework.Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            return values;
        }

        /// <summary>
        /// The colour asset holds three vector blocks in a row; the middle one is read only to move
        /// past it. Sorting the valid types puts the entries in ascending tile order. Each kept
        /// type gets up to 19 entries, one for each paint 0 to 12 and 25 to 30.
        /// </summary>
        private static Entry[] Build() {
            Microsoft.Xna.Framework.Vector4[] tiles, paints;
            using (BinaryReader reader = new BinaryReader(Resource("GeneratorTileColors.bin"))) {
                tiles = ReadVectors(reader);
                ReadVectors(reader);
                paints = ReadVectors(reader);
            }
            List<int> valid = new List<int>();
            using (BinaryReader reader = new BinaryReader(Resource("GeneratorValidTiles.bin"))) {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++) valid.Add(reader.ReadInt32());
            }
            valid.Sort();

            List<Entry> entries = new List<Entry>();
            foreach (int type in valid) {
                // Types outside the colour table are skipped rather than indexed.
                if (type < 0 || type >= tiles.Length) continue;
                for (int paint = 0; paint < 13; paint++) Add(entries, tiles, paints, type, paint);
                for (int paint = 25; paint < 31; paint++) Add(entries, tiles, paints, type, paint);
            }
            return entries.ToArray();
        }

        private static void Add(List<Entry> entries, Microsoft.Xna.Framework.Vector4[] tiles, Microsoft.Xna.Framework.Vector4[] paints, int type, int paint) {
            Microsoft.Xna.Framework.Vector4 tileAlpha = tiles[type];
            // A tile whose W component is zero gets no entries at all.
            if (tileAlpha.W == 0f) return;
            Microsoft.Xna.Framework.Vector3 paintColor = new Microsoft.Xna.Framework.Vector3(paints[paint].X, paints[paint].Y, paints[paint].Z);
            Microsoft.Xna.Framework.Vector3 tileColor = new Microsoft.Xna.Framework.Vector3(tileAlpha.X, tileAlpha.Y, tileAlpha.Z);
            Microsoft.Xna.Framework.Vector3 result = tileColor;
            Microsoft.Xna.Framework.Vector3 tint = tileColor;
            // These two steps leave tint.X as the largest channel. For (0.2, 0.6, 0.4), Z first
            // raises X to 0.4, then Y swaps in, giving X 0.6 and Y 0.4.
            if (tint.Z > tint.X) tint.X = tint.Z;
            if (tint.Y > tint.X) { float swap = tint.X; tint.X = tint.Y; tint.Y = swap; }
            switch (paint) {
                case PaintID.NoPaint:
                case PaintID.IlluminantPaint:
                    break;
                case PaintID.ShadowPaint:
                    // Shadow paint scales the paint colour by tint.Y and then by 0.3.
                    result = paintColor * tint.Y * 0.3f;
                    break;
                case PaintID.NegativePaint:
                    // Negative paint inverts each tile channel, so 0.2 becomes 0.8.
                    result = Microsoft.Xna.Framework.Vector3.One - result;
                    break;
                default:
                    // Other paints scale the paint colour by the brightest tile channel: paint (1,
                    // 0, 0) with tint.X 0.6 gives (0.6, 0, 0).
                    result = paintColor * tint.X;
                    break;
            }
            entries.Add(new Entry { Tile = (ushort)type, Paint = (byte)paint, R = result.X, G = result.Y, B = result.Z });
        }

        /// <summary>
        /// Linear scan by Euclidean RGB distance after scaling bytes to 0..1. The strict comparison
        /// keeps the earliest entry on a tie, and -1 is returned only for an empty palette.
        /// </summary>
        private static int Nearest(Entry[] palette, int r, int g, int b) {
            float pr = r / 255f, pg = g / 255f, pb = b / 255f;
            int best = -1;
            float bestDistance = float.PositiveInfinity;
            for (int i = 0; i < palette.Length; i++) {
                float dr = palette[i].R - pr, dg = palette[i].G - pg, db = palette[i].B - pb;
                float distance = (float)Math.Sqrt(dr * dr + dg * dg + db * db);
                if (distance < bestDistance) { bestDistance = distance; best = i; }
            }
            return best;
        }

        /// <summary>Block dimensions for a photo at the requested scale; never collapses to zero.</summary>
        public static void Size(int width, int height, float scalePercent, out int tileWidth, out int tileHeight) {
            // Width is the source width at 100 percent or more, otherwise the rounded scaled
            // width; it is capped at 2048, then raised to at least 1. Height follows the aspect
            // ratio and is not capped. For example, 1000×500 at 25 percent gives 250×125, and
            // 4000×3000 at 100 percent gives 2048×1536.
            tileWidth = Math.Max(1, Math.Min(2048, scalePercent >= 100f ? width : (int)Math.Round(width * scalePercent / 100f)));
            tileHeight = Math.Max(1, (int)(tileWidth * ((float)height / width)));
        }

        /// <summary>
        /// Reads from BGRA bytes laid out as width × 4 per row. At a 1:1 scale it copies the one
        /// pixel. Otherwise it takes a Gaussian-weighted average over a window of ceil(block size)
        /// pixels starting at the block's floored origin, clamping reads to the image edges.
        /// </summary>
        private static void Sample(byte[] data, int width, int height, int x, int y, int tileWidth, int tileHeight, out byte r, out byte g, out byte b, out byte a) {
            float blockWidth = (float)width / tileWidth, blockHeight = (float)height / tileHeight;
            if (blockWidth == 1f && blockHeight == 1f) {
                int o = (y * width + x) * 4;
                b = data[o]; g = data[o + 1]; r = data[o + 2]; a = data[o + 3];
                return;
            }
            int originX = (int)Math.Floor(x * blockWidth), originY = (int)Math.Floor(y * blockHeight);
            int spanX = (int)Math.Ceiling(blockWidth), spanY = (int)Math.Ceiling(blockHeight);
            float red = 0, green = 0, blue = 0, alpha = 0, total = 0;
            // The spread grows with block size: with 4×4 source pixels per block it is 1.8 + (4 +
            // 4) / 2 / 5 - 1 = 1.6.
            float variance = 1.8f + ((blockWidth + blockHeight) / 2f / 5f - 1f);
            float variance2Times2 = variance * variance;
            for (int by = 0; by < spanX; by++) {
                for (int bx = 0; bx < spanY; bx++) {
                    int sx = Math.Min(Math.Max(originX + by, 0), width - 1), sy = Math.Min(Math.Max(originY + bx, 0), height - 1);
                    int o = (sy * width + sx) * 4;
                    float offsetX = by - spanX / 2f, offsetY = bx - spanY / 2f;
                    float weight = (1f / (2f * (float)Math.PI * variance2Times2)) * (float)Math.Pow(Math.E, -((offsetX * offsetX + offsetY * offsetY) / (2f * variance2Times2)));
                    red += data[o + 2] * weight; green += data[o + 1] * weight; blue += data[o] * weight; alpha += data[o + 3] * weight;
                    total += weight;
                }
            }
            // Dividing by total normalises the weights, so the constant factor in front of the
            // exponential cancels out.
            r = Pack(red / total / 255f); g = Pack(green / total / 255f); b = Pack(blue / total / 255f); a = Pack(alpha / total / 255f);
        }

        private static byte Pack(float v) {
            // Adding 0.5 before truncation rounds to the nearest byte; the clamp keeps the result
            // within 0..255.
            return (byte)MathHelper.Clamp(v * 255f + 0.5f, 0f, 255f);
        }

        /// <summary>Full photo -> world conversion. Pure CPU work, safe off the task thread.</summary>
        public static PhotoResult Convert(string path, float scalePercent, Func<bool> cancelled) {
            // The result is null when the image cannot be loaded or the work is cancelled.
            int sourceWidth, sourceHeight;
            using (PixelImage image = PixelImage.Load(path, 100f, 0, false, out sourceWidth, out sourceHeight, out _)) {
                if (image == null) return null;
                int tileWidth, tileHeight;
                Size(image.Width, image.Height, scalePercent, out tileWidth, out tileHeight);

                Entry[] palette = Palette;
                byte[] data = image.Data;
                Color[] sampled = new Color[tileWidth * tileHeight];
                int[] chosen = new int[tileWidth * tileHeight];
                Dictionary<int, int> cache = new Dictionary<int, int>();
                HashSet<int> unique = new HashSet<int>();

                // Each row writes only its own slice of sampled, and cancellation is checked once
                // per row.
                ParallelLoopResult sampleOutput = Parallel.For(0, tileHeight, (y, state) => {
                    if (cancelled()) { state.Stop(); return; }
                    for (int x = 0; x < tileWidth; x++) {
                        byte r, g, b, a;
                        Sample(data, image.Width, image.Height, x, y, tileWidth, tileHeight, out r, out g, out b, out a);
                        sampled[y * tileWidth + x] = new Color(r, g, b, a);
                    }
                });
                // A stopped loop or a cancellation arriving after the loop discards the partial
                // work.
                if (!sampleOutput.IsCompleted || cancelled()) return null;

                // Each distinct opaque colour is packed as 24-bit RGB, so it is matched once
                // however often it occurs. Alpha is left out of the key, and fully transparent
                // blocks are skipped.
                foreach (Color color in sampled) if (color.A != 0) unique.Add(color.R << 16 | color.G << 8 | color.B);
                int[] keys = new int[unique.Count];
                unique.CopyTo(keys);
                int[] values = new int[keys.Length];
                ParallelLoopResult matchOutput = Parallel.For(0, keys.Length, (i, state) => {
                    // Cancellation is polled only every 1024 keys.
                    if ((i & 1023) == 0 && cancelled()) { state.Stop(); return; }
                    values[i] = Nearest(palette, keys[i] >> 16, (keys[i] >> 8) & 255, keys[i] & 255);
                });
                if (!matchOutput.IsCompleted || cancelled()) return null;
                for (int i = 0; i < keys.Length; i++) cache[keys[i]] = values[i];
                for (int i = 0; i < sampled.Length; i++) {
                    Color c = sampled[i];
                    // Transparent blocks get -1. Every other packed colour is in cache because it
                    // was collected above.
                    chosen[i] = c.A == 0 ? -1 : cache[c.R << 16 | c.G << 8 | c.B];
                }

                // All empty cells share this one instance, and each palette entry gets a single
                // TileCopy built on first use and reused for every block that picks it.
                TileCopy clear = new TileCopy();
                TileCopy[] copies = new TileCopy[palette.Length];
                List<TileCopy> tiles = new List<TileCopy>(tileWidth * tileHeight);
                HashSet<int> kinds = new HashSet<int>(), paints = new HashSet<int>();
                int blocks = 0;
                // Tiles are appended column by column, with x outer and y inner, so the block at
                // (x, y) sits at index x × tileHeight + y.
                for (int x = 0; x < tileWidth; x++) {
                    for (int y = 0; y < tileHeight; y++) {
                        int index = chosen[y * tileWidth + x];
                        if (index < 0) { tiles.Add(clear); continue; }
                        TileCopy copy = copies[index];
                        if (copy == null) {
                            copy = new TileCopy();
                            copy.active(true);
                            copy.type = palette[index].Tile;
                            copy.color(palette[index].Paint);
                            copy.frameX = InnerTileFrame;
                            copy.frameY = InnerTileFrame;
                            copies[index] = copy;
                            kinds.Add(palette[index].Tile);
                            // Paint 0 is not counted among the paints used.
                            if (palette[index].Paint != 0) paints.Add(palette[index].Paint);
                        }
                        tiles.Add(copy);
                        blocks++;
                    }
                }

                // Both previews: the sampled photo and the chosen palette colours.
                float previewRatio = Math.Min(1f, 640f / Math.Max(tileWidth, tileHeight));
                // Previews are nearest-neighbour scaled so that the longer side is at most 640:
                // 2048×1536 gives a ratio of 0.3125 and a 640×480 preview.
                int previewWidth = Math.Max(1, (int)(tileWidth * previewRatio)), previewHeight = Math.Max(1, (int)(tileHeight * previewRatio));
                Color[] before = new Color[previewWidth * previewHeight], after = new Color[previewWidth * previewHeight];
                for (int y = 0; y < previewHeight; y++) {
                    int srcY = Math.Min(tileHeight - 1, (int)(y / previewRatio));
                    for (int x = 0; x < previewWidth; x++) {
                        int srcX = srcY * tileWidth + Math.Min(tileWidth - 1, (int)(x / previewRatio));
                        // Before shows the sampled colour made opaque; after shows the chosen
                        // entry's float colour.
                        before[y * previewWidth + x] = sampled[srcX].A == 0 ? Color.Transparent : new Color(sampled[srcX].R, sampled[srcX].G, sampled[srcX].B);
                        after[y * previewWidth + x] = chosen[srcX] < 0 ? Color.Transparent : new Color(palette[chosen[srcX]].R, palette[chosen[srcX]].G, palette[chosen[srcX]].B);
                    }
                }

                // Fitted is set when a scale of 100 percent or more still leaves fewer columns
                // than the source width, as the 2048 cap does for wide photos.
                return new PhotoResult {
                    Width = tileWidth, Height = tileHeight,
                    SourceWidth = sourceWidth, SourceHeight = sourceHeight,
                    Fitted = tileWidth < sourceWidth && scalePercent >= 100f,
                    Tiles = tiles,
                    Before = before, After = after, PreviewWidth = previewWidth, PreviewHeight = previewHeight,
                    Blocks = blocks, Kinds = kinds.Count, Paints = paints.Count,
                };
            }
        }
    }
}
