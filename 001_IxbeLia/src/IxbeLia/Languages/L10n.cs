using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Terraria.Localization;

namespace IxbeLia.Languages
{
    /// <summary>
    /// Translates the mod's own wording into the language of the pack in use.
    /// </summary>
    public static class L10n
    {
        [Setting("Language")]
        public static string Choice = "";

        [Setting("LanguageLogMissing")]
        public static bool LogMissing;

        public const string English = "en";

        public static string ReadError;

        private static readonly object _lock = new object();

        private static Pack _pack;
        private static string _loadedFor;
        private static int _version;

        // Exact keys (no placeholders) - an O(1) lookup.
        private static Dictionary<string, string> _exact = new Dictionary<string, string>();
        // Sentences that carry {0}..{n} - each has a key + a translation, set by its numbers.
        private static List<Template> _templates = new List<Template>();
        // Templates filed under their first bit of fixed wording with that part's length.
        private static Dictionary<int, Dictionary<string, List<Template>>> _byPrefix = new Dictionary<int, Dictionary<string, List<Template>>>();
        private static List<Template> _openStart = new List<Template>();
        private static readonly Dictionary<string, string> _cache = new Dictionary<string, string>(StringComparer.Ordinal);
        private static readonly HashSet<string> _missing = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Matches a context anywhere in a sentence: 2 to 20 lower case letters and "::", not
        /// preceded by a letter, digit, underscore or colon, with something other than spacing
        /// after. "Talk npc::Hello" becomes "Talk Hello", while "a::b" and "npc:: x" stay as they
        /// are.
        /// </summary>
        private static readonly Regex _contexts = new Regex(@"(?<![\w:])[a-z]{2,20}::(?=\S)", RegexOptions.Compiled);

        /// <summary>
        /// Goes up each time a pack is put to use, so text built once can tell it has to be built again.
        /// </summary>
        public static int Version => _version;

        public static string Current { get { EnsureLoaded(); return _pack?.Code ?? English; } }
        public static Pack CurrentPack { get { EnsureLoaded(); return _pack; } }

        /// <summary>
        /// Languages\ in the client folder.
        /// </summary>
        public static string Folder { get { return Path.Combine(ClientSettings.IxbeLiaFolder, "Languages"); } }

        /// <summary>
        /// The sentence in the current language; without a pack or a translation, the English with its context prefixes taken out.
        /// </summary>
        public static string T(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            EnsureLoaded();

            // Without a pack nothing is cached, and the "::" test spares the regex for most
            // sentences.
            if (_pack == null)
                return text.IndexOf("::", StringComparison.Ordinal) < 0 ? text : StripContexts(text);

            lock (_lock)
            {
                if (_cache.TryGetValue(text, out string cached))
                    return cached;

                string translated = Translate(text, 0) ?? (text.IndexOf("::", StringComparison.Ordinal) >= 0 ? StripContexts(text) : text);

                // Past 30000 entries the whole cache is emptied rather than trimmed, which bounds
                // its size; entries are built again as they are asked for.
                if (_cache.Count > 30000)
                    _cache.Clear();
                _cache[text] = translated;

                // Only a result that is the very same string object as the input counts as
                // untranslated. A sentence that came back with its context taken out, or through a
                // context lookup, is never written to the missing list. Each sentence is written
                // at most once per pack, since _missing is emptied only when a pack is put to use.
                if (LogMissing && ReferenceEquals(translated, text) && LooksLikeWords(text) && _missing.Add(text))
                    WriteMissing(text);

                return translated;
            }
        }

        /// <summary>
        /// A built sentence: T the way it is first written, filled into it afterwards so a language can order the words how it likes.
        /// </summary>
        public static string F(string text, params object[] args)
        {
            string shape = T(text);
            try { return string.Format(shape, args); }
            // A pack whose wording asks for a number that was not given is counted as having no translation for it, so the sentence falls back to the mod's own.
            catch (FormatException) { return string.Format(text, args); }
        }

