using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using IxbeLia.Core;
using IxbeLia.Gba;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Psp
{
    /// <summary>Where the PSP games come from — itch.io free games and an archive collection — kept on this
    /// computer so it doesn't have to ask the servers again every time the tab is opened.</summary>
    public static partial class PspFinder
    {
        /// <summary>The itch.io tag listings the PSP games are read from.</summary>
        private static readonly string[] ItchTags = { "tag-psp", "tag-playstation-portable" };

        private const string ArchiveQuery = "collection:psp-homebrew-library AND subject:game";
        /// <summary>
        /// A cached list younger than this is not fetched again unless a refresh is asked for.
        /// </summary>
        private static readonly TimeSpan CacheAge = TimeSpan.FromDays(3);

        /// <summary>Upload names that point at another system's build or at something that isn't the game itself.</summary>
        private static readonly Regex OtherSystems = new Regex(
            @"vita|windows|win32|win64|linux|mac|osx|android|apk|3ds|switch|source|src|ost|soundtrack|music|manual|pdf|wallpaper|html|web|\.exe",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Always replaced by a whole new list in Publish and never changed in place, so a reader
        /// holding the old list is unaffected.
        /// </summary>
        private static List<FoundGame> _games = new List<FoundGame>();

        public static List<FoundGame> Games { get { return _games; } }
        public static volatile bool Loading;
        public static volatile string LoadProblem;
        public static DateTime LoadedAt;

        /// <summary>Games whose files have been downloaded and are waiting to be added.</summary>
        public static readonly ConcurrentQueue<FoundGame> Finished = new ConcurrentQueue<FoundGame>();

        private static string Folder { get { return Path.Combine(PspGame.Folder, "Finder"); } }
        private static string CacheFile { get { return Path.Combine(Folder, "games2.json"); } }

        /// <summary>
        /// Returns at once while a load is already under way. A load that ends with no games keeps
        /// whatever was published before.
        /// </summary>
        public static void Load(bool refresh)
        {
            if (Loading)
                return;
            Loading = true;
            LoadProblem = null;
            GbaFinder.Low(delegate
            {
                try
                {
                    DateTime when;
                    var cached = ReadCache(out when);
                    if (cached != null)
                    {
                        // The cached list is shown first, so the tab has games while a fresh fetch
                        // runs or fails.
                        Publish(cached, when);
                        if (!refresh && DateTime.UtcNow - when < CacheAge)
                            return; // recent enough — not asked for again
                    }
                    var fresh = Fetch();
                    // An empty fetch leaves both the shown list and the cache file as they were.
                    if (fresh.Count > 0)
                    {
                        Publish(fresh, DateTime.UtcNow);
                        WriteCache(fresh);
                    }
                }
                catch (Exception err)
                {
                    LoadProblem = err.Message;
                    ClientLog.LogException(err);
                }
                finally
                {
                    // Cleared on every path, including the early return for a recent cache.
                    Loading = false;
                }
            });
        }

        private static void Publish(List<FoundGame> games, DateTime stamp)
        {
            foreach (var g in games)
            {
                // Lower-cased here so Search can compare against its lower-cased query. A null
                // Author or Description adds nothing to the text.
                g.SearchTitle = (g.Title ?? "").ToLowerInvariant();
                g.SearchText = (g.Author + " " + g.Description).ToLowerInvariant();
            }
            _games = games;
            LoadedAt = stamp;
        }

        private static List<FoundGame> ReadCache(out DateTime stamp)
        {
            stamp = default(DateTime);
            try
            {
                if (!File.Exists(CacheFile))
                    return null;
                // The age is counted from the file's last write, so the rewrite in Weigh also
                // restarts the three days.
                stamp = File.GetLastWriteTimeUtc(CacheFile);
                using (var file = File.OpenText(CacheFile))
                using (var reader = new JsonTextReader(file))
                    return new JsonSerializer().Deserialize<List<FoundGame>>(reader);
            }
            catch (Exception err)
            {
                ClientLog.LogException(err);
                return null;
            }
        }

        private static void WriteCache(List<FoundGame> games)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                // Written to a side file first, so a failed write leaves the previous cache in
                // place.
                string temp = CacheFile + ".tmp";
                using (var file = File.CreateText(temp))
                    new JsonSerializer().Serialize(file, games);
                if (File.Exists(CacheFile))
                    File.Delete(CacheFile);
                File.Move(temp, CacheFile);
            }
            catch (Exception err)
            {
                ClientLog.LogException(err);
            }
        }

        /// <summary>
        /// Each source is tried on its own, so one failing still lets the other's games through.
        /// This throws only when nothing came back and something failed, and then only the last
        /// failure's message is kept.
        /// </summary>
        private static List<FoundGame> Fetch()
        {
            var games = new List<FoundGame>();
            string problem = null;
            try
            {
                games.AddRange(FetchItch());
            }
            catch (Exception err)
            {
                problem = err.Message;
            }
            try
            {
                games.AddRange(FetchArchive());
            }
            catch (Exception err)
            {
                problem = err.Message;
            }
            if (games.Count == 0 && problem != null)
                throw new InvalidOperationException(problem);
            return games;
        }

        /// <summary>The PSP list comes off the tags' own listing pages, up to thirty pages each.</summary>
        private static List<FoundGame> FetchItch()
        {
            var games = new List<FoundGame>();
            var seen = new HashSet<string>();
            foreach (string tag in ItchTags)
            {
                for (int page = 1; page <= 30; page++)
                {
                    var data = JObject.Parse(GbaFinder.GetText(GbaFinder.ItchSite + "/games/free/" + tag + "?format=json&page=" + page, null));
                    // A page without num_items counts as zero, which makes it the tag's last page.
                    int items = (int?)data["num_items"] ?? 0;
                    foreach (var g in GbaFinder.ParseItchCells((string)data["content"] ?? ""))
                    {
                        string title = (g.Title ?? "").ToLowerInvariant();
                        if (title.Contains("vita") && !title.Contains("psp")) // a Vita game rather than a PSP one
                        {
                            continue;
                        }
                        // Duplicates are checked on the key before the "psp:" prefix is added, so
                        // the same game under both tags is listed once.
                        if (!seen.Add(g.Key))
                        {
                            continue; // already listed under another tag or page
                        }
                        // TryDownload's folder name is built from this key, e.g. "psp:abc" becomes
                        // "psp_abc".
                        g.Key = "psp:" + g.Key;
                        games.Add(g);
                    }
                    // A page with fewer than 30 items is taken as the tag's last one.
                    if (items < 30)
                        break;
                }
            }
            return games;
        }

        /// <summary>A download's size as short text for the list.</summary>
        private static string WeightText(long bytes)
        {
            var culture = CultureInfo.InvariantCulture;
            if (bytes <= 0)
                return null;
            // Under 1,024,000 bytes the figure stays in KB, never above 999 and at least 1, e.g.
            // 500 bytes gives "1 KB".
            if (bytes < 1024L * 1000L)
                return Math.Max(1L, bytes / 1024L).ToString(culture) + " KB";
            // For example, 1,500,000 bytes gives "1.4 MB" and 50,000,000 bytes gives "48 MB".
            double mb = bytes / (1024d * 1024d);
            // From 1000 MB it switches to GB, e.g. 2,000,000,000 bytes is 1907 MB and shows "1.9
            // GB".
            if (mb >= 1000)
                return (mb / 1024d).ToString("0.0", culture) + " GB";
            return mb.ToString(mb < 10 ? "0.0" : "0", culture) + " MB";
        }
        /// <summary>itch games whose download size is still to be looked up — one page request per game
        /// the player's looking at, and only for those that don't have one yet.</summary>
        private static readonly ConcurrentStack<FoundGame> Weighing = new ConcurrentStack<FoundGame>();
        /// <summary>
        /// Set to 1 while a Weigh run is going, so only one runs at a time.
        /// </summary>
        private static int _weigher;
        public static void AskWeight(FoundGame g)
        {
            if (g.Weight != null || g.WeightAsked || g.Source != FinderSource.Itch)
                return;
            // Marked before the lookup, so a game is not queued again even if its lookup fails.
            g.WeightAsked = true;
            // A stack, so the games asked for most recently are looked up first.
            Weighing.Push(g);
            if (Interlocked.CompareExchange(ref _weigher, 1, 0) == 0)
                GbaFinder.Low(Weigh);
        }
        private static void Weigh()
        {
            bool changed = false;
            FoundGame g;
            while (Weighing.TryPop(out g))
            {
                try
                {
                    // The page is fetched without its query or trailing slash. An upload scoring
                    // -8 or less is never used, e.g. "game-windows.zip" scores -7 and still
                    // counts.
                    var chosen = GbaFinder.ScoredUploads(GbaFinder.GetText(g.Page.Split('?')[0].TrimEnd('/'), null), Score)
                        .Where(u => u.Score > -8 && !string.IsNullOrEmpty(u.SizeText)).OrderByDescending(u => u.Score).FirstOrDefault();
                    if (chosen != null)
                    {
                        g.Weight = chosen.SizeText;
                        changed = true;
                    }
                }
                catch { /* This game's page didn't answer — its size stays unknown. */ }
                Thread.Sleep(200); // a short pause between pages
            }
            // Written once per run and only if some size was found. It saves whatever list is
            // published at that moment.
            if (changed)
                WriteCache(_games);
            Volatile.Write(ref _weigher, 0);
            // Checked again after clearing the flag: a game pushed between the last TryPop and the
            // reset would otherwise wait with no worker running.
            if (!Weighing.IsEmpty && Interlocked.CompareExchange(ref _weigher, 1, 0) == 0)
                GbaFinder.Low(Weigh);
        }

        public static List<FoundGame> Search(string query, FinderSource? source)
        {
            // Taken once, so a Publish during the search doesn't mix two lists.
            IEnumerable<FoundGame> pool = _games;
            if (source != null)
                pool = pool.Where(g => g.Source == source);
            string words = (query ?? "").Trim().ToLowerInvariant();
            // An empty query returns every game of the source in list order.
            if (words.Length == 0)
                return pool.ToList();
            // Title matches come before author or description matches. OrderBy is stable, so each
            // group keeps list order.
            return pool.Where(g => g.SearchTitle.Contains(words) || g.SearchText.Contains(words))
                .OrderBy(g => g.SearchTitle.Contains(words) ? 0 : 1).ToList();
        }

        public static void Get(FoundGame g)
        {
            // A second request is ignored while one is in progress.
            if (g.Status == FinderStatus.Working)
                return;
            g.Status = FinderStatus.Working;
            g.Message = "Looking for the game's file...";
            g.Got = 0; g.Size = 0;
            GbaFinder.Low(delegate
            {
                try
                {
                    var roms = g.Source == FinderSource.Archive ? FromArchive(g) : FromItch(g);
                    g.Roms = roms;
                    g.Message = "Adding it...";
                    // Status stays Working here; the files are handed on through Finished.
                    Finished.Enqueue(g);
                }
                catch (Exception err)
                {
                    // A FinderException already reads as a message for the player, so only other
                    // errors get the prefix.
                    g.Message = err is GbaFinder.FinderException ? err.Message : ("Couldn't get it: " + err.Message);
                    g.Status = FinderStatus.Failed;
                }
            });
        }

        /// <summary>itch upload lists also hold other systems' builds, soundtracks and the like, so the uploads
        /// are scored and each downloaded file is checked for a PSP game.</summary>
        private static List<string> FromItch(FoundGame g)
        {
            // No name is passed, so TryDownload names the file from the download or from the URL.
            return GbaFinder.FromItch(g, html => GbaFinder.ScoredUploads(html, Score), (string url, ref string why) => TryDownload(g, url, null, ref why), "PSP game");
        }

        /// <summary>How well an itch upload's name says it is the PSP game — what gets picked between several that match.</summary>
        private static int Score(string name, bool forComputers)
        {
            // For example, "game-psp.zip" scores 7, "game_psp_old.zip" 4, and "game-windows.zip"
            // -7.
            int score = 0;
            if (Regex.IsMatch(name, @"psp|eboot|\.pbp|\.iso|\.cso"))
                score += 6; // the PSP's own build
            if (name.Contains(".zip") || name.Contains(".7z"))
                score += 1; // an archive the game may be in
            if (forComputers)
                score -= 10;
            if (OtherSystems.IsMatch(name))
                score -= 8; // another system's build or something besides the game
            // Whole word only: "project.zip" matches, while "projector" and "my_project" don't,
            // since "_" counts as part of a word.
            if (Regex.IsMatch(name, @"\bproject\b"))
                score -= 8; // a work-in-progress build rather than the finished game
            if (Regex.IsMatch(name, @"\bold\b"))
                score -= 3; // an older build — only meant to be picked if there's nothing else
            return score;
        }

        /// <summary>
        /// One download into a folder of its own, kept only if it holds a PSP game.
        /// </summary>
        private static List<string> TryDownload(FoundGame g, string url, string name, ref string why)
        {
            string holding = Path.Combine(Folder, "Downloading");
            Directory.CreateDirectory(holding);
            // The download first lands under a random 12-character name, so a half-finished file
            // never carries the game's name.
            string parked = Path.Combine(holding, Guid.NewGuid().ToString("N").Substring(0, 12));
            string kept = null;
            try
            {
                g.Message = "Downloading...";
                string decided = GbaFinder.Download(url, parked, null, g);
                // The name comes from the given name first, then the name Download decided on,
                // then the URL path.
                name = (Path.GetFileName(name ?? decided ?? new Uri(url).AbsolutePath));
                string folder = Path.Combine(holding, Regex.Replace(g.Key, @"[^A-Za-z0-9_.-]", "_"));
                Directory.CreateDirectory(folder);
                // Characters not allowed in file names become "_". An earlier file of the same
                // name is replaced.
                kept = Path.Combine(folder, string.Join("_", name.Split(Path.GetInvalidFileNameChars())));
                if (File.Exists(kept))
                    File.Delete(kept);
                File.Move(parked, kept);
                // Archives stay in the download folder for installing and are removed later by
                // Forget. Any other game file moves to the ROM folder.
                if (PspLibrary.HasGame(kept))
                    return new List<string> { PspRom.IsArchive(kept) ? kept : Keep(kept, g.Title) };
                why = name + " has no PSP game.";
                // The reason is left in why and null is returned. Errors other than WebException
                // pass up to Get.
                File.Delete(kept);
                return null;
            }
            catch (WebException err)
            {
                why = "The download failed: " + err.Message;
                return null;
            }
            finally
            {
                try
                {
                    // Still present only if the move to the game's folder never happened.
                    if (File.Exists(parked))
                        File.Delete(parked);
                }
                catch { /* Left behind if it can't be deleted. */ }
            }
        }

        /// <summary>Moves a downloaded game file into the ROM folder — loose program files get a folder named after the game.</summary>
        private static string Keep(string kept, string title)
        {
            string folder = Path.Combine(PspGame.Folder, "Roms");
            string ext = Path.GetExtension(kept).ToLowerInvariant();
            // Loose program files get a folder named after the game, e.g. the title "Foo: Bar"
            // becomes "Foo_ Bar". Trailing dots are trimmed because Windows folder names can't end
            // in one.
            if (ext == ".pbp" || ext == ".elf" || ext == ".prx")
                folder = Path.Combine(folder, string.Join("_", (title ?? "Game").Split(Path.GetInvalidFileNameChars()))
                    .Trim().TrimEnd('.'));
            Directory.CreateDirectory(folder);
            string final = Path.Combine(folder, Path.GetFileName(kept));
            if (File.Exists(final))
                File.Delete(final);
            File.Move(kept, final);
            // Without recursion this only removes an empty folder and throws if anything else is
            // still in it.
            Directory.Delete(Path.GetDirectoryName(kept)); // the now empty download folder
            return final;
        }

        /// <summary>Clears out downloaded archives once the game has been installed out of them.</summary>
        internal static void Forget(IEnumerable<string> downloads)
        {
            foreach (string file in downloads)
            {
                try
                {
                    // Only archives are removed here. Loose files were already moved into the ROM
                    // folder by Keep.
                    if (PspRom.IsArchive(file) && File.Exists(file))
                    {
                        File.Delete(file);
                        Directory.Delete(Path.GetDirectoryName(file)); // the now empty download folder
                    }
                }
                catch (Exception err)
                {
                    ClientLog.LogException(err);
                }
            }
        }
    }
}
