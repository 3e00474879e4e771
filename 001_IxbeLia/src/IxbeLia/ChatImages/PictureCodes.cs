using System.Collections.Generic; // List<T>
using System.Linq;
using System.Text; // StringBuilder
using System.Text.RegularExpressions;
using IxbeLia.Core;

namespace IxbeLia.ChatImages
{
    // A magic link packs one Imgur link into a few English words between «» guillemets, so every
    // client that knows the words can turn it back into the link.
    //
    // The link in binary is: the id in base 62, its length and the extension, a byte per word, and a
    // checksum byte behind them: words that do not make a valid code stay text.
    public static class PictureCodes
    {
        // The most characters Group puts into one message
        public const int MaxPerMessage = 100;

        [Setting("ChatImagesCodes")]
        public static bool Enabled = true;
        private const string Base62 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private static readonly string[] Extensions = { "png", "jpg", "gif", "webp" };
        private const int Bits = 8, Mod = 256;   // a word per byte

        // The 256 words, a byte's value being its word's place. Fixed once released: changing a word
        // or the order would turn the links already posted into other pictures.
        private static readonly string[] Words =
            ("able acid aged also area army away baby back ball band bank base bath bear beat " +
             "bell belt best bird blow blue boat body bone book boot born boss both bowl busy cake " +
             "call calm camp card care case cash cast cat city clay club coal coat code cold cook " +
             "cool copy corn cost crew crop cube cute dark data dawn deal dear deep desk diet dirt " +
             "dish dock door down draw drop drum duck dust duty each easy echo edge epic even exit " +
             "face fact fair fall farm fast fear feel fern film fire fish five flag flat flow foam " +
             "fog folk food foot fork form fort four free frog fuel full fun game gate gear gift " +
             "girl glad glow goal goat gold golf good gray grid grow gulf hair half hall hand hard " +
             "harp hat hawk head heat help herb hero high hill hint home hope horn host hour huge " +
             "idea inch iron item jade jazz jump just keen keep kept kind king kite knee lake lamp " +
             "land lane last late lava lazy leaf left lemon life lift light lime line lion list " +
             "live loaf lock long loop lord loud love luck lucky magic main map mark mask meal meat " +
             "melt milk mind mint moon moss most moth move much mud nail name navy near neat nest " +
             "news nice nine node noon nose note oak oat ocean odd oil old open oven over owl pack " +
             "page pain pale park part path peak pear pink pine pipe plan play plum poem pond pool " +
             "pork ruby").Split(' ');
        private static readonly Dictionary<string, int> _index =
            Words.Select((w, i) => new KeyValuePair<string, int>(w, i)).ToDictionary(p => p.Key, p => p.Value);

        // «word word word...»: what gets posted
        private static readonly Regex _code = new Regex(@"«([a-z]+(?: [a-z]+){1,10})»", RegexOptions.Compiled);
        /// <summary>
        /// Only https i.imgur.com links with a 5 to 9 character id and a lower-case extension from
        /// the four get packed. Anything else is posted as the link itself.
        /// </summary>
        private static readonly Regex _link = new Regex(@"^https://i\.imgur\.com/([A-Za-z0-9]{5,9})\.(png|jpg|gif|webp)$",
                                                        RegexOptions.Compiled);

        public static string Encode(string link)
        {
            List<int> bytes = Enabled ? ToBytes(link) : null;
            return bytes == null ? link : "«" + string.Join(" ", bytes.Select(b => Words[b])) + "»";
        }

        public static List<int> ToBytes(string link)
        {
            Match m = link == null ? null : _link.Match(link);
            if (m == null || !m.Success) return null;

            string id = m.Groups[1].Value;
            ulong code = 0;
            // The id read as a base-62 number, first character most significant.
            foreach (char c in id) code = code * 62 + (ulong) Base62.IndexOf(c);
            // code = (id * 5 + (length - 5)) * 4 + extension index. For example, a 7-character jpg
            // id gives (id * 5 + 2) * 4 + 1. A 9-character id still stays below 2^64, so it fits
            // in eight bytes.
            code = (code * 5 + (ulong) (id.Length - 5)) * 4 + (ulong) System.Array.IndexOf(Extensions, m.Groups[2].Value.ToLowerInvariant());

            List<int> bytes = new List<int>();
            // Lowest byte first, and at least one byte even when code is 0. For example, 0x1234
            // gives 0x34 then 0x12.
            while (true) { bytes.Add((int) (code & (Mod - 1))); code >>= Bits; if (code == 0) break; }
            // The checksum always goes last, which is where FromBytes looks for it.
            bytes.Add(Check(bytes));
            return bytes;
        }

