/*
 * Exercises the building commands in a loaded world: selecting and copying an area, pasting and
 * undoing, linking a copy from the chat, the tile brush, saving and loading schematics and tile
 * maps, saving an area that runs past the world's edge, and turning a picture into painted walls.
 * Stones lays down the same painted 3x2 block for several tests, and each test reads the results
 * back from Main.tile or Selection. Clicks go through Build.ClickTile; a paste click follows a
 * wait of Selection.PasteDelay + 1 frames after arming.
 */
using System.IO;
using IxbeLia.Building;
using IxbeLia.ChatImages;
using IxbeLia.Sharing;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.ID;
using Xunit;

namespace IxbeLia.Tests.Building
{
    public class WorldEditTests
    {
        /// <summary>Painted stone in a 3x2 area, with a wall behind its middle column.</summary>
        static void Stones(int x0, int y0)
        {
            // The area is cleared first so leftovers from earlier tests can't change what gets
            // copied.
            Build.Clear(x0, y0, 3, 2);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                {
                    Tile t = Main.tile[x0 + x, y0 + y];
                    t.active(true);
                    t.type = 1;
                    // Paint follows the column, x + 1: (150, 61) in the copy test is painted 2,
                    // and only the middle column gets wall 4.
                    t.color((byte)(x + 1));
                    if (x == 1) t.wall = 4;
                }
        }

        /// <summary>.copy, two corner clicks, .copy: a click elsewhere pastes the area; Ctrl+Z puts back what was there.</summary>
        [Fact]
        public void SelectCopyPasteAndUndo()
        {
            Build.InWorld();
            Stones(150, 60);
            Build.Clear(200, 70, 3, 2);
            // One tile already stands in the paste area so the undo can be shown to bring back
            // what the paste covered.
            Main.tile[201, 71].active(true);
            Main.tile[201, 71].type = 2;

            // The first .copy answers with a request for two corners; the second, after both
            // clicks, copies the 3-by-2 area between them.
            Assert.Contains("two corners", Build.Chat(".copy"));
            Build.ClickTile(150, 60);
            Build.ClickTile(152, 61);
            Assert.Contains("Copied 3x2", Build.Chat(".copy"));
            // The paste click comes one frame after Selection.PasteDelay has passed since the
            // copy.
            Build.Frames(Selection.PasteDelay + 1);
            Build.ClickTile(200, 70);

            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                    Assert.True(new TileCopy(Main.tile[200 + x, 70 + y]).isTheSameAs(new TileCopy(Main.tile[150 + x, 60 + y])));

            // After the undo the pasted area is checked in three places: (200, 70) is empty again,
            // (201, 70) has lost the pasted wall 4, and (201, 71) holds its type 2 tile again.
            Build.Key(Keys.LeftControl, Keys.Z);
            Build.Until(() => !Main.tile[200, 70].active());
            Assert.False(Main.tile[200, 70].active());
            Assert.Equal(0, Main.tile[201, 70].wall);
            Assert.Equal(2, Main.tile[201, 71].type);
        }

        /// <summary>Ctrl+V in the chat just after a .copy links what was copied.</summary>
        [Fact]
        public void CtrlVJustAfterACopyLinksIt()
        {
            Build.InWorld();
            // Both upload URLs point at a free local port, which is all this test sets up for
            // them.
            ImgurClient.ApiUrl = ArchiveStore.UploadUrl = "http://127.0.0.1:" + Build.FreePort() + "/";
            Stones(140, 60);
            Build.Chat(".copy");
            Build.ClickTile(140, 60);
            Build.ClickTile(142, 61);
            Build.Chat(".copy");
            // One frame passes after the second .copy before the chat is opened for Ctrl+V.
            Build.Frame();
            Main.OpenPlayerChat();
            Build.Key(Keys.LeftControl, Keys.V);
            // "[i/w" is the same start that schematic chat tags are built with.
            Assert.Contains("[i/w", Main.chatText);
            Main.ClosePlayerChat();
        }

