using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Core;

namespace IxbeLia.Songs
{
    // The songs on this disk. Built-ins ship in the assembly and can never be
    // edited or deleted; yours live as files in their own folder.
    public static class SongLibrary
    {
        static List<SongEntry> _entries;
        static HashSet<string> _favorites;
        // Per song: times played, and when that last changed — for ordering.
        static Dictionary<string, (int plays, DateTime touched)> _activity;

        // Bumps whenever the set of songs, their order, or any of their
        // metadata changes, so open UIs know their copy is stale.
        public static int Version { get; private set; }

        public static string Folder => Path.Combine(ClientSettings.IxbeLiaFolder, "Songs");
        static string FavoritesFile => Path.Combine(Folder, "favorites.txt");
        static string ActivityFile => Path.Combine(Folder, "activity.txt");

        public static List<SongEntry> All
        {
            get { if (_entries == null) Reload(); return _entries; }
        }

        public static void Reload()
        {
            var list = new List<SongEntry>();

            try
            {
                using (var s = typeof(SongLibrary).Assembly.GetManifestResourceStream("IxbeLia.Assets.Songs.json"))
                    if (s != null)
                        using (var r = new StreamReader(s, Encoding.UTF8))
                            foreach (var song in SongFormat.Read(r.ReadToEnd()))
                                list.Add(new SongEntry { Song = song, BuiltIn = true, Added = DateTime.MinValue, Order = list.Count });
            }
            catch (Exception ex) { ClientLog.LogOnce(ex); }

            try
            {
                Directory.CreateDirectory(Folder);
                foreach (var path in Directory.GetFiles(Folder, "*.isasong"))
                {
                    try
                    {
                        var song = SongFormat.Read(File.ReadAllText(path)).FirstOrDefault();
                        if (song != null)
                            list.Add(new SongEntry { Song = song, Path = path,
                                // Creation is "added", last write is "edited";
                                // both are here for the ordering below.
                                Added = File.GetCreationTime(path), Edited = File.GetLastWriteTime(path),
                                Order = list.Count });
                    }
                    catch (Exception ex) { ClientLog.LogOnce(ex); }
                }
            }
            catch (Exception ex) { ClientLog.LogOnce(ex); }

            _entries = list;
            Version++;
        }

        // Only yours: a built-in is never a target for anything written.
        public static IEnumerable<SongEntry> Mine => All.Where(e => !e.BuiltIn);

        // The order the list itself shows: most recently changed first, then
        // most played, then plain order within a tie.
        public static IEnumerable<SongEntry> Ordered => Sort(All);

        public static IEnumerable<SongEntry> Sort(IEnumerable<SongEntry> list) =>
            list.OrderByDescending(e => Activity(e).touched)
                .ThenByDescending(e => Activity(e).plays)
                .ThenBy(e => e.Order);

        static (int plays, DateTime touched) Activity(SongEntry e)
        {
            var a = ActivityTable.TryGetValue(e.Id, out var row) ? row : (plays: 0, touched: DateTime.MinValue);
            return (a.plays, e.Edited > a.touched ? e.Edited : a.touched);
        }

        public static int Plays(SongEntry e) => Activity(e).plays;

        public static void CountPlay(SongEntry e) => Bump(e);

        // Songs already counted once this session; touching them again only
        // moves their time, not their play count.
        static readonly HashSet<string> _touchedThisSession = new HashSet<string>();

        public static void Touch(SongEntry e)
        {
            if (e == null) return;
            if (_touchedThisSession.Add(e.Id)) { Bump(e); return; }
            var a = Activity(e);
            ActivityTable[e.Id] = (a.plays, DateTime.Now);
            SaveActivity();
            Version++;
        }

        static void Bump(SongEntry e)
        {
            if (e == null) return;
            var a = Activity(e);
            ActivityTable[e.Id] = (a.plays + 1, DateTime.Now);
            SaveActivity();
            Version++;
        }

        static Dictionary<string, (int plays, DateTime touched)> ActivityTable
        {
            get
            {
                if (_activity == null)
                {
                    _activity = new Dictionary<string, (int, DateTime)>(StringComparer.OrdinalIgnoreCase);
                    try
                    {
                        if (File.Exists(ActivityFile))
                            foreach (var line in File.ReadAllLines(ActivityFile))
                            {
                                var p = line.Split(new[] { '|' }, 3);
                                if (p.Length == 3 && int.TryParse(p[0], out int c) && long.TryParse(p[1], out long t))
                                    _activity[p[2]] = (c, new DateTime(Math.Max(0, Math.Min(DateTime.MaxValue.Ticks, t))));
                            }
                    }
                    catch (Exception ex) { ClientLog.LogOnce(ex); }
                }
                return _activity;
            }
        }

        static void SaveActivity()
        {
            // Count|ticks|Id; Id is the last field precisely so a '|' in a
            // title — which Id contains — can never cut it short.
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllLines(ActivityFile,
                    ActivityTable.Select(kv => kv.Value.plays + "|" + kv.Value.touched.Ticks + "|" + kv.Key));
            }
            catch (Exception ex) { ClientLog.LogOnce(ex); }
        }

        // A song that changes its Id under you (rename, or a re-export from
        // outside) keeps its track record rather than starting over.
        static void MoveActivity(string from, string to)
        {
            if (from == to || !ActivityTable.TryGetValue(from, out var a)) return;
            ActivityTable.Remove(from);
            ActivityTable[to] = a;
            SaveActivity();
        }