        private static string Translate(string text, int depth)
        {
            if (_exact.TryGetValue(text, out string whole))
                return whole;

            int context = ContextLength(text);
            if (context > 0)
            {
                // A listing under its own context wins above; otherwise the words without the context are looked up, and kept in English when there is none.
                string rest = text.Substring(context);
                // Returning the bare words instead of null means a sentence with a context always
                // counts as handled, so it never reaches the fallback in T nor the missing list.
                return Translate(rest, depth) ?? rest;
            }

            // A sentence whose numbers (or names) differ from the listed ones is matched by shape; the longest fixed wording wins when more than one listing fits, and on a tie the first one found stays.
            string filled = MatchTemplate(text, depth);
            if (filled != null)
                return filled;

            // A translator may list what only the words say and leave the spacing out.
            string core = text.Trim();
            if (core.Length != text.Length && core.Length > 0)
            {
                string inner = Translate(core, depth);
                if (inner != null)
                {
                    int at = text.IndexOf(core, StringComparison.Ordinal);
                    // The spacing goes back around the translation, so "  Hello\n" with "Hello"
                    // listed as "Hallo" gives "  Hallo\n". IndexOf finds the trimmed text right
                    // after the leading spacing, since the trimmed text starts with a non-space
                    // character.
                    return text.Substring(0, at) + inner + text.Substring(at + core.Length);
                }
                // With surrounding spacing the trimmed lookup is the only try; a block of lines is
                // split inside that call instead.
                return null;
            }

            // Some text is several sentences in one block.
            if (depth < 2 && text.IndexOf('\n') >= 0)
            {
                // Splitting on '\n' leaves '\r' on each line of a "\r\n" block; the trimmed lookup
                // above takes care of it and puts the '\r' back.
                string[] lines = text.Split('\n');
                bool any = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    string done = Translate(lines[i], depth + 1);
                    if (done != null)
                    {
                        lines[i] = done;
                        any = true;
                    }
                }
                return any ? string.Join("\n", lines) : null;
            }

            return null;
        }

        private static string MatchTemplate(string text, int depth)
        {
            Template best = null;
            string[] bestParts = null;

            foreach (Template template in Candidates(text))
            {
                string[] parts = template.Match(text);
                // Strictly greater, so on equal fixed wording the candidate met first keeps its
                // place. The prefix groups are gone through before the templates that begin with a
                // hole.
                if (parts != null && (best == null || template.LiteralLength > best.LiteralLength))
                {
                    best = template;
                    bestParts = parts;
                }
            }

            if (best == null)
                return null;

            // Each piece is looked up too, so a name or word in a hole is translated along with
            // the sentence.
            for (int i = 0; i < bestParts.Length; i++)
                if (depth < 2 && bestParts[i] != null)
                    bestParts[i] = Translate(bestParts[i], depth + 1) ?? bestParts[i];

            return best.Fill(bestParts);
        }

        private static IEnumerable<Template> Candidates(string text)
        {
            // One substring and one lookup per distinct length of opening wording, rather than a
            // test against every template. Lengths longer than the sentence cannot match.
            foreach (KeyValuePair<int, Dictionary<string, List<Template>>> length in _byPrefix)
            {
                if (length.Key > text.Length)
                    continue;
                if (length.Value.TryGetValue(text.Substring(0, length.Key), out List<Template> found))
                    foreach (Template template in found)
                        yield return template;
            }
            foreach (Template template in _openStart)
                yield return template;
        }

        /// <summary>
        /// How long a sentence's context prefix is: 2 to 20 lower case letters, then a double colon (npc::..., event::...). 0 when there is none.
        /// </summary>
        public static int ContextLength(string text)
        {
            if (text == null || text.Length < 4)
                return 0;
            int letters = 0;
            while (letters < text.Length && letters < 20 && text[letters] >= 'a' && text[letters] <= 'z')
                letters++;
            // Needs at least one character after "::": "npc::Hello" gives 5 and "npc::" gives 0.
            return letters >= 2 && letters + 2 < text.Length && text[letters] == ':' && text[letters + 1] == ':' ? letters + 2 : 0;
        }

        /// <summary>
        /// The sentence with every context prefix taken out.
        /// </summary>
        public static string StripContexts(string text)
        {
            return string.IsNullOrEmpty(text) ? text : _contexts.Replace(text, "");
        }

        private static bool LooksLikeWords(string text)
        {
            int letters = 0;
            // A text with fewer than three letters, such as "42" or "x:", is not recorded as
            // missing.
            foreach (char c in text)
                if (char.IsLetter(c) && ++letters >= 3)
                    return true;
            return false;
        }

        private static void WriteMissing(string text)
        {
            // Best effort: a line that cannot be written is skipped.
            try
            {
                Directory.CreateDirectory(Folder);
                // One JSON-quoted sentence per line, so a sentence with line breaks stays on one
                // line. The file is named after the pack's code.
                File.AppendAllText(Path.Combine(Folder, "Missing-" + _pack.Code + ".txt"), JsonConvert.ToString(text) + "\n", System.Text.Encoding.UTF8);
            }
            catch { }
        }

