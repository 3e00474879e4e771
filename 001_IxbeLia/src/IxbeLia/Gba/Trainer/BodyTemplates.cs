/*
 * Reads every frame of the trainer looks from the ROM and separates each into head and body. Load
 * fills Kind, Off and Idx, and Analyse must run afterwards to fill the rest of each BodyFrame.
 * Analyse builds head templates from the first three "normal" frames. It slides those templates
 * over each frame to find the head, which sets the direction and anchor. It then erases the head,
 * the outline above the neck, hat colours near the anchor and, for the female sprite when asked,
 * leaf hair. Each remaining body pixel then gets a role and tone from the game's per-colour,
 * per-zone tables.
 */
using System;
using System.Collections.Generic;

namespace IxbeLia.Gba.Trainer
{
    // One frame of a trainer sprite, and what the analysis found in it.
    public sealed class BodyFrame
    {
        public string Kind;
        public int Off;
        /// <summary>
        /// Palette indices indexed [y, x]; 0 counts as an empty pixel everywhere in this code.
        /// </summary>
        public byte[,] Idx;
        public HeadDir Dir;
        public double AnchorX;         // in pixels
        public double AnchorY;
        public byte[,] Body;           // head-less
        public BodyRole[,] Roles;      // per pixel: which part of the sprite it is
        public byte[,] Tones;          // per pixel: its tone
        /// <summary>
        /// Row of the neck in this frame: the game's NeckY shifted by the head's vertical offset.
        /// </summary>
        public int Neck;
    }

    // Splits the trainer sprite's frames into head and body, and labels the body's pixels.
    public static class BodyTemplates
    {
        /// <summary>
        /// Palette index of the outline colour.
        /// </summary>
        private const int OutlineIdx = 15;

        // Every frame of every look, the male or the female sprite, read from the ROM.
        public static List<BodyFrame> Load(FireRedRom rom, bool red)
        {
            var frames = new List<BodyFrame>();
            // Item2 or Item3 of each look selects the male or female frames, and Item4 is passed
            // along to Frames.
            foreach (var look in rom.Game.Looks)
                foreach (var f in rom.Frames(red ? look.Item2 : look.Item3, look.Item4))
                    frames.Add(new BodyFrame { Kind = look.Item1, Off = f.Item1, Idx = rom.ReadFrame(f.Item1, f.Item2, f.Item3) });
            return frames;
        }

        /// <summary>
        /// Parallel arrays, one entry per non-empty template pixel: its row, its column and its
        /// palette index.
        /// </summary>
        private struct Template { public int[] Ys, Xs; public byte[] V; }

        // One head template per direction, everything above the neck in the first three normal
        // frames; the right one is the left one mirrored.
        private static Tuple<HeadDir, Template>[] HeadTemplates(List<BodyFrame> frames, int neckY)
        {
            // Needs at least three frames of kind "normal", taken as down, up and left in that
            // order.
            var normal = frames.FindAll(f => f.Kind == "normal");
            Template Of(byte[,] idx)
            {
                var ys = new List<int>();
                var xs = new List<int>();
                var vs = new List<byte>();
                int w = idx.GetLength(1);
                for (int y = 0; y < neckY; y++)
                    for (int x = 0; x < w; x++)
                        if (idx[y, x] > 0) { ys.Add(y); xs.Add(x); vs.Add(idx[y, x]); }
                return new Template { Ys = ys.ToArray(), Xs = xs.ToArray(), V = vs.ToArray() };
            }
            var side = Of(normal[2].Idx);
            // Columns mirror as x to 15 - x, so column 3 of the left view becomes column 12 of the
            // right view.
            int[] mirrored = Array.ConvertAll(side.Xs, x => OutlineIdx - x);
            return new[]
            {
                Tuple.Create(HeadDir.Down, Of(normal[0].Idx)),
                Tuple.Create(HeadDir.Up, Of(normal[1].Idx)),
                Tuple.Create(HeadDir.Left, side),
                Tuple.Create(HeadDir.Right, new Template { Ys = side.Ys, Xs = mirrored, V = side.V }),
            };
        }

