/*
 * Holds two building helpers that share no state. ImageToSchematic reads wall colours from an
 * embedded XML map, keeps the build-safe walls as a palette, and turns each photo pixel into a
 * wall and paint copy appended to Selection.CopiedTiles. BuildColorFilter must finish before
 * ConvertPixelArt, which looks colours up in PaletteWalls. ObjectPaste works out which item,
 * style, alternate and random variation reproduce a copied multi-tile object's frame. It relies on
 * a lazily built table of placement styles per tile and on a cache of solved frames, each guarded
 * by its own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Building {
    internal class ImageToSchematic {
        /// <summary>
        /// One element of the colour XML: its element name (Tile or Wall), id, name, paint, colour
        /// string in AARRGGBB hex, and build-safe flag.
        /// </summary>
        public class TileWallData {
            public string Type { get; set; }
            public int Id { get; set; }
            public string Name { get; set; }
            public int Paint { get; set; }
            public string Color { get; set; }
            public bool BuildSafe { get; set; }
        }
        public static List<TileWallData> TileWallDataList { get; set; }
        /// <summary>
        /// Holds a single default entry until BuildColorFilter replaces it, so Nearest always has a
        /// colour to return.
        /// </summary>
        public static Color[] Palette { get; set; } = new Color[1];
        /// <summary>
        /// Parallel to Palette, so entry i describes Palette[i]. It stays null until
        /// BuildColorFilter finishes.
        /// </summary>
        public static List<TileWallData> PaletteWalls { get; set; }

        /// <summary>Nearest wall and paint for every photo pixel, as a pasteable stencil.</summary>
        public static async void ConvertPixelArt(PixelImage image, bool buildSchematic = true) {
            // The method is async void, so no exception can reach the caller. The catch logs it,
            // and ConvertingToSchematic is cleared after both success and failure.
            try {
                await System.Threading.Tasks.Task.Run(() => {
                    Microsoft.Xna.Framework.Color k = Microsoft.Xna.Framework.Color.Lime;
                    // Pixels are visited column by column, with x outer and y inner, which is the
                    // order CopiedTiles receives them.
                    for (int i = 0; i < image.Width; i++) {
                        for (int j = 0; j < image.Height; j++) {
                            // With includeTransparent false, a fully transparent pixel comes back
                            // unchanged with alpha 0. Any other pixel comes back as its nearest
                            // palette colour, carrying the palette's alpha.
                            k = DirectColor(image, i, j, false);
                            if (buildSchematic) {
                                TileCopy copy = new TileCopy();
                                // An alpha below 25 still adds an empty copy, so the cell keeps
                                // its place in the grid.
                                if (k.A < 25) {
                                    Selection.CopiedTiles.Add(copy);
                                } else {
                                    // Builds the #AARRGGBB form of the colour strings; the lookup
                                    // compares it case-insensitively.
                                    string hexColor = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", k.A, k.R, k.G, k.B);
                                    TileWallData match = PaletteWalls.FirstOrDefault(t => t.Color.Equals(hexColor, StringComparison.OrdinalIgnoreCase));
                                    // When no wall carries exactly this string, no copy is added
                                    // for the pixel.
                                    if (match != null) {
                                        copy.wall = (ushort)match.Id;
                                        copy.wallColor((byte)match.Paint);
                                        Selection.CopiedTiles.Add(copy);
                                    }
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception ex) { IxbeLia.Core.ClientLog.LogException(ex); }
            Selection.ConvertingToSchematic = false;
        }

        /// <summary>Nearest palette colour at a pixel, including fully transparent pixels when asked.</summary>
        private static Microsoft.Xna.Framework.Color DirectColor(PixelImage image, int x, int y, bool includeTransparent) {
            PixelImage pixels = image.PeekPixels();
            byte[] source = pixels.GetPixelSpan();
            // Rows are RowBytes apart and pixels are 4 bytes apart.
            int offset = y * pixels.RowBytes + x * 4;
            // GDI+ Format32bppArgb reads B, G, R, A from memory.
            Microsoft.Xna.Framework.Color pixel = new Microsoft.Xna.Framework.Color(source[offset + 2], source[offset + 1], source[offset], source[offset + 3]);
            if (includeTransparent || pixel.A != 0) {
                // When asked, a fully transparent pixel is treated as lime before matching.
                if (includeTransparent && pixel.A == 0) pixel = Microsoft.Xna.Framework.Color.Lime;
                return Nearest(new[] { pixel });
            }
            return pixel;
        }

        /// <summary>
        /// Averages the given colours, then returns the palette entry with the smallest sum of
        /// absolute channel differences, keeping the earliest entry on a tie. Averaging (10, 20,
        /// 30) and (30, 40, 50) gives (20, 30, 40). An empty array makes the integer division throw
        /// DivideByZeroException.
        /// </summary>
        public static Microsoft.Xna.Framework.Color Nearest(Microsoft.Xna.Framework.Color[] colors) {
            int R = 0;
            int G = 0;
            int B = 0;
            for (int x = 0; x < colors.Length; x++) {
                R += colors[x].R;
                G += colors[x].G;
                B += colors[x].B;
            }
            R /= colors.Length; G /= colors.Length; B /= colors.Length;

            // The largest possible difference is 3 × 255 = 765, so starting at 1000 always selects
            // at least the first entry.
            int diff = 1000;
            int index = 0;
            for (int x = 0; x < Palette.Length; x++) {
                int dr = Palette[x].R - R; if (dr < 0) dr = -dr;
                int dg = Palette[x].G - G; if (dg < 0) dg = -dg;
                int db = Palette[x].B - B; if (db < 0) db = -db;
                int newDiff = dr + dg + db;

                if (newDiff < diff) {
                    index = x;
                    diff = newDiff;
                }
            }
            return Palette[index];
        }

        /// <summary>
        /// Loads the map colours and keeps only build-safe walls. Palette[i] and PaletteWalls[i]
        /// always describe the same entry.
        /// </summary>
        public static async void BuildColorFilter() {
            TileWallDataList = new List<TileWallData>();
            // The stream is disposed only after ReadDataAsync has completed.
            using (Stream stream = FromEmbeddedPath("IxbeLia.Assets.MapColors.xml"))
                TileWallDataList = await ReadDataAsync(stream, null);

            await System.Threading.Tasks.Task.Run(() => {
                // The flags end up fixed so that only build-safe walls pass the filter.
                bool useTiles = true, useWalls = true, buildSafe = true;
                useTiles = false;
                useWalls = true;
                buildSafe = true;

                List<TileWallData> filtered = TileWallDataList
                    .Where(data => ((useTiles && data.Type == "Tile") || (useWalls && data.Type == "Wall")) && (!buildSafe || data.BuildSafe))
                    .ToList();
                int i = 0;
                Palette = new Microsoft.Xna.Framework.Color[filtered.Count];

                foreach (TileWallData data in filtered) {
                    // An entry whose colour fails to parse becomes Transparent, so every index
                    // stays filled and lines up with PaletteWalls.
                    try { Palette[i] = HexStringToMicrosoftColor_WithAlpha(data.Color); }
                    catch { Palette[i] = Microsoft.Xna.Framework.Color.Transparent; }
                    i++;
                }

                // This list is published only after every slot of Palette is filled.
                PaletteWalls = filtered;
            });
        }

        private static Microsoft.Xna.Framework.Color HexStringToMicrosoftColor_WithAlpha(string hexColor) {
            // Every '#' is removed, then four two-digit hex pairs are read as alpha, red, green
            // and blue: "#FF102030" gives A 255, R 16, G 32, B 48. Fewer than eight digits throws
            // from Substring.
            string hex = hexColor.Contains("#") ? hexColor.Replace("#", "") : hexColor;
            System.Globalization.NumberStyles hexNumber = System.Globalization.NumberStyles.AllowHexSpecifier | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite;
            byte a = byte.Parse(hex.Substring(0, 2), hexNumber);
            byte r = byte.Parse(hex.Substring(2, 2), hexNumber);
            byte g = byte.Parse(hex.Substring(4, 2), hexNumber);
            byte b = byte.Parse(hex.Substring(6, 2), hexNumber);
            return new Microsoft.Xna.Framework.Color(r, g, b, a);
        }

        public static async System.Threading.Tasks.Task<List<TileWallData>> ReadDataAsync(Stream stream, IProgress<int> progress) {
            List<TileWallData> dataList = new List<TileWallData>();
            // The document is parsed on a pool thread, and elements named Tile or Wall are taken
            // from any depth.
            List<System.Xml.Linq.XElement> elements = (await System.Threading.Tasks.Task.Run(() => System.Xml.Linq.XDocument.Load(stream))).Descendants()
                .Where(e => e.Name == "Tile" || e.Name == "Wall").ToList();

            int total = elements.Count;
            for (int i = 0; i < total; i++) {
                System.Xml.Linq.XElement e = elements[i];
                // A missing attribute throws on .Value, and a malformed number or flag throws from
                // Parse, failing the whole read.
                TileWallData data = new TileWallData {
                    Type = e.Name.LocalName,
                    Id = int.Parse(e.Attribute("Id").Value),
                    Name = e.Attribute("Name").Value,
                    Paint = int.Parse(e.Attribute("Paint").Value),
                    Color = e.Attribute("Color").Value,
                    BuildSafe = bool.Parse(e.Attribute("BuildSafe").Value)
                };
                dataList.Add(data);
                // Progress is a whole percent: with 200 elements it reports 0, 1, ... 100. With no
                // elements the loop never runs, so there is no division by zero.
                progress?.Report((i + 1) * 100 / total);
            }
            return dataList;
        }

        /// <summary>
        /// Takes the full manifest resource name and passes it straight through to Embedded.Open.
        /// </summary>
        public static Stream FromEmbeddedPath(string path) => IxbeLia.Core.Embedded.Open(path);
    }

    /// <summary>
    /// Paste placement for furniture and other multi-tile objects.
    ///
    /// Finds the item (`placeStyle`), alternate and random variation whose placement style reproduces a copied
    /// tile's frame, so the object can be placed again from that item.
    /// </summary>
    public static class ObjectPaste {
        /// <summary>
        /// Solved placement for a copied frame. Direction is -1 for PlaceLeft data and 1 otherwise,
        /// Item is the item found for Style, and Origin comes from the object data.
        /// </summary>
        public struct Plan {
            public int Type;
            public int Style;
            public int Alternate;
            public int Random;
            public int Direction;
            public int Item;
            public Microsoft.Xna.Framework.Point Origin;
        }

        private static readonly object _sync = new object();
        /// <summary>
        /// Maps a tile type to (placement style, item) pairs sorted by style; it is built once on
        /// first use.
        /// </summary>
        private static Dictionary<int, List<KeyValuePair<int, int>>> _stylesByTile;
        /// <summary>
        /// Keyed by tile type and frame; failures are stored as null so they are not solved again.
        /// </summary>
        private static readonly Dictionary<long, Plan?> _planCache = new Dictionary<long, Plan?>();

        /// <summary>Placement styles and their items for a tile, sorted by style.</summary>
        private static List<KeyValuePair<int, int>> StylesOf(int type) {
            lock (_sync) {
                if (_stylesByTile == null) {
                    Dictionary<int, List<KeyValuePair<int, int>>> lookup = new Dictionary<int, List<KeyValuePair<int, int>>>();
                    // The first item found for each style is kept, unless a later plain item
                    // replaces a wand item holding the same style.
                    for (int item = 1; item < Terraria.ID.ItemID.Count; item++) {
                        if (!Terraria.ID.ContentSamples.ItemsByType.TryGetValue(item, out Terraria.Item source) || source == null || source.createTile < 0) continue;
                        if (!lookup.TryGetValue(source.createTile, out List<KeyValuePair<int, int>> entries)) lookup[source.createTile] = entries = new List<KeyValuePair<int, int>>();
                        int existing = entries.FindIndex(pair => pair.Key == source.placeStyle);
                        if (existing < 0) entries.Add(new KeyValuePair<int, int>(source.placeStyle, item));
                        // Prefer an item that places the style directly over a wand item sharing the same style.
                        else if (Terraria.ID.ContentSamples.ItemsByType[entries[existing].Value].tileWand > 0 && source.tileWand <= 0) entries[existing] = new KeyValuePair<int, int>(source.placeStyle, item);
                    }
                    foreach (List<KeyValuePair<int, int>> entries in lookup.Values) entries.Sort((first, second) => first.Key.CompareTo(second.Key));
                    _stylesByTile = lookup;
                }
                // Returns null when no item places this tile.
                return _stylesByTile.TryGetValue(type, out List<KeyValuePair<int, int>> styles) ? styles : null;
            }
        }

        /// <summary>Item that places a given object type and style, else the type's first item.</summary>
        public static int FindPlaceItem(int type, int style = 0) {
            List<KeyValuePair<int, int>> candidates = StylesOf(type);
            // Returns 0 when no item places the type. If no pair matches the style, the first pair
            // is used, which has the lowest style because the lists are sorted.
            if (candidates == null || candidates.Count == 0) return 0;
            foreach (KeyValuePair<int, int> candidate in candidates) if (candidate.Key == style) return candidate.Value;
            return candidates[0].Value;
        }

        /// <summary>Find an item/random variation whose vanilla placement calculation exactly reproduces `tile.frameX/frameY`.</summary>
        public static bool TryPlan(TileCopy tile, out Plan plan) {
            plan = default;
            // Only active tiles within the vanilla tile range that use important frames can be
            // planned.
            if (tile == null || !tile.active() || tile.type >= Terraria.ID.TileID.Count || !Terraria.Main.tileFrameImportant[tile.type]) return false;
            // The key puts the type in the high 32 bits, frameX in bits 16 to 31 and frameY in the
            // low 16, each frame truncated to ushort.
            long key = ((long)tile.type << 32) | (uint)((ushort)tile.frameX << 16 | (ushort)tile.frameY);
            lock (_planCache) {
                if (_planCache.TryGetValue(key, out Plan? cached)) {
                    if (cached.HasValue) { plan = cached.Value; return true; }
                    return false;
                }
            }

            Plan? solved = null;
            // Solve runs outside the lock, so two threads may solve the same key and the later
            // store wins. An exception is logged and stored as null.
            try { solved = Solve(tile.type, tile.frameX, tile.frameY); }
            catch (Exception ex) { IxbeLia.Core.ClientLog.LogException(ex); }
            lock (_planCache) _planCache[key] = solved;
            if (solved.HasValue) { plan = solved.Value; return true; }
            return false;
        }

        private static Plan? Solve(int type, int frameX, int frameY) {
            if (Terraria.ObjectData.TileObjectData.GetTileData(type, 0, 0) == null) return null;
            // Styles are tried in ascending order, and the first matching combination wins.
            List<KeyValuePair<int, int>> styles = StylesOf(type);
            if (styles == null || styles.Count == 0) return null;

            // Exact style lines first, then any of up to 64 lines, then (for a single-style tile) any whole frame.
            // Each candidate is checked with vanilla's CalculatePlacementStyle.
            for (int pass = 0; pass < 3; pass++) {
                // The third pass runs only for tiles that have exactly one style.
                if (pass == 2 && styles.Count != 1) break;
                foreach (KeyValuePair<int, int> style in styles) {
                    int placementStyle = style.Key;
                    if (placementStyle < 0) continue;
                    Terraria.ObjectData.TileObjectData root = Terraria.ObjectData.TileObjectData.GetTileData(type, placementStyle, 0);
                    if (root == null) continue;
                    int alternateCount = root.AlternatesCount;
                    // Alternates run from 0 through AlternatesCount inclusive.
                    for (int alternate = 0; alternate <= alternateCount; alternate++) {
                        Terraria.ObjectData.TileObjectData data = Terraria.ObjectData.TileObjectData.GetTileData(type, placementStyle, alternate);
                        if (data == null) continue;
                        int randomCount = Math.Max(data.RandomStyleRange, 0);
                        // With no random range there is one try with random -1; otherwise random
                        // runs over 0 to count - 1.
                        for (int random = randomCount > 0 ? 0 : -1; random < Math.Max(randomCount, 0); random++) {
                            if (!Matches(data, placementStyle, alternate, random, frameX, frameY, pass)) continue;
                            return new Plan {
                                Type = type, Style = placementStyle, Alternate = alternate, Random = random,
                                Direction = data.Direction == Terraria.Enums.TileObjectDirection.PlaceLeft ? -1 : 1,
                                Item = style.Value, Origin = new Microsoft.Xna.Framework.Point((int)data.Origin.X, (int)data.Origin.Y),
                            };
                        }
                    }
                }
            }
            return null;
        }

        private static bool Matches(Terraria.ObjectData.TileObjectData data, int style, int alternate, int random, int frameX, int frameY, int pass) {
            int styleIndex = data.CalculatePlacementStyle(style, alternate, random);
            int line = 0;
            if (data.StyleWrapLimit > 0) { line = styleIndex / data.StyleWrapLimit * data.StyleLineSkip; styleIndex %= data.StyleWrapLimit; }
            int expectedX, expectedY;
            if (data.StyleHorizontal) { expectedX = data.CoordinateFullWidth * styleIndex; expectedY = data.CoordinateFullHeight * line; }
            else { expectedX = data.CoordinateFullWidth * line; expectedY = data.CoordinateFullHeight * styleIndex; }
            int remainderX = frameX - expectedX, remainderY = frameY - expectedY;
            // The third pass ignores the style index and accepts any non-negative frame that lies
            // on a whole-object boundary.
            if (pass == 2) return frameX >= 0 && frameY >= 0 && frameX % data.CoordinateFullWidth == 0 && frameY % data.CoordinateFullHeight == 0;

            // On the first pass a wrapped table only allows the lines its line skip covers; later passes accept up to 64 lines.
            int maximumLine = data.StyleWrapLimit > 0 && pass == 0 ? Math.Max(data.StyleLineSkip, 1) : 64;
            if (data.StyleHorizontal)
                return remainderX == 0 && remainderY >= 0 && remainderY < data.CoordinateFullHeight * maximumLine && remainderY % data.CoordinateFullHeight == 0;
            return remainderY == 0 && remainderX >= 0 && remainderX < data.CoordinateFullWidth * maximumLine && remainderX % data.CoordinateFullWidth == 0;
        }

        /// <summary>Whether a copied tile, taken back to the top-left of its object, can be reproduced from an item.</summary>
        public static bool Recognizes(TileCopy tile) {
            // The tile is reduced to its object's top-left frame before planning, so any cell of a
            // copied object can be checked.
            if (tile == null || !tile.active() || tile.type >= Terraria.ID.TileID.Count || !Terraria.Main.tileFrameImportant[tile.type] || tile.frameX < 0 || tile.frameY < 0) return false;
            try {
                Terraria.Tile input = new Terraria.Tile();
                input.LoadFrom(tile);
                Terraria.ObjectData.TileObjectData data = Terraria.ObjectData.TileObjectData.GetTileData(input);
                if (data == null || data.CoordinateFullWidth <= 0 || data.CoordinateFullHeight <= 0) return false;
                // For example, with CoordinateFullWidth 36, CoordinateWidth 16 and padding 2, a
                // frameX of 54 gives sourceX 18, column 1 and an anchor frameX of 36.
                int sourceX = tile.frameX % data.CoordinateFullWidth, sourceY = tile.frameY % data.CoordinateFullHeight;
                int column = sourceX / (data.CoordinateWidth + data.CoordinatePadding), subTile = 0, top = 0;
                // Walks the row heights plus padding until the next row would pass sourceY, which
                // leaves top at the frame offset of the row holding the tile.
                while (subTile < data.CoordinateHeights.Length && top + data.CoordinateHeights[subTile] + data.CoordinatePadding <= sourceY) {
                    top += data.CoordinateHeights[subTile] + data.CoordinatePadding;
                    subTile++;
                }
                TileCopy anchor = new TileCopy();
                anchor.CopyFrom(tile);
                anchor.frameX = (short)(tile.frameX - column * (data.CoordinateWidth + data.CoordinatePadding));
                anchor.frameY = (short)(tile.frameY - top);
                return TryPlan(anchor, out _);
            } catch { return false; }
        }

        /// <summary>Facing of a copied open door, read from the column of its frame; 0 when the tile is not an open door
        /// or the column does not tell.</summary>
        public static int OpenDoorDirection(TileCopy original) {
            if (original == null || !original.active() || original.type != Terraria.ID.TileID.OpenDoor) return 0;
            // Within each 72-wide frame group, column 0 means facing 1 and column 54 means facing
            // -1.
            int variation = original.frameX % 72;
            if (variation == 0) return 1;
            if (variation == 54) return -1;
            return 0;
        }

    }
}
