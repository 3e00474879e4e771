/*
 * Exercises the three modules through the example program. Each test's constructor calls
 * Program.Start, and Run passes lines to Program.Handle: lines starting with @ press keys, move or
 * click the mouse, pick up items or equip, and lines starting with a dot are chat commands.
 * Results are read from the printed text, from the local player's inventory and stats, and from
 * private NPC spawn fields through reflection. The inventory strings assume the starting layout,
 * with torches, acorns and a lens in slots 10 to 12 and tools in slots 0 and 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;
using Program = Terraria_NorteVio.Example.Program;
using Xunit;

// The game's state is static: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorteVioModules.Tests
{
	/// <summary>The three modules, loaded and driven by the example's loading code in its blank world.</summary>
	public class ModuleJobsTests
	{
		/// <summary>
		/// The local player after Start; every inventory and position check reads it.
		/// </summary>
		private readonly Player me;

		public ModuleJobsTests()
		{
			// Replacing the popup array empties it, so popups from earlier tests cannot satisfy
			// the pickup checks; its entries start as null, which those checks allow for.
			Program.Start();
			Main.popupText = new PopupText[20];
			me = Main.LocalPlayer;
		}

		/// <summary>Feeds the lines to the example; returns what it printed.</summary>
		private static string Run(params string[] lines)
		{
			// Console output is redirected into the returned string and restored in finally even
			// if Handle throws.
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				foreach (string line in lines)
					Program.Handle(line);
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		/// <summary>
		/// Reads a private static int field of NPC by name; a wrong name fails on GetValue.
		/// </summary>
		private static int NpcField(string name) => (int)typeof(NPC).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

		/// <summary>
		/// Slots from the first index up to, but not including, the second, each written as name
		/// and stack or - when empty.
		/// </summary>
		private string Slots(int from, int to) => string.Join(",", Enumerable.Range(from, to - from).Select(i => me.inventory[i].IsAir ? "-" : me.inventory[i].Name + " " + me.inventory[i].stack));

		/// <summary>
		/// Sets type, stack and max stack in each listed slot; the max stack given replaces the
		/// item's own.
		/// </summary>
		private void Fill(int type, int stack, int maxStack, params int[] slots)
		{
			foreach (int slot in slots)
			{
				me.inventory[slot].SetDefaults(type);
				me.inventory[slot].stack = stack;
				me.inventory[slot].maxStack = maxStack;
			}
		}

		[Fact]
		public void SpawnRates_HotkeysToggleRaiseAndLowerTheGamesSpawnFields()
		{
			// After the five key presses the module reports 3x, shown in the game's fields as
			// spawn rate 300 and max spawns 10; pressing N again gives back 600 and 5.
			string output = Run("@key N", "@key OemPlus", "@key OemPlus", "@key LeftAlt+OemPlus", "@key OemMinus");
			Assert.Contains("Spawnrate set to 3x", output);
			Assert.Equal(300, NpcField("defaultSpawnRate"));
			Assert.Equal(10, NpcField("defaultMaxSpawns"));

			Assert.Contains("reset to default", Run("@key N"));
			Assert.Equal(600, NpcField("defaultSpawnRate"));
			Assert.Equal(5, NpcField("defaultMaxSpawns"));
		}

		[Fact]
		public void SpawnRates_ClampToTwentyAndApplyChangesMadeWhileOffOnTheNextToggle()
		{
			// While the raised rate is off, 25 Alt+OemPlus presses and one OemMinus must leave the
			// game's fields unchanged.
			int rate = NpcField("defaultSpawnRate"), max = NpcField("defaultMaxSpawns");
			Run(Enumerable.Repeat("@key LeftAlt+OemPlus", 25).Concat(new[] { "@key OemMinus" }).ToArray());
			Assert.Equal(rate, NpcField("defaultSpawnRate"));
			Assert.Equal(max, NpcField("defaultMaxSpawns"));

			// Turning it on applies the multiplier reached while off, which the clamp at twenty
			// limits.
			Run("@key N");
			Assert.Equal(600, NpcField("defaultSpawnRate"));
			Assert.Equal(100, NpcField("defaultMaxSpawns"));
		}

		[Fact]
		public void Teleport_CursorHotkeyAndTpCommandMoveThePlayer()
		{
			// Nonzero velocity before the Shift+C teleport, so the check can see it cleared.
			me.velocity = new Vector2(5, 5);
			// The target is the screen position plus the @mouse offset; fallStart must be the new
			// Y in 16-pixel tiles, so the fall is counted from the new spot.
			Vector2 cursor = Main.screenPosition + new Vector2(100, 200);
			Run("@mouse 100 200", "@key LeftShift+C");
			Assert.Equal(cursor, me.position);
			Assert.Equal(Vector2.Zero, me.velocity);
			Assert.Equal((int)(me.position.Y / 16f), me.fallStart);

			Run(".tp FRIEND");
			Assert.Equal(Main.player[1].position, me.position);
		}

		[Fact]
		public void Teleport_UnknownOrMissingNameGivesTheModulesMessageAndStays()
		{
			Vector2 before = me.position;
			Assert.Contains("Player not found!", Run(".tp Nobody"));
			Assert.Contains("Missing playername!", Run(".tp"));
			Assert.Equal(before, me.position);
		}

		[Fact]
		public void VoidInventory_CtrlVStoresNonFavouritesAndVBringsThemBack()
		{
			// Ctrl+V stores the items from slots 10, 11 and 13 to 15, while the lens and slots 0
			// and 1 stay; V then puts the stored items into the empty slots in order around the
			// lens.
			Run("@key LeftControl+V");
			Assert.Equal("-,-,Lens 5,-,-,-", Slots(10, 16));
			Assert.Equal("Iron Pickaxe 1,Copper Shortsword 1", Slots(0, 2));

			Run("@key V");
			Assert.Equal("Torch 99,Acorn 30,Lens 5,Iron Pickaxe 1,Iron Pickaxe 1,Iron Pickaxe 1", Slots(10, 16));
		}

		[Fact]
		public void VoidInventory_AltVSortsTheStoreByName()
		{
			// Alt+V sorts the five stored stacks by name, and V fills the empty slots in that
			// order around the lens.
			Assert.Contains("5 items have been ordered alphabetically!", Run("@key LeftControl+V", "@key LeftAlt+V"));
			Run("@key V");
			Assert.Equal("Acorn 30,Iron Pickaxe 1,Lens 5,Iron Pickaxe 1,Iron Pickaxe 1,Torch 99", Slots(10, 16));
		}

		[Fact]
		public void VoidInventory_AltRightClickStoresOneSlotButNotFavouritesOrPlainClicks()
		{
			// Alt with a right-click stores the whole slot; a plain right-click on slot 10 and an
			// Alt click on the lens in slot 12 both leave their items in place.
			Assert.Contains("Stored 30x Acorn into the nothingness", Run("@rightclick 11 LeftAlt"));
			Run("@rightclick 10", "@rightclick 12 LeftAlt");
			Assert.Equal("Torch 99,-,Lens 5", Slots(10, 13));
		}

		[Fact]
		public void VoidInventory_MdCommandSetsTheDuplicateLimitBeyondWhichCopiesGoToTheTrash()
		{
			// With the limit at 1, one of the three Iron Pickaxes ends in the trash after storing
			// and bringing back; .void md with no number sets the limit to 10.
			Assert.Contains("Set max duplicate item stacks to 1!", Run(".void md 1"));
			Run("@key LeftControl+V", "@key V");
			Assert.Equal("Iron Pickaxe", me.trashItem.Name);
			Assert.Equal("Iron Pickaxe 1,Iron Pickaxe 1,-", Slots(13, 16));

			Assert.Contains("Set max duplicate item stacks to 10!", Run(".void md"));
		}

		[Fact]
		public void VoidInventory_VoidCommandErrorsLeaveTheLimitAlone()
		{
			// The bad arguments print their errors and leave the limit as it was, so storing
			// afterwards sends nothing to the trash.
			string output = Run(".void md x", ".void foo", ".void");
			Assert.Contains("Argument 2 ('x') is not a number!", output);
			Assert.DoesNotContain("Set max", output);
			Assert.Contains("Unknown argument for command .void! (foo)", output);
			Assert.Contains("Missing arguments for .void command!", output);

			Run("@key LeftControl+V");
			Assert.True(me.trashItem.IsAir);
		}

		[Fact]
		public void VoidInventory_PickupsOfStoredTypesGoToTheStoreOthersToTheInventory()
		{
			// With the torches stored, picked-up torches join the store and show a void-container
			// popup, while fallen stars, a type not stored, land in the first free slot, slot 2.
			Run("@rightclick 10 LeftAlt", "@pickup 8 20", "@pickup 75 3");
			Assert.Equal("-,Acorn 30,Lens 5", Slots(10, 13));
			Assert.Equal("Fallen Star 3", Slots(2, 3));
			Assert.Contains(Main.popupText, t => t != null && t.active && t.name == "Torch" && t.stack == 20 && t.context == PopupTextContext.ItemPickupToVoidContainer);
		}

		[Fact]
		public void VoidInventory_NearlyFullInventoryTopsUpStacksThenStoresTheRest()
		{
			// Slots 2 to 48 other than 10 are full of acorns, leaving slot 49 as the only free
			// one. Slot 10's torches stand at 9990, so of the 30 picked up, 9 bring it to 9999 and
			// 21 go to the store, and slot 49 stays empty.
			Fill(ItemID.Acorn, 1, 9999, Enumerable.Range(2, 48).Where(i => i != 10 && i != 49).ToArray());
			me.inventory[10].stack = 9990;
			Run("@pickup 8 30");
			Assert.Equal(9999, me.inventory[10].stack);
			Assert.Contains(Main.popupText, t => t != null && t.active && t.stack == 21 && t.context == PopupTextContext.ItemPickupToVoidContainer);
			Assert.True(me.inventory[49].IsAir);
		}

		[Fact]
		public void VoidInventory_StoringMergesIntoStoredStacksUpToTheirCap()
		{
			Fill(ItemID.Torch, 50, 100, 10);
			Fill(ItemID.Torch, 30, 100, 11);
			Fill(ItemID.Torch, 40, 100, 13);
			// 50 + 30 merge into one stored stack; of the 40, 20 fill it up and 20 make a second.
			Assert.Contains("2 items have been ordered", Run("@rightclick 10 LeftAlt", "@rightclick 11 LeftAlt", "@rightclick 13 LeftAlt", "@key LeftAlt+V"));
			Run("@key V");
			Assert.Equal("Torch 100,Torch 20", Slots(10, 12));
		}

		[Fact]
		public void VoidInventory_RetrievalTopsUpStacksAnywhereInTheInventoryFirst()
		{
			// Ten torches in slot 2 take back the 99 stored from slot 10: 10 + 99 = 109, and slot
			// 10 stays empty.
			Fill(ItemID.Torch, 10, 9999, 2);
			Run("@rightclick 10 LeftAlt", "@key V");
			Assert.Equal(109, me.inventory[2].stack);
			Assert.True(me.inventory[10].IsAir);
		}

		[Fact]
		public void VoidInventory_VoidVaultItemsGiveTheirEquipEffectAndTheVaultIsTurnedOff()
		{
			// With the vault enabled, the @equip step must give the void items' 4 defense and turn
			// the vault off.
			me.IsVoidVaultEnabled = true;
			Run("@equip");
			Assert.Equal(4, me.statDefense);
			Assert.False(me.IsVoidVaultEnabled);
		}
	}
}