        private static List<Pack> _available;
        private static Dictionary<string, string> _catalog;

        /// <summary>
        /// Every language the mod knows: English first, then the rest by name.
        /// </summary>
        public static List<Pack> Available
        {
            get
            {
                if (_available == null)
                    _available = LoadAll();
                return _available;
            }
        }

        /// <summary>
        /// The sentences a translation is measured against, in English.
        /// </summary>
        public static Dictionary<string, string> Catalog
        {
            get
            {
                if (_catalog == null)
                    _catalog = ReadEmbedded(English)?.Strings ?? new Dictionary<string, string>();
                return _catalog;
            }
        }

        // A pack in Languages\ under the same code as a fetched one replaces only the sentences it carries - the rest stay as they were - and is told apart with the Customized mark.

        private static List<Pack> LoadAll()
        {
            // Codes are matched without regard to case, so "DE" and "de" fall on one entry.
            Dictionary<string, Pack> byCode = new Dictionary<string, Pack>(StringComparer.OrdinalIgnoreCase);

            // The packs fetched from the repository go in first; the player's own files go in next and add to them.
            try {
                if (Directory.Exists(LanguageRepo.Folder))
                    foreach (string file in Directory.GetFiles(LanguageRepo.Folder, "*.json"))
                        if (!string.Equals(Path.GetFileName(file), "index.json", StringComparison.OrdinalIgnoreCase))
                        {
                            Pack pack = ReadFile(file);
                            // An English pack from the repository is never taken.
                            if (pack != null && !string.IsNullOrWhiteSpace(pack.Code) && pack.Code != English)
                                byCode[pack.Code] = pack;
                        }
            } catch (Exception e) { ClientLog.LogException(e); }


            try
            {
                if (Directory.Exists(Folder))
                    foreach (string file in Directory.GetFiles(Folder, "*.json"))
                    {
                        Pack pack = ReadFile(file);
                        if (pack == null || string.IsNullOrWhiteSpace(pack.Code))
                            continue;
                        pack.FromFolder = true;
                        // Only a fetched pack is added to. A second user file under the same code
                        // replaces the first whole, so whichever is read later wins.
                        if (byCode.TryGetValue(pack.Code, out Pack existing) && existing != null && !existing.FromFolder)
                        {
                            // Only the sentences the user file carries replace the fetched ones,
                            // and an empty value cannot wipe a fetched translation.
                            foreach (KeyValuePair<string, string> sentence in pack.Strings)
                                if (!string.IsNullOrEmpty(sentence.Value))
                                    existing.Strings[sentence.Key] = sentence.Value;
                            existing.Customized = true;
                            if (!string.IsNullOrWhiteSpace(pack.Name))
                                existing.Name = pack.Name;
                        }
                        else
                            byCode[pack.Code] = pack;
                    }
            }
            catch (Exception e) { ClientLog.LogException(e); }

            // The ones the list carries, unless a fetched or a user pack already stands under the code.
            foreach (LanguageRepo.Entry entry in LanguageRepo.Index)
                if (!byCode.ContainsKey(entry.Code) && entry.Code != English)
                    byCode[entry.Code] = new Pack
                    {
                        Code = entry.Code,
                        Name = string.IsNullOrWhiteSpace(entry.Name) ? entry.Code : entry.Name,
                        EnglishName = string.IsNullOrWhiteSpace(entry.EnglishName) ? (entry.Name ?? entry.Code) : entry.EnglishName,
                        Flag = (entry.Flag ?? "").Trim().ToLowerInvariant(),
                        Author = entry.Author,
                        Remote = true,
                        RemoteCoverage = Math.Max(0f, Math.Min(1f, entry.Percent / 100f)),
                    };

            // English is always offered, even with no file for it.
            if (!byCode.ContainsKey(English))
                byCode[English] = new Pack { Code = English, Name = "English", EnglishName = "English", Flag = "us" };

            // English first, then by EnglishName, falling back to Name.
            return byCode.Values
                .OrderBy(p => p.Code == English ? 0 : 1)
                .ThenBy(p => p.EnglishName ?? p.Name)
                .ToList();
        }