        // Where the head templates fit best: each matching pixel counts, each empty pixel under
        // the template costs 0.6.
        private static Tuple<double, int, int, int> LocateHead(byte[,] idx, Tuple<HeadDir, Template>[] temps)
        {
            int h = idx.GetLength(0), w = idx.GetLength(1);
            // If no offset fits any template, the result stays at template 0 with offset (0, 0).
            double best = -1e9;
            int bestIndex = 0, bestDx = 0, bestDy = 0;
            for (int t = 0; t < temps.Length; t++)
            {
                var tmp = temps[t].Item2;
                int minY = int.MaxValue, maxY = int.MinValue, minX = int.MaxValue, maxX = int.MinValue;
                for (int i = 0; i < tmp.Ys.Length; i++) { if (tmp.Ys[i] < minY) minY = tmp.Ys[i]; if (tmp.Ys[i] > maxY) maxY = tmp.Ys[i]; if (tmp.Xs[i] < minX) minX = tmp.Xs[i]; if (tmp.Xs[i] > maxX) maxX = tmp.Xs[i]; }
                // Vertical offsets run from -12 to h - 17 and horizontal ones from -4 to w - 13.
                // Offsets that would put any template pixel outside the frame are skipped.
                for (int dy = -12; dy < h - 16; dy++)
                {
                    if (minY + dy < 0 || maxY + dy >= h) continue;
                    for (int dx = -4; dx < w - 12; dx++)
                    {
                        if (minX + dx < 0 || maxX + dx >= w) continue;
                        int matched = 0, empty = 0;
                        for (int i = 0; i < tmp.Ys.Length; i++)
                        {
                            byte v = idx[tmp.Ys[i] + dy, tmp.Xs[i] + dx];
                            if (v == tmp.V[i]) matched++;
                            if (v == 0) empty++;
                        }
                        // For example, 40 matches with 5 empty pixels score 40 - 0.6 * 5 = 37.
                        // Because the comparison is strict, ties keep the earlier template and
                        // offset.
                        double score = matched - 0.6 * empty;
                        if (score > best) { best = score; bestIndex = t; bestDx = dx; bestDy = dy; }
                    }
                }
            }
            return Tuple.Create(best, bestIndex, bestDx, bestDy);
        }

