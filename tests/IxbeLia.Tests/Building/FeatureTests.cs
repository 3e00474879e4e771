/*
 * Exercises in-game tools of the client in the headless world that Build.InWorld prepares: the
 * item library, pixel art of the player, bug reports, world difficulty with the dungeon teleport,
 * map export and tile search. Each test calls a chat command or a static API. When the work
 * finishes in the background, it runs frames through Build.Until, and then checks files under the
 * save path, world state or chat output. The report test runs its own UpdateServer on a free port
 * and disposes it before checking the list.
 */
using System.IO;
using System.Linq;
using IxbeLia.Building;
using IxbeLia.Core;
using IxbeLia.Feedback;
using IxbeLia.Items;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Games;
using IxbeLia.WorldTools;
using Terraria;
using Terraria.Map;
using Xunit;

namespace IxbeLia.Tests.Building
{
    public class FeatureTests
    {
        /// <summary>An item saved to the library, changed and saved again, is given with the change and its mark.</summary>
        [Fact]
        public void ALibraryItemIsSavedEditedAndGiven()
        {
            Build.InWorld();
            Player me = Main.LocalPlayer;
            // A fresh item in slot 0, set up with SetDefaults(1) and selected, so HeldItem returns
            // it.
            me.inventory[0] = new Item();
            me.inventory[0].SetDefaults(1);
            me.selectedItem = 0;
            ItemDesign design = ItemDesign.Capture(me.HeldItem);
            // The new mark's id names the library file, <id>.json in ItemLibrary.Folder.
            design.Mark = ItemMark.New();
            ItemLibrary.Save(design);
            string file = Path.Combine(ItemLibrary.Folder, design.Mark.Id + ".json");
            Assert.True(File.Exists(file));

            // The copy keeps the mark, so saving it overwrites the same file, which then holds
            // damage 321.
            ItemDesign edited = ItemLibrary.Get(design.Mark.Id).Copy();
            edited.Damage = 321;
            ItemLibrary.Save(edited);
            Assert.Equal(321, Newtonsoft.Json.JsonConvert.DeserializeObject<ItemDesign>(File.ReadAllText(file)).Damage);

            // All 50 slots are emptied so Give has to put the item in slot 0.
            for (int i = 0; i < 50; i++) me.inventory[i] = new Item();
            Assert.True(global::IxbeLia.Hub.HubItemEditor.Give(ItemLibrary.Get(design.Mark.Id)));
            Assert.Equal(321, me.inventory[0].damage);
            Assert.Equal(design.Mark.Id, me.inventory[0].bellatroMark.Id);
        }

        /// <summary>Pixel art of the player is drawn from a copy: the player, dead and moving, stays so.</summary>
        [Fact]
        public void PixelArtOfThePlayerLeavesThePlayerAsItIs()
        {
            Build.InWorld();
            Player me = Main.LocalPlayer;
            // The player is dead and moving before the capture; the finally resets both so other
            // tests get a normal player.
            me.dead = true;
            me.velocity = new Microsoft.Xna.Framework.Vector2(3f, 0f);
            try
            {
                CharacterArt.Capture(me, out _, out _);
                Assert.True(me.dead);
                Assert.Equal(3f, me.velocity.X);
            }
            finally
            {
                me.dead = false;
                me.velocity = Microsoft.Xna.Framework.Vector2.Zero;
            }
        }

        /// <summary>.bug sends the report to the webhook (the local stand-in); .report list shows it in My Reports.</summary>
        [Fact]
        public void AReportIsSentAndListed()
        {
            Build.InWorld();
            // A folder of its own for the report host; the first report is expected at
            // api/reports/1.json.
            string data = Path.Combine(HeadlessRun.Root, "reports-host");
            Directory.CreateDirectory(data);
            using (var host = new UpdateServer.Server(Build.FreePort(), data))
            {
                ReportSender.Webhook = host.Url + "api/report";
                // The command confirms at once while sending runs in the background, so Until
                // waits for the entry to leave the Sending state.
                Assert.Contains("Bug report sent", Build.Chat(".bug The paste froze at the edge"));
                Build.Until(() => FeedbackReports.History.Any(r => r.Text == "The paste froze at the edge" && r.Status != ReportStatus.Sending));
                Assert.Equal(ReportStatus.Sent, FeedbackReports.History.First(r => r.Text == "The paste froze at the edge").Status);
                Assert.Contains("The paste froze at the edge", File.ReadAllText(Path.Combine(data, "api", "reports", "1.json")));
            }
            Build.Chat(".report list");
            // One frame draws what .report list opened, so it can be searched for the report's
            // text.
            Play.Frame();
            Assert.True(Play.Shows("The paste froze at the edge"));
            // Reset after the check so the terminal is closed for other tests.
            global::IxbeLia.Menu.InputState.TildeTerminal = false;
        }

