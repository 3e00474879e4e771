/*
 * Tests that type chat commands for items, buffs, characters, movement and lighting, then check
 * the player, the world's items or the static switches the commands set. Most run in a
 * single-player world on the local player. Each test starts with no keys held and the player alive
 * and still. One test saves a character and starts a second client that joins a local server.
 * Other tests write character and preset files and read them back. Item ids, buff ids and other
 * numbers are used as the game defines them.
 */
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Items;
using IxbeLia.Menu;
using IxbeLia.Movement;
using IxbeLia.Rendering;
using IxbeLia.Tests.Building;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.ID;
using Terraria.IO;
using Xunit;

namespace IxbeLia.Tests.Menu
{
    /// <summary>The Player, Items, Movement and Combat commands, typed in the stand-in's blank world.</summary>
    public class PlayerTests
    {
        readonly Player me;

        public PlayerTests()
        {
            HeadlessRun.InWorld();
            // netMode 0 is single player, so commands act on this client's world directly.
            Main.netMode = 0;
            Main.keyState = new KeyboardState();
            // Kept per test, because the player's state is reset on it above.
            me = Main.LocalPlayer;
            me.dead = false;
            me.velocity = Vector2.Zero;
        }

        static string Chat(string line) => HeadlessRun.Chat(line);

        /// <summary>
        /// Adds up the stacks of every active world item of the type, so the counts below are total
        /// items, not entries.
        /// </summary>
        static int Dropped(int type) => Main.item.Where(i => i != null && i.active && i.type == type).Sum(i => i.stack);

        [Fact]
        public void TheItemCommandsSpawnHealGiveBuffsAndSetTheItemSwitches()
        {
            // Every dropped item is cleared first, so the counts start from zero.
            foreach (WorldItem item in Main.item.Where(i => i != null)) item.active = false;
            Chat(".i 1 3");
            Assert.Equal(3, Dropped(1));
            Chat(".heal 4");
            Assert.Equal(4, Dropped(58));
            Chat(".buff 2 10");
            // 10 seconds at 60 updates per second gives a buff time of 600.
            Assert.Equal(600, me.buffTime[me.FindBuffIndex(2)]);
            Chat(".fish 5");
            Assert.Equal(5, ItemTools.FishItem);
            // With no number, the command sets the fish item back to 0.
            Chat(".fish");
            Assert.Equal(0, ItemTools.FishItem);
            Chat(".zenithitem 7");
            Assert.Equal(7, ItemTools.ZenithItem);
            // -1 sets the zenith item back, leaving no value for later tests.
            Chat(".zenithitem -1");
            Chat(".snakeh 12");
            Assert.True(ItemTools.RopeSnakeHeightOverride);
            Assert.Equal(12, ItemTools.CustomRopeSnakeHeight);
            bool reflect = ItemTools.ReflectAllMyProjectiles;
            Chat(".reflectall");
            Assert.NotEqual(reflect, ItemTools.ReflectAllMyProjectiles);
            // An id with no item gets a message instead of a drop.
            Assert.Contains("No item matches", Chat(".i 999999"));
        }

        [Fact]
        public void WearingAnotherPlayersCharacterAndRestoringYours()
        {
            me.hair = 3;
            me.statLifeMax = 100;
            me.inventory[0] = new Item();
            me.inventory[0].SetDefaults(1);
            // Player slot 1 is set up as "Bob", with hair, life and first item all different from
            // the local player's, so each part that is copied can be seen.
            Player bob = Main.player[1];
            bob.active = true;
            bob.name = "Bob";
            bob.hair = 7;
            bob.statLifeMax = 400;
            bob.inventory[0] = new Item();
            bob.inventory[0].SetDefaults(2);
            try
            {
                string name = me.name;
                Chat(".wear Bob look");
                // "look" copies the hair but leaves the inventory as it was.
                Assert.Equal(7, me.hair);
                Assert.Equal(1, me.inventory[0].type);
                Assert.True(CharacterPresets.Wearing);
                Assert.Equal("Bob", CharacterPresets.WornName);
                Chat(".wear Bob all");
                // "all" also copies the inventory and maximum life, but keeps this player's name,
                // and the item is a copy, not Bob's own object.
                Assert.Equal(2, me.inventory[0].type);
                Assert.Equal(400, me.statLifeMax);
                Assert.Equal(name, me.name);
                Assert.NotSame(bob.inventory[0], me.inventory[0]);
                Chat(".wear restore");
                // Restore puts back the hair, item and life saved before the first wear.
                Assert.Equal(3, me.hair);
                Assert.Equal(1, me.inventory[0].type);
                Assert.Equal(100, me.statLifeMax);
                Assert.False(CharacterPresets.Wearing);
                // A second restore, with nothing worn, only replies.
                Assert.Contains("already wearing your own", Chat(".wear restore"));
            }
            finally
            {
                // Bob is set back to inactive so later tests do not find him in the player list.
                bob.active = false;
            }
        }

