using System.IO;
using System.Linq;
using IxbeLia.Psp;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Games;
using IxbeLia.Tests.Songs;
using Ionic.Zip;
using Xunit;

namespace IxbeLia.Tests.Emu
{
    public class PspJobTests
    {
        /// <summary>A disc image and a zip holding one, dropped on the game, come into the PSP list with the title and disc id the disc gives.</summary>
        [Fact]
        public void DroppedGamesComeInWithTheirTitles()
        {
            Play.InWorld();
            string iso = Path.Combine(HeadlessRun.Root, "Test Disc (EU).iso");
            File.WriteAllBytes(iso, TestRoms.PspIso("IxbeLia Test Game", "ULES-00001"));
            string zip = Path.Combine(HeadlessRun.Root, "zipped.zip");
            using (var archive = new ZipFile()) { archive.AddEntry("Game/zipped.iso", TestRoms.PspIso("Zipped Game", "ULES-00003")); archive.Save(zip); }
            PspWindow.AddDroppedGames(new[] { iso, zip });
            SongsPlay.Until(() => !PspLibrary.ImportBusy, 20);
            string unpacked = PspConfig.Games.FirstOrDefault(g => g.EndsWith("zipped.iso"));
            Assert.Contains(iso, PspConfig.Games);
            Assert.NotNull(unpacked);
            PspEntry entry = PspLibrary.Entry(iso), other = PspLibrary.Entry(unpacked);
            SongsPlay.Until(() => !entry.Reading && !other.Reading, 10);
            Assert.Equal("IxbeLia Test Game", entry.Title);
            Assert.Equal("ULES-00001", entry.DiscId);
            Assert.Equal(PspFormat.Iso, entry.Format);
            Assert.True(File.Exists(entry.Icon));
            Assert.Equal("Zipped Game", other.Title);
        }

        /// <summary>
        /// Play fetches the emulator from the build server's stand-in, starts the host process, and
        /// its pictures come back; a slot is saved and loaded through the host, and closing keeps a
        /// resume state.
        /// </summary>
        [Fact]
        public void HostProcessRunsTheGameAndKeepsSlots()
        {
            Sites.Server.ToString();
            Play.InWorld();
            string game = Path.Combine(HeadlessRun.Root, "host.gba");
            File.WriteAllBytes(game, TestRoms.Gba("AIXP"));
            PspConfig.EnsureLoaded();
            PspWindow.Open();
            PspGame.SelectGame(game);
            PspGame.Start(false);
            SongsPlay.Until(() => PspGame.Screen != null, 90);
            Assert.True(PspEmulator.Installed);
            Assert.True(PspGame.Playing, PspGame.Problem);
            Assert.Equal(240, PspGame.Screen.Width);
            PspSaves.Save(2);
            SongsPlay.Until(() => PspSaves.Busy < 0, 20);
            Assert.True(PspSaves.Info(2).Used);
            PspSaves.Load(2);
            SongsPlay.Until(() => PspGame.Toast == "Slot 2 loaded", 20);
            Assert.Equal("Slot 2 loaded", PspGame.Toast);
            PspGame.StopNow();
            Assert.True(PspGame.HasResume);
            PspWindow.Close();
        }
    }
}
