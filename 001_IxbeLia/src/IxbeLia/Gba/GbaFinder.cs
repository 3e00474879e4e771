/*
 * Builds a searchable list of free Game Boy Advance and DS games from several web catalogues and
 * downloads a chosen game into the ROM folder. Load runs on a background thread from Low: it shows
 * the cached list, then may fetch every site, publish the result and rewrite the cache. Search
 * filters the published Games and can start a background Game Jolt and archive.org search, whose
 * results wait in a shared dictionary keyed by the search words. Get picks a download path by the
 * game's source, keeps a file only if HoldsGame accepts it, records it in got.json and queues the
 * game on Finished. Covers are decoded on background threads, at most four at once, and handed
 * over once through TakePicture. Folder and RomFolder must be set before any of this runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IxbeLia.Core;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Gba
{
    /// <summary>Where a found game comes from. Kept in the cached lists as a number, so new ones go at the end.</summary>
    public enum FinderSource { HomebrewHub, UniversalDb, Itch, GameJolt, Archive }

    /// <summary>How getting a found game is going.</summary>
    public enum FinderStatus { None, Working, Done, Failed }

    /// <summary>
    /// Free Game Boy Advance and DS games: the catalogues of Homebrew Hub, Universal-DB and itch.io,
    /// kept on this computer for a day, and Game Jolt and archive.org asked as you type. Getting a game
    /// downloads it into GBA/Roms/Downloads and hands it to the console.
    /// </summary>
    public static class GbaFinder
    {
        // The sites, settings so that a run can point them elsewhere.
        [Setting("FinderHomebrewHub")]
        public static string HomebrewHubSite = "https://hh3.gbdev.io";
        [Setting("FinderUniversalDb")]
        public static string UniversalDbSite = "https://db.universal-team.net";
        [Setting("FinderItch")]
        public static string ItchSite = "https://itch.io";
        [Setting("FinderGameJolt")]
        public static string GameJoltSite = "https://gamejolt.com";
        [Setting("FinderArchive")]
        public static string ArchiveSite = "https://archive.org";

        /// <summary>The list cache and the record of what was got; set by the window before anything else.</summary>
        public static string Folder;
        /// <summary>Where downloaded games go.</summary>
        public static string RomFolder;

        /// <summary>Replaced whole on each load, never changed in place.</summary>
        public static List<FoundGame> Games { get; private set; } = new List<FoundGame>();
        /// <summary>
        /// Set by Load and cleared in its worker's finally block; while it is true, Load returns at
        /// once without starting another load.
        /// </summary>
        public static volatile bool Loading;
        /// <summary>
        /// Progress counters for Load, updated with Interlocked from the worker. LoadTotal starts
        /// at one step per site call (6) and grows by the Homebrew Hub pages past the first;
        /// LoadDone counts finished steps.
        /// </summary>
        public static int LoadTotal, LoadDone;
        /// <summary>
        /// The message of whatever stopped Load; this includes Fetch's exception when no site gave
        /// any game and at least one failed.
        /// </summary>
        public static volatile string LoadProblem;
        /// <summary>
        /// The time of the shown list: the cache file's last write time in UTC, or the moment a
        /// fresh fetch was published.
        /// </summary>
        public static DateTime LoadedAt;

        /// <summary>Online searches running now, and a number that goes up when one brings results.</summary>
        public static int OnlineSearches;
        /// <summary>
        /// Incremented after an online search has stored its results, so a changed value means
        /// Search may now merge new games.
        /// </summary>
        public static int OnlineVersion;

        /// <summary>Games whose files have arrived, for the window to add.</summary>
        public static readonly ConcurrentQueue<FoundGame> Finished = new ConcurrentQueue<FoundGame>();

        /// <summary>A problem worth showing the player as it is.</summary>
        public sealed class FinderException : Exception
        {
            public FinderException(string message) : base(message) { }
        }

        /// <summary>One file a game page offers, and how well its name says it is the game wanted.</summary>
        public sealed class Upload
        {
            public string Id, Name, SizeText;
            public bool ForComputers;
            /// <summary>
            /// Set by the score function ScoredUploads is given; FromItch drops uploads scoring -8
            /// or less.
            /// </summary>
            public int Score;
        }

        /// <summary>Tries one download; null with the reason in <paramref name="why"/> when it isn't the game.</summary>
        public delegate List<string> TryFile(string url, ref string why);

        /// <summary>A cover, decoded: Argb holds one pixel per int, alpha in the top byte.</summary>
        public sealed class Picture
        {
            public int Width, Height;
            /// <summary>
            /// Row-major, Width × Height entries, copied from a 32-bit ARGB bitmap.
            /// </summary>
            public int[] Argb;
        }

        /// <summary>
        /// Each tag is fetched as its own step. Games from the DS tags get Ds set. A game listed
        /// under more than one tag is kept only under the first tag that returns it.
        /// </summary>
        private static readonly (string Tag, bool Ds)[] ItchTags =
            { ("tag-game-boy-advance", false), ("tag-gba", false), ("tag-nintendo-ds", true), ("tag-nds", true) };

        /// <summary>
        /// Both files sit under Folder, so Folder must be set before Load, Get or AlreadyGot run.
        /// </summary>
        private static string CacheFile => Path.Combine(Folder, "games.json");
        private static string GotFile => Path.Combine(Folder, "got.json");

        static GbaFinder()
        {
            // ORs TLS 1.2 into the allowed protocols and keeps the ones already allowed. It runs
            // once, before any request this class makes.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        // ------------------------------------------------------------ the list

        /// <summary>Shows the kept list at once, and asks the sites again when it is a day old or <paramref name="force"/> says so.</summary>
        public static void Load(bool force = false)
        {
            if (Loading) return;
            Loading = true;
            LoadProblem = null;
            LoadDone = 0;
            // Two catalogue steps plus one per itch.io tag; FetchHomebrewHub adds its extra pages
            // later.
            LoadTotal = 2 + ItchTags.Length;
            // The work runs on a thread of its own, so Load returns before anything is read or
            // fetched.
            Low(delegate
            {
                try
                {
                    var cached = ReadCache(out DateTime when);
                    if (cached != null)
                    {
                        // The cached list is shown first, so the window has games while the sites
                        // are asked.
                        Publish(cached, when);
                        // A cache younger than a day ends the load here, unless force is set. With
                        // no readable cache, the code always goes on to fetch.
                        if (!force && DateTime.UtcNow - when < TimeSpan.FromHours(24)) return;
                    }
                    var fresh = Fetch();
                    // An empty fetch changes nothing: the cached list stays shown and the cache
                    // file is left as it was.
                    if (fresh.Count > 0)
                    {
                        Publish(fresh, DateTime.UtcNow);
                        WriteCache(fresh);
                    }
                }
                catch (Exception e)
                {
                    LoadProblem = e.Message;
                    ClientLog.LogException(e);
                }
                finally { Loading = false; }
            });
        }

        private static void Publish(List<FoundGame> games, DateTime stamp)
        {
            // Games are indexed before Games is swapped, so Search never meets a published game
            // whose SearchTitle is null. Readers holding the old list keep it unchanged.
            foreach (var g in games) Index(g);
            Games = games;
            LoadedAt = stamp;
        }

        private static void Index(FoundGame g)
        {
            // Lowercased so Search can match lowercased words with a plain Contains; a null title
            // becomes an empty string.
            g.SearchTitle = (g.Title ?? "").ToLowerInvariant();
            // Null fields concatenate as empty text and null Tags as nothing, so the string is
            // never null.
            g.SearchText = (g.Author + " " + g.Blurb + " " + g.Description + " " + g.Genre + " " + string.Join(" ", g.Tags ?? new string[0])).ToLowerInvariant();
        }

        /// <summary>Each site on its own: one failing still lets the others' games through.</summary>
        private static List<FoundGame> Fetch()
        {
            var games = new List<FoundGame>();
            string problem = null;
            // Runs one site call, keeps the message of the latest failure, and counts the step as
            // done whether it worked or not.
            void Step(Func<IEnumerable<FoundGame>> site)
            {
                try { games.AddRange(site()); }
                catch (Exception e) { problem = e.Message; }
                Interlocked.Increment(ref LoadDone);
            }
            Step(FetchHomebrewHub);
            Step(FetchUniversalDb);
            var seen = new HashSet<string>();
            foreach (var (tag, ds) in ItchTags)
                Step(() => FetchItch(tag, ds).Where(g => seen.Add(g.Key)).ToList());
            // A site failure is raised only when nothing at all came back. Otherwise the games of
            // the sites that answered are returned.
            if (games.Count == 0 && problem != null) throw new InvalidOperationException(problem);
            return games;
        }

        private static IEnumerable<FoundGame> FetchHomebrewHub()
        {
            var games = new List<FoundGame>();
            // Base address of each game's folder of files; covers and downloads are built from it
            // and the slug.
            string files = HomebrewHubSite + "/static/database-gba/entries";
            // pages starts at 1 and is replaced by page_total after each request, with 50 pages as
            // the most read.
            for (int page = 1, pages = 1; page <= pages && page <= 50; page++)
            {
                var data = JObject.Parse(GetText(HomebrewHubSite + "/api/search?platform=GBA&page=" + page, null));
                pages = (int?)data["page_total"] ?? 1;
                // With page_total 3, page 1 adds 2 to LoadTotal, pages 2 and 3 each add 1 to
                // LoadDone, and the Step wrapper adds the last 1, so the three pages make three
                // steps.
                if (page == 1 && pages > 1) Interlocked.Add(ref LoadTotal, Math.Min(50, pages) - 1);
                else if (page > 1) Interlocked.Increment(ref LoadDone);
                foreach (JObject e in data["entries"] ?? new JArray())
                {
                    string slug = (string)e["slug"];
                    // Only files named .gba or .zip count. An entry with none of them, or with no
                    // slug, is skipped.
                    string[] roms = (e["files"] ?? new JArray()).Select(f => (string)f["filename"])
                        .Where(f => f != null && (f.EndsWith(".gba", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))).ToArray();
                    if (slug == null || roms.Length == 0) continue;
                    string shot = (string)e["screenshots"]?.FirstOrDefault();
                    // HhBase, HhSlug and HhFiles are what the download switch later uses to build
                    // each file's address.
                    games.Add(new FoundGame
                    {
                        Key = "hh:" + slug, Source = FinderSource.HomebrewHub,
                        Title = (string)e["title"] ?? slug,
                        Author = Text(e["developer"]),
                        Description = (string)e["description"],
                        Genre = (string)e["typetag"],
                        Tags = e["tags"]?.Select(t => (string)t).ToArray(),
                        Page = HomebrewHubSite + "/game/" + slug,
                        Cover = shot != null ? files + "/" + slug + "/" + shot : null,
                        HhBase = files, HhSlug = slug, HhFiles = roms,
                    });
                }
            }
            return games;
        }

        /// <summary>A developer may be a name or a list of them.</summary>
        private static string Text(JToken t)
        {
            if (t == null) return null;
            // An array is joined with ", ", each element read by this same method. An object gives
            // its name, else its display_name.
            if (t is JArray a) return string.Join(", ", a.Select(Text));
            if (t is JObject o) return (string)(o["name"] ?? o["display_name"]);
            return (string)t;
        }

        private static IEnumerable<FoundGame> FetchUniversalDb()
        {
            var games = new List<FoundGame>();
            foreach (JObject e in JArray.Parse(GetText(UniversalDbSite + "/data/full.json", null)))
            {
                // Only entries whose systems list contains "DS", in any case, are kept; all of
                // them are marked Ds.
                if (!(e["systems"] ?? new JArray()).Any(s => string.Equals((string)s, "DS", StringComparison.OrdinalIgnoreCase))) continue;
                var urls = new List<string>();
                // downloads is an object keyed by file name. The url of each .nds or .zip entry is
                // kept in the order given.
                if (e["downloads"] is JObject downloads)
                    foreach (JProperty d in downloads.Properties())
                        if (d.Name.EndsWith(".nds", StringComparison.OrdinalIgnoreCase) || d.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                            urls.Add((string)d.Value["url"]);
                string slug = (string)e["slug"];
                if (urls.Count == 0 || slug == null) continue;
                games.Add(new FoundGame
                {
                    Key = "udb:" + slug, Source = FinderSource.UniversalDb, Ds = true,
                    Title = (string)e["title"] ?? slug,
                    Author = (string)e["author"],
                    Description = (string)e["description"],
                    Genre = string.Join(", ", (e["categories"] ?? new JArray()).Select(c => (string)c)),
                    Page = UniversalDbSite + "/ds/" + slug,
                    Cover = (string)e["image"] ?? (string)e["icon"],
                    Repo = (string)e["github"],
                    Urls = urls.ToArray(),
                });
            }
            return games;
        }

        /// <summary>A tag's free-games listing, thirty games a page.</summary>
        private static IEnumerable<FoundGame> FetchItch(string tag, bool ds)
        {
            var games = new List<FoundGame>();
            // At most ten pages of thirty, so up to 300 games per tag.
            for (int page = 1; page <= 10; page++)
            {
                var data = JObject.Parse(GetText(ItchSite + "/games/free/" + tag + "?format=json&page=" + page, null));
                foreach (var g in ParseItchCells((string)data["content"] ?? ""))
                {
                    g.Ds = ds;
                    games.Add(g);
                }
                // A page with fewer than thirty items is the last one; a missing count ends the
                // loop too.
                if (((int?)data["num_items"] ?? 0) < 30) break;
            }
            return games;
        }

        // ------------------------------------------------------------ itch.io pages

        private static readonly Regex CellStart = new Regex(@"<div[^>]*\bdata-game_id=""(\d+)""", RegexOptions.Compiled);

        /// <summary>The game cells of an itch.io listing.</summary>
        public static IEnumerable<FoundGame> ParseItchCells(string html)
        {
            // Each match starts a cell, and a cell runs up to the next match or to the end of the
            // html. With starts at 100 and 900 in a 1500-character page, the cells are 100–899 and
            // 900–1499.
            var starts = CellStart.Matches(html ?? "").Cast<Match>().ToList();
            for (int i = 0; i < starts.Count; i++)
            {
                int end = i + 1 < starts.Count ? starts[i + 1].Index : html.Length;
                string cell = html.Substring(starts[i].Index, end - starts[i].Index);
                var title = Regex.Match(cell, @"<a[^>]*class=""[^""]*\btitle\b[^""]*""[^>]*>([^<]*)</a>");
                // The href comes from the title link when one matches, else from the first href in
                // the cell; a cell with neither is skipped.
                string page = Attribute(title.Success ? title.Value : cell, "href");
                if (page == null) continue;
                var author = Regex.Match(cell, @"class=""game_author""[^>]*>\s*<a[^>]*>([^<]*)</a>");
                var genre = Regex.Match(cell, @"class=""game_genre""[^>]*>([^<]*)<");
                var blurb = Regex.Match(cell, @"class=""game_text""[^>]*>([^<]*)<");
                yield return new FoundGame
                {
                    Key = "itch:" + starts[i].Groups[1].Value, Source = FinderSource.Itch,
                    Title = Decode(title.Success ? title.Groups[1].Value : page),
                    Author = author.Success ? Decode(author.Groups[1].Value) : null,
                    Genre = genre.Success ? Decode(genre.Groups[1].Value) : null,
                    Blurb = blurb.Success ? Decode(blurb.Groups[1].Value) : null,
                    Description = blurb.Success ? Decode(blurb.Groups[1].Value) : null,
                    Page = page,
                    Cover = Attribute(cell, "data-lazy_src") ?? Attribute(Regex.Match(cell, @"<img[^>]*>").Value, "src"),
                    Adult = Regex.IsMatch(cell, @"class=""[^""]*\b(adult|nsfw)\b"),
                };
            }
        }

        private static string Attribute(string html, string name)
        {
            // Takes the first name="value" in the text and decodes its entities, or null when
            // there is none.
            var m = Regex.Match(html ?? "", @"\b" + Regex.Escape(name) + @"=""([^""]*)""");
            return m.Success ? Decode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// Decodes HTML entities and trims; null comes back as an empty string.
        /// </summary>
        private static string Decode(string text) => WebUtility.HtmlDecode(text ?? "").Trim();

        /// <summary>The uploads of an itch.io game page, each scored by its name and whether it is for computers.</summary>
        public static List<Upload> ScoredUploads(string html, Func<string, bool, int> score)
        {
            var uploads = new List<Upload>();
            // The same upload id can occur more than once on a page; the seen set keeps only its
            // first occurrence.
            var ids = Regex.Matches(html ?? "", @"data-upload_id=""(\d+)""").Cast<Match>().ToList();
            var seen = new HashSet<string>();
            foreach (Match id in ids)
            {
                if (!seen.Add(id.Groups[1].Value)) continue;
                // The upload's own block: from the "upload" div that holds the button to the button.
                int from = html.LastIndexOf("class=\"upload", id.Index, StringComparison.Ordinal);
                string block = html.Substring(Math.Max(0, from), id.Index - Math.Max(0, from));
                // The name's title attribute holds the file name first; the element's text is the
                // fallback.
                var name = Regex.Match(block, @"class=""name""[^>]*title=""([^""]*)""");
                if (!name.Success) name = Regex.Match(block, @"class=""name""[^>]*>([^<]*)<");
                var size = Regex.Match(block, @"class=""file_size""[^>]*>\s*<span>([^<]*)</span>");
                string file = name.Success ? Decode(name.Groups[1].Value) : "";
                // A Windows, Linux or Apple icon in the block marks the upload as made for
                // computers.
                bool computers = Regex.IsMatch(block, @"icon-(windows8|tux|apple)");
                uploads.Add(new Upload
                {
                    Id = id.Groups[1].Value, Name = file, ForComputers = computers,
                    SizeText = size.Success ? Decode(size.Groups[1].Value) : null,
                    Score = score(file.ToLowerInvariant(), computers),
                });
            }
            return uploads;
        }

        /// <summary>
        /// Tries the uploads of an itch.io game, the best scored first, until one is the game; a
        /// FinderException says why none was.
        /// </summary>
        public static List<string> FromItch(FoundGame g, Func<string, IEnumerable<Upload>> uploads, TryFile tryFile, string what)
        {
            // The game's address without its query or trailing slash is used both to read the page
            // and as the base for /file/ requests.
            string page = g.Page.Split('?')[0].TrimEnd('/');
            // Uploads scoring -8 or less are dropped and the rest tried best first. A "game.gba"
            // scores 6 and goes before a "game.zip" at 1. A "readme.pdf" at -8 is dropped.
            var choices = uploads(GetText(page, null)).Where(u => u.Score > -8).OrderByDescending(u => u.Score).ToList();
            if (choices.Count == 0) throw new FinderException("Its page has no " + what + " to download.");
            string why = null;
            foreach (var u in choices)
            {
                // A free upload's address comes from asking the page for that file.
                var answer = JObject.Parse(Post(page + "/file/" + u.Id + "?source=view_game&as_props=1&after_download_lightbox=true"));
                string url = (string)answer["url"];
                if (url == null) { why = "itch.io didn't give the file."; continue; }
                // A null answer means this upload wasn't the game. why holds the reason, and the
                // last reason becomes the exception's message.
                var files = tryFile(url, ref why);
                if (files != null) return files;
            }
            throw new FinderException(why ?? "None of its downloads is a " + what + ".");
        }

        /// <summary>
        /// Expects a lowercased name: callers lowercase it, and the ".zip" check is case-sensitive.
        /// "mygame.gba" scores 6. "mygame-windows.zip" marked for computers scores 1 − 10 − 8 =
        /// −17.
        /// </summary>
        private static int GbaScore(string name, bool forComputers, bool ds)
        {
            int score = 0;
            if (Regex.IsMatch(name, ds ? @"\.nds|\bnds\b|\bds\b" : @"\.gba|\bgba\b|advance")) score += 6;
            if (name.EndsWith(".zip")) score += 1;
            if (forComputers) score -= 10;
            if (Regex.IsMatch(name, @"windows|win32|win64|linux|\bmac\b|osx|android|\.apk|source|\bsrc\b|\bost\b|soundtrack|manual|\.pdf|\.exe")) score -= 8;
            return score;
        }

        // ------------------------------------------------------------ searching

        private static readonly Dictionary<string, List<FoundGame>> _online = new Dictionary<string, List<FoundGame>>();

        /// <summary>
        /// The kept games that match, titles first, then what Game Jolt and archive.org answered for
        /// these words; <paramref name="online"/> lets a search for them start.
        /// </summary>
        public static List<FoundGame> Search(string q, FinderSource? src, bool? ds, bool adult, bool online)
        {
            // Lowercased to match the SearchTitle and SearchText built by Index.
            string words = (q ?? "").Trim().ToLowerInvariant();
            // Source, console and adult filters; a null filter lets every game through. Online
            // results are checked with it too.
            bool Fits(FoundGame g) => (src == null || g.Source == src) && (ds == null || g.Ds == ds) && (adult || !g.Adult);
            var pool = Games.Where(Fits);
            // With no words the whole filtered pool comes back in list order. Otherwise title
            // matches come first; OrderBy is stable, so each group keeps list order.
            var found = words.Length == 0 ? pool.ToList()
                : pool.Where(g => g.SearchTitle.Contains(words) || g.SearchText.Contains(words))
                      .OrderBy(g => g.SearchTitle.Contains(words) ? 0 : 1).ToList();
            // Online results are only used for words of two or more characters, and only when no
            // source is chosen or the chosen one is GameJolt or Archive.
            if (words.Length < 2 || (src != null && src != FinderSource.GameJolt && src != FinderSource.Archive)) return found;
            List<FoundGame> more;
            lock (_online)
            {
                if (!_online.TryGetValue(words, out more))
                {
                    if (online)
                    {
                        // A null value marks a search already running for these words, so repeated
                        // calls don't start it again.
                        _online[words] = null;
                        SearchOnline(words);
                    }
                    return found;
                }
            }
            // Null means the search for these words hasn't finished yet.
            if (more == null) return found;
            // Online games whose key is already in the list are left out, so a game found twice
            // appears once.
            var keys = new HashSet<string>(found.Select(g => g.Key));
            found.AddRange(more.Where(g => Fits(g) && keys.Add(g.Key)));
            return found;
        }

        private static void SearchOnline(string words)
        {
            // Counted up before the thread starts and down only after the results are stored.
            Interlocked.Increment(ref OnlineSearches);
            Low(delegate
            {
                var results = new List<FoundGame>();
                // Each site's failure is logged and the other site's results are still kept.
                // Whatever came back is stored for these words, even an empty list, and the search
                // isn't started again for them.
                try { results.AddRange(SearchGameJolt(words)); } catch (Exception e) { ClientLog.LogOnce(e); }
                try { results.AddRange(SearchArchive(words)); } catch (Exception e) { ClientLog.LogOnce(e); }
                foreach (var g in results) Index(g);
                // Replaces the null placeholder under the same lock Search uses to read it.
                lock (_online) _online[words] = results;
                Interlocked.Decrement(ref OnlineSearches);
                // Incremented after the store, so a caller that sees the new value finds the
                // results in place.
                Interlocked.Increment(ref OnlineVersion);
            });
        }

        /// <summary>
        /// DS words are tested first, so text naming both consoles counts as DS.
        /// </summary>
        private static readonly Regex DsWords = new Regex(@"\bnds\b|nintendo ds|\bds\b", RegexOptions.IgnoreCase);
        private static readonly Regex GbaWords = new Regex(@"\bgba\b|game ?boy advance", RegexOptions.IgnoreCase);

        private static IEnumerable<FoundGame> SearchGameJolt(string words)
        {
            var data = JObject.Parse(GetText(GameJoltSite + "/site-api/web/search/games?q=" + Uri.EscapeDataString(words), null));
            foreach (JObject e in data["payload"]?["games"] ?? new JArray())
            {
                // Title, description and tags together decide whether the game is for one of the
                // two consoles; one naming neither is skipped.
                string text = (string)e["title"] + " " + (string)e["description"] + " " + string.Join(" ", (e["tags"] ?? new JArray()).Select(t => (string)t));
                bool ds = DsWords.IsMatch(text);
                if (!ds && !GbaWords.IsMatch(text)) continue;
                // A missing id becomes 0, giving the key "gj:0".
                long id = (long?)e["id"] ?? 0;
                yield return new FoundGame
                {
                    Key = "gj:" + id, Source = FinderSource.GameJolt, GjId = id, Ds = ds,
                    Title = (string)e["title"],
                    Author = (string)e["developer"]?["display_name"],
                    Description = (string)e["description"],
                    Cover = (string)e["img_thumbnail"],
                    Page = GameJoltSite + "/games/" + (string)e["slug"] + "/" + id,
                };
            }
        }

        private static IEnumerable<FoundGame> SearchArchive(string words)
        {
            // The typed words go inside parentheses and are ANDed with the software media type and
            // one of four console subjects. The whole query is escaped when the URL is built.
            string query = "(" + words + ") AND mediatype:software AND (subject:gba OR subject:\"game boy advance\" OR subject:nds OR subject:\"nintendo ds\")";
            foreach (var g in ArchiveSearch(query))
            {
                string text = g.Title + " " + g.Description + " " + string.Join(" ", g.Tags ?? new string[0]);
                // Ds comes from the text of each result, as with Game Jolt. A result naming
                // neither console is dropped even though the query asked for those subjects.
                g.Ds = DsWords.IsMatch(text);
                if (!g.Ds && !GbaWords.IsMatch(text)) continue;
                yield return g;
            }
        }

        /// <summary>An archive.org search, as found games keyed "ia:" and the item's id.</summary>
        internal static List<FoundGame> ArchiveSearch(string query)
        {
            // Asks for five fields of at most 100 items as JSON.
            string url = ArchiveSite + "/advancedsearch.php?q=" + Uri.EscapeDataString(query)
                + "&fl[]=identifier&fl[]=title&fl[]=creator&fl[]=description&fl[]=subject&rows=100&output=json";
            var games = new List<FoundGame>();
            foreach (JObject d in JObject.Parse(GetText(url, null))["response"]?["docs"] ?? new JArray())
            {
                string id = (string)d["identifier"];
                // An item with no identifier can't be downloaded and is skipped.
                if (id == null) continue;
                games.Add(new FoundGame
                {
                    Key = "ia:" + id, Source = FinderSource.Archive, IaId = id,
                    Title = Text(d["title"]) ?? id,
                    Author = Text(d["creator"]),
                    Description = Text(d["description"]),
                    Tags = d["subject"] is JArray s ? s.Select(t => (string)t).ToArray() : d["subject"] != null ? new[] { (string)d["subject"] } : null,
                    Page = ArchiveSite + "/details/" + id,
                    Cover = ArchiveSite + "/services/img/" + id,
                });
            }
            return games;
        }

        /// <summary>The files of an archive.org item, by name.</summary>
        internal static string[] ArchiveFiles(string id)
        {
            var data = JObject.Parse(GetText(ArchiveSite + "/metadata/" + Uri.EscapeDataString(id), null));
            // Names can hold folder paths inside the item; entries without a name are dropped.
            return (data["files"] ?? new JArray()).Select(f => (string)f["name"]).Where(n => n != null).ToArray();
        }

        /// <summary>
        /// Each path part is escaped on its own so the slashes stay: "roms/My Game.gba" becomes
        /// "roms/My%20Game.gba".
        /// </summary>
        internal static string ArchiveFileUrl(string id, string name) =>
            ArchiveSite + "/download/" + Uri.EscapeDataString(id) + "/" + string.Join("/", name.Split('/').Select(Uri.EscapeDataString));

        // ------------------------------------------------------------ getting one

        /// <summary>Downloads the game in the background; it ends Done and in <see cref="Finished"/>, or Failed with a message.</summary>
        public static void Get(FoundGame g)
        {
            // A game already being fetched is left alone; Done or Failed games can be fetched
            // again.
            if (g.Status == FinderStatus.Working) return;
            g.Status = FinderStatus.Working;
            g.Message = "Looking for the game's file...";
            // Got and Size are the download progress; Download fills them in as bytes arrive.
            g.Got = 0; g.Size = 0;
            Low(delegate
            {
                try
                {
                    var roms = Fetch(g);
                    // Adds the new files to the got record before Roms is set, so AlreadyGot on
                    // the next line includes them.
                    Remember(g, roms);
                    // Roms lists every recorded file of this game still on disk, earlier
                    // archive.org batches included. It falls back to this fetch's files when the
                    // record has none on disk.
                    g.Roms = (AlreadyGot(g) ?? roms).ToList();
                    g.Message = null;
                    // Status is set to Done before the game is queued, so a game taken from
                    // Finished already reads Done.
                    g.Status = FinderStatus.Done;
                    Finished.Enqueue(g);
                }
                catch (Exception e)
                {
                    // A FinderException's message is shown as it is; any other failure gets a
                    // prefix.
                    g.Message = e is FinderException ? e.Message : "Couldn't get it: " + e.Message;
                    g.Status = FinderStatus.Failed;
                }
            });
        }

        private static List<string> Fetch(FoundGame g)
        {
            string what = g.Ds ? "DS game" : "Game Boy Advance game";
            string why = null;
            // Tries addresses in order and returns the first download that holds a game. Otherwise
            // it throws with the last reason recorded.
            List<string> FirstOf(IEnumerable<string> urls)
            {
                foreach (string url in urls)
                {
                    var files = TryDownload(g, url, null, ref why);
                    if (files != null) return files;
                }
                throw new FinderException(why ?? "None of its files is a " + what + ".");
            }
            switch (g.Source)
            {
                case FinderSource.HomebrewHub:
                    // Plain .gba files are tried before zips, with each file name escaped into the
                    // address.
                    return FirstOf((g.HhFiles ?? new string[0]).OrderBy(f => f.EndsWith(".gba", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                        .Select(f => g.HhBase + "/" + g.HhSlug + "/" + Uri.EscapeDataString(f)));
                case FinderSource.UniversalDb:
                    return FirstOf(g.Urls ?? new string[0]);
                case FinderSource.Itch:
                    // The score closes over this game's Ds. The download lambda spells out its
                    // parameter types because it has a ref parameter.
                    return FromItch(g, html => ScoredUploads(html, (n, c) => GbaScore(n, c, g.Ds)),
                        (string url, ref string reason) => TryDownload(g, url, null, ref reason), what);
                case FinderSource.GameJolt:
                    return FromGameJolt(g, what);
                default:
                    return FromArchive(g, what);
            }
        }

        private static List<string> FromGameJolt(FoundGame g, string what)
        {
            var data = JObject.Parse(GetText(GameJoltSite + "/site-api/web/discover/games/" + g.GjId, null));
            // Each build is scored by its primary file's name as not for computers. Builds at -8
            // or below are dropped and the rest tried best first.
            var builds = (data["payload"]?["builds"] ?? new JArray()).Cast<JObject>()
                .Select(b => new { Id = (string)b["id"], Name = (string)b["primary_file"]?["filename"] ?? "" })
                .Select(b => new { b.Id, b.Name, Score = GbaScore(b.Name.ToLowerInvariant(), false, g.Ds) })
                .Where(b => b.Score > -8).OrderByDescending(b => b.Score).ToList();
            string why = null;
            foreach (var b in builds)
            {
                var answer = JObject.Parse(Post(GameJoltSite + "/site-api/web/discover/games/builds/get-download-url/" + b.Id));
                string url = (string)answer["payload"]?["url"];
                // A build without an address is skipped and leaves the reason unchanged.
                if (url == null) continue;
                // The build's file name is passed on, so Download names the file after it rather
                // than after the response.
                var files = TryDownload(g, url, b.Name, ref why);
                if (files != null) return files;
            }
            throw new FinderException(why ?? "It has no " + what + " to download.");
        }

        /// <summary>An archive.org item: its ROMs for the console, a few at a time; "Get more" fetches the next ones.</summary>
        private static List<string> FromArchive(FoundGame g, string what)
        {
            string ext = g.Ds ? ".nds" : ".gba";
            g.IaFiles = ArchiveFiles(g.IaId);
            // Names of this item's files already downloaded and still present, compared without
            // folder or case.
            var owned = new HashSet<string>((AlreadyGot(g) ?? new List<string>()).Select(Path.GetFileName), StringComparer.OrdinalIgnoreCase);
            var wanted = g.IaFiles.Where(f => f.EndsWith(ext, StringComparison.OrdinalIgnoreCase) && !owned.Contains(Path.GetFileName(f))).ToList();
            // Only when nothing is owned and no ROM file is left does the first zip of the item
            // become the one download.
            if (wanted.Count == 0 && owned.Count == 0)
                wanted = g.IaFiles.Where(f => f.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)).Take(1).ToList();
            var got = new List<string>();
            string why = null;
            // At most five files per call. A failed one adds nothing, and its reason stays in why.
            foreach (string name in wanted.Take(5))
                got.AddRange(TryDownload(g, ArchiveFileUrl(g.IaId, name), Path.GetFileName(name), ref why) ?? new List<string>());
            // With twelve wanted files, five are fetched and More is 7. The next call counts the
            // five as owned and starts on the rest.
            g.More = Math.Max(0, wanted.Count - 5);
            if (got.Count == 0) throw new FinderException(why ?? "The item holds no " + what + ".");
            return got;
        }

        /// <summary>One download into the ROM folder, kept only if it is a game of the console (or a zip holding one).</summary>
        private static List<string> TryDownload(FoundGame g, string url, string name, ref string why)
        {
            Directory.CreateDirectory(RomFolder);
            // A hidden-style temporary name in the ROM folder, unique by a GUID, so unfinished
            // downloads never take a game's name.
            string parked = Path.Combine(RomFolder, "." + Guid.NewGuid().ToString("N").Substring(0, 12) + ".part");
            try
            {
                g.Message = "Downloading...";
                string decided = Download(url, parked, name, g);
                // Keeps only the file-name part and replaces characters invalid in file names with
                // "_". A missing name becomes "game.gba".
                decided = string.Join("_", Path.GetFileName(decided ?? "game.gba").Split(Path.GetInvalidFileNameChars()));
                // A file that isn't a game is refused here, and the finally block deletes it.
                if (!HoldsGame(parked, decided)) { why = decided + " isn't a Game Boy Advance or DS game."; return null; }
                string kept = Path.Combine(RomFolder, decided);
                // A kept file of the same name is replaced.
                if (File.Exists(kept)) File.Delete(kept);
                File.Move(parked, kept);
                return new List<string> { kept };
            }
            catch (WebException e) { why = "The download failed: " + e.Message; return null; }
            finally { try { if (File.Exists(parked)) File.Delete(parked); } catch { } }
        }

        private static bool HoldsGame(string file, string name)
        {
            // A zip counts when any entry that isn't a folder ends in .gba or passes
            // DsRom.IsDsFile.
            if (name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                using (var zip = ZipFile.Read(file))
                    return zip.Any(e => !e.IsDirectory && (e.FileName.EndsWith(".gba", StringComparison.OrdinalIgnoreCase) || DsRom.IsDsFile(e.FileName)));
            // Any other file counts as a game when PokemonGame.CheckRom returns null for its
            // header.
            return PokemonGame.CheckRom(PokemonGame.ReadHead(file)) == null;
        }

        // ------------------------------------------------------------ what was got

        private static Dictionary<string, List<string>> _got;

        /// <summary>
        /// Loaded from got.json on first use. A missing or unreadable file gives an empty record,
        /// and a read failure is logged.
        /// </summary>
        private static Dictionary<string, List<string>> Got
        {
            get
            {
                if (_got != null) return _got;
                try { _got = File.Exists(GotFile) ? JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(File.ReadAllText(GotFile)) : null; }
                catch (Exception e) { ClientLog.LogException(e); }
                return _got ?? (_got = new Dictionary<string, List<string>>());
            }
        }

        private static void Remember(FoundGame g, List<string> files)
        {
            // Remember and AlreadyGot both lock the record, so one can't read it while the other
            // changes it.
            lock (Got)
            {
                if (!Got.TryGetValue(g.Key, out var list)) Got[g.Key] = list = new List<string>();
                // Paths already recorded, in any case, aren't added again.
                foreach (string f in files) if (!list.Contains(f, StringComparer.OrdinalIgnoreCase)) list.Add(f);
                try
                {
                    Directory.CreateDirectory(Folder);
                    // The record is written to a .tmp file and moved over the old one. If writing
                    // fails, the in-memory record still holds the new files.
                    File.WriteAllText(GotFile + ".tmp", JsonConvert.SerializeObject(Got, Formatting.Indented));
                    if (File.Exists(GotFile)) File.Delete(GotFile);
                    File.Move(GotFile + ".tmp", GotFile);
                }
                catch (Exception e) { ClientLog.LogException(e); }
            }
        }

        /// <summary>The files of this game already downloaded and still on disk, or null.</summary>
        public static List<string> AlreadyGot(FoundGame g)
        {
            lock (Got)
            {
                if (!Got.TryGetValue(g.Key, out var list)) return null;
                // Only files still on disk count; null when none are left, so callers can fall
                // back with ??.
                var there = list.Where(File.Exists).ToList();
                return there.Count > 0 ? there : null;
            }
        }

        // ------------------------------------------------------------ the cache

        private static List<FoundGame> ReadCache(out DateTime stamp)
        {
            stamp = default(DateTime);
            try
            {
                if (!File.Exists(CacheFile)) return null;
                // The file's write time decides its age, so the day Load waits counts from the
                // last successful write.
                stamp = File.GetLastWriteTimeUtc(CacheFile);
                // A cache that can't be read is logged and treated as absent, so Load fetches.
                return JsonConvert.DeserializeObject<List<FoundGame>>(File.ReadAllText(CacheFile));
            }
            catch (Exception e) { ClientLog.LogException(e); return null; }
        }

        private static void WriteCache(List<FoundGame> games)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                // Written to a .tmp file first, then moved in place of the old cache.
                File.WriteAllText(CacheFile + ".tmp", JsonConvert.SerializeObject(games));
                if (File.Exists(CacheFile)) File.Delete(CacheFile);
                File.Move(CacheFile + ".tmp", CacheFile);
            }
            catch (Exception e) { ClientLog.LogException(e); }
        }

        // ------------------------------------------------------------ covers

        private static readonly ConcurrentDictionary<string, Picture> _pictures = new ConcurrentDictionary<string, Picture>();
        /// <summary>
        /// URLs whose cover has been asked for and not yet taken, so each is fetched by one thread
        /// only.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> _asked = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// At most four covers are downloaded and decoded at once. Each request still gets its own
        /// thread, which waits here for a slot.
        /// </summary>
        private static readonly SemaphoreSlim _pictureSlots = new SemaphoreSlim(4);

        /// <summary>
        /// A cover, handed over once when it has arrived; null while it's on its way, and null with
        /// <paramref name="failed"/> when it can't be had.
        /// </summary>
        public static Picture TakePicture(string url, out bool failed)
        {
            failed = false;
            // Taking a result removes it and its asked mark, so the next call for the same URL
            // fetches it again.
            if (_pictures.TryRemove(url, out var picture))
            {
                _asked.TryRemove(url, out _);
                // A failure is stored as a Picture without pixels and comes back as null with
                // failed set.
                failed = picture.Argb == null;
                return picture.Argb == null ? null : picture;
            }
            if (_asked.TryAdd(url, true))
                Low(delegate
                {
                    _pictureSlots.Wait();
                    // Any failure to fetch or decode is stored as an empty Picture, so the caller
                    // learns of it.
                    try { _pictures[url] = DecodePicture(url); }
                    catch (Exception) { _pictures[url] = new Picture(); }
                    finally { _pictureSlots.Release(); }
                });
            return null;
        }

        /// <summary>At most 320 pixels wide: covers are drawn small.</summary>
        private static Picture DecodePicture(string url)
        {
            using (var stream = new MemoryStream(GetBytes(url)))
            using (var source = new Bitmap(stream))
            {
                // Width is capped at 320 and height scaled to keep the shape, at least 1: 640×480
                // becomes 320×240 and 100×50 stays as it is.
                int w = Math.Min(320, source.Width), h = Math.Max(1, (int)Math.Round(source.Height * (double)w / source.Width));
                using (var bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb))
                {
                    using (var g = Graphics.FromImage(bitmap)) g.DrawImage(source, 0, 0, w, h);
                    var data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var argb = new int[w * h];
                    for (int y = 0; y < h; y++)
                        System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, argb, y * w, w);
                    bitmap.UnlockBits(data);
                    return new Picture { Width = w, Height = h, Argb = argb };
                }
            }
        }

        // ------------------------------------------------------------ the web

        /// <summary>Work that may take long, on a thread of its own below the game's priority.</summary>
        public static void Low(Action work)
        {
            // Each call starts a new background thread below normal priority, so it won't keep the
            // process alive. An exception is logged and goes no further.
            new Thread(() =>
            {
                try { work(); }
                catch (Exception e) { ClientLog.LogException(e); }
            }) { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "IxbeLia finder" }.Start();
        }

        private static HttpWebRequest Request(string url, IDictionary<string, string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "IxbeLia";
            // 20 seconds to get a response and 30 for each read or write; Download raises both.
            request.Timeout = 20000;
            request.ReadWriteTimeout = 30000;
            request.AutomaticDecompression = HostOS.HttpDecompression;
            if (headers != null)
                foreach (var h in headers) request.Headers[h.Key] = h.Value;
            return request;
        }

        /// <summary>A page or an answer, as text.</summary>
        public static string GetText(string url, IDictionary<string, string> headers)
        {
            // The whole body is read as UTF-8. An error status makes GetResponse throw a
            // WebException.
            using (var response = Request(url, headers).GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static byte[] GetBytes(string url)
        {
            using (var response = Request(url, null).GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        private static string Post(string url)
        {
            var request = Request(url, null);
            request.Method = "POST";
            // An empty POST body, declared as length 0.
            request.ContentLength = 0;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Downloads into <paramref name="path"/>, counting into the game's Got and Size; answers the
        /// file's name: the one given, else the one the server sends, else the address's last part.
        /// </summary>
        public static string Download(string url, string path, string name, FoundGame g)
        {
            var request = Request(url, null);
            request.Timeout = 30000;
            request.ReadWriteTimeout = 60000;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(path))
            {
                // An unknown length is reported as -1 and becomes a Size of 0.
                g.Size = Math.Max(0, response.ContentLength);
                g.Got = 0;
                var buffer = new byte[64 * 1024];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    // Updated as bytes arrive, so another thread can show progress while the
                    // download runs.
                    g.Got += read;
                }
                if (name != null) return name;
                // Reads filename= or filename*=UTF-8'', with or without quotes, up to a quote or
                // semicolon. filename*=UTF-8''My%20Game.gba gives "My Game.gba" after unescaping.
                var disposition = Regex.Match(response.Headers["Content-Disposition"] ?? "", @"filename\*?=(?:UTF-8'')?""?([^"";]+)""?", RegexOptions.IgnoreCase);
                if (disposition.Success) return Uri.UnescapeDataString(disposition.Groups[1].Value);
                // ResponseUri is the address after any redirects. Its last path part, unescaped,
                // names the file; an empty part gives null, and TryDownload then uses "game.gba".
                string last = Path.GetFileName(Uri.UnescapeDataString(response.ResponseUri.AbsolutePath));
                return last.Length > 0 ? last : null;
            }
        }
    }
}