        /// <summary>.brush tile: a click in the world places the held block on the cells of the brush's shape and pattern; .brush off stops it.</summary>
        [Fact]
        public void ABrushPlacesTheHeldBlockInItsShapeAndPattern()
        {
            Build.InWorld();
            Build.Clear(95, 55, 11, 11);
            Player me = Main.LocalPlayer;
            // The held slot's item is kept and put back in finally, so the silver bricks placed in
            // it here don't stay in the inventory.
            Item kept = me.inventory[me.selectedItem];
            me.inventory[me.selectedItem] = new Item();
            me.HeldItem.SetDefaults(ItemID.SilverBrick);
            BrushState.BrushCircle = true;
            BrushState.BrushPattern = 1;
            try
            {
                // With a circle of size 2 and pattern 1 the assertion below expects a brick
                // exactly where dx*dx + dy*dy <= 4 and dx + dy is even: (1, 1) gets one (2 <= 4,
                // sum 2), (1, 0) doesn't (odd sum), (2, 1) doesn't (5 > 4). The check covers a 7x7
                // square so cells just past the circle are shown to stay empty.
                Assert.Contains("TileBrush on", Build.Chat(".brush tile 2"));
                Build.ClickTile(100, 60);
                for (int dx = -3; dx <= 3; dx++)
                    for (int dy = -3; dy <= 3; dy++)
                        Assert.Equal(dx * dx + dy * dy <= 4 && (dx + dy) % 2 == 0, Main.tile[100 + dx, 60 + dy].active() && Main.tile[100 + dx, 60 + dy].type == TileID.SilverBrick);
                Build.Chat(".brush off");
                // (104, 60) is four cells from the earlier centre, outside the area the earlier
                // click could fill, so any tile there would have come from the brush still being
                // on.
                Build.ClickTile(104, 60);
                Assert.False(Main.tile[104, 60].active());
            }
            finally
            {
                me.inventory[me.selectedItem] = kept;
                BrushState.BrushCircle = false;
                BrushState.BrushPattern = 0;
            }
        }

        /// <summary>.save writes the copy as a schematic; loading it (the Hub's Paste button) arms the same tiles. A .tilemap loads to paste too.</summary>
        [Fact]
        public void SaveAndLoadASchematicAndATileMap()
        {
            Build.InWorld();
            Stones(160, 60);
            Build.Chat(".copy");
            Build.ClickTile(160, 60);
            Build.ClickTile(162, 61);
            Build.Chat(".copy");
            string path = Path.Combine(Main.SavePath, "Schematics", "Stones.TEditSch");
            Build.Chat(".save Stones");
            // The file existing isn't enough; SavingTEDITSchematic must also be false so the write
            // has finished before the file is read.
            Build.Until(() => File.Exists(path) && !Selection.SavingTEDITSchematic);
            Assert.True(File.Exists(path));

            // Emptying the copy and leaving paste mode means only the load can bring back the six
            // tiles and the armed paste.
            Selection.CopiedTiles = new System.Collections.Generic.List<TileCopy>();
            Selection.PasteMode = false;
            // Load gets the saved file through ForcedDialogPath.
            SchematicFiles.ForcedDialogPath = path;
            SchematicFiles.Load();
            Build.Until(() => Selection.PasteMode && Selection.CopiedTiles.Count == 6);
            Assert.Equal(3, Selection.SchematicSizeX);
            Assert.Equal(2, Selection.SchematicSizeY);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                {
                    // Tiles are stored column by column with height 2, so cell (x, y) sits at x *
                    // 2 + y: (1, 0) is index 2.
                    TileCopy loaded = Selection.CopiedTiles[x * 2 + y];
                    Tile placed = Main.tile[160 + x, 60 + y];
                    Assert.True(loaded.active() && loaded.type == placed.type && loaded.color() == placed.color() && loaded.wall == placed.wall);
                }

            // The two cells written here are read back below as an active type 1 tile painted 2
            // and, beside it, no tile with wall 4 painted 3.
            string map = Path.Combine(Main.SavePath, "Two.tilemap");
            using (var w = new BinaryWriter(File.Create(map)))
            {
                w.Write((byte)100);
                w.Write(2);
                w.Write(1);
                w.Write((ushort)1); w.Write((ushort)0xFFFF);
                w.Write((ushort)0xFFFF); w.Write((ushort)4);
                w.Write((byte)2); w.Write((byte)3);
            }
            Selection.PasteMode = false;
            // The path is quoted so a save path with spaces stays one argument.
            Build.Chat(".tilemap \"" + map + "\"");
            Build.Until(() => Selection.PasteMode && Selection.CopiedTiles.Count == 2);
            Assert.Equal(2, Selection.SchematicSizeX);
            Assert.True(Selection.CopiedTiles[0].active() && Selection.CopiedTiles[0].type == 1 && Selection.CopiedTiles[0].color() == 2);
            Assert.True(!Selection.CopiedTiles[1].active() && Selection.CopiedTiles[1].wall == 4 && Selection.CopiedTiles[1].wallColor() == 3);
        }