        [Fact]
        public void ACopyOfACharacterIsSavedUnderAFreeNameAndReadsBack()
        {
            me.hair = 9;
            CharacterPresets.SaveCopy(me);
            // The second save finds "(copy)" taken and uses "(copy 2)".
            CharacterPresets.SaveCopy(me);
            string first = Path.Combine(Main.PlayerPath, me.name + " (copy).plr");
            string second = Path.Combine(Main.PlayerPath, me.name + " (copy 2).plr");
            Assert.True(File.Exists(second));
            Assert.Equal(9, CharacterPresets.LoadFile(first, out _).hair);
            // Parts are listed in order and joined with commas and "and"; All reads as
            // "everything".
            Assert.Equal("look, inventory and life & mana", CharacterPresets.Describe(WearParts.Look | WearParts.Inventory | WearParts.Stats));
            Assert.Equal("everything", CharacterPresets.Describe(WearParts.All));
        }

        [Fact]
        public void AnOldItemPresetIsImportedOnceWithItsChanges()
        {
            Directory.CreateDirectory(ItemModPresets.Folder);
            // A preset in the old JSON layout: an item id and a map of field changes.
            File.WriteAllText(Path.Combine(ItemModPresets.Folder, "Old.json"),
                "{ \"Name\": \"Old\", \"Author\": \"Ann\", \"Items\": [ { \"NetID\": 1, \"Changes\": { \"damage\": 77 } } ] }");
            Assert.Equal(1, IxbeLia.Items.ItemLibrary.ImportOldPresets());
            // A second import finds nothing new, so the same preset is not added twice.
            Assert.Equal(0, IxbeLia.Items.ItemLibrary.ImportOldPresets());
            var item = new Item();
            item.SetDefaults(1);
            ItemModPresets.Presets[0].Items[0].ApplyToItem(item, "Old");
            Assert.Equal(77, item.damage);
            Assert.Equal("Old", item.itemModPresetName);
        }

        [Fact]
        public void AChangedItemComesBackFromTheCharacterFile()
        {
            var blade = new Item();
            blade.SetDefaults(ItemID.TerraBlade);
            blade.damage = 77;
            // A new mark tags the item as changed, so its changes are kept beside the character
            // file.
            blade.bellatroMark = ItemMark.New();
            me.inventory[0] = blade;
            PlayerFileData file = Main.ActivePlayerFileData;
            string path = Path.Combine(Main.PlayerPath, "Changed.plr");
            // The active player file is pointed at a new path, so saving does not touch the usual
            // character file.
            Main.ActivePlayerFileData = new PlayerFileData(path, false) { Name = me.name, Player = me };
            try
            {
                WorldGen.SaveAndQuit();
                // The changes are written to a second file named after the character file with
                // ".bellatro" added.
                Assert.True(File.Exists(path + ".bellatro"));
                Assert.Equal(77, Player.LoadPlayer(path, false).Player.inventory[0].damage);
            }
            finally
            {
                me.inventory[0] = new Item();
                Main.ActivePlayerFileData = file;
                // Saving quits the world, so the world is entered again for the tests after.
                HeadlessRun.InWorld();
            }
        }

        [Fact]
        public void ACustomItemSpawnsWithItsOwnStats()
        {
            foreach (WorldItem item in Main.item.Where(i => i != null)) item.active = false;
            Chat(".i 6196");
            WorldItem spawned = Main.item.First(i => i != null && i.active && i.type == 6196);
            // Switched off after reading, so the item does not stay in the world.
            spawned.active = false;
            Assert.Equal(32000, spawned.damage);
        }

        /// <summary>The other client joins with a held custom item and one that others see as a Terra Blade, wears
        /// this one's inventory and takes its own back: its slots reach this one as the ids they are sent as.</summary>
        [Fact]
        public void AnotherPlayersItemsArriveAsTheIdsTheyAreSentAs()
        {
            // A separate folder for each run, so the second client's character and settings do not
            // clash with another run's.
            string save = Path.Combine(HeadlessRun.Root, "sender-" + System.Guid.NewGuid().ToString("N"));
            var sender = new Player { name = "Sender" };
            sender.inventory[0].SetDefaults(6196);
            sender.inventory[1].SetDefaults(1);
            sender.inventory[1].bellatroMark = ItemMark.New();
            // The marked item sets NetId, the id the item is sent as.
            sender.inventory[1].bellatroMark.NetId = ItemID.TerraBlade;
            Player.SavePlayer(new PlayerFileData(Path.Combine(save, "Players", "Player.plr"), false) { Player = sender });
            using (var server = Online.Server())
            {
                Online.Join(server);
                // The second client joins the local server on start, with its update and poll
                // servers set so they do not answer.
                var client = Build.Client(save, "{ \"UpdateServer\": \"http://127.0.0.1:1\", \"PollServer\": \"http://127.0.0.1:1\" }", "-connect 127.0.0.1 -port " + server.Port);
                try
                {
                    Player other() => Main.player.FirstOrDefault(p => p.active && p.name == "Sender");
                    Online.Until(() => other() != null, 40);
                    // The second client wears this client's inventory and then restores its own,
                    // so its items are sent again.
                    client.StandardInput.WriteLine(".wear " + Main.myPlayer + " inv\n.wear restore");
                    client.StandardInput.Flush();
                    // The held custom item arrives here as 5069 and the marked one as the Terra
                    // Blade, rather than as the ids in the save.
                    Online.Until(() => other().HeldItem.type == 5069 && other().inventory[1].type == ItemID.TerraBlade, 20);
                    Assert.Equal(5069, other().HeldItem.type);
                    Assert.Equal(ItemID.TerraBlade, other().inventory[1].type);
                }
                finally
                {
                    // The second client is closed before this one goes back to the menu and the
                    // server is disposed.
                    Build.Quit(client);
                    Online.AtMenu();
                }
            }
        }

