using System;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Items;
using IxbeLia.Rendering;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using Xunit;

namespace IxbeLia.Tests.Menu
{
    /// <summary>The Render, Info and Combat view commands, typed in the stand-in's blank world.</summary>
    public class RenderTests
    {
        public RenderTests()
        {
            HeadlessRun.InWorld();
            Main.netMode = 0;
        }

        static string Chat(string line) => HeadlessRun.Chat(line);

        [Fact]
        public void ZoomGoesBelowNormalWithinItsBounds()
        {
            Chat(".zoom 50");
            Assert.Equal(0.5f, Main.GameZoomTarget);
            Assert.True(Zoom.Enabled);
            Assert.True(Zoom.Min <= 0.5f);
            Chat(".zoom 5");
            Assert.Equal(0.1f, Main.GameZoomTarget, 3);
            Assert.Contains("Usage: .zoom", Chat(".zoom far"));
            Chat(".zoom 100");
        }

        [Fact]
        public void ThorLucyAndRainbowText()
        {
            bool thor = Thor.On;
            Chat(".thor");
            Assert.NotEqual(thor, Thor.On);
            Chat(".thor 12");
            Assert.True(Thor.On);
            Assert.Equal(12, Thor.Rate);
            Chat(".thor");
            Assert.False(Thor.On);

            LucyChorus.Lines = 0;
            LucyAxeMessage.LastPosition = default;
            Chat(".lucy me 6");
            Assert.True(LucyChorus.On);
            for (int i = 0; i < 11; i++)
                ClientLifecycle.Update();
            Assert.Equal(Main.LocalPlayer.Top, LucyAxeMessage.LastPosition);
            Chat(".lucy stop");
            Assert.False(LucyChorus.On);

            Chat(".rainbow HI");
            ClientLifecycle.Update();
            Assert.Contains(Main.projectile, p => p != null && p.active && p.type == 251 && p.owner == Main.myPlayer);
        }

        [Fact]
        public void WorldViewInfoHitboxAndAntiLagCommandsTurnTheirSwitches()
        {
            NPC enemy = new NPC();
            enemy.SetDefaults(2);
            Chat(".invisibleenemies");
            Assert.Equal(WorldView.InvisibleEnemies, WorldView.HideNPC(enemy));
            Chat(".invisibleenemies");
            Assert.False(WorldView.HideNPC(enemy));
            bool ids = InfoOverlays.ShowIDs;
            Chat(".ids");
            Assert.Equal(ids ? "" : " (ID: 5)", InfoOverlays.IdSuffix(5));
            bool extra = Hitboxes.UseExtraProjHitboxes;
            Chat(".hitboxes");
            Assert.NotEqual(extra, Hitboxes.UseExtraProjHitboxes);
            AntiLag.AntiLagSounds = false;
            Chat(".antilag");
            Assert.True(AntiLag.AntiLagProjectiles && AntiLag.AntiLagSounds && AntiLag.AntiLagParticles && AntiLag.AntiLagFps);
            Chat(".antilag");
            Assert.False(AntiLag.AntiLagProjectiles);
            Chat(".dust 40");
            Assert.Contains("Invalid Dust level", Chat(".dust 140"));
            Assert.Equal(40, AntiLag.DustLevel);
            Chat(".dust 100");
        }

