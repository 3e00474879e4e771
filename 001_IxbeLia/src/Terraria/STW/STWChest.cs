/*
 * Extends the game's chest with quest chests, timed restocking and extra shop stocks, all acting
 * on the local player. SetupQuestChests finds two chests by tile position and seeds slot 0 through
 * SetupQuestChest, which picks the item from chestId. CanGrabItemFromChest reads the current mouse
 * and cursor state. It returns true outside the two quest chests. For those chests it allows a
 * take only when the player holds no copy of the quest item, and it steps the matching quest
 * status forward once. SetSpawnTime and SetSpawnItems prepare a chest that SpawnItems then refills
 * on a repeating countdown.
 */
using System.Collections.Generic;
using Terraria.GameInput;
using Terraria.ID;
using Terraria.STWID;

namespace Terraria.STW
{
	public class STWChest : Chest
	{
		// Custom data for STWChests
		public STWChestID chestId = STWChestID.None;
		/// <summary>
		/// Ticks between refills; any value below zero makes SpawnItems return without doing
		/// anything.
		/// </summary>
		public int chestRespawnTime = -1;
		/// <summary>
		/// Each tuple is (item type, stack) and goes into the slot with the same list index,
		/// starting at slot 0.
		/// </summary>
		public List<System.Tuple<int, int>> itemsToSpawn = null;

		/// <summary>
		/// Countdown toward the next refill; zero means the next SpawnItems call refills.
		/// </summary>
		private int respawnCounter = 0;

		public STWChest(bool bank = false) : base(bank)
		{
		}

		public static void SetupQuestChests()
		{
			int changeIndex = -1;

			// Golden Ark
			changeIndex = Chest.FindChest(3053, 1135);
			// FindChest returns -1 when no chest sits at that tile position, so this check keeps
			// Main.chest from being indexed with -1 or an empty entry from being used.
			if(changeIndex != -1 && Main.chest[changeIndex] != null)
				SetupQuestChest(Main.chest[changeIndex]);

			// Miki's chest
			changeIndex = Chest.FindChest(6195, 592);
			if(changeIndex != -1 && Main.chest[changeIndex] != null)
			{	
				// chestId has to be set before SetupQuestChest runs, because that method chooses
				// the item by chestId alone.
				Main.chest[changeIndex].chestId = STWChestID.MikisChest;
				SetupQuestChest(Main.chest[changeIndex]);
			}
		}
		
		/// <summary>
		/// Only slot 0 is overwritten; other slots keep their contents, and a chest with any other
		/// chestId is left unchanged.
		/// </summary>
		private static void SetupQuestChest(STWChest chest)
		{
			// Golden Ark
			if(chest.chestId == STWChestID.GoldenArk)
				chest.item[0].SetDefaults(31);
			// Miki's chest
			else if(chest.chestId == STWChestID.MikisChest)
				chest.item[0].SetDefaults(4038);
		}

		public static void Initialize()
		{
			// Make tombstone chests look nice.
			Chest.chestTypeToIcon[52] = Chest.chestItemSpawn[52] = 3988;
		}