        // Exact title first, then prefix, then anywhere — so "Plicky" can still
        // find "Plicky Plum".
        public static SongEntry Find(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            text = text.Trim();
            return All.FirstOrDefault(e => e.Song.Title.Equals(text, StringComparison.OrdinalIgnoreCase))
                ?? All.FirstOrDefault(e => e.Song.Title.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                ?? All.FirstOrDefault(e => e.Song.Title.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static SongEntry Add(Song song)
        {
            var e = new SongEntry { Song = song, Added = DateTime.Now, Order = All.Count };
            e.Path = FreePath(song.Title);
            Write(e);
            All.Add(e);
            Touch(e);
            Version++;
            return e;
        }

        public static void Save(SongEntry entry)
        {
            if (entry == null || entry.BuiltIn) return;
            Write(entry);
            Touch(entry);   // editing counts as activity: it moves above the rest
            Version++;
        }

        static void Write(SongEntry entry)
        {
            Directory.CreateDirectory(Folder);
            // Write-then-swap: a crash mid-write must not eat the whole song.
            var tmp = entry.Path + ".tmp";
            File.WriteAllText(tmp, SongFormat.Write(entry.Song, true), new UTF8Encoding(false));
            if (File.Exists(entry.Path)) File.Replace(tmp, entry.Path, null);
            else File.Move(tmp, entry.Path);
        }

        // Takes the file with it, so the song comes back under its new name.
        public static void Rename(SongEntry entry, string title)
        {
            if (entry == null || entry.BuiltIn || string.IsNullOrWhiteSpace(title)) return;
            entry.Song.Title = title.Trim();
            var oldFavorite = entry.Favorite ? entry.Id : null;
            var oldId = entry.Id;
            var next = FreePath(entry.Song.Title, entry.Path);
            Write(entry);
            if (!string.Equals(next, entry.Path, StringComparison.OrdinalIgnoreCase))
            {
                try { File.Move(entry.Path, next); entry.Path = next; }
                catch (Exception ex) { ClientLog.LogOnce(ex); }
            }
            MoveActivity(oldId, entry.Id);
            if (oldFavorite != null) { Favorites.Remove(oldFavorite); Favorites.Add(entry.Id); SaveFavorites(); }
            Version++;
        }

        public static void Delete(SongEntry entry)
        {
            if (entry == null || entry.BuiltIn) return;
            try { if (File.Exists(entry.Path)) File.Delete(entry.Path); }
            catch (Exception ex) { ClientLog.LogOnce(ex); return; }
            All.Remove(entry);
            Version++;
        }

        public static string SafeName(string title)
        {
            var name = string.IsNullOrWhiteSpace(title) ? "Song" : title.Trim();
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            if (name.Length > 60) name = name.Substring(0, 60).Trim();
            return name;
        }

        // `keep` is the song's own current path: renaming "Ode" to a new title
        // and back must land it on "Ode.isasong" again, not on "Ode (2).isasong"
        // just because its own file is, of course, taken.
        static string FreePath(string title, string keep = null)
        {
            Directory.CreateDirectory(Folder);
            var name = SafeName(title);
            var path = Path.Combine(Folder, name + ".isasong");
            for (int i = 2; File.Exists(path) && !string.Equals(path, keep, StringComparison.OrdinalIgnoreCase); i++)
                path = Path.Combine(Folder, name + " (" + i + ").isasong");
            return path;
        }

        public static List<Song> ReadFile(string path)
        {
            // A MIDI is imported as one song; anything else goes to the song
            // format reader, unless it is over 16 MB, which reads as empty.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".mid" || ext == ".midi")
            {
                var m = MidiImport.Read(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
                return m != null ? new List<Song> { m } : new List<Song>();
            }
            if (new FileInfo(path).Length > 16 * 1024 * 1024) return new List<Song>();
            return SongFormat.Read(File.ReadAllText(path));
        }

        // A single song is written as a plain song file, several as a pack.
        public static void Export(IEnumerable<Song> songs, string path)
        {
            var list = songs.ToList();
            File.WriteAllText(path, list.Count == 1 ? SongFormat.Write(list[0], true) : SongFormat.WritePack(list), new UTF8Encoding(false));
        }

        static HashSet<string> Favorites
        {
            get
            {
                if (_favorites == null)
                {
                    _favorites = new HashSet<string>();
                    try
                    {
                        if (File.Exists(FavoritesFile))
                            foreach (var line in File.ReadAllLines(FavoritesFile))
                                if (!string.IsNullOrWhiteSpace(line)) _favorites.Add(line.Trim());
                    }
                    catch (Exception ex) { ClientLog.LogOnce(ex); }
                }
                return _favorites;
            }
        }

        internal static bool IsFavorite(SongEntry e) => Favorites.Contains(e.Id);

        internal static void SetFavorite(SongEntry e, bool on)
        {
            if (on ? Favorites.Add(e.Id) : Favorites.Remove(e.Id))
            {
                SaveFavorites();
                Version++;
            }
        }

        static void SaveFavorites()
        {
            try { Directory.CreateDirectory(Folder); File.WriteAllLines(FavoritesFile, Favorites); }
            catch (Exception ex) { ClientLog.LogOnce(ex); }
        }
    }
}