        private static Pack ReadEmbedded(string code)
        {
            try
            {
                using (System.IO.Stream stream = Embedded.Open("IxbeLia.Languages." + code + ".json"))
                {
                    if (stream == null)
                        return null;
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        return Parse(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                return null;
            }
        }

        internal static Pack ReadFile(string file)
        {
            try { return Parse(File.ReadAllText(file, Encoding.UTF8)); }
            catch (Exception e)
            {
                Trace.WriteLine("Language pack " + Path.GetFileName(file) + " could not be read: " + e.Message);
                // Only the last unreadable file is kept here.
                ReadError = Path.GetFileName(file) + ": " + e.Message;
                return null;
            }
        }

        internal static Pack Parse(string json)
        {
            // Malformed JSON throws here; both readers catch it.
            JObject root = JObject.Parse(json);
            Pack pack = new Pack
            {
                Code = ((string)root["Code"])?.Trim(),
                Name = (string)root["Name"],
                EnglishName = (string)root["EnglishName"],
                Flag = ((string)root["Flag"])?.Trim().ToLowerInvariant(),
                Author = (string)root["Author"],
            };

            if (root["Strings"] is JObject strings)
                foreach (JProperty sentence in strings.Properties())
                {
                    string translated = (string)sentence.Value;
                    // Empty translations are dropped, so they neither count toward coverage nor
                    // replace anything.
                    if (!string.IsNullOrEmpty(translated))
                        pack.Strings[sentence.Name] = translated;
                }

            // Name falls back to Code and EnglishName to Name, in that order, so a pack with only
            // a Code still has something to show.
            pack.Name = string.IsNullOrWhiteSpace(pack.Name) ? pack.Code : pack.Name;
            pack.EnglishName = string.IsNullOrWhiteSpace(pack.EnglishName) ? pack.Name : pack.EnglishName;
            return pack;
        }

        public static string WantedCode
        {
            get
            {
                Pack wanted = Find(Wanted());
                // Null for English or for a code no pack answers to.
                return wanted != null && wanted.Code != English ? wanted.Code : null;
            }
        }

        // The player's own pick when there is one; otherwise the language the game itself is already turning its sentences into, so a client in German out of the box already speaks German in the mod too. Whatever it turns out not to cover keeps its English.
        private static string Wanted()
        {
            // An empty Choice follows the game language, so Select("") goes back to it.
            return !string.IsNullOrWhiteSpace(Choice) ? Choice : GameLanguage;
        }

        /// <summary>
        /// Which language the game is turning its own sentences into right now.
        /// </summary>
        public static string GameLanguage
        {
            // Any failure reading the game's culture falls back to English.
            get { try { return Language.ActiveCulture?.Name ?? English; } catch { return English; } }
        }

        public static Pack Find(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return null;
            List<Pack> packs = Available;
            // Exact code first, then by the part before '-' or '_'. With no "de-AT" pack, "de-AT"
            // takes the first of "de" or "de-DE" in list order.
            return packs.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase))
                ?? packs.FirstOrDefault(p => string.Equals(p.Code.Split('-', '_')[0], code.Split('-', '_')[0], StringComparison.OrdinalIgnoreCase));
        }

        private static void EnsureLoaded()
        {
            string wanted = Wanted();
            if (wanted == _loadedFor)
                return;
            lock (_lock)
            {
                // Another caller may have loaded the same choice while this one waited for the
                // lock.
                if (wanted == _loadedFor)
                    return;
                LanguageRepo.Start();
                Pack pack = Find(wanted);
                if (pack != null && pack.Remote)
                    LanguageRepo.Want(pack.Code);
                // A listed pack that is not yet fetched has no sentences, so English stays in use
                // until the list is read again after Reload. _loadedFor is still set, so the
                // request is not repeated on every call.
                Use(pack == null || pack.Code == English || pack.Strings.Count == 0 ? null : pack);
                // Set last, after the new tables are in place.
                _loadedFor = wanted;
            }
        }

