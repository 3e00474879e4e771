/*
 * Keeps a persistent catalogue of songs, favourites and playlists in two JSON files in the music
 * folder, and keeps downloaded song files named after their titles. The first call to any public
 * member runs EnsureLoaded, which reads both files once and then starts a background pass that
 * renames old id-named files and re-imports loose files. Every read and change of the in-memory
 * state happens under one lock, and each change ends with Save rewriting both files whole. Each
 * song file also carries a small tag with its id and source: a named stream on Windows, a hidden
 * sidecar file elsewhere. That tag lets the library be rebuilt from the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Core;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using Terraria;
using Terraria.Achievements;

namespace IxbeLia.Music
{
    public static class MusicLibrary
    {
        /// <summary>
        /// One library entry; every field except Key is written to library.json, and Key is
        /// restored from the dictionary key on load.
        /// </summary>
        public sealed class Song
        {
            [JsonIgnore] public string Key;
            public string Title;
            public double Duration;
            public string File;
            public string Url;
            public DateTime Added;
            public int Plays;
            public DateTime LastPlayed;

            /// <summary>
            /// Checks the disk on every read, so it turns false as soon as the file is moved or
            /// deleted outside the library.
            /// </summary>
            [JsonIgnore] public bool Downloaded => !string.IsNullOrEmpty(File) && System.IO.File.Exists(File);
            [JsonIgnore] public string Display => !string.IsNullOrEmpty(Title) ? Title : Key;
            /// <summary>Where the song came from - its own path, its recorded URL, or else its video.</summary>
            [JsonIgnore] public string Source => Key != null && Key.StartsWith("file:") ? Key.Substring(5) : (!string.IsNullOrEmpty(Url) ? Url : ("https://www.youtube.com/watch?v=" + Key));
        }

        /// <summary>
        /// Songs holds library keys in play order; it is not checked against the library, so it can
        /// name keys that no longer exist.
        /// </summary>
        public sealed class Playlist
        {
            public string Name;
            public DateTime Created;
            public List<string> Songs = new List<string>();
        }

        /// <summary>library.json - every song ever seen, keyed by video id.</summary>
        private static Dictionary<string, Song> _songs;

        /// <summary>playlists.json</summary>
        private static PlaylistFile _lists;

        /// <summary>
        /// Guards _songs, _lists and the fields of Song and Playlist objects they hold; Save also
        /// writes the files while holding it, so no write sees a half-applied change.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>Set when the files could not be read, so the partial state in memory never overwrites them.</summary>
        private static bool _loadFailed;

        /// <summary>
        /// Opens the per-file tag stream on Windows by its full "path:stream" name; the returned
        /// handle is wrapped in a FileStream by the tag reader and writer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern SafeFileHandle CreateFileW(string name, uint access, uint share, System.IntPtr security, uint creation, uint flags, System.IntPtr template);

        /// <summary>
        /// Goes up on each load and each successful save, so a caller can compare it with an
        /// earlier value to learn the data changed.
        /// </summary>
        public static int Version { get; private set; }

        private static string LibraryPath => System.IO.Path.Combine(MusicPlayer.MusicFolder, "library.json");
        private static string PlaylistsPath => System.IO.Path.Combine(MusicPlayer.MusicFolder, "playlists.json");

        /// <summary>
        /// Uses double-checked locking: the cheap null test skips the lock once loaded, and the
        /// second test inside the lock stops two threads from both loading. A thread that loses the
        /// race returns inside the lock and never starts the background pass, so that pass runs
        /// once per load. If reading fails, empty collections are still installed so callers keep
        /// working, and _loadFailed blocks later saves.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (_songs != null) return;
            lock (_sync)
            {
                if (_songs != null) return;
                var songs = new Dictionary<string, Song>();
                var lists = new PlaylistFile();
                try
                {
                    System.IO.Directory.CreateDirectory(MusicPlayer.MusicFolder);
                    if (System.IO.File.Exists(LibraryPath))
                        songs = JsonConvert.DeserializeObject<Dictionary<string, Song>>(System.IO.File.ReadAllText(LibraryPath)) ?? songs;
                    if (System.IO.File.Exists(PlaylistsPath))
                        lists = JsonConvert.DeserializeObject<PlaylistFile>(System.IO.File.ReadAllText(PlaylistsPath)) ?? lists;
                }
                catch (Exception ex)
                {
                    _loadFailed = true;
                    ClientLog.LogException(ex);
                }
                foreach (var kv in songs)
                {
                    // Key is ignored by the JSON writer, so it is put back from the dictionary
                    // key; Source and Display both rely on it.
                    kv.Value.Key = kv.Key;
                    // An entry with no Added time gets the current time, which is only persisted
                    // by the next Save.
                    if (kv.Value.Added == default(DateTime)) kv.Value.Added = DateTime.UtcNow;
                }
                // A playlists.json that omits either list would deserialize it as null; both are
                // replaced so no later member needs a null check.
                lists.Favorites = lists.Favorites ?? new List<string>();
                lists.Playlists = lists.Playlists ?? new List<Playlist>();
                _songs = songs;
                _lists = lists;
                Version++;
            }
            // Runs outside the lock, because both passes do file I/O and take the lock only for
            // their short in-memory steps.
            System.Threading.Tasks.Task.Run(() =>
            {
                MigrateFileNames();
                ImportLooseFiles();
            });
        }

        /// <summary>
        /// Rewrites both files in full on every change. Errors are logged rather than thrown, so
        /// callers never see a failed save.
        /// </summary>
        public static void Save()
        {
            try
            {
                lock (_sync)
                {
                    // Skipped before anything is loaded and after a failed load, so the empty
                    // state put in place on failure never replaces files that might still be
                    // readable.
                    if (_songs == null || _loadFailed) return;
                    System.IO.Directory.CreateDirectory(MusicPlayer.MusicFolder);
                    System.IO.File.WriteAllText(LibraryPath, JsonConvert.SerializeObject(_songs, Formatting.Indented));
                    System.IO.File.WriteAllText(PlaylistsPath, JsonConvert.SerializeObject(_lists, Formatting.Indented));
                    Version++;
                }
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
        }

        /// <summary>
        /// Files used to be named by their video id - one look at the folder and it is gibberish.
        /// So every downloaded song whose name is still just its id gets renamed to the song itself.
        /// </summary>
        private static void MigrateFileNames()
        {
            // Works on a snapshot of the songs so that the slow renames run without holding the
            // lock.
            bool changed = false;
            List<Song> songs;
            lock (_sync) songs = _songs.Values.ToList();
            foreach (var song in songs)
            {
                try
                {
                    // Skips "file:" songs, which are the user's own copies, and songs with no
                    // title to rename to.
                    if (!song.Downloaded || song.Key.StartsWith("file:") || string.IsNullOrEmpty(song.Title)) continue;
                    // Only a file whose bare name still equals its key is renamed; for example,
                    // key "abc" with file "abc.mp3" qualifies, but "My Song.mp3" does not.
                    if (System.IO.Path.GetFileNameWithoutExtension(song.File) != song.Key) continue;

                    string moved = MoveToTitle(song.File, song.Title);
                    lock (_sync) song.File = moved;
                    // The tag is written after the move so it sits beside the new path and a lost
                    // library can still map this file back to its key.
                    WriteSourceTag(moved, song.Key, song.Source);
                    changed = true;
                }
                catch (Exception ex)
                {
                    ClientLog.LogException(ex);
                }
            }
            if (changed) Save();
        }

        /// <summary>
        /// If the library is lost, every downloaded song would be unreachable.
        /// So any music file already sitting in the songs folder that is NOT in the library gets imported back in.
        /// </summary>
        private static void ImportLooseFiles()
        {
            try
            {
                // Gathers the full paths of every file the library already knows, compared without
                // case, so each file in the folder can be checked in constant time.
                if (!System.IO.Directory.Exists(MusicPlayer.SongsFolder)) return;

                HashSet<string> known;
                lock (_sync)
                    known = new HashSet<string>(_songs.Values.Where(s => s.File != null).Select(s => System.IO.Path.GetFullPath(s.File)), StringComparer.OrdinalIgnoreCase);

                bool changed = false;

                foreach (string file in System.IO.Directory.GetFiles(MusicPlayer.SongsFolder))
                {
                    string ext = System.IO.Path.GetExtension(file).ToLowerInvariant();
                    // Leaves out partial downloads, temporary files and tag sidecars, which are
                    // not songs.
                    if (ext == ".part" || ext == ".ytdl" || ext == ".json" || ext == ".tmp" || ext == ".isasource") continue;

                    if (known.Contains(System.IO.Path.GetFullPath(file))) continue;

                    // Files whose bare name is exactly 11 characters of letters, digits, '_' or
                    // '-' are skipped and not imported.
                    if (System.Text.RegularExpressions.Regex.IsMatch(System.IO.Path.GetFileNameWithoutExtension(file), @"^[A-Za-z0-9_-]{11}$")) continue;

                    // The file can disappear between the directory listing and this check.
                    if (!System.IO.File.Exists(file)) continue;

                    // The tag holds the REAL id - a song whose name had to be made up to look like one is not an unknown, it just needs the marker back.
                    string id = ReadSourceTag(file);
                    // A tag with an 11-character id restores the song's own key; otherwise the key
                    // is "file:" plus the full path. For example, an untagged
                    // "C:\m\songs\Tune.mp3" becomes "file:C:\m\songs\Tune.mp3".
                    string key = id != null && id.Length == 11 ? id : ("file:" + System.IO.Path.GetFullPath(file));

                    lock (_sync)
                    {
                        // A key that already exists is not duplicated; its File is only repointed
                        // when its recorded file is missing from disk.
                        if (_songs.TryGetValue(key, out Song existing))
                        {
                            if (!existing.Downloaded) { existing.File = file; changed = true; }
                            continue;
                        }
                        // The title is taken from the file name and Added from the file's creation
                        // time, since nothing else about the song is known.
                        _songs[key] = new Song
                        {
                            Key = key,
                            Title = System.IO.Path.GetFileNameWithoutExtension(file),
                            File = file,
                            Added = System.IO.File.GetCreationTimeUtc(file),
                        };
                    }
                    changed = true;
                }

                if (changed) Save();
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
        }

        /// <summary>
        /// Returns the shared Song object itself, so any change a caller makes to it should be done
        /// under the library's own methods.
        /// </summary>
        public static Song Get(string key)
        {
            EnsureLoaded();
            if (key == null) return null;
            lock (_sync) return _songs.TryGetValue(key, out var song) ? song : null;
        }

        /// <summary>
        /// The list is a copy, but the Song objects in it are the live ones.
        /// </summary>
        public static List<Song> All()
        {
            EnsureLoaded();
            lock (_sync) return _songs.Values.ToList();
        }

        public static int Count { get { EnsureLoaded(); lock (_sync) return _songs.Count; } }

        /// <summary>
        /// Succeeds only when the song exists and its file is on disk right now.
        /// </summary>
        public static bool TryGetFile(string key, out string file)
        {
            file = null;
            var song = Get(key);
            if (song != null && song.Downloaded) { file = song.File; return true; }
            return false;
        }

        /// <summary>Record a song the client has downloaded.
        /// The file is moved to its song's name.
        /// The video it came from is stamped into the file itself, so a deleted library can be rebuilt.</summary>
        public static string Register(string key, string title, double duration, string file, string url = null)
        {
            EnsureLoaded();
            // With no key there is nothing to record, so the file path is handed back unchanged.
            if (string.IsNullOrEmpty(key)) return file;

            string resolved = file;
            try
            {
                // A "file:" song is somebody's own copy - its name stays whatever they named it, it is not ours to rename.
                if (!string.IsNullOrEmpty(file) && System.IO.File.Exists(file) && !key.StartsWith("file:") && !string.IsNullOrEmpty(title))
                {
                    // Renames only a file that exists, belongs to a non-"file:" key and has a
                    // title; with no url, the tag records a watch link built from the key.
                    resolved = MoveToTitle(file, title);
                    WriteSourceTag(resolved, key, string.IsNullOrEmpty(url) ? ("https://www.youtube.com/watch?v=" + key) : url);
                }
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
                // The tag writer swallows its own errors, so an exception here comes from the
                // rename, and the song keeps its original path.
                resolved = file;
            }

            lock (_sync)
            {
                // A rename makes any OTHER entry that still points at the old path into a lie - and if that entry is a NAME-keyed one
                // it can never reach here again to fix itself. Left behind it stops a rediscovered file ever being imported further down.
                if (!string.IsNullOrEmpty(file) && !string.Equals(file, resolved, StringComparison.OrdinalIgnoreCase))
                {
                    // The stale keys are collected into a list first, because removing entries
                    // from a dictionary while enumerating it throws.
                    foreach (string stale in _songs.Where(p => p.Key != key && p.Value.File != null && string.Equals(p.Value.File, file, StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).ToList())
                        _songs.Remove(stale);
                }

                // A new key gets an entry with Added set now; an existing entry keeps its Added,
                // Plays and LastPlayed.
                if (!_songs.TryGetValue(key, out var song))
                {
                    song = new Song { Key = key, Added = DateTime.UtcNow };
                    _songs[key] = song;
                }
                // Only non-empty values overwrite, so registering again with partial details never
                // erases what is already known.
                if (!string.IsNullOrEmpty(title)) song.Title = title;
                if (duration > 0) song.Duration = duration;
                if (!string.IsNullOrEmpty(resolved)) song.File = resolved;
                if (!string.IsNullOrEmpty(url)) song.Url = url;
            }
            Save();
            return resolved;
        }

        /// <summary>
        /// An unknown or null key is ignored; otherwise the play count and time are updated and
        /// saved at once.
        /// </summary>
        public static void NotePlayed(string key)
        {
            var song = Get(key);
            if (song == null) return;
            lock (_sync) { song.Plays++; song.LastPlayed = DateTime.UtcNow; }
            Save();
        }

        /// <summary>
        /// The entry is removed from the library, the favourites and every playlist before the file
        /// is touched, so a failed file delete still leaves the song removed from the library.
        /// </summary>
        public static void Delete(string key)
        {
            var song = Get(key);
            if (song == null) return;
            lock (_sync)
            {
                _songs.Remove(key);
                _lists.Favorites.Remove(key);
                foreach (var pl in _lists.Playlists) pl.Songs.RemoveAll(s => s == key);
            }
            try
            {
                // Only a downloaded file inside the songs folder - never somebody's own copy.
                if (song.Downloaded && !key.StartsWith("file:") && IsInsideSongs(song.File))
                {
                    System.IO.File.Delete(song.File);
                    // On Windows the tag is a stream inside the file and goes with it; elsewhere
                    // the sidecar must be removed separately.
                    if (!HostOS.IsWindows && System.IO.File.Exists(UnixSourceTag(song.File))) System.IO.File.Delete(UnixSourceTag(song.File));
                }
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
            Save();
        }

        /// <summary>Files of songs a player has saved - favourited or in a playlist.</summary>
        public static HashSet<string> ProtectedFiles()
        {
            // Keys with no library entry or no file are skipped; paths are made full and compared
            // without case, matching the set built when importing loose files.
            EnsureLoaded();
            var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            lock (_sync)
            {
                foreach (string key in _lists.Favorites.Concat(_lists.Playlists.SelectMany(p => p.Songs)))
                    if (_songs.TryGetValue(key, out Song song) && song.File != null) files.Add(System.IO.Path.GetFullPath(song.File));
            }
            return files;
        }

        /// <summary>
        /// A blank query returns the whole library. Otherwise every word must occur in the title,
        /// ignoring case; for example, "love song" matches "Song of Love" but not "Love Me".
        /// </summary>
        public static List<Song> Search(string query)
        {
            var songs = All();
            if (string.IsNullOrWhiteSpace(query)) return songs;
            // Splits only on plain spaces, so tabs or other whitespace stay inside a word.
            var words = query.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return songs.Where(s => words.All(w => (s.Title ?? "").ToLowerInvariant().Contains(w))).ToList();
        }

        // Favourites

        public static List<string> Favorites { get { EnsureLoaded(); lock (_sync) return _lists.Favorites.ToList(); } }

        public static bool IsFavorite(string key)
        {
            EnsureLoaded();
            if (key == null) return false;
            lock (_sync) return _lists.Favorites.Contains(key);
        }

        /// <summary>
        /// Removing first and then inserting at the front means favouriting a song again moves it
        /// to the top, and the list never holds the same key twice.
        /// </summary>
        public static void SetFavorite(string key, bool favorite)
        {
            EnsureLoaded();
            if (key == null) return;
            lock (_sync)
            {
                _lists.Favorites.Remove(key);
                if (favorite) _lists.Favorites.Insert(0, key);
            }
            Save();
        }

        // Playlists

        public static List<Playlist> Playlists { get { EnsureLoaded(); lock (_sync) return _lists.Playlists.Select(p => new Playlist { Name = p.Name, Songs = p.Songs.ToList(), Created = p.Created }).ToList(); } }

        /// <summary>
        /// Matches the name without case and returns a copy from Playlists, so editing it changes
        /// nothing stored.
        /// </summary>
        public static Playlist GetPlaylist(string name) => Playlists.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A blank name becomes "Playlist", and names are cut to 40 characters before a number is
        /// added to make them unique.
        /// </summary>
        public static string CreatePlaylist(string name)
        {
            EnsureLoaded();
            name = (name ?? "").Trim();
            if (name.Length == 0) name = "Playlist";
            if (name.Length > 40) name = name.Substring(0, 40);

            lock (_sync)
            {
                string unique = name;
                int n = 2;
                while (_lists.Playlists.Any(p => string.Equals(p.Name, unique, StringComparison.OrdinalIgnoreCase))) unique = name + " " + (n++);
                _lists.Playlists.Add(new Playlist { Name = unique, Created = DateTime.UtcNow });
                name = unique;
            }
            Save();
            return name;
        }

        /// <summary>
        /// Removes every playlist whose name matches without case; an unknown name changes nothing
        /// but still saves.
        /// </summary>
        public static void DeletePlaylist(string name)
        {
            EnsureLoaded();
            lock (_sync) _lists.Playlists.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            Save();
        }

        /// <summary>
        /// Returns the old name unchanged when the new name is blank, the playlist is missing, or
        /// another playlist already has the new name.
        /// </summary>
        public static string RenamePlaylist(string name, string newName)
        {
            EnsureLoaded();
            newName = (newName ?? "").Trim();
            if (newName.Length == 0) return name;
            lock (_sync)
            {
                var pl = _lists.Playlists.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (pl == null || _lists.Playlists.Any(p => p != pl && string.Equals(p.Name, newName, StringComparison.OrdinalIgnoreCase))) return name;
                // The stored name is cut to 40 characters and returned, so the caller learns the
                // name actually kept.
                pl.Name = newName.Length > 40 ? newName.Substring(0, 40) : newName;
                newName = pl.Name;
            }
            Save();
            return newName;
        }

        /// <summary>
        /// Returns how many keys were really added; null keys and keys already in the playlist are
        /// skipped, so a playlist holds each key at most once.
        /// </summary>
        public static int AddToPlaylist(string name, IEnumerable<string> keys)
        {
            EnsureLoaded();
            int added = 0;
            lock (_sync)
            {
                var pl = _lists.Playlists.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (pl == null) return 0;
                foreach (var key in keys)
                {
                    if (key == null || pl.Songs.Contains(key)) continue;
                    pl.Songs.Add(key);
                    added++;
                }
            }
            Save();
            return added;
        }

        public static void RemoveFromPlaylist(string name, string key)
        {
            EnsureLoaded();
            lock (_sync)
            {
                var pl = _lists.Playlists.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                pl?.Songs.Remove(key);
            }
            Save();
        }

        /// <summary>
        /// Both indexes must be valid for the current list. For example, moving from 0 to 2 in [a,
        /// b, c] gives [b, c, a], because the removal shifts the later items down before the
        /// insert.
        /// </summary>
        public static void MoveInPlaylist(string name, int from, int to)
        {
            EnsureLoaded();
            lock (_sync)
            {
                var pl = _lists.Playlists.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (pl == null || from < 0 || from >= pl.Songs.Count || to < 0 || to >= pl.Songs.Count) return;
                string key = pl.Songs[from];
                pl.Songs.RemoveAt(from);
                pl.Songs.Insert(to, key);
            }
            Save();
        }

        // Icons

        private static int[] _iconIndexes;

        /// <summary>Every distinct icon the game itself has - the achievements.</summary>
        public static int IconFor(string key)
        {
            // The icon set is built once, from the distinct icon indexes of the game's
            // achievements.
            if (_iconIndexes == null)
            {
                try
                {
                    _iconIndexes = Main.Achievements.CreateAchievementsList().Select(a => Main.Achievements.GetIconIndex(a.Name)).Distinct().ToArray();
                }
                catch
                {
                    // If the achievement list cannot be read or is empty, indexes 0 to 63 are used
                    // so there is always something to pick from.
                    _iconIndexes = Enumerable.Range(0, 64).ToArray();
                }
                if (_iconIndexes.Length == 0) _iconIndexes = Enumerable.Range(0, 64).ToArray();
            }

            // A song keeps its picture - it is picked from its key, deterministically so every player sees the same one.
            unchecked
            {
                // The hash depends only on the key's characters. For example, "ab" gives 17*31+97
                // = 624, then 624*31+98 = 19442, and with the 64-entry fallback that picks index
                // 19442 % 64 = 50.
                int hash = 17;
                string s = key ?? "";
                for (int i = 0; i < s.Length; i++) hash = (hash * 31) + s[i];
                // Masking off the sign bit keeps the remainder non-negative after the unchecked
                // arithmetic overflows.
                return _iconIndexes[(hash & 0x7fffffff) % _iconIndexes.Length];
            }
        }

        /// <summary>
        /// Compares full paths by prefix, ignoring case; any error while resolving a path returns
        /// false, so the file is left alone.
        /// </summary>
        private static bool IsInsideSongs(string file)
        {
            try { return System.IO.Path.GetFullPath(file).StartsWith(System.IO.Path.GetFullPath(MusicPlayer.SongsFolder), StringComparison.OrdinalIgnoreCase); }
            catch { return false; }
        }

        /// <summary>A song's own name - what someone typed, minus whatever the file system will not have.
        /// Backslash and colon are legal inside a Windows file name and yet ruin the path if they creep in, so they go too.</summary>
        public static string SafeFileName(string title)
        {
            // Quote, star, angle brackets and '?' are dropped, a colon becomes " - ", and slashes
            // and '|' become '-'. For example, "AC/DC: Live?" becomes "AC-DC -  Live" and then
            // "AC-DC - Live".
            var sb = new StringBuilder();
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            foreach (char c in title ?? "")
            {
                if (c == '"' || c == '*' || c == '<' || c == '>' || c == '?') continue;
                if (c == ':') { sb.Append(" - "); continue; }
                if (c == '/' || c == '\\' || c == '|') { sb.Append('-'); continue; }
                if (invalid.Contains(c) || char.IsControl(c)) continue;
                sb.Append(c);
            }
            // Collapses runs of whitespace and doubled separators, and trims trailing dots and
            // spaces from the end.
            string name = System.Text.RegularExpressions.Regex.Replace(sb.ToString(), @"\s{2,}", " ").Replace(" - - ", " - ").Trim().TrimEnd('.', ' ');
            if (name.Length > 120) name = name.Substring(0, 120).Trim();
            // A title with nothing usable left falls back to "Song", so the result is never an
            // empty file name.
            return name.Length == 0 ? "Song" : name;
        }

        /// <summary>Rename a file to its song's name. Same returns the same path, a genuine second copy of the song gets a (2), (3)...</summary>
        private static string MoveToTitle(string file, string title)
        {
            // Keeps the folder and extension and replaces only the base name.
            string folder = System.IO.Path.GetDirectoryName(file);
            string ext = System.IO.Path.GetExtension(file);
            string name = SafeFileName(title);

            string target = System.IO.Path.Combine(folder, name + ext);
            // A file that already has the target name is returned untouched, so it is not counted
            // as a clash with itself.
            if (string.Equals(System.IO.Path.GetFullPath(target), System.IO.Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase)) return file;

            // Numbers the name until it is free; if "Song.mp3" exists, the next tries are "Song
            // (2).mp3", then "Song (3).mp3".
            int n = 2;
            while (System.IO.File.Exists(target)) target = System.IO.Path.Combine(folder, name + " (" + (n++) + ")" + ext);

            System.IO.File.Move(file, target);
            // Off Windows the sidecar tag is named after the song file, so it must follow the
            // rename or the link is lost.
            MoveSourceTag(file, target);
            return target;
        }

        /// <summary>Off Windows the tag is a file beside the song - a leading dot so it stays out of the way in the folder.</summary>
        private static void MoveSourceTag(string from, string to)
        {
            // On Windows the tag stream is part of the file and moves with it, so there is nothing
            // to do; errors are ignored because the tag is optional.
            if (HostOS.IsWindows) return;
            try
            {
                string tag = UnixSourceTag(from);
                if (System.IO.File.Exists(tag)) System.IO.File.Move(tag, UnixSourceTag(to));
            }
            catch { }
        }

        /// <summary>
        /// For example, "/m/songs/a.mp3" gets the sidecar "/m/songs/.a.mp3.isasource".
        /// </summary>
        private static string UnixSourceTag(string file) => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file) ?? "", "." + System.IO.Path.GetFileName(file) + ".isasource");

        /// <summary>
        /// Appended to a file path, this names an alternate data stream of that file on NTFS, so
        /// the tag travels inside the song file.
        /// </summary>
        private const string SourceStream = ":IxbeLia.Source";

        /// <summary>A song's real id and where it came from, kept with the file itself - it survives anything short of the file being deleted.</summary>
        public static void WriteSourceTag(string file, string id, string url)
        {
            // The tag holds the id on its first line and the source on its second; ReadSourceTag
            // reads back only the id. Any failure is ignored, which leaves the song untagged.
            try
            {
                if (!HostOS.IsWindows)
                {
                    System.IO.File.WriteAllText(UnixSourceTag(file), id + "\n" + url, Encoding.UTF8);
                    return;
                }
                using (var handle = CreateFileW(file + SourceStream, 0x40000000, 0, System.IntPtr.Zero, 2, 0, System.IntPtr.Zero))
                {
                    if (handle.IsInvalid) return;
                    using (var stream = new System.IO.FileStream(handle, System.IO.FileAccess.Write))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(id + "\n" + url);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the trimmed first line of the tag, which is the id, or null when there is no
        /// tag, it is blank, or reading fails.
        /// </summary>
        public static string ReadSourceTag(string file)
        {
            try
            {
                if (!HostOS.IsWindows)
                {
                    string tag = UnixSourceTag(file);
                    if (!System.IO.File.Exists(tag)) return null;
                    string first = System.IO.File.ReadAllLines(tag, Encoding.UTF8).FirstOrDefault();
                    return string.IsNullOrWhiteSpace(first) ? null : first.Trim();
                }
                using (var handle = CreateFileW(file + SourceStream, 0x80000000, 1, System.IntPtr.Zero, 3, 0, System.IntPtr.Zero))
                {
                    if (handle.IsInvalid) return null;
                    using (var stream = new System.IO.FileStream(handle, System.IO.FileAccess.Read))
                    using (var reader = new System.IO.StreamReader(stream, Encoding.UTF8))
                    {
                        string first = reader.ReadLine();
                        return string.IsNullOrWhiteSpace(first) ? null : first.Trim();
                    }
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Mirrors the layout of playlists.json; its initial lists cover a new file, and
        /// EnsureLoaded replaces any that load as null.
        /// </summary>
        private sealed class PlaylistFile
        {
            public List<string> Favorites = new List<string>();
            public List<Playlist> Playlists = new List<Playlist>();
        }
    }
}
