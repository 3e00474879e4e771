using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Building;
using IxbeLia.Core;
using IxbeLia.Items;
using IxbeLia.Sharing;
using IxbeLia.Tests.Core;
using Terraria;
using Terraria.UI.Chat;
using Xunit;

namespace IxbeLia.Tests.Building
{
    public class RuleTests
    {
        /// <summary>Up to half the parity count of damaged bytes are repaired; an intact block is left as it is.</summary>
        [Fact]
        public void ReedSolomonRepairsUpToHalfItsParity()
        {
            byte[] data = Enumerable.Range(0, 200).Select(i => (byte)(i * 7)).ToArray();
            byte[] word = ReedSolomon.Encode(data, 32);
            Assert.Equal(232, word.Length);
            byte[] damaged = (byte[])word.Clone();
            for (int i = 0; i < 16; i++)
                damaged[i * 13] ^= 0x5A;
            Assert.True(ReedSolomon.Decode(damaged, 32));
            Assert.Equal(word, damaged);
            byte[] clean = (byte[])word.Clone();
            Assert.True(ReedSolomon.Decode(clean, 32));
            Assert.Equal(word, clean);
        }

        /// <summary>Every flag of a tile survives a .TEditSch write and read, and repeated tiles down a column come back as a run.</summary>
        [Fact]
        public void SchematicsKeepEveryTileAndRunsDownAColumn()
        {
            HeadlessRun.Output.ToString();
            bool solid = Main.tileSolid[1], important = Main.tileFrameImportant[10];
            Main.tileSolid[1] = true;
            Main.tileFrameImportant[10] = true;
            try
            {
                var tiles = new List<TileCopy>();
                TileCopy Add(Action<TileCopy> set) { var t = new TileCopy(); set(t); tiles.Add(t); return t; }
                Add(t => { t.active(true); t.type = 1; t.slope(2); t.color(5); t.wire(true); t.wire4(true); t.actuator(true); t.inActive(true); });
                Add(t => { t.active(true); t.type = 1; t.halfBrick(true); t.fullbrightBlock(true); t.invisibleBlock(true); });
                Add(t => { t.active(true); t.type = 10; t.frameX = 18; t.frameY = 36; t.wall = 300; t.wallColor(7); t.invisibleWall(true); t.fullbrightWall(true); });
                Add(t => { t.active(true); t.type = 600; t.wire2(true); t.wire3(true); });
                Add(t => { t.liquid = 255; t.lava(true); });
                Add(t => { t.liquid = 128; t.honey(true); });
                Add(t => { t.liquid = 64; t.shimmer(true); });
                TileCopy run = Add(t => { t.wall = 4; });
                tiles.Add(run);
                tiles.Add(run);
                Selection.CopiedTiles = tiles;
                Selection.SchematicSizeX = 2;
                Selection.SchematicSizeY = 5;
                string path = Path.Combine(HeadlessRun.Root, "RoundTrip.TEditSch");
                Assert.True(SchematicFiles.WriteCopied(path, "Round trip"));

                List<TileCopy> back = SchematicFiles.ReadTiles(path, out string name, out int w, out int h);
                Assert.Equal("Round trip", name);
                Assert.Equal(2, w);
                Assert.Equal(5, h);
                Assert.Equal(10, back.Count);
                for (int i = 0; i < tiles.Count; i++)
                {
                    TileCopy want = tiles[i];
                    if (want.active() && want.type != 10)
                        want.frameX = want.frameY = -1;
                    Assert.True(want.isTheSameAs(back[i]), "tile " + i);
                }
                Assert.Same(back[8], back[9]);
            }
            finally
            {
                Main.tileSolid[1] = solid;
                Main.tileFrameImportant[10] = important;
            }
        }

        /// <summary>Data hidden in a cover comes back with its kind after some of the picture's bits change; what doesn't fit is refused.</summary>
        [Fact]
        public void ThePictureVaultRepairsChangedBitsAndRefusesTooMuch()
        {
            HeadlessRun.Output.ToString();
            var cover = new Pixels(40, 30);
            cover.Clear(new Microsoft.Xna.Framework.Color(90, 120, 200));
            byte[] data = Enumerable.Range(0, 500).Select(i => (byte)(i * 31)).ToArray();
            byte[] png = PixelVault.Hide(cover, (byte)ShareKind.Schematic, data);
            Pixels picture = Pixels.Decode(png);
            for (int p = 0; p < 40; p += 4)
                picture.Data[p * 4] ^= 3;
            Assert.Equal(data, PixelVault.Extract(picture.ToPng(), out byte kind));
            Assert.Equal((byte)ShareKind.Schematic, kind);
            Assert.Null(PixelVault.Hide(cover, 0, new byte[PixelVault.Capacity(40, 30) + 1]));
            Assert.Null(PixelVault.Extract(cover.ToPng(), out _));
        }

        /// <summary>
        /// A schematic's chat tag gives its card the width and height it carries; an item's tag shows
        /// the item once its design is here and asks for it until then.
        /// </summary>
        [Fact]
        public void ShareTagsCarryTheirSchematicAndItem()
        {
            HeadlessRun.Output.ToString();
            // A schematic seen in the chat is also fetched from the file host: here the local stand-in, which hasn't got it.
            var host = new UpdateServer.Server(Build.FreePort(), HeadlessRun.Root);
            ArchiveStore.DownloadUrl = host.Url + "download/";
            string id = "0123456789abcdef";
            string tag = "[i/w" + id + "0030" + "0012" + ShareKinds.Hex(System.Text.Encoding.UTF8.GetBytes("Hut")) + ":3061]";
            TextSnippet card = ChatManager.ParseMessage(tag, Microsoft.Xna.Framework.Color.White).Single();
            Assert.IsType<ShareCard>(card);
            SchematicShare.Entry entry = ShareInbox.Find(SchematicShare.Get(id).Code, ShareKind.Schematic).Schematic;
            Assert.Equal(48, entry.Width);
            Assert.Equal(18, entry.Height);
            Assert.Equal("Hut", entry.Name);

            var design = new ItemDesign { Type = 1, Name = "Tag Pick", Mark = ItemMark.New() };
            string itemTag = ItemShare.Tag(design);
            Assert.Equal("[Tag Pick]", ChatManager.ParseMessage(itemTag, Microsoft.Xna.Framework.Color.White).Single().Text);
            host.Dispose();
        }
    }
}
