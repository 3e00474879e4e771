/*
 * Runs the GBA and PSP game finders against the local sites server. Each finder loads its
 * catalogue in the background and is polled until loading ends. A search then picks one game,
 * which Get fetches while its status is polled until it leaves Working. Finally the fetched files
 * are checked, as a DS image for the GBA finder and as an ISO added to the PSP list.
 */
using System.IO;
using System.Linq;
using IxbeLia.Gba;
using IxbeLia.Psp;
using IxbeLia.Tests.Songs;
using Xunit;

namespace IxbeLia.Tests.Emu
{
    public class FinderJobTests
    {
        /// <summary>
        /// The Find page's list comes from the catalogue sites; typed words also ask Game Jolt and
        /// archive.org; Get downloads the game for the console's list.
        /// </summary>
        [Fact]
        public void GamesAreFoundOnTheSitesAndGot()
        {
            // Reading Sites.Server makes sure the shared server exists before the finders contact
            // it.
            Sites.Server.ToString();
            PokemonWindow.EnsureFinderFolders();
            GbaFinder.Load(force: true);
            SongsPlay.Until(() => !GbaFinder.Loading, 30);
            Assert.Null(GbaFinder.LoadProblem);
            Assert.Contains(GbaFinder.Games, g => g.Source == FinderSource.HomebrewHub && g.Title == "Pixel Walker Advance");
            Assert.Contains(GbaFinder.Games, g => g.Source == FinderSource.UniversalDb && g.Ds);
            Assert.Contains(GbaFinder.Games, g => g.Source == FinderSource.Itch && g.Title == "Walker DS" && g.Ds);
            GbaFinder.Search("walker", FinderSource.Archive, null, false, online: true);
            // The first online search only starts the query, so the same search is repeated for up
            // to 30 seconds until it returns something.
            SongsPlay.Until(() => GbaFinder.Search("walker", FinderSource.Archive, null, false, true).Count > 0, 30);
            // Where the earlier calls passed null, this call passes true, and the result must hold
            // exactly one game, because Single throws otherwise.
            FoundGame found = GbaFinder.Search("walker", FinderSource.Archive, true, false, true).Single();
            Assert.Equal("Walker DS", found.Title);
            GbaFinder.Get(found);
            SongsPlay.Until(() => found.Status != FinderStatus.Working, 30);
            Assert.Equal(FinderStatus.Done, found.Status);
            Assert.True(GbaFinder.Finished.Contains(found));
            Assert.True(DsRom.IsDs(PokemonGame.ReadHead(found.Roms.Single())));
            Assert.Equal(found.Roms, GbaFinder.AlreadyGot(found));
        }

        /// <summary>The PSP Find page lists the itch.io tags and the archive.org collection; a game got from it goes into the PSP list.</summary>
        [Fact]
        public void PspGamesAreFoundAndGot()
        {
            Sites.Server.ToString();
            PokemonWindow.EnsureFinderFolders();
            PspFinder.Load(true);
            SongsPlay.Until(() => !PspFinder.Loading, 30);
            Assert.Contains(PspFinder.Games, g => g.Source == FinderSource.Itch && g.Title == "Disc Walker");
            FoundGame found = PspFinder.Search("disc", FinderSource.Archive).Single();
            PspFinder.Get(found);
            // The wait also ends once the game is in Finished, so a status that stays Working
            // cannot hold it for the full 30 seconds. The assert then shows found.Message.
            SongsPlay.Until(() => found.Status != FinderStatus.Working || PspFinder.Finished.Contains(found), 30);
            Assert.True(PspFinder.Finished.Contains(found), found.Message);
            string added = null;
            // Add hands the first added path to the callback, and the wait below polls for that
            // path.
            PspLibrary.Add(found.Roms.ToArray(), first => added = first);
            SongsPlay.Until(() => added != null, 20);
            Assert.Contains(added, PspConfig.Games);
            Assert.Equal(PspFormat.Iso, PspRom.Identify(added, out _));
        }
    }
}
