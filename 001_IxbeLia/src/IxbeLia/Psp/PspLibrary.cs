using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IxbeLia.Core;
using Ionic.Zip;
using Terraria;

namespace IxbeLia.Psp
{
    /// <summary>A game in the PSP list: what its file says about itself, read in the background.</summary>
    public sealed class PspEntry
    {
        public string Path;
        public string Title;
        /// <summary>What the game's states are named after; null until the file has been read.</summary>
        public string Key;
        public string DiscId = "";
        public PspFormat Format;
        public bool Missing;
        /// <summary>True while the file is still being read: no state is saved or loaded meanwhile.</summary>
        public volatile bool Reading;
        /// <summary>The game's ICON0 and PIC1 as PNG files, or null when it has none.</summary>
        public string Icon, Background;
    }

    /// <summary>
    /// The PSP games: what each file is, and bringing new ones in from files, EBOOT folders and .zip
    /// and .7z archives (unpacked into PSP/Roms) into the list kept in psp.json.
    /// </summary>
    public static class PspLibrary
    {
        private static readonly Dictionary<string, PspEntry> Entries = new Dictionary<string, PspEntry>(StringComparer.OrdinalIgnoreCase);

        public static bool ImportBusy { get; private set; }
        /// <summary>0 to 1 over every file of the import.</summary>
        public static float ImportProgress { get; private set; }
        /// <summary>The file being brought in.</summary>
        public static string Importing { get; private set; }

        private static string RomFolder => System.IO.Path.Combine(PspGame.Folder, "Roms");
        private static string PictureFolder => System.IO.Path.Combine(PspGame.Folder, "Pictures");

        /// <summary>The game at a path; a new one is read in the background while it shows its file's name.</summary>
        public static PspEntry Entry(string path)
        {
            lock (Entries)
            {
                if (Entries.TryGetValue(path, out PspEntry entry)) return entry;
                entry = new PspEntry { Path = path, Title = PspRom.FileTitle(path), Missing = !File.Exists(path), Reading = true };
                Entries[path] = entry;
                if (entry.Missing) entry.Reading = false;
                else Task.Run(() => Read(entry));
                return entry;
            }
        }

        private static void Read(PspEntry entry)
        {
            try
            {
                PspInfo info = PspRom.Read(entry.Path);
                entry.Title = info.Title;
                entry.DiscId = info.DiscId ?? "";
                entry.Format = info.Format;
                string key = KeyOf(entry.Path, entry.DiscId);
                entry.Icon = Picture(key + ".icon0.png", info.Icon);
                entry.Background = Picture(key + ".pic1.png", info.Background);
                entry.Key = key;
            }
            catch (Exception e) { ClientLog.LogException(e); entry.Key = KeyOf(entry.Path, ""); }
            finally { entry.Reading = false; }
        }

        /// <summary>
        /// The disc id where there is one, and the file's name, so two homebrew games that share a
        /// default id still keep their states apart; an EBOOT.PBP counts by its folder.
        /// </summary>
        private static string KeyOf(string path, string discId)
        {
            string name = PspRom.FileTitle(path).ToLowerInvariant();
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) hash = (hash ^ b) * 16777619;
            string id = new string(discId.Where(char.IsLetterOrDigit).ToArray());
            return (id.Length > 0 ? id : "PSP") + "-" + hash.ToString("x8");
        }

