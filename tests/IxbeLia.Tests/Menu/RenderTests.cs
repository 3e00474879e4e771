using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Rendering;
using IxbeLia.Tests.Core;
using Terraria;
using Terraria.GameContent;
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
    }
}
