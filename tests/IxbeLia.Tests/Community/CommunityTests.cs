/*
 * Checks parts of the client's community features as the running client draws them or receives
 * them over the network: the player list and vitals overlay, recognising a second IxbeLia client,
 * spectating another player's inventory, the butcher and PvP targets, and plug-in entries on the
 * title menu. Drawn output is read from the file named by IXBELIA_DRAW_TRACE after a frame. Each
 * test puts back the shared game state it changes in a finally block, and network tests return to
 * the menu when they end.
 */
using System;
using System.IO;
using System.Linq;
using IxbeLia.Community;
using IxbeLia.Plugins;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Net;
using Microsoft.Xna.Framework;
using Terraria;
using Xunit;

namespace IxbeLia.Tests.Community
{
    /// <summary>The player list, the vitals, IxbeLia players in the list and the plug-ins' title-menu entries, as the running client draws and joins them.</summary>
    public class CommunityTests
    {
        /// <summary>
        /// The trace is read again on every use, so each read shows what was drawn by the latest
        /// frame.
        /// </summary>
        static string Screen => File.ReadAllText(Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE"));

        [Fact]
        public void ThePlayerListAndTheVitalsAreDrawnWhileTheyAreOn()
        {
            HeadlessRun.InWorld();
            // The screen is centred on the local player so the overlays are drawn in view.
            Main.screenPosition = Main.LocalPlayer.Center - new Vector2(Main.screenWidth, Main.screenHeight) / 2f;
            // Both flags are cleared first so the two commands that follow start from off; finally
            // clears them again for later tests.
            PlayerListPanel.ShowPlayerList = PlayerListPanel.PlayerVitalStatsUI = false;
            HeadlessRun.Chat(".playerlist");
            HeadlessRun.Chat(".vitals");
            try
            {
                Online.Frame();
                Assert.Contains("Players (", Screen);
                // The vitals show life as current over maximum, for example "100/100".
                Assert.Contains(Main.LocalPlayer.statLife + "/" + Main.LocalPlayer.statLifeMax2, Screen);
            }
            finally { PlayerListPanel.ShowPlayerList = PlayerListPanel.PlayerVitalStatsUI = false; }
        }

        [Fact]
        public void ASecondIxbeLiaClientShowsAsOne()
        {
            using (var server = Online.Server())
            {
                var theirs = new System.Text.StringBuilder();
                // The second client's script waits and then quits, and its output is collected in
                // theirs.
                var second = Online.Second(server, "@wait 3600\n@quit\n", theirs);
                try
                {
                    Online.Join(server);
                    // The wait ends once any player slot other than this client's is active and
                    // marked with IxbeLiaKind 1.
                    Online.Until(() => Enumerable.Range(0, Main.maxPlayers).Any(i => i != Main.myPlayer && Main.player[i].active && Main.player[i].IxbeLiaKind == 1), 60);
                    Assert.Contains(": IxbeLia", HeadlessRun.Chat(".clients"));
                }
                finally
                {
                    // The second client is killed only if its script hasn't already ended it.
                    if (!second.HasExited) second.Kill();
                    Online.AtMenu();
                }
            }
        }

        [Fact]
        public void SpectatingWithInventoryDrawsTheirItemsUntilTheyLeave()
        {
            HeadlessRun.InWorld();
            // The spectated player is the slot after the local one, set active and moved onto the
            // local player's position.
            Player me = Main.LocalPlayer, them = Main.player[Main.myPlayer + 1];
            Item mine = me.inventory[0];
            me.inventory[0] = new Item();
            me.inventory[0].SetDefaults(Terraria.ID.ItemID.CopperShortsword);
            them.active = true;
            them.position = me.position;
            them.inventory[0].SetDefaults(Terraria.ID.ItemID.IronPickaxe);
            Main.playerInventory = true;
            try
            {
                Spectate.ToggleSpectate(them.whoAmI, true);
                Online.Frame();
                Assert.Contains("Iron Pickaxe", Screen);
                // Only the spectated player's inventory should be drawn, not the local player's
                // sword.
                Assert.DoesNotContain("Copper Shortsword", Screen);
                them.active = false;
                Online.Frame();
                // Once the spectated player is no longer active, one frame is enough for the
                // target to be reset to -1.
                Assert.Equal(-1, Spectate.SpectatePlayerTarget);
            }
            finally
            {
                me.inventory[0] = mine;
                them.active = false;
                them.inventory[0] = new Item();
                Main.playerInventory = false;
                Spectate.SpectatePlayerTarget = -1;
                Spectate.ShowSpectatedInventory = false;
            }
        }

        [Fact]
        public void TheNpcAndThePlayerYouStrikeAreWhatThePixiesGoAfter()
        {
            using (var server = Online.Server())
            {
                Online.Join(server);
                // The server stand-in holds no NPCs: one stands in the last slot, as the server would have sent it.
                NPC enemy = Main.npc[Main.maxNPCs - 1];
                Player foe = Main.player[200];
                try
                {
                    enemy.SetDefaults(1);
                    enemy.active = true;
                    HeadlessRun.Chat(".butcher");
                    // After .butcher the active NPC in the last slot is expected as the target.
                    Assert.Same(enemy, IxbeLia.MultiClient.BotSets.YourTarget);
                    foe.active = foe.hostile = true;
                    // The game's send when your hit hurts a player in PvP.
                    NetMessage.SendData(117, -1, -1, null, foe.whoAmI, 10f);
                    Assert.Same(foe, IxbeLia.MultiClient.BotSets.YourPlayerTarget);
                }
                finally
                {
                    enemy.active = false;
                    foe.active = foe.hostile = false;
                    Online.AtMenu();
                }
            }
        }

        [Fact]
        public void APluginsTitleMenuEntryIsDrawnAndAClickOpensIt()
        {
            Online.AtMenu();
            // The update offer an earlier test left takes the menu's clicks until the player puts it off.
            if (IxbeLia.Core.Updater.IsModal) Online.Click("Later");
            bool opened = false;
            // The entry is added with a label function and an action that records the click;
            // Remove in finally keeps it off the menu for later tests.
            MainMenuEntries.Entry entry = MainMenuEntries.Add(() => "Plugin Entry", () => opened = true);
            try
            {
                Online.Click("Plugin Entry");
                Assert.True(opened);
            }
            finally { MainMenuEntries.Remove(entry); }
        }
    }
}
