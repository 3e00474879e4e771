/*
 * Merges two edited versions of a text against their common base, line by line. Diff turns each
 * side into hunks that replace ranges of base lines. Merge walks both hunk lists in base order,
 * groups overlapping hunks into regions, and rebuilds each region with Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Plugins.DevTools
{
    public static class TextMerge
    {
        /// <summary>
        /// Replaces base lines from BaseStart up to but not including BaseEnd with Lines; an empty
        /// range is an insertion.
        /// </summary>
        readonly struct Hunk
        {
            public readonly int BaseStart, BaseEnd;
            public readonly string[] Lines;

            public Hunk(int baseStart, int baseEnd, string[] lines)
            {
                BaseStart = baseStart;
                BaseEnd = baseEnd;
                Lines = lines;
            }
        }

        /// <summary>Three way merge. Null when the sides changed the same place differently.</summary>
        public static string? Merge(string baseText, string ours, string theirs)
        {
            string[] b = Lines(baseText), o = Lines(ours), t = Lines(theirs);
            var ho = Diff(b, o);
            var ht = Diff(b, t);

            var result = new List<string>();
            int pos = 0;
            int i = 0, j = 0;
            while (i < ho.Count || j < ht.Count)
            {
                // A region starts at the earliest pending hunk and absorbs hunks from either side
                // that start at or before its end, until none is added.
                int start = Math.Min(i < ho.Count ? ho[i].BaseStart : int.MaxValue,
                             j < ht.Count ? ht[j].BaseStart : int.MaxValue);
                int end = start;
                int ei = i, ej = j;
                bool grew = true;
                while (grew)
                {
                    grew = false;
                    while (ei < ho.Count && ho[ei].BaseStart <= end) { end = Math.Max(end, ho[ei].BaseEnd); ei++; grew = true; }
                    while (ej < ht.Count && ht[ej].BaseStart <= end) { end = Math.Max(end, ht[ej].BaseEnd); ej++; grew = true; }
                }

                for (; pos < start; pos++) result.Add(b[pos]);

                var fromO = Apply(b, ho, i, ei, start, end);
                var fromT = Apply(b, ht, j, ej, start, end);
                // Touching hunks also share a region. With base a,b,c, one side changing b and the
                // other changing c, the results differ (B,c against b,C), so the merge returns
                // null.
                if (ei > i && ej > j && !fromO.SequenceEqual(fromT)) return null;

                // Equal results from both sides are taken once; a region changed by one side only
                // takes that side.
                result.AddRange(ei > i ? fromO : fromT);

                pos = end;
                i = ei;
                j = ej;
            }
            for (; pos < b.Length; pos++) result.Add(b[pos]);

            return string.Join("\n", result);
        }

        static List<string> Apply(string[] b, List<Hunk> hunks, int from, int to, int start, int end)
        {
            var result = new List<string>();
            int at = start;
            for (int k = from; k < to; k++)
            {
                while (at < hunks[k].BaseStart) result.Add(b[at++]);
                result.AddRange(hunks[k].Lines);
                at = hunks[k].BaseEnd;
            }
            while (at < end) result.Add(b[at++]);
            return result;
        }

        /// <summary>
        /// CRLF and lone CR become LF; null reads as one empty line.
        /// </summary>
        static string[] Lines(string text) => (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

        static List<Hunk> Diff(string[] a, string[] b)
        {
            int prefix = 0;
            while (prefix < a.Length && prefix < b.Length && a[prefix] == b[prefix]) prefix++;
            int suffix = 0;
            while (suffix < a.Length - prefix && suffix < b.Length - prefix && a[a.Length - 1 - suffix] == b[b.Length - 1 - suffix]) suffix++;

            int n = a.Length - prefix - suffix, m = b.Length - prefix - suffix;
            var hunks = new List<Hunk>();
            if (n == 0 && m == 0) return hunks;
            // If either middle is empty, or the table would pass 30 million cells, one hunk
            // replaces the whole middle.
            if (n == 0 || m == 0 || (long)n * m > 30_000_000)
            {
                hunks.Add(new Hunk(prefix, prefix + n, b.Skip(prefix).Take(m).ToArray()));
                return hunks;
            }

            var ids = new int[n];
            var jds = new int[m];
            var seen = new Dictionary<string, int>();
            // A shared dictionary gives equal lines equal ids, so lines are compared as integers.
            for (int k = 0; k < n; k++) ids[k] = Id(seen, a[prefix + k]);
            for (int k = 0; k < m; k++) jds[k] = Id(seen, b[prefix + k]);

            // lcs[x, y] is the subsequence length of the middles from x and y on; row n and column
            // m stay 0.
            var lcs = new int[n + 1, m + 1];
            for (int x = n - 1; x >= 0; x--)
                for (int y = m - 1; y >= 0; y--)
                    lcs[x, y] = ids[x] == jds[y] ? lcs[x + 1, y + 1] + 1 : Math.Max(lcs[x + 1, y], lcs[x, y + 1]);

            int xi = 0, yi = 0, hunkA = -1, hunkB = -1;
            void Close() { if (hunkA >= 0) { hunks.Add(new Hunk(prefix + hunkA, prefix + xi, b.Skip(prefix + hunkB).Take(yi - hunkB).ToArray())); hunkA = -1; } }
            while (xi < n || yi < m)
            {
                if (xi < n && yi < m && ids[xi] == jds[yi]) { Close(); xi++; yi++; continue; }
                if (hunkA < 0) { hunkA = xi; hunkB = yi; }
                // The new line is taken while that keeps the subsequence as long. For x,y,z
                // against x,q,z, yi moves, then xi, giving Hunk(1, 2, [q]).
                if (yi < m && (xi == n || lcs[xi, yi + 1] >= lcs[xi + 1, yi])) yi++;
                else xi++;
            }
            Close();
            return hunks;
        }

        static int Id(Dictionary<string, int> ids, string line)
        {
            if (!ids.TryGetValue(line, out int id)) { id = ids.Count; ids[line] = id; }
            return id;
        }
    }
}