        // The words for some bytes, in the order given
        internal static string WordsOf(IEnumerable<int> bytes) { return string.Join(" ", bytes.Select(b => Words[b])); }

        // The byte a word stands for, or -1 if it is not one of them
        internal static int ByteOf(string word)
        {
            int i;
            return _index.TryGetValue(word, out i) ? i : -1;
        }

        public static string Decode(string words)
        {
            string[] parts = (words ?? "").Split(' ');
            List<int> bytes = new List<int>();
            foreach (string w in parts)
            {
                int b;
                // Any word outside the list makes the whole code plain text. That includes the
                // empty word from a doubled space.
                if (!_index.TryGetValue(w, out b)) return null;    // a word that was not meant as one
                bytes.Add(b);
            }
            return FromBytes(bytes);
        }

        public static string FromBytes(List<int> bytes)
        {
            // Fewer than two bytes cannot hold a byte of link and a checksum.
            if (bytes == null || bytes.Count < 2 || bytes.Count > 9) return null;   // at most eight bytes of link and the checksum byte

            int check = bytes[bytes.Count - 1];
            bytes = bytes.GetRange(0, bytes.Count - 1);
            // The checksum depends on the count and the order, so dropped, added or swapped words
            // mostly fail here.
            if (Check(bytes) != check) return null;

            ulong code = 0;
            // The last byte becomes the most significant, the reverse of ToBytes.
            for (int i = bytes.Count - 1; i >= 0; i--) code = (code << Bits) | (uint) bytes[i];

            // Unpacked in the reverse order of packing: extension, then length, then id digits
            // from the last.
            string ext = Extensions[code % 4];
            code /= 4;
            int length = (int) (code % 5) + 5;
            code /= 5;
            char[] id = new char[length];
            for (int i = length - 1; i >= 0; i--) { id[i] = Base62[(int) (code % 62)]; code /= 62; }
            if (code != 0) return null;        // more than one id holds

            return "https://i.imgur.com/" + new string(id) + "." + ext;
        }

        private static int Check(List<int> bytes)
        {
            // Seeded with the count, so the same bytes in a list of another length sum
            // differently. Each step keeps s within 0 to 255.
            int s = 90 + bytes.Count * 17;
            foreach (int b in bytes) s = (s * 31 + b + 7) & (Mod - 1);
            return s;
        }

        // The text with each code replaced by its link; what is no code stays as written
        public static string Expand(string text)
        {
            return string.IsNullOrEmpty(text) || text.IndexOf('«') < 0
                ? text
                : _code.Replace(text, m => Decode(m.Groups[1].Value) ?? m.Value);
        }

        // Where the shown text differs from the original one, the shown text loses its codes and gets
        // the links packed in the original behind it; otherwise it is expanded as it is.
        public static string ExpandShown(string shown, string original)
        {
            if (shown == original || string.IsNullOrEmpty(original) || original.IndexOf('«') < 0)
                return Expand(shown);

            List<string> links = Links(original);
            if (links.Count == 0) return Expand(shown);
            // The codes are cut from the shown text and trailing spaces trimmed. The original's
            // links then follow after one space, in order.
            return _code.Replace(shown ?? "", m => Decode(m.Groups[1].Value) != null ? "" : m.Value).TrimEnd() + " " + string.Join(" ", links);
        }

        // The links packed in a message, in the order they are there
        public static List<string> Links(string text)
        {
            List<string> links = new List<string>();
            if (!string.IsNullOrEmpty(text) && text.IndexOf('«') >= 0)
                foreach (Match m in _code.Matches(text))
                {
                    string link = Decode(m.Groups[1].Value);
                    if (link != null) links.Add(link);
                }
            return links;
        }

        // The links encoded and filled into messages of up to MaxPerMessage characters, in the order
        // they are given. Empty input, no messages.
        public static List<string> Group(IEnumerable<string> links)
        {
            List<string> messages = new List<string>();
            StringBuilder line = new StringBuilder();
            foreach (string link in links)
            {
                string code = Encode(link);
                // A new message starts only when the line already holds something. A code or
                // unpackable link longer than MaxPerMessage therefore still gets a message of its
                // own.
                if (line.Length > 0 && line.Length + 1 + code.Length > MaxPerMessage)
                {
                    messages.Add(line.ToString());
                    line.Clear();
                }
                if (line.Length > 0) line.Append(' ');
                line.Append(code);
            }
            if (line.Length > 0) messages.Add(line.ToString());
            return messages;
        }
    }
}