        /// <summary>.difficulty changes the world's mode; .dungeon takes the player to the dungeon.</summary>
        [Fact]
        public void WorldDifficultyAndTheDungeon()
        {
            Build.InWorld();
            Assert.Contains("Current world difficulty", Build.Chat(".difficulty"));
            Build.Chat(".difficulty master");
            // .difficulty master must set Main.GameMode to 2.
            Assert.Equal(2, Main.GameMode);
            // In tiles: the player's centre, divided by 16 pixels per tile, must land within 3
            // tiles of x 320, from 317 to 323.
            Main.dungeonX = 320;
            Main.dungeonY = 120;
            Assert.Contains("Teleported to the dungeon", Build.Chat(".dungeon"));
            Assert.InRange(Main.LocalPlayer.Center.X / 16f, 317f, 323f);
        }

        /// <summary>.exportmap writes the world as a PNG, one pixel a tile in its map colour.</summary>
        [Fact]
        public void TheMapIsExportedToAPicture()
        {
            Build.InWorld();
            // One active tile of type 1 at (10, 10), whose pixel must differ from that of its
            // neighbour (11, 10).
            Main.tile[10, 10].active(true);
            Main.tile[10, 10].type = 1;
            string folder = Path.Combine(Main.SavePath, "Exported Maps");
            Build.Chat(".exportmap");
            // The export runs in the background; the wait needs a PNG in the folder and
            // SavingMapImage false, so the file is complete.
            Build.Until(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.png").Length > 0 && !MapTools.SavingMapImage);
            Pixels map = Pixels.FromFile(Directory.GetFiles(folder, "*.png").Single());
            // One pixel per tile, so the picture's size equals the world's size in tiles.
            Assert.Equal(Main.maxTilesX, map.Width);
            Assert.Equal(Main.maxTilesY, map.Height);
            // The expected colour is the one the game's map helper gives that tile; red and blue
            // are compared.
            var stone = MapHelper.GetMapTileXnaColor(MapHelper.CreateMapTile(10, 10, 255, 0), 10, 10);
            Assert.Equal(stone.R, map[10, 10].R);
            Assert.Equal(stone.B, map[10, 10].B);
            Assert.NotEqual(map[11, 10], map[10, 10]);
        }

        /// <summary>The tile search finds every cell of a tile, touching cells as one place, the nearest place first.</summary>
        [Fact]
        public void TheWorldIsSearchedForATile()
        {
            Build.InWorld();
            // Both areas are cleared first, so only the tiles placed below have this type there.
            Build.Clear(50, 50, 2, 2);
            Build.Clear(260, 50, 1, 1);
            // A 2 by 2 block at (50, 50) and a single tile at (260, 50): five cells in two places.
            foreach (var (x, y) in new[] { (50, 50), (51, 50), (50, 51), (51, 51), (260, 50) })
            {
                Main.tile[x, y].active(true);
                Main.tile[x, y].type = 611;
            }
            // The text 611 must match exactly one tile kind.
            TileSearch.Kind kind = TileSearch.Find("611").Single();
            TileSearch.Start(kind);
            Build.Until(() => !TileSearch.Searching);
            TileSearch.Result result = TileSearch.Last;
            Assert.Equal(5, result.Total);
            Assert.Equal(2, result.Places.Count);
            // The single tile is listed first as the nearer place; the block follows with its 4
            // cells counted.
            Assert.Equal(new Microsoft.Xna.Framework.Point(260, 50), result.Places[0].Spot);
            Assert.Equal(4, result.Places[1].Count);
        }
    }
}