        [Fact]
        public void ThePixieFliesYouAndKeepsItsBuff()
        {
            Chat(".pixie");
            Assert.True(PixieMode.Active);
            // One update gives the player buff 384, which the mode keeps on.
            ClientLifecycle.Update();
            Assert.True(me.FindBuffIndex(384) >= 0);
            Vector2 before = me.position;
            // A single player update moves the player.
            me.Update(me.whoAmI);
            Assert.NotEqual(Vector2.Zero, me.velocity);
            Assert.NotEqual(before, me.position);
            Chat(".pixie");
            Assert.False(PixieMode.Active);
            // Turning the mode off takes the buff away too.
            Assert.True(me.FindBuffIndex(384) < 0);
        }

        [Fact]
        public void TheAutoClickerPressesUseOnTheGamesUpdate()
        {
            Chat(".autoclick hold");
            Assert.True(AutoClicker.Enabled);
            // The clicker sets controlUseItem during the player's own update, and stops once
            // turned off.
            me.Update(me.whoAmI);
            Assert.True(me.controlUseItem);
            Chat(".autoclick off");
            me.Update(me.whoAmI);
            Assert.False(me.controlUseItem);
        }

        [Fact]
        public void ASpawnedNpcOfTheControlledTypeFollowsYou()
        {
            Chat(".spawnmob 2");
            NPC npc = Main.npc.First(n => n != null && n.active && n.type == 2);
            Chat(".cnpc 2");
            Assert.Equal(2, NpcControl.ControlledNpcType);
            ClientLifecycle.Update();
            // After one update the player's bottom is within a pixel of the spawned NPC's bottom.
            Assert.True(Vector2.Distance(me.Bottom, npc.Bottom) < 1f);
            Chat(".cnpc 0");
            Assert.Equal(0, NpcControl.ControlledNpcType);
            npc.active = false;
            // A name that is not an NPC type is refused with a message.
            Assert.Contains("Invalid NPC type.", Chat(".cnpc nosuchcreature"));
        }

        [Fact]
        public void NoclipFreeCameraAndFullbright()
        {
            Chat(".noclip");
            Assert.True(Noclip.Enabled);
            Vector2 at = me.position;
            Main.keyState = new KeyboardState(Keys.W);
            ClientLifecycle.Update();
            // One update with W held moves the player up (smaller Y) by exactly Noclip.Speed.
            Assert.Equal(at.Y - Noclip.Speed, me.position.Y);
            Main.keyState = new KeyboardState();
            Chat(".noclip");
            Assert.False(Noclip.Enabled);

            Chat(".freecam");
            Assert.True(FreeCamera.FreeCam);
            Vector2 view = Main.screenPosition;
            at = me.position;
            Main.keyState = new KeyboardState(Keys.D);
            ClientLifecycle.Update();
            Main.keyState = new KeyboardState();
            // With the free camera on, D moves the view right while the player stays where it was.
            Assert.True(Main.screenPosition.X > view.X);
            Assert.Equal(at, me.position);
            Chat(".freecam");
            Assert.False(FreeCamera.FreeCam);

            Chat(".fb 40");
            // At 40, black is raised to 102 on each channel: 40% of 255 is 102.
            Assert.Equal(new Color(102, 102, 102), FullbrightLighting.Apply(Color.Black));
            // .fb with no level turns fullbright off, so black stays black.
            Chat(".fb");
            Assert.Equal(Color.Black, FullbrightLighting.Apply(Color.Black));
            // On again, at the level it had.
            Chat(".fb");
            Assert.Equal(new Color(102, 102, 102), FullbrightLighting.Apply(Color.Black));
            // 300 is outside the range the command takes, so it answers with its usage.
            Assert.Contains("Usage: .fb", Chat(".fb 300"));
            // Leaves fullbright at level 0 for the tests after.
            Chat(".fb 0");
        }
    }
}
