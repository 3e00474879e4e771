/*
 * Holds per-game trainer sprite data and the routines that turn it into pixels and palettes. For
 * picks one of two static TrainerGame tables from the ROM's game code. Each table holds
 * layer-to-ZoneRoles recolour maps, some inside PicSpec objects whose Zone method decides which of
 * three role entries applies to a pixel row. Compose paints an indexed body frame, recolours
 * pixels that carry a body role, and overlays a painted head for the frame's direction. Quantize
 * then reduces a whole set of composed images to one shared palette of n colours (15 by default)
 * plus slot 0. ReflectionPalette derives a matching reflection palette from the original palette
 * pair with a per-channel linear fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Gba.Trainer
{
    /// <summary>A sprite layer's recolour rules. <see cref="Zones"/> is a
    /// three-entry table indexed by zone (torso, legs, feet).</summary>
    public readonly struct ZoneRoles
    {
        /// <summary>
        /// Both constructors leave exactly three entries here, and PicSpec.Zone returns values in
        /// the same 0 to 2 range.
        /// </summary>
        public readonly (BodyRole Role, byte Tone)[] Zones; // index = zone 0 / 1 / 2

        /// <summary>
        /// The int tones are narrowed to byte as they are stored.
        /// </summary>
        public ZoneRoles(BodyRole torso, int t0, BodyRole legs, int t1, BodyRole feet, int t2)
        {
            Zones = new[] { (torso, (byte)t0), (legs, (byte)t1), (feet, (byte)t2) };
        }

        /// <summary>
        /// Uses the same role and tone in all three zones, so the result does not depend on the
        /// row.
        /// </summary>
        public static ZoneRoles All(BodyRole role, int tone) => new ZoneRoles(role, tone, role, tone, role, tone);
    }

    /// <summary>One battle-frame picture and how to recolour its layers.</summary>
    public sealed class PicSpec
    {
        public double Cx, Cy; public int Neck, X0, X1, Yaw;
        public (int Src, int Dst, int X0, int Y0, int[] Rows)[] Strip;
        public (int, int)? ZoneRows;                 // rows where zones 1 and 2 begin; null = one zone
        public Dictionary<int, ZoneRoles> Roles;     // layer -> how to recolour it

        /// <summary>
        /// Returns 0 for every row when ZoneRows is null. Otherwise each boundary starts the next
        /// zone. With Emerald's male front rows (0x26, 0x37) = (38, 55), y = 37 gives 0, y = 38
        /// gives 1 and y = 55 gives 2, and any row past the picture still gives 2.
        /// </summary>
        public int Zone(int y) => ZoneRows == null ? 0
            : y < ZoneRows.Value.Item1 ? 0 : y < ZoneRows.Value.Item2 ? 1 : 2;
    }

    // ======================================================================
    //  One game's edit, expressed as data
    // ======================================================================

    /// <summary>Everything game-specific about trainer editing: which locations,
    /// which sprite objects, which recolour rules. Concrete instances are FireRed/LeafGreen
    /// and Emerald.</summary>
    public sealed class TrainerGame
    {
        public string Name, MaleName, FemaleName;
        public (string Look, int IdMale, int IdFemale, int PalTag)[] Looks;
        public int NeckY;
        public double AnchorY;
        /// <summary>(male, female) palette tag pairs.</summary>
        public (int Male, int Female)[] PaletteTags;
        /// <summary>
        /// Maps a layer number to its recolour rule for the male and female sprites. A layer that
        /// is not a key has no rule in that map.
        /// </summary>
        public Dictionary<int, ZoneRoles> MaleRoles, FemaleRoles;
        public int[] MaleHat, FemaleHat;
        public bool StripFemaleHair;
        public int BackPicSize, BackFrames, BackMale, BackFemale;
        public int FrontCount, FrontMale, FrontFemale;
        public PicSpec Back;
        public PicSpec FrontMaleSpec, FrontFemaleSpec;

        /// <summary>Every palette tag in <see cref="PaletteTags"/>, male and female.</summary>
        public IEnumerable<int> AllPaletteTags { get { foreach (var p in PaletteTags) { yield return p.Male; yield return p.Female; } } }

        /// <summary>The game table a ROM is, or null.</summary>
        public static TrainerGame For(byte[] rom)
        {
            // Only the first three characters of the code are compared, so the fourth character
            // can be anything.
            var c = FireRedRom.GameCode(rom);
            // BPR and BPG both return the one FireRed table, so LeafGreen shares every layer map,
            // offset and count with FireRed.
            if (c.StartsWith("BPR") || c.StartsWith("BPG")) return FireRed;
            if (c.StartsWith("BPE")) return Emerald;
            // Any other game code gives null, so the caller has to handle an unsupported ROM.
            return null;
        }

        /// <summary>
        /// Shorthand for ZoneRoles.All that keeps single-rule entries in the tables below short.
        /// </summary>
        private static ZoneRoles Z(BodyRole r, int t) => ZoneRoles.All(r, t);

        /// <summary>
        /// FireRed/LeafGreen table. None of its PicSpecs sets ZoneRows, so their Zone method puts
        /// every row in zone 0. It has a single palette tag pair, so AllPaletteTags yields 4352 and
        /// then 4353.
        /// </summary>
        public static readonly TrainerGame FireRed = new TrainerGame
        {
            Name = "FireRed / LeafGreen",
            MaleName = "Red", FemaleName = "Leaf",
            Looks = new[] { ("normal", 0, 7, 20), ("bike", 1, 8, 9), ("surf", 2, 9, 3),
                            ("item", 3, 10, 9), ("fish", 4, 11, 12), ("vsbike", 6, 13, 6) },
            NeckY = 23,
            AnchorY = 18,
            PaletteTags = new[] { (4352, 4353) },
            MaleRoles = new Dictionary<int, ZoneRoles>
            {
                { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) }, { 4, Z(BodyRole.Skin, 2) },
                { 11, Z(BodyRole.Shirt, 0) }, { 12, Z(BodyRole.Shirt, 1) }, { 8, Z(BodyRole.Shirt, 2) },
                { 9, Z(BodyRole.Undershirt, 0) }, { 10, Z(BodyRole.Undershirt, 1) },
                { 7, new ZoneRoles(BodyRole.Undershirt, 1, BodyRole.Pants, 0, BodyRole.Shoes, 0) },
                { 6, new ZoneRoles(BodyRole.Undershirt, 2, BodyRole.Pants, 1, BodyRole.Shoes, 1) },
            },
            FemaleRoles = new Dictionary<int, ZoneRoles>
            {
                { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) },
                { 7, Z(BodyRole.Shirt, 0) }, { 5, Z(BodyRole.Shirt, 1) }, { 6, Z(BodyRole.Shirt, 2) },
                { 11, Z(BodyRole.Pants, 0) }, { 12, Z(BodyRole.Pants, 1) }, { 8, Z(BodyRole.Pants, 2) },
                { 9, new ZoneRoles(BodyRole.Undershirt, 0, BodyRole.Shoes, 0, BodyRole.Shoes, 0) },
                { 10, new ZoneRoles(BodyRole.Undershirt, 1, BodyRole.Shoes, 1, BodyRole.Shoes, 1) },
            },
            MaleHat = new[] { 1, 8, 9, 10, 11, 12, 15 },
            FemaleHat = new[] { 1, 4, 6, 8, 9, 10, 11, 12, 15 },
            StripFemaleHair = true,
            BackPicSize = 0x2800, BackFrames = 5, BackMale = 0, BackFemale = 1,
            FrontCount = 148, FrontMale = 135, FrontFemale = 136,
            Back = new PicSpec { Cx = 41, Cy = 30, Neck = 40, X0 = 20, X1 = 60, Yaw = 215,
                Roles = new Dictionary<int, ZoneRoles>
                {
                    { 11, Z(BodyRole.Shirt, 0) }, { 12, Z(BodyRole.Shirt, 1) },
                    { 5, Z(BodyRole.Undershirt, 0) }, { 6, Z(BodyRole.Undershirt, 1) }, { 7, Z(BodyRole.Undershirt, 0) },
                    { 9, Z(BodyRole.Undershirt, 0) }, { 10, Z(BodyRole.Undershirt, 1) },
                    { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) },
                } },
            FrontMaleSpec = new PicSpec { Cx = 31.5, Cy = 18, Neck = 24, X0 = 22, X1 = 41, Yaw = 0,
                Roles = new Dictionary<int, ZoneRoles>
                {
                    { 12, Z(BodyRole.Shirt, 0) }, { 13, Z(BodyRole.Shirt, 1) },
                    { 9, Z(BodyRole.Undershirt, 1) }, { 14, Z(BodyRole.Undershirt, 0) },
                    { 5, Z(BodyRole.Pants, 0) }, { 6, Z(BodyRole.Pants, 1) }, { 7, Z(BodyRole.Pants, 2) },
                    { 1, Z(BodyRole.Skin, 0) }, { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) }, { 4, Z(BodyRole.Skin, 2) },
                } },
            FrontFemaleSpec = new PicSpec { Cx = 31, Cy = 19, Neck = 25, X0 = 21, X1 = 41, Yaw = 0,
                Strip = new (int, int, int, int, int[])[] {
                    (17, 31, 0x24, 0x34, new[] { 1, 2, 3, 4, 8, 15 }),
                    (31, 37, 0x24, 0x34, new[] { 4, 8 }),
                },
                Roles = new Dictionary<int, ZoneRoles>
                {
                    { 5, Z(BodyRole.Shirt, 0) }, { 6, Z(BodyRole.Shirt, 1) }, { 7, Z(BodyRole.Shirt, 2) },
                    { 12, Z(BodyRole.Pants, 0) }, { 13, Z(BodyRole.Pants, 1) },
                    { 14, Z(BodyRole.Shoes, 0) }, { 9, Z(BodyRole.Shoes, 1) },
                    { 1, Z(BodyRole.Skin, 0) }, { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) }, { 4, Z(BodyRole.Skin, 2) },
                } },
        };

        /// <summary>
        /// Emerald table. It has two palette tag pairs, so AllPaletteTags yields 4352, 4353, 4368
        /// and 4369 in that order. Both front specs set ZoneRows, which lets their per-zone rules
        /// take effect. BodyRole.None marks a zone where a layer gets no role, as with female front
        /// layer 5 in zone 0.
        /// </summary>
        public static readonly TrainerGame Emerald = new TrainerGame
        {
            Name = "Emerald",
            MaleName = "Brendan", FemaleName = "May",
            Looks = new[] { ("normal", 0, 89, 18), ("machbike", 1, 90, 9), ("acrobike", 63, 91, 27),
                            ("surf", 2, 92, 6), ("fieldmove", 3, 93, 5), ("fish", 137, 138, 12),
                            ("watering", 191, 192, 6), ("decorating", 193, 194, 1) },
            NeckY = 22,
            AnchorY = 17,
            PaletteTags = new[] { (4352, 4353), (4368, 4369) },
            MaleRoles = new Dictionary<int, ZoneRoles>
            {
                { 1, Z(BodyRole.Skin, 0) }, { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) },
                { 4, new ZoneRoles(BodyRole.Skin, 2, BodyRole.Skin, 2, BodyRole.Shoes, 1) },
                { 8, new ZoneRoles(BodyRole.Shirt, 1, BodyRole.Pants, 1, BodyRole.Shoes, 1) },
                { 12, new ZoneRoles(BodyRole.Undershirt, 0, BodyRole.Pants, 0, BodyRole.Shoes, 0) },
                { 13, new ZoneRoles(BodyRole.Undershirt, 1, BodyRole.Pants, 0, BodyRole.Shoes, 0) },
            },
            FemaleRoles = new Dictionary<int, ZoneRoles>
            {
                { 1, Z(BodyRole.Skin, 0) }, { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) },
                { 4, new ZoneRoles(BodyRole.Skin, 2, BodyRole.Skin, 2, BodyRole.Shoes, 1) },
                { 12, new ZoneRoles(BodyRole.Shirt, 0, BodyRole.Pants, 0, BodyRole.Shoes, 0) },
                { 13, new ZoneRoles(BodyRole.Shirt, 1, BodyRole.Pants, 0, BodyRole.Shoes, 0) },
                { 6, new ZoneRoles(BodyRole.Shirt, 2, BodyRole.Pants, 1, BodyRole.Pants, 1) },
                { 14, new ZoneRoles(BodyRole.Undershirt, 0, BodyRole.None, 0, BodyRole.None, 0) },
                { 9, new ZoneRoles(BodyRole.Undershirt, 1, BodyRole.None, 0, BodyRole.None, 0) },
            },
            MaleHat = new[] { 5, 8, 9, 10, 11, 14, 15 },
            FemaleHat = new[] { 4, 5, 7, 8, 9, 10, 11, 14, 15 },
            StripFemaleHair = false,
            BackPicSize = 8192, BackFrames = 4, BackMale = 0, BackFemale = 1,
            FrontCount = 93, FrontMale = 71, FrontFemale = 72,
            Back = new PicSpec { Cx = 37, Cy = 28, Neck = 40, X0 = 8, X1 = 50, Yaw = 215,
                Roles = new Dictionary<int, ZoneRoles>
                {
                    { 1, Z(BodyRole.Skin, 0) }, { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) }, { 4, Z(BodyRole.Skin, 2) },
                    { 5, Z(BodyRole.Shirt, 0) }, { 6, Z(BodyRole.Shirt, 1) }, { 7, Z(BodyRole.Shirt, 2) }, { 8, Z(BodyRole.Shirt, 2) },
                    { 12, Z(BodyRole.Undershirt, 0) }, { 13, Z(BodyRole.Undershirt, 1) },
                } },
            FrontMaleSpec = new PicSpec { Cx = 29.5, Cy = 17, Neck = 24, X0 = 14, X1 = 40, Yaw = 0,
                ZoneRows = (0x26, 0x37),
                Roles = new Dictionary<int, ZoneRoles>
                {
                    { 1, Z(BodyRole.Skin, 0) }, { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) }, { 4, Z(BodyRole.Skin, 2) },
                    { 5, new ZoneRoles(BodyRole.Shirt, 0, BodyRole.Pants, 0, BodyRole.Shoes, 0) },
                    { 6, new ZoneRoles(BodyRole.Shirt, 1, BodyRole.Pants, 1, BodyRole.Shoes, 1) },
                    { 7, new ZoneRoles(BodyRole.Shirt, 2, BodyRole.Pants, 2, BodyRole.Shoes, 2) },
                    { 8, new ZoneRoles(BodyRole.Shirt, 2, BodyRole.Pants, 2, BodyRole.Shoes, 2) },
                    { 12, new ZoneRoles(BodyRole.Undershirt, 0, BodyRole.Undershirt, 0, BodyRole.Shoes, 0) },
                    { 13, new ZoneRoles(BodyRole.Undershirt, 1, BodyRole.Undershirt, 1, BodyRole.Shoes, 0) },
                } },
            FrontFemaleSpec = new PicSpec { Cx = 28, Cy = 17, Neck = 25, X0 = 12, X1 = 42, Yaw = 0,
                ZoneRows = (0x28, 0x35),
                Roles = new Dictionary<int, ZoneRoles>
                {
                    { 1, Z(BodyRole.Skin, 0) }, { 2, Z(BodyRole.Skin, 0) }, { 3, Z(BodyRole.Skin, 1) }, { 4, Z(BodyRole.Skin, 2) },
                    { 12, new ZoneRoles(BodyRole.Shirt, 0, BodyRole.Pants, 0, BodyRole.Shoes, 0) },
                    { 13, new ZoneRoles(BodyRole.Shirt, 1, BodyRole.Pants, 1, BodyRole.Shoes, 1) },
                    { 14, new ZoneRoles(BodyRole.Undershirt, 0, BodyRole.None, 0, BodyRole.None, 0) },
                    { 9, new ZoneRoles(BodyRole.Undershirt, 1, BodyRole.None, 0, BodyRole.None, 0) },
                    { 5, new ZoneRoles(BodyRole.None, 0, BodyRole.Pants, 0, BodyRole.Shoes, 2) },
                    { 6, new ZoneRoles(BodyRole.Shirt, 2, BodyRole.Pants, 1, BodyRole.Shoes, 2) },
                } },
        };
    }

    // ======================================================================
    //  Compositor, quantiser and reflection palette
    // ======================================================================

    public static class TrainerCompose
    {
        /// <summary>
        /// This is the head canvas point that lands on the frame anchor. Compose subtracts these
        /// values from AnchorX and AnchorY to find the head's top-left corner.
        /// </summary>
        private const double CanvasCx = 16, CanvasCy = 26;

        /// <summary>Round half to even.</summary>
        private static int PyRound(double v) => (int)global::System.Math.Round(v, MidpointRounding.ToEven);

        /// <summary>
        /// Builds a new image the same size as f.Body and writes nothing back to its inputs.
        /// painted is indexed by the numeric HeadDir value, and each of its entries must cover at
        /// least head.H by head.W.
        /// </summary>
        public static Rgba[,] Compose(BodyFrame f, Rgb[] palette, HeadSet heads, TrainerColors look, Rgba[][,] painted)
        {
            int h = f.Body.GetLength(0), w = f.Body.GetLength(1);
            var body = new Rgba[h, w];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    byte idx = f.Body[y, x];
                    // Index 0 is transparent, so the pixel stays at its default value. That
                    // default also tells the head pass below that no body pixel is there.
                    if (idx == 0) continue;
                    // A role byte of 0 means no role, so the pixel takes palette[idx]. Any other
                    // role takes its colour from the look and ignores the palette entry.
                    body[y, x] = new Rgba((byte)f.Roles[y, x] != 0 ? look.Role(f.Roles[y, x], f.Tones[y, x]) : palette[idx]);
                }

            var head = heads.Of(f.Dir);
            var fill = painted[(int)f.Dir];
            // The rounding is half to even. An anchor x of 16.5 gives 0.5 and rounds to 0, while
            // 17.5 gives 1.5 and rounds to 2. The offset can be negative, and the clipping below
            // handles that.
            int x0 = PyRound(f.AnchorX - CanvasCx), y0 = PyRound(f.AnchorY - CanvasCy);
            bool south = f.Dir == HeadDir.Down;
            for (int r = 0; r < head.H; r++)
            {
                int y = r + y0;
                // Head rows outside the body image are skipped, so a head that hangs off an edge
                // is cut rather than wrapped.
                if (y < 0 || y >= h) continue;
                for (int c = 0; c < head.W; c++)
                {
                    int x = c + x0;
                    if (x < 0 || x >= w) continue;
                    // A transparent painted pixel never overwrites the body.
                    if (!fill[r, c].A) continue;
                    // Facing south, the back of the head stays under the body from
                    // the neck row down. Everywhere else the head draws on top.
                    if (south && body[y, x].A && head.Back[r, c] && y >= f.Neck) continue;
                    // The painted pixel replaces the body pixel outright, with no blending.
                    body[y, x] = fill[r, c];
                }
            }
            return body;
        }

        /// <summary>
        /// Converts 0-255 channels into a luma-based feature space using BT.601 weights. f0 is
        /// twice the luma, and f1 and f2 are the red and blue differences from the luma. Doubling
        /// the luma makes a brightness gap count four times as much in a squared distance. White
        /// gives (2, 0, 0), and pure red gives about (0.598, 0.701, -0.299).
        /// </summary>
        private static void Feat(double r, double g, double b, out double f0, out double f1, out double f2)
        {
            r /= 255; g /= 255; b /= 255;
            double luma = 0.299 * r + 0.587 * g + 0.114 * b;
            f0 = luma * 2; f1 = r - luma; f2 = b - luma;
        }

        // ---- whole-game quantiser ----------------------------------------------

        /// <summary>Weighted agglomerative clustering to at most <paramref name="n"/>
        /// colours, on colours snapped to steps of 8, by luminance-scaled chroma distance.</summary>
        public static (Rgb[] Palette, List<byte[,]> Indexed) Quantize(List<Rgba[,]> images,
            IEnumerable<Rgb> protectedColors, int n = 15)
        {
            // Counts opaque pixels for each colour after Snap8, across every image, so a cluster's
            // weight is its pixel coverage over the whole set.
            var counts = new Dictionary<Rgb, int>();
            foreach (var img in images)
                for (int y = img.GetLowerBound(0); y <= img.GetUpperBound(0); y++)
                    for (int x = img.GetLowerBound(1); x <= img.GetUpperBound(1); x++)
                        if (img[y, x].A) { var c = img[y, x].C.Snap8; counts.TryGetValue(c, out int k); counts[c] = k + 1; }

            // Protected colours are snapped the same way so that they match the counted keys. A
            // protected colour that never appears in any image has no effect.
            var prot = new HashSet<Rgb>(protectedColors.Select(c => c.Snap8));
            // Deterministic order at every tie: clusters start sorted by R, G, B.
            var outline = TrainerColors.Outline.Snap8;
            // Each distinct snapped colour starts as its own cluster, weighted by its pixel count.
            // The colour keys are unique, so at most one cluster starts Fixed.
            var clusters = counts.Keys.OrderBy(c => c.R).ThenBy(c => c.G).ThenBy(c => c.B)
                .Select(c => new Cluster { R = c.R, G = c.G, B = c.B, W = counts[c], Members = new List<Rgb> { c },
                                           // Protected colours cost three times as much to merge.
                                           Guard = prot.Contains(c) ? 3.0 : 1.0,
                                           // The outline colour keeps its value.
                                           Fixed = c.Equals(outline) })
                .ToList();

            // Each pass merges the cheapest pair and lowers the count by one until n remain. With
            // n or fewer colours, nothing is merged. Features are recomputed on every pass because
            // the merged cluster has a new colour.
            while (clusters.Count > n)
            {
                int m = clusters.Count;
                var f0 = new double[m]; var f1 = new double[m]; var f2 = new double[m];
                for (int i = 0; i < m; i++) Feat(clusters[i].R, clusters[i].G, clusters[i].B, out f0[i], out f1[i], out f2[i]);
                // The bi < 0 test accepts the first pair examined. After that, the strict < keeps
                // the earliest pair in index order when costs tie.
                double best = 0; int bi = -1, bj = -1;
                for (int i = 0; i < m; i++)
                    for (int j = i + 1; j < m; j++)
                    {
                        // Two fixed clusters are never merged.
                        if (clusters[i].Fixed && clusters[j].Fixed) continue;
                        double d0 = f0[i] - f0[j], d1 = f1[i] - f1[j], d2 = f2[i] - f2[j];
                        // This is a Ward-style cost: squared feature distance times Wi·Wj/(Wi+Wj).
                        // Clusters of 10 and 30 pixels weigh 10·30/40 = 7.5, so small clusters
                        // tend to merge first. Guard then multiplies the cost by 3 for each
                        // protected side, or by 9 if both sides are protected.
                        double cost = (d0*d0 + d1*d1 + d2*d2) * clusters[i].W * clusters[j].W / (clusters[i].W + clusters[j].W);
                        cost *= clusters[i].Guard * clusters[j].Guard;
                        if (bi < 0 || cost < best) { best = cost; bi = i; bj = j; }
                    }
                // A merge carries over at most one Fixed flag, so at most one cluster is ever
                // Fixed. A mergeable pair therefore always exists while more than n clusters
                // remain.
                var A = clusters[bi]; var B = clusters[bj];
                // A fixed or more strongly guarded cluster keeps its colour; otherwise
                // the colours are averaged by weight.
                Cluster keep = A.Fixed ? A : B.Fixed ? B : (A.Guard > B.Guard ? A : (B.Guard > A.Guard ? B : null));
                // The merged cluster keeps every member colour for the lookup table, along with
                // the larger guard and the Fixed flag, so protection carries through later merges.
                var merged = new Cluster { W = A.W + B.W, Members = A.Members.Concat(B.Members).ToList(), Guard = Math.Max(A.Guard, B.Guard), Fixed = A.Fixed || B.Fixed };
                // With equal guards the colour is a weighted mean. R 80 with weight 10 and R 120
                // with weight 30 give (800 + 3600) / 40 = 110. Values stay fractional until the
                // palette is built.
                if (keep != null) { merged.R = keep.R; merged.G = keep.G; merged.B = keep.B; }
                else { merged.R = (A.R * A.W + B.R * B.W) / (A.W + B.W); merged.G = (A.G * A.W + B.G * B.W) / (A.W + B.W); merged.B = (A.B * A.W + B.B * B.W) / (A.W + B.W); }
                // bj is greater than bi, so removing bj first leaves bi pointing at the right
                // cluster. The merged cluster goes to the end of the list, which places it last in
                // later tie-breaks.
                clusters.RemoveAt(bj); clusters.RemoveAt(bi); clusters.Add(merged);
            }

            // Deterministic palette order: fixed first, then lighter first, then
            // the previous order.
            clusters = clusters
                .Select((c, i) => (c, i))
                .OrderBy(t => t.c.Fixed ? 0 : 1)
                .ThenBy(t => { Feat(t.c.R, t.c.G, t.c.B, out var l, out _, out _); return -l; })
                .ThenBy(t => t.i)
                .Select(t => t.c)
                .ToList();

            // Slot 0 keeps its default value and cluster i goes into slot i + 1. With the default
            // n of 15, the clusters fill at most slots 1 to 15.
            var pal = new Rgb[16];
            var lut = new Dictionary<Rgb, byte>();
            for (int i = 0; i < clusters.Count; i++)
            {
                var c = clusters[i];
                // Each channel is rounded half to even and then floored to a multiple of 8. For
                // example, 110.4 rounds to 110 and becomes 104, so an entry can sit up to 7 below
                // the cluster mean.
                pal[i + 1] = new Rgb(PyRound(c.R) / 8 * 8, PyRound(c.G) / 8 * 8, PyRound(c.B) / 8 * 8);
                // Each counted colour is a member of exactly one cluster, so every opaque pixel
                // seen by the counting pass finds its slot here.
                foreach (var m in c.Members) lut[m] = (byte)(i + 1);
            }

            var indexed = new List<byte[,]>();
            foreach (var img in images)
            {
                int h = img.GetLength(0), w = img.GetLength(1);
                // Transparent pixels stay at index 0, the slot that no cluster fills.
                var o = new byte[h, w];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        if (img[y, x].A) o[y, x] = lut[img[y, x].C.Snap8];
                indexed.Add(o);
            }
            // The indexed images come back in the same order as the input list.
            return (pal, indexed);
        }

        /// <summary>
        /// R, G and B are fractional means, and W is the pixel count. Guard is 1 or 3 and
        /// multiplies merge costs. Members lists the snapped colours folded into the cluster.
        /// </summary>
        private sealed class Cluster { public double R, G, B, W, Guard; public List<Rgb> Members; public bool Fixed; }

        // ---- reflection palette: per-channel linear fit of the original pair ----

        public static Rgb[] ReflectionPalette(Rgb[] pal, Rgb[] origPal, Rgb[] origRefl)
        {
            // a and b hold each channel's slope and intercept for reflection = a·original + b.
            // They are fitted by least squares over slots 1 to 15 of the original pair, and slot 0
            // takes no part. All three arrays need at least 16 entries.
            var a = new double[3]; var b = new double[3];
            for (int ch = 0; ch < 3; ch++)
            {
                double sx = 0, sy = 0, sxx = 0, sxy = 0; int nn = 0;
                // nn always ends at 15, one for each slot used.
                for (int i = 1; i < 16; i++)
                {
                    double x = Channel(origPal[i], ch), y = Channel(origRefl[i], ch);
                    sx += x; sy += y; sxx += x * x; sxy += x * y; nn++;
                }
                // den equals 15·Σx² − (Σx)², which is zero only when all fifteen x values are
                // equal.
                double den = nn * sxx - sx * sx;
                // When all fifteen values in a channel are equal, the slope is undetermined. This
                // branch picks the smallest (a, b) that still satisfies a·mx + b = my. For mx = 8
                // and my = 4, a = 32/65 and b = 4/65, and 8a + b = 4.
                if (Math.Abs(den) < 1e-9) { double my = sy / nn, mx = sx / nn; a[ch] = my * mx / (mx * mx + 1); b[ch] = my / (mx * mx + 1); }
                else { a[ch] = (nn * sxy - sx * sy) / den; b[ch] = (sy - a[ch] * sx) / nn; }
            }
            var outp = new Rgb[16];
            // Slot 0 is copied from the original reflection palette, not fitted.
            outp[0] = origRefl[0];
            for (int i = 1; i < 16; i++)
            {
                var five = new int[3];
                for (int ch = 0; ch < 3; ch++)
                {
                    // Applies the fit to the new palette, clamps the result to 0-248 and floors it
                    // to a multiple of 8 below. The 1e-9 stops a result that floating error puts a
                    // hair under a multiple of 8 from dropping a whole step. For example, a = 0.5,
                    // b = 16 and channel 200 give 116, which is stored as 112.
                    double v = Math.Max(0, Math.Min(248, a[ch] * Channel(pal[i], ch) + b[ch] + 1e-9));
                    five[ch] = (int)v / 8 * 8;
                }
                outp[i] = new Rgb(five[0], five[1], five[2]);
            }
            return outp;
        }

        /// <summary>
        /// Returns R for 0, G for 1 and B for any other value.
        /// </summary>
        private static double Channel(Rgb c, int ch) => ch == 0 ? c.R : ch == 1 ? c.G : c.B;
    }
}