        public static void Analyse(List<BodyFrame> frames, TrainerGame game, bool red)
        {
            var temps = HeadTemplates(frames, game.NeckY);
            var roles = red ? game.MaleRoles : game.FemaleRoles;
            var hat = red ? game.MaleHat : game.FemaleHat;
            foreach (var fr in frames)
            {
                var loc = LocateHead(fr.Idx, temps);
                int best = loc.Item2, bestDx = loc.Item3, bestDy = loc.Item4;
                fr.Dir = temps[best].Item1;
                // The side views are centred half a pixel further left, mirrored for the right one.
                double tileCenter = fr.Dir == HeadDir.Left || fr.Dir == HeadDir.Right ? 7.5 : 8;
                double flip = fr.Dir == HeadDir.Right ? 16 - tileCenter : tileCenter;
                // Worked: a Left head found at dx 2 gives AnchorX 7.5 + 2 = 9.5, and a Right head
                // at dx 2 gives 16 - 7.5 + 2 = 10.5.
                fr.AnchorX = flip + bestDx;
                fr.AnchorY = game.AnchorY + bestDy;

                // A copy, so Idx keeps the full sprite with its head.
                var noHead = (byte[,])fr.Idx.Clone();
                int fh = noHead.GetLength(0), fw = noHead.GetLength(1);
                var temp = temps[best].Item2;
                // Every template position is cleared, whether or not that pixel actually matched.
                for (int i = 0; i < temp.Ys.Length; i++) noHead[temp.Ys[i] + bestDy, temp.Xs[i] + bestDx] = 0;
                // The neck row, measured from the anchor; the outline above it goes.
                int neck = (int)Math.Round(fr.AnchorY + game.NeckY - game.AnchorY);
                // Only rows 0 to neck - 2 are cleared, so the outline in the row just above the
                // neck stays.
                for (int y = 0; y < Math.Min(fh, Math.Max(0, neck - 1)); y++)
                    for (int x = 0; x < fw; x++)
                        if (noHead[y, x] == OutlineIdx) noHead[y, x] = 0;
                // Hat colours above the neck within 8.5 pixels of the anchor go too.
                var removed = hat;
                for (int y = 0; y < fh; y++)
                    for (int x = 0; x < fw; x++)
                    {
                        // The distance is measured from the pixel's centre, hence the added 0.5.
                        double dx = x + 0.5 - fr.AnchorX;
                        double dy = y + 0.5 - fr.AnchorY;
                        if (y < neck && Math.Sqrt(dx * dx + dy * dy) < 8.5 && Array.IndexOf(removed, noHead[y, x]) >= 0)
                            noHead[y, x] = 0;
                    }
                // Only the female sprite, and only when the game asks for it.
                if (!red && game.StripFemaleHair) noHead = StripLeafHair(noHead, neck);
                fr.Body = noHead;
                fr.Neck = neck;

                fr.Roles = new BodyRole[fh, fw];
                fr.Tones = new byte[fh, fw];
                for (int y = 0; y < fh; y++)
                {
                    // Three zones: down to 4 rows below the neck, the 2 rows after, and the rest.
                    int zone = y < neck + 4 ? 0 : y < neck + 6 ? 1 : 2;
                    for (int x = 0; x < fw; x++)
                    {
                        ZoneRoles zr;
                        // Colours without an entry keep role None and tone 0.
                        if (!roles.TryGetValue(noHead[y, x], out zr)) continue;
                        var m = zr.Zones[zone];
                        if (m.Item1 == BodyRole.None) continue;
                        // Apart from skin, nothing more than 7 pixels from the anchor is labelled.
                        if (m.Item1 != BodyRole.Skin && Math.Abs(x + 0.5 - fr.AnchorX) > 7) continue;
                        fr.Roles[y, x] = m.Item1;
                        fr.Tones[y, x] = m.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Palette indices 1 and 4 count as leaf hair.
        /// </summary>
        private static bool IsLeafHair(int c) { return c == 1 || c == 4; }

        /// <summary>
        /// Each leaf-hair pixel is either recoloured or erased, judged by the other colours in its
        /// own row. Positions are collected first but rows are changed in place, so a pixel
        /// recoloured earlier counts as a neighbour for later pixels in that row.
        /// </summary>
        private static byte[,] StripLeafHair(byte[,] body, int neck)
        {
            var f = (byte[,])body.Clone();
            int h = f.GetLength(0), w = f.GetLength(1);
            var found = new List<Tuple<int, int>>();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (IsLeafHair(f[y, x])) found.Add(Tuple.Create(y, x));
            foreach (var p in found)
            {
                int y = p.Item1, x = p.Item2;
                var left = new List<int>();
                var right = new List<int>();
                for (int i = 0; i < x; i++) { int c = f[y, i]; if (c != 0 && !IsLeafHair(c)) left.Add(c); }
                for (int i = x + 1; i < w; i++) { int c = f[y, i]; if (c != 0 && !IsLeafHair(c)) right.Add(c); }
                bool near = false;
                if (left.Count > 0 && right.Count > 0)
                {
                    // The nearest three non-hair colours on each side are checked. If any of them
                    // is not outline, the hair pixel lies inside the figure and is recoloured:
                    // 0x05 above neck + 4, and 0x0C from there down.
                    for (int i = Math.Max(0, left.Count - 3); i < left.Count && !near; i++) near = left[i] != OutlineIdx;
                    for (int i = 0; i < Math.Min(3, right.Count) && !near; i++) near = right[i] != OutlineIdx;
                }
                f[y, x] = (byte)(near ? (y < neck + 4 ? 0x05 : 0x0C) : 0);
            }
            // Twice: outline pixels that touch no colour but outline are dropped.
            for (int pass = 0; pass < 2; pass++)
            {
                var ends = new List<Tuple<int, int>>();
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        if (f[y, x] != OutlineIdx) continue;
                        bool joined = false;
                        // Only the four direct neighbours count; diagonals do not join an outline
                        // pixel to a colour.
                        int[][] around = { new[] { y - 1, x }, new[] { y + 1, x }, new[] { y, x - 1 }, new[] { y, x + 1 } };
                        foreach (var a in around)
                        {
                            if (a[0] < 0 || a[0] >= h || a[1] < 0 || a[1] >= w) continue;
                            int c = f[a[0], a[1]];
                            if (c == 0 || c == OutlineIdx) continue;
                            joined = true;
                        }
                        if (!joined) ends.Add(Tuple.Create(y, x));
                    }
                // Removals are applied after the scan, so within one pass the result does not
                // depend on scan order.
                foreach (var p in ends) f[p.Item1, p.Item2] = 0;
            }
            return f;
        }
    }
}