		public static bool CanGrabItemFromChest()
		{
			// Default grab permission
			bool canGrab = false;

			// If not in a chest, return true
			if(Main.player[Main.myPlayer].chest < 0)
				canGrab = true;
			else if(Main.chest[Main.player[Main.myPlayer].chest].chestId == STWChestID.GoldenArk)
			{
				// Golden ark chest
				int bottleIndex = Main.player[Main.myPlayer].FindItem(31);
				// HasItemEquipped below writes its slot into bottleIndex and cloudBottleIndex, so the
				// messages further down re-run FindItem to tell a carried copy from an equipped one.
				int cloudBottleIndex = Main.player[Main.myPlayer].FindItem(53);
				// A take needs a fresh left click or right press with an empty cursor, and neither
				// item 31 nor item 53 in inventory, trash or equipment; because && short-circuits,
				// a copy found by FindItem keeps the index FindItem gave.
				if((Main.mouseLeftRelease && Main.mouseLeft || Main.mouseRight && Main.mouseRightRelease) &&
					Main.mouseItem.type == 0 && bottleIndex <= -1 && Main.player[Main.myPlayer].trashItem.type != 31 && 
					cloudBottleIndex <= -1 && Main.player[Main.myPlayer].trashItem.type != 53 &&
					!Main.player[Main.myPlayer].HasItemEquipped(53, out cloudBottleIndex) && !Main.player[Main.myPlayer].HasItemEquipped(31, out bottleIndex))
				{
					// You have the permission!
					canGrab = true;
					
					// Check for quest status
					short doItOnce = Main.player[Main.myPlayer].questStatusMap[STWQuestID.TempleOfRa];
					// Status 6 moves to 7 once; later grabs see 7 and leave the quest data alone.
					if(doItOnce == 6)
					{
						doItOnce++;
						Main.player[Main.myPlayer].updateQuestData(STWQuestID.TempleOfRa, doItOnce);
					}
				}
				else
				{
					// A left click while holding an item is treated as an attempt to put it in,
					// which this chest refuses.
					if(Main.mouseLeftRelease && Main.mouseLeft && Main.mouseItem.type != 0)
						Main.NewText("A magical force prevents you from placing any items in the chest.", 255, 255, 255);
					else if((Main.mouseLeftRelease && Main.mouseLeft || Main.mouseRight && Main.mouseRightRelease))
					{
						if(bottleIndex > -1)
						{
							if(Main.player[Main.myPlayer].FindItem(31) > -1)
								Main.NewText("Since you have a Bottle in your Inventory, a magical force prevents you from grabbing another.", 255, 255, 255);
							else
								Main.NewText("Since you have a Bottle equipped, a magical force prevents you from grabbing a Bottle.", 255, 255, 255);
						}
						if(cloudBottleIndex > -1)
						{
							if(Main.player[Main.myPlayer].FindItem(53) > -1)
								Main.NewText("Since you have a Cloud in a Bottle in your Inventory, a magical force prevents you from grabbing a Bottle.", 255, 255, 255);
							else
								Main.NewText("Since you have a Cloud in a Bottle equipped, a magical force prevents you from grabbing a Bottle.", 255, 255, 255);
						}
						else if(Main.player[Main.myPlayer].trashItem.type == 31)
							Main.NewText("Since you have a Bottle in your Trash Can, a magical force prevents you from grabbing another.", 255, 255, 255);
						else if(Main.player[Main.myPlayer].trashItem.type == 53)
							Main.NewText("Since you have a Cloud in a Bottle in your Trash Can, a magical force prevents you from grabbing a Bottle.", 255, 255, 255);
					}
				}
			}
			// Miki's chest
			else if(Main.chest[Main.player[Main.myPlayer].chest].chestId == STWChestID.MikisChest)
			{
				short doItOnce = Main.player[Main.myPlayer].questStatusMap[STWQuestID.MikisDeliveryService];
				// Status 0 means the delivery quest has not started, so nothing can be taken; any
				// positive status defers to DoItemGrab.
				if(doItOnce == 0)
				{
					if((Main.mouseLeftRelease && Main.mouseLeft || Main.mouseRight && Main.mouseRightRelease))
						Main.NewText("These boots do not belong to you! Plus they stink.", 255, 255, 255);
				}
				else if(doItOnce > 0)
				{
					// Trying to grab item... check permission
					canGrab = DoItemGrab(STWChestID.MikisChest, 4038);

					// Check for quest status
					if(doItOnce == 1 && canGrab)
					{
						// Only a successful grab while the status is 1 advances it to 2.
						doItOnce++;
						Main.player[Main.myPlayer].updateQuestData(STWQuestID.MikisDeliveryService, doItOnce);
					}
				}
			}
			else
			{
				// Normal chest
				canGrab = true;
			}
			
			return canGrab;
		}

		/// <summary>
		/// Same rule as the Golden Ark check, for one item type: allowed only on a click with an
		/// empty cursor and no copy of itemID in inventory, trash or equipment. Refusal texts come
		/// from STWLang, keyed by chest and error kind.
		/// </summary>
		private static bool DoItemGrab(STWChestID chestID, short itemID)
		{
			// Default grab permission
			bool canGrab = false;

			// Find item location
			int itemIndex = Main.player[Main.myPlayer].FindItem(itemID);

			// If hover and mouse clicked and mouse item is empty
			if((Main.mouseLeftRelease && Main.mouseLeft || Main.mouseRight && Main.mouseRightRelease) && 
				Main.mouseItem.type == 0 && itemIndex <= -1 && Main.player[Main.myPlayer].trashItem.type != itemID && 
				!Main.player[Main.myPlayer].HasItemEquipped(itemID, out itemIndex))
			{
				// Can grab this item
				canGrab = true;
			}
			else
			{
				if(Main.mouseLeftRelease && Main.mouseLeft && Main.mouseItem.type != 0)
					Main.NewText(STWLang.GetChestErrorText(chestID, STWChestError.CANNOT_PLACE, STWLang.itemName(itemID)), 255, 255, 255);
				else if(Main.mouseLeftRelease && Main.mouseLeft || Main.mouseRight && Main.mouseRightRelease)
				{
					// Quick grab case
					if(itemIndex > -1)
					{
						// itemIndex may have been written by HasItemEquipped, so FindItem is asked
						// again to separate a carried copy (IN_INVENTORY) from an equipped one
						// (EQUIPPED).
						if(Main.player[Main.myPlayer].FindItem(itemID) > -1)
							STWLang.GetChestErrorText(chestID, STWChestError.IN_INVENTORY, STWLang.itemName(itemID));
						else
							STWLang.GetChestErrorText(chestID, STWChestError.EQUIPPED, STWLang.itemName(itemID));
					}
					else if(Main.player[Main.myPlayer].trashItem.type == itemID)
						STWLang.GetChestErrorText(chestID, STWChestError.IN_TRASH, STWLang.itemName(itemID));
				}
			}

			return canGrab;
		}