        private static void Use(Pack pack)
        {
            Dictionary<string, string> exact = new Dictionary<string, string>(StringComparer.Ordinal);
            List<Template> templates = new List<Template>();
            if (pack != null)
                foreach (KeyValuePair<string, string> sentence in pack.Strings)
                {
                    // A key whose braces do not make a template (no number inside, unclosed, or
                    // under two letters of wording) is kept as a plain sentence with doubled
                    // braces made single, so "{{x}}" is looked up as "{x}".
                    Template template = sentence.Key.IndexOf('{') >= 0 ? Template.Parse(sentence.Key, sentence.Value) : null;
                    if (template != null)
                        templates.Add(template);
                    else
                        exact[Unescape(sentence.Key)] = Unescape(sentence.Value);
                }
            Dictionary<int, Dictionary<string, List<Template>>> byPrefix = new Dictionary<int, Dictionary<string, List<Template>>>();
            List<Template> openStart = new List<Template>();
            foreach (Template template in templates)
            {
                // A template that starts with a hole has no opening wording to file it under, so
                // it is tried against every sentence.
                if (template.First.Length == 0)
                {
                    openStart.Add(template);
                    continue;
                }
                if (!byPrefix.TryGetValue(template.First.Length, out Dictionary<string, List<Template>> group))
                    byPrefix[template.First.Length] = group = new Dictionary<string, List<Template>>(StringComparer.Ordinal);
                if (!group.TryGetValue(template.First, out List<Template> bucket))
                    group[template.First] = bucket = new List<Template>();
                bucket.Add(template);
            }
            // The new tables are built apart and swapped in together. The cache and missing list
            // are emptied so nothing from the last pack is served again, and Version goes up so
            // built text is rebuilt.
            _pack = pack;
            _exact = exact;
            _templates = templates;
            _byPrefix = byPrefix;
            _openStart = openStart;
            _cache.Clear();
            _missing.Clear();
            _version++;
        }

        // Doubled braces in a plain sentence stand for single ones.
        private static string Unescape(string text)
        {
            return text.IndexOf("{{", StringComparison.Ordinal) >= 0 || text.IndexOf("}}", StringComparison.Ordinal) >= 0
                ? text.Replace("{{", "{").Replace("}}", "}")
                : text;
        }

        public static void Select(string code)
        {
            Choice = code ?? "";
            // Cleared so the pack is loaded again even when the code is unchanged; the choice is
            // saved before loading.
            _loadedFor = null;
            ClientSettings.Save();
            EnsureLoaded();
        }

        public static void Reload()
        {
            lock (_lock)
            {
                // The list is built again from disk on the next use; the English catalogue stays
                // as it was.
                _available = null;
                _loadedFor = null;
            }
            EnsureLoaded();
        }

        /// <summary>
        /// The share of the English catalogue a pack has. For a remote pack the listed value stands.
        /// </summary>
        public static float Coverage(Pack pack)
        {
            if (pack == null || pack.Code == English)
                return 1f;
            if (pack.Remote)
                return pack.RemoteCoverage;
            if (pack.CoverageDone < 0f)
            {
                Dictionary<string, string> english = Catalog;
                // The share of English keys the pack lists, so 150 of 200 gives 0.75. It is kept
                // in CoverageDone, where -1 means not yet counted; an empty catalogue gives 0.
                pack.CoverageDone = english.Count == 0 ? 0f : (float)english.Keys.Count(k => pack.Strings.ContainsKey(k)) / english.Count;
            }
            return pack.CoverageDone;
        }

        /// <summary>
        /// One whole language pack: a name for the menu, a flag for it, and every sentence it translates, keyed by the plain English the mod ships.
        /// </summary>
        public sealed class Pack
        {
            public string Code;
            public string Name;
            [JsonIgnore] public bool FromFolder;
            [JsonIgnore] public bool Customized;
            // A pack that is listed but not on disk: only its name, its flag and how much of it is written stand here until it is wanted, and then it is fetched.
            [JsonIgnore] public bool Remote;
            [JsonIgnore] public float RemoteCoverage;
            public string EnglishName;
            public string Flag;
            public string Author;
            public Dictionary<string, string> Strings = new Dictionary<string, string>(StringComparer.Ordinal);
            [JsonIgnore] public float CoverageDone = -1f;
        }

        // A sentence with numbered holes: its English is matched by shape and the pieces are filled into the translation.

        internal sealed class Template
        {
            private readonly string[] _parts;
            private readonly int[] _holes;
            private readonly string _translation;
            public readonly int LiteralLength;

            private Template(string[] parts, int[] holes, string translation)
            {
                _parts = parts;
                _holes = holes;
                _translation = translation;
                // The sum of all fixed wording, used both to pick the best match and to turn down
                // texts too short to hold it.
                LiteralLength = parts.Sum(p => p.Length);
            }

            public string First { get { return _parts[0]; } }

