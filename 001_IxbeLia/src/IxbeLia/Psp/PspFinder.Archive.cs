using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Gba;

namespace IxbeLia.Psp
{
    public static partial class PspFinder
    {
        /// <summary>The archive.org collection's games.</summary>
        private static List<FoundGame> FetchArchive()
        {
            var games = GbaFinder.ArchiveSearch(ArchiveQuery);
            foreach (var g in games) g.Key = "psp:" + g.Key;
            return games;
        }

        /// <summary>An item's files: a game file itself before an archive that may hold one, the first that is a PSP game kept.</summary>
        private static List<string> FromArchive(FoundGame g)
        {
            g.IaFiles = GbaFinder.ArchiveFiles(g.IaId);
            var files = g.IaFiles.Where(f => PspRom.IsGameFile(f) || PspRom.IsArchive(f))
                .OrderBy(f => PspRom.IsArchive(f) ? 1 : 0).ToList();
            if (files.Count == 0) throw new GbaFinder.FinderException("The item holds no PSP game.");
            string why = null;
            foreach (string name in files)
            {
                var got = TryDownload(g, GbaFinder.ArchiveFileUrl(g.IaId, name), Path.GetFileName(name), ref why);
                if (got != null) return got;
            }
            throw new GbaFinder.FinderException(why ?? "None of its files is a PSP game.");
        }
    }
}
