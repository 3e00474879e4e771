/*
 * Maps two-letter codes to country names using an embedded text list, which EnsureLoaded reads
 * once on first use. Index, Name and Find each call it first, then read the cached list and its
 * code-to-position dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Country names by two-letter code, read from an embedded list.
    /// </summary>
    public static class CountryNames
    {
        static List<(string Code, string Name)>? _list;
        static Dictionary<string, int>? _index;

        static void EnsureLoaded()
        {
            if (_list != null) return;

            var list = new List<(string Code, string Name)>();
            try
            {
                using var stream = typeof(CountryNames).Assembly.GetManifestResourceStream("IxbeLia.Assets.Flags.txt");
                using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
                string? line;
                // Only lines with '|' at position 2 count, split into code and name. Any
                // exception, such as a missing resource, ends reading but keeps the lines already
                // read.
                while ((line = reader.ReadLine()) != null)
                    if (line.IndexOf('|') == 2) list.Add((line.Substring(0, 2), line.Substring(3)));
            }
            catch { }

            _index = new Dictionary<string, int>();
            // A code listed twice maps to its last position.
            for (int k = 0; k < list.Count; k++) _index[list[k].Code] = k;
            _list = list;
        }

        /// <summary>Position of the code in the list, or -1.</summary>
        public static int Index(string? code)
        {
            EnsureLoaded();
            return code != null && _index!.TryGetValue(code, out int index) ? index : -1;
        }

        public static string Name(string? code)
        {
            EnsureLoaded();
            if (string.IsNullOrEmpty(code) || code == "xx") return "Unknown";
            int index = Index(code);
            // An unlisted code comes back upper-cased, so "zz" shows as "ZZ".
            return index < 0 ? code.ToUpperInvariant() : _list![index].Name;
        }

        /// <summary>A two-letter code or a (partial) country name to its code. Null if nothing matched.</summary>
        public static string? Find(string text)
        {
            EnsureLoaded();
            // Lower-cased before the code lookup, which uses the dictionary's default
            // case-sensitive comparer.
            text = (text ?? "").Trim().ToLowerInvariant();
            if (text.Length == 0) return null;
            if (text.Length == 2 && _index!.ContainsKey(text)) return text;

            // An exact name match wins over a prefix match, and list order breaks ties. With no
            // match, the default tuple has a null code.
            var hit = _list!.FirstOrDefault(c => c.Name.Equals(text, StringComparison.OrdinalIgnoreCase));
            if (hit.Code == null) hit = _list.FirstOrDefault(c => c.Name.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            return hit.Code;
        }
    }
}