            public static Template Parse(string key, string translation)
            {
                List<string> parts = new List<string>();
                List<int> holes = new List<int>();
                StringBuilder words = new StringBuilder();
                for (int i = 0; i < key.Length; i++)
                {
                    char c = key[i];
                    if (c == '{' && i + 1 < key.Length && key[i + 1] == '{')
                    {
                        words.Append('{');
                        i++;
                    }
                    else if (c == '}' && i + 1 < key.Length && key[i + 1] == '}')
                    {
                        words.Append('}');
                        i++;
                    }
                    else if (c == '{')
                    {
                        int close = key.IndexOf('}', i);
                        // A brace pair that does not hold a whole number, such as "{name}", or an
                        // unclosed one makes this no template at all.
                        if (close < 0 || !int.TryParse(key.Substring(i + 1, close - i - 1), out int number))
                            return null;
                        parts.Add(words.ToString());
                        words.Clear();
                        holes.Add(number);
                        i = close;
                    }
                    else
                        words.Append(c);
                }
                // There is always one more part than holes: "{0} of {1}" gives parts "", " of ",
                // "" and holes 0 and 1.
                parts.Add(words.ToString());

                if (holes.Count == 0)
                    return null;
                // The wording between two numbers has to be there; without it there is nowhere for one number to end and the next to begin.
                for (int i = 1; i < parts.Count - 1; i++)
                    if (parts[i].Length == 0)
                        return null;
                // And there has to be enough of it that no sentence is read out of letters of its own - the = in x={0} is not a sentence.
                if (parts.Sum(p => p.Count(char.IsLetter)) < 2)
                    return null;
                return new Template(parts.ToArray(), holes.ToArray(), translation);
            }

            public string[] Match(string text)
            {
                // LiteralLength keeps the opening and closing wording from sharing letters. For
                // "ab{0}ba", the text "aba" starts with "ab" and ends with "ba", but its 3
                // characters are fewer than the 4 fixed ones, so it is turned down.
                if (!text.StartsWith(_parts[0], StringComparison.Ordinal) || !text.EndsWith(_parts[_parts.Length - 1], StringComparison.Ordinal) || text.Length < LiteralLength)
                    return null;

                // Sized by the highest number, not the count, so values[n] is the piece for {n}.
                // For example, "Deals {0} damage" against "Deals 12 damage" gives at 6, end 8 and
                // values ["12"].
                string[] values = new string[_holes.Max() + 1];
                int at = _parts[0].Length;
                int end = text.Length - _parts[_parts.Length - 1].Length;
                for (int h = 0; h < _holes.Length; h++)
                {
                    int next;
                    if (h == _holes.Length - 1)
                        next = end;
                    else
                    {
                        // The first meeting takes it: nothing says where a hole should end but the wording after it.
                        next = text.IndexOf(_parts[h + 1], at, StringComparison.Ordinal);
                        if (next < 0 || next > end)
                            return null;
                    }
                    // A middle piece that runs into the closing wording leaves at past end, and
                    // the last hole is refused here. A hole may also match nothing, when next
                    // equals at.
                    if (next < at)
                        return null;
                    values[_holes[h]] = text.Substring(at, next - at);
                    at = next + (h == _holes.Length - 1 ? 0 : _parts[h + 1].Length);
                }
                return values;
            }

            public string Fill(string[] values)
            {
                StringBuilder filled = new StringBuilder();
                // For "{0} of {1}" listed as "{1} von {0}", the text "3 of 5" gives "5 von 3".
                for (int i = 0; i < _translation.Length; i++)
                {
                    char c = _translation[i];
                    if (c == '{' && i + 1 < _translation.Length && _translation[i + 1] == '{')
                    {
                        filled.Append('{');
                        i++;
                    }
                    else if (c == '}' && i + 1 < _translation.Length && _translation[i + 1] == '}')
                    {
                        filled.Append('}');
                        i++;
                    }
                    else if (c == '{')
                    {
                        int close = _translation.IndexOf('}', i);
                        // A hole that is not a number, or is outside the values, is written out as
                        // it stands, one character at a time.
                        if (close > 0 && int.TryParse(_translation.Substring(i + 1, close - i - 1), out int number) && number >= 0 && number < values.Length)
                        {
                            // A number the English never used is null in values and adds nothing.
                            filled.Append(values[number]);
                            i = close;
                        }
                        else
                            filled.Append(c);
                    }
                    else
                        filled.Append(c);
                }
                return filled.ToString();
            }
        }
    }
}