        /// <summary>Packet 27 as the game writes it (type, identity, position, velocity, owner, projectile type, its two flag bytes), as the connection hands it on.</summary>
        static bool Received(short identity, byte owner, short type)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)27);
            writer.Write(identity);
            for (int i = 0; i < 4; i++) writer.Write(0f);
            writer.Write(owner);
            writer.Write(type);
            writer.Write((short)0);
            byte[] packet = stream.ToArray();
            return IxbeLia.Networking.NetHooks.Incoming(packet[0], packet, 0, packet.Length);
        }

        [Fact]
        public void AnotherPlayersSpammedProjectilesAreBlockedFromTheThresholdOn()
        {
            AntiLag.AntiLagProjectiles = true;
            AntiLag.AntiLagFps = false;
            AntiLag.GlobalBlockedProjTime = 0;
            Player spammer = Main.player[2];
            spammer.active = true;
            spammer.name = "Spam";
            spammer.spammedProjectileCount = spammer.blockProjectileRecieveTime = 0;
            spammer.isProjectileSpammer = false;
            try
            {
                bool[] blocked = Enumerable.Range(0, 181).Select(i => Received((short)i, 2, 1)).ToArray();
                Assert.DoesNotContain(true, blocked.Take(179));
                Assert.True(blocked[179] && blocked[180]);
                Assert.True(spammer.isProjectileSpammer);
                Assert.False(Received(1, (byte)Main.myPlayer, 1));
                ClientLifecycle.Update();
                Assert.Equal(299, spammer.blockProjectileRecieveTime);
            }
            finally
            {
                spammer.active = false;
                AntiLag.AntiLagProjectiles = false;
            }
        }
        /// <summary>One frame of the game with the mouse at that screen point; the text it drew at the mouse.</summary>
        static string MouseOver(Vector2 at)
        {
            Mouse.Feed(new MouseState((int)at.X, (int)at.Y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            Online.Frame();
            string prefix = (int)at.X + 16 + " " + ((int)at.Y + 16) + " ";
            return File.ReadAllLines(Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE")).FirstOrDefault(l => l.StartsWith(prefix))?.Substring(prefix.Length) ?? "";
        }

        [Fact]
        public void TheBlockNpcAndDroppedItemUnderTheCursorShowTheOverlaysWhileTheyAreOn()
        {
            Vector2 at = new Vector2(600, 400);
            Point cell = ((Main.screenPosition + at) / 16f).ToPoint();
            Tile block = Main.tile[cell.X, cell.Y];
            block.type = TileID.Stone;
            block.active(true);
            NPC pixie = Main.npc[NPC.NewNPC(null, (int)(Main.screenPosition.X + at.X) + 200, (int)(Main.screenPosition.Y + at.Y), NPCID.Pixie)];
            Item heart = Main.item[Item.NewItem(null, Main.screenPosition + at + new Vector2(400, 0), ItemID.Heart)];
            Main.playerInventory = false;
            InfoOverlays.SeeTileData = InfoOverlays.SeeNpcData = InfoOverlays.ShowIDs = InfoOverlays.ShowItemOwner = false;
            try
            {
                foreach (string command in new[] { ".tiledata", ".npcdata", ".ids", ".itemowner" })
                    Chat(command);
                string tile = MouseOver(at);
                Assert.StartsWith("Tile Name: Stone (ID: 1) Tile FrameX: 0, Tile FrameY: 0 Tile Paint: None (ID: 0)", tile);
                Assert.EndsWith("Is Tile Actuated: False", tile);
                Assert.Equal("", MouseOver(at + new Vector2(0, 64)));
                Assert.StartsWith("Pixie (ID: 75) Internal Name: Pixie Index: " + pixie.whoAmI + " Defense: 0 AI Style: 0", MouseOver(pixie.Center - Main.screenPosition));
                Assert.Equal("Heart (" + Main.LocalPlayer.name + ")", MouseOver(heart.Center - Main.screenPosition));
                foreach (string command in new[] { ".tiledata", ".npcdata", ".ids", ".itemowner" })
                    Chat(command);
                Assert.Equal("", MouseOver(at));
                Assert.Equal("Pixie", MouseOver(pixie.Center - Main.screenPosition));
                Assert.Equal("Heart", MouseOver(heart.Center - Main.screenPosition));
            }
            finally
            {
                InfoOverlays.SeeTileData = InfoOverlays.SeeNpcData = InfoOverlays.ShowIDs = InfoOverlays.ShowItemOwner = false;
                block.ClearTile();
                pixie.active = heart.active = false;
            }
        }

        [Fact]
        public void AChangedInventoryItemsHoverShowsItsDescriptionAndMaker()
        {
            Item held = Main.LocalPlayer.inventory[0];
            Item sword = new Item();
            sword.SetDefaults(ItemID.CopperShortsword);
            sword.bellatroMark = ItemMark.New();
            sword.bellatroMark.Description = "A trusty blade";
            Main.LocalPlayer.inventory[0] = sword;
            Main.playerInventory = true;
            InfoOverlays.ExtraItemInfo = false;
            try
            {
                string hover = MouseOver(new Vector2(30, 30));
                Assert.StartsWith("Copper Shortsword ", hover);
                Assert.Contains("A trusty blade", hover);
                Assert.Contains("Made by you", hover);
                Chat(".iteminfo");
                Assert.Contains("Internal Name: CopperShortsword", MouseOver(new Vector2(30, 30)));
            }
            finally
            {
                InfoOverlays.ExtraItemInfo = Main.playerInventory = false;
                Main.LocalPlayer.inventory[0] = held;
            }
        }
    }
}