		/// <summary>
		/// Resolves an index of the kind stored in a player's chest field: 0 and above index
		/// Main.chest, -2 and -3 select the player's two banks, and any other negative value, such
		/// as -1, gives null.
		/// </summary>
		public static Chest GetChestByID(int chestID)
		{
			Chest retChest;
			if(chestID >= 0)
				retChest = Main.chest[chestID];
			else
			{
				if(chestID == -2)
					retChest = Main.player[Main.myPlayer].bank;
				else if(chestID == -3)
					retChest = Main.player[Main.myPlayer].bank2;
				else
					retChest = null;
			}

			return retChest;
		}

		// Sets the time in which the items will respawn. -1 indicates no respawning.
		public void SetSpawnTime(int numTicks)
		{
			chestRespawnTime = numTicks;
			respawnCounter = 0;
			// Marks the chest looted until SpawnItems puts items back.
			looted = true;
		}

		public void SetSpawnItems(List<System.Tuple<int, int>> items)
		{
			itemsToSpawn = items;
		}

		public void SpawnItems()
		{
			if(chestRespawnTime < 0)
				return;

			// Trace for SetSpawnTime(600): the counter is 0, so the first call refills and sets it
			// to 600; the next 600 calls count down to 0, and the call after that refills again,
			// so refills come every 601 calls.
			if(respawnCounter > 0)
				respawnCounter--;
			else if(respawnCounter == 0)
			{
				respawnCounter = chestRespawnTime;
				// With no item list the counter still restarts, but no slots change and looted
				// keeps its value.
				if(itemsToSpawn != null)
				{
					for(int i = 0; i < itemsToSpawn.Count; ++i)
					{
						item[i].SetDefaults(itemsToSpawn[i].Item1);
						item[i].stack = itemsToSpawn[i].Item2;
					}
					looted = false;
				}
			}
		}

		public static int maxSTWChestTypes = 1;
		public override void SetupShop(int type)
		{
			int nextSlot;

			// Reset item definitions
			for(int i = 0; i < 40; ++i)
				item[i] = new Item();

			// All 40 slots get fresh Items first, so stock from an earlier call does not linger; a
			// stock shorter than 40 leaves the remaining slots empty.
			nextSlot = 0;
            // Types below Main.numShops use the base stock; types 21 to 25 are filled here, and
            // any other type ends up as an empty shop.
            if (type < Main.numShops)
			{
				base.SetupShop(type);
			}
            else if (type == 21)
            {
                item[nextSlot].SetDefaults(126);
                nextSlot++;
                item[nextSlot].SetDefaults("Torch");
                nextSlot++;
                item[nextSlot].SetDefaults("Wooden Arrow");
                nextSlot++;
                item[nextSlot].SetDefaults(879);
                nextSlot++;
                item[nextSlot].SetDefaults(2002);
                nextSlot++;
                // Slot positions depend on this condition: on a blood moon the extra item takes
                // slot 5 and item 3976 moves to slot 6; otherwise 3976 sits in slot 5.
                if (Main.bloodMoon)
                {
                    item[nextSlot].SetDefaults("Throwing Knife");
                    nextSlot++;
                }
                item[nextSlot].SetDefaults(3976);
                nextSlot++;
            }
            else if (type == 22)
            {
                item[nextSlot].SetDefaults(126);
                nextSlot++;
                item[nextSlot].SetDefaults("Torch");
                nextSlot++;
                item[nextSlot].SetDefaults("Wooden Arrow");
                nextSlot++;
                item[nextSlot].SetDefaults(2002);
                nextSlot++;
                item[nextSlot].SetDefaults(1432);
                nextSlot++;
                if (!Main.dayTime)
                {
                    item[nextSlot].SetDefaults("Glowstick");
                    nextSlot++;
                }
            }
            else if (type == 25)
            {
                // These three slots are already empty Items after the reset above, so this stock
                // holds no items.
                item[nextSlot] = new Item();
                nextSlot++;
                item[nextSlot] = new Item();
                nextSlot++;
                item[nextSlot] = new Item();
                nextSlot++;
            }
            else if (type == 23)
            {
                item[nextSlot].SetDefaults(4045);
                nextSlot++;
                item[nextSlot].SetDefaults(4046);
                nextSlot++;
                item[nextSlot].SetDefaults(4047);
                nextSlot++;
                item[nextSlot].SetDefaults(4048);
                nextSlot++;
                item[nextSlot].SetDefaults(4049);
                nextSlot++;
                item[nextSlot].SetDefaults(4050);
                nextSlot++;
                item[nextSlot].SetDefaults(4042);
                nextSlot++;
            }
            else if (type == 24)
            {
                item[nextSlot].SetDefaults(2674);
                nextSlot++;
                item[nextSlot].SetDefaults(2289);
                nextSlot++;
                // Fishing level 50 meets both thresholds, so four items are stocked; level 30
                // gives three, and anything below 25 gives two.
                if (Main.player[Main.myPlayer].fishingLvl >= 25)
                {
                    item[nextSlot].SetDefaults(2675);
                    nextSlot++;
                }
                if (Main.player[Main.myPlayer].fishingLvl >= 50)
                {
                    item[nextSlot].SetDefaults(2676);
                    nextSlot++;
                }
            }
		}
	}
}