        private static string Picture(string name, byte[] png)
        {
            if (png == null || png.Length < 8 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G') return null;
            string path = System.IO.Path.Combine(PictureFolder, name);
            if (!File.Exists(path) || new FileInfo(path).Length != png.Length)
            {
                Directory.CreateDirectory(PictureFolder);
                File.WriteAllBytes(path, png);
            }
            return path;
        }

        /// <summary>Drops what was read of a game, so it is read again when next shown.</summary>
        public static void Forget(string path)
        {
            lock (Entries) Entries.Remove(path);
        }

        /// <summary>Games and archives this library takes: game files by their kind, and .7z archives holding one.</summary>
        public static bool Accepts(string path)
        {
            if (Directory.Exists(path)) return EbootsIn(path).Any();
            return PspRom.IsGameFile(path) || (string.Equals(System.IO.Path.GetExtension(path), ".7z", StringComparison.OrdinalIgnoreCase) && SevenZipHasGame(path));
        }

        public static bool ZipHasGame(string path)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(path))
                    return zip.Any(e => !e.IsDirectory && PspRom.IsGameFile(e.FileName));
            }
            catch { return false; }
        }

        private static bool SevenZipHasGame(string path)
        {
            try
            {
                using (var archive = new SevenZip(path))
                    return archive.Entries.Any(e => !e.IsDirectory && PspRom.IsGameFile(e.Name));
            }
            catch { return false; }
        }

        /// <summary>Whether a file (or an archive, or a folder) holds a PSP game that will run.</summary>
        public static bool HasGame(string path)
        {
            if (Directory.Exists(path)) return EbootsIn(path).Any();
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".zip") return ZipHasGame(path);
            if (ext == ".7z") return SevenZipHasGame(path);
            return PspRom.Identify(path, out _) != PspFormat.None;
        }

        private static IEnumerable<string> EbootsIn(string folder)
        {
            try { return Directory.GetFiles(folder, "EBOOT.PBP", SearchOption.AllDirectories); }
            catch { return new string[0]; }
        }

        /// <summary>
        /// Brings the files in, in the background. On the main thread afterwards, the games are on
        /// the list and <paramref name="firstAdded"/> is told the first (null when none was a game,
        /// with the reason in PspGame.Problem).
        /// </summary>
        public static void Add(string[] files, Action<string> firstAdded)
        {
            if (ImportBusy || files == null) return;
            ImportBusy = true;
            ImportProgress = 0;
            Importing = null;
            Task.Run(() =>
            {
                var added = new List<string>();
                string problem = null;
                for (int i = 0; i < files.Length; i++)
                {
                    string file = files[i];
                    int done = i;
                    Importing = System.IO.Path.GetFileName(file.TrimEnd('/', '\\'));
                    try { added.AddRange(GamesIn(file, p => ImportProgress = (done + p) / files.Length, ref problem)); }
                    catch (Exception e)
                    {
                        problem = "Couldn't add " + Importing + ": " + e.Message;
                        ClientLog.LogException(e);
                    }
                    ImportProgress = (i + 1f) / files.Length;
                }
                Main.QueueMainThreadAction(() =>
                {
                    foreach (string game in added)
                    {
                        Forget(game);
                        if (!PspConfig.Games.Exists(g => string.Equals(g, game, StringComparison.OrdinalIgnoreCase)))
                            PspConfig.Games.Add(game);
                    }
                    if (added.Count == 0) PspGame.Problem = problem ?? "There's no PSP game in that.";
                    PspConfig.Save();
                    ImportBusy = false;
                    Importing = null;
                    firstAdded?.Invoke(added.FirstOrDefault());
                });
            });
        }

        private static List<string> GamesIn(string file, Action<float> progress, ref string problem)
        {
            if (Directory.Exists(file)) return EbootsIn(file).ToList();
            string ext = System.IO.Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".zip" || ext == ".7z")
            {
                string into = Unpacked(file);
                var extracted = ext == ".zip" ? ExtractZip(file, into, progress) : Extract7z(file, into, progress);
                var games = extracted.Where(f => PspRom.IsGameFile(f) && PspRom.Identify(f, out _) != PspFormat.None).ToList();
                if (games.Count == 0) problem = System.IO.Path.GetFileName(file) + " has no PSP game inside.";
                return games;
            }
            if (PspRom.Identify(file, out string why) == PspFormat.None)
            {
                problem = why ?? System.IO.Path.GetFileName(file) + " isn't a PSP game.";
                return new List<string>();
            }
            return new List<string> { file };
        }

        /// <summary>The folder an archive unpacks into: its name, in PSP/Roms.</summary>
        private static string Unpacked(string archive)
        {
            string name = string.Join("_", System.IO.Path.GetFileNameWithoutExtension(archive).Split(System.IO.Path.GetInvalidFileNameChars())).Trim().TrimEnd('.');
            return System.IO.Path.Combine(RomFolder, name.Length > 0 ? name : "Game");
        }

        /// <summary>Where an archive's entry goes; null for one whose path would step outside the folder.</summary>
        private static string Target(string folder, string entry)
        {
            string root = System.IO.Path.GetFullPath(folder) + System.IO.Path.DirectorySeparatorChar;
            string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, entry.Replace('\\', '/').TrimStart('/').Replace('/', System.IO.Path.DirectorySeparatorChar)));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? target : null;
        }

        private static List<string> ExtractZip(string file, string folder, Action<float> progress)
        {
            var written = new List<string>();
            using (ZipFile zip = ZipFile.Read(file))
            {
                var entries = zip.Where(e => !e.IsDirectory).ToList();
                long total = Math.Max(1, entries.Sum(e => e.UncompressedSize)), done = 0;
                foreach (ZipEntry entry in entries)
                {
                    string target = Target(folder, entry.FileName);
                    if (target == null) continue;
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    using (FileStream output = File.Create(target)) entry.Extract(output);
                    written.Add(target);
                    done += entry.UncompressedSize;
                    progress((float)done / total);
                }
            }
            return written;
        }

        private static List<string> Extract7z(string file, string folder, Action<float> progress)
        {
            var written = new List<string>();
            using (var archive = new SevenZip(file))
                archive.Extract(entry =>
                {
                    string target = Target(folder, entry.Name);
                    if (target != null) written.Add(target);
                    return target;
                }, progress);
            return written;
        }
    }
}