        /// <summary>.save of a marked area over the world's edge writes every cell, those outside the world empty.</summary>
        [Fact]
        public void AMarkedAreaOverTheWorldsEdgeSavesWhole()
        {
            Build.InWorld();
            Stones(0, 60);
            // The area spans x = -1 to 1 and y = 60 to 61, so it holds 3 * 2 = 6 cells, and the
            // column at x = -1 lies outside the world.
            Selection.SelectionA = new Microsoft.Xna.Framework.Point(-1, 60);
            Selection.SelectionB = new Microsoft.Xna.Framework.Point(1, 61);
            Selection.SelectionMode = true;
            string path = Path.Combine(Main.SavePath, "Schematics", "Edge.TEditSch");
            Build.Chat(".save Edge");
            Build.Until(() => File.Exists(path) && !Selection.SavingTEDITSchematic);
            Selection.SelectionMode = false;
            var back = SchematicFiles.ReadTiles(path, out _, out int w, out int h);
            Assert.Equal(6, back.Count);
            Assert.False(back[0].active());
            // Index 0 is cell (-1, 60), outside the world and empty; index 2 is (0, 60), the first
            // stone, painted 1 since its column offset in Stones is 0.
            Assert.True(back[2].active() && back[2].type == 1 && back[2].color() == 1);
        }

        /// <summary>A dropped picture (the file-drop path) becomes painted walls armed to paste, each pixel the nearest colour; a click places them.</summary>
        [Fact]
        public void APictureBecomesBlocks()
        {
            Build.InWorld();
            string png = Path.Combine(Main.SavePath, "RedBlue.png");
            var picture = new IxbeLia.Core.Pixels(2, 1);
            picture[0, 0] = new Microsoft.Xna.Framework.Color(230, 20, 20);
            picture[1, 0] = new Microsoft.Xna.Framework.Color(20, 20, 230);
            picture.SavePng(png);

            Selection.PasteMode = false;
            SchematicFiles.ForcedDialogPath = png;
            // The picture is read from the path in ForcedDialogPath, as in the schematic load
            // above.
            PixelArt.LoadPhotosFromFile();
            Build.Until(() => Selection.PasteMode && Selection.SchematicSizeX == 2 && Selection.SchematicSizeY == 1);
            TileCopy red = Selection.CopiedTiles[0], blue = Selection.CopiedTiles[1];
            Assert.True(red.wall > 0 && blue.wall > 0);
            Microsoft.Xna.Framework.Color r = ColorMatching.MapTileWallColor(red.wall, red.wallColor());
            Microsoft.Xna.Framework.Color b = ColorMatching.MapTileWallColor(blue.wall, blue.wallColor());
            // The chosen wall and paint are turned back into their map colours: the red pixel's
            // must be more red than blue, and the blue pixel's the reverse.
            Assert.True(r.R > r.B && b.B > b.R);

            Build.Clear(170, 60, 2, 1);
            // Paste mode was armed by the load, so the click is made after the paste delay has
            // passed.
            Build.Frames(Selection.PasteDelay + 1);
            Build.ClickTile(170, 60);
            Assert.Equal(red.wall, Main.tile[170, 60].wall);
            Assert.Equal(blue.wall, Main.tile[171, 60].wall);
        }
    }
}
