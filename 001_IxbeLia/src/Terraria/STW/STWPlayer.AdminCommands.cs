/*
 * Handles the local player's moves out of instance maps, quest and item hooks, and a typed admin
 * command console. Leaving an instance first strips instance-only items and turns instance ores
 * into shards. It then sets Main.transferWorld from the player's currentMap and calls
 * SaveAndTransfer, so the destination must be set before that call. ParseAdminCommand splits the
 * text on single spaces and dispatches on the first token. Its commands set skill and job levels,
 * time, size and charges, spawn items and NPCs, teleport, create instances, leave maps and set
 * quest steps.
 */
using System;
using System.Collections.Generic;
using Terraria.STW.Quest;
using System.Linq;
using Terraria.ID;
using Terraria.STW.Map;
using Terraria.STWID;

namespace Terraria.STW
{
	//Contains methods and functions used STW related things for players
	public partial class STWPlayer : Player
	{
		private static bool saveAndTransferLock = false;

		/*
		 * If the player is in an instance, send them back to their base map.
		 * Also remove instance only items the player may have
		 */
		public override void leaveInstance()
		{
			// Outside an instance the method does nothing, so it is harmless to call on a base
			// map.
			if (Main.currentMap.isInstance)
			{
				// A chest value of -1 means no chest is open, so no chest stays linked to the
				// player across the map change.
				chest = -1;
				string m = Main.currentMap.MAP_NAME;
				// Items are stripped before SaveAndTransfer so that the saved character leaves
				// without them.
				RemoveInstanceItems();
				Main.mapEnabled = true;
				// The return map comes from the player's own currentMap field, not from the
				// instance being left.
				Main.transferWorld = WorldID.getSTWMap(currentMap);
				Main.previousMapId = -1;
				// This runs last because it reads the transfer target and map flags set just
				// above.
				SaveAndTransfer();
			}
		}

		/// <summary>
		/// Removes the instance only items the player may have and replaces
		/// instance specific ores with shards based on how much ore the player had
		/// </summary>
		public override void RemoveInstanceItems()
		{
			// This covers all 58 inventory slots, which include coin and ammo slots as well as the
			// main grid.
			for (int i = 0; i < 58; i++)
			{
				if (STWItemSets.instanceOnlyItems.Contains(inventory[i].type) && inventory[i].stack > 0)
				{
					inventory[i] = new Item();
				}
			}
			// Trash and mouse slots are read from Main.player[Main.myPlayer] rather than this, so
			// they are cleaned only for the local player.
			if (STWItemSets.instanceOnlyItems.Contains(Main.player[Main.myPlayer].trashItem.type))
			{
				Main.player[Main.myPlayer].trashItem = new Item();
			}
			if (STWItemSets.instanceOnlyItems.Contains(Main.mouseItem.type))
			{
				Main.mouseItem = new Item();
			}
			// For each instance ore type, the whole stack is tallied from inventory, trash and
			// mouse, and every source is emptied as it is counted.
			for (int i = 0; i < STWItemSets.instanceOres.Length; i++)
			{
				int amount = 0;
				for (int j = 0; j < 58; j++)
				{
					if (inventory[j].type == STWItemSets.instanceOres[i] && inventory[j].stack > 0)
					{
						amount += inventory[j].stack;
						inventory[j] = new Item();
					}
				}
				if (Main.player[Main.myPlayer].trashItem.type == STWItemSets.instanceOres[i])
				{
					amount += Main.player[Main.myPlayer].trashItem.stack;
					Main.player[Main.myPlayer].trashItem = new Item();
				}
				if (Main.mouseItem.type == STWItemSets.instanceOres[i])
				{
					amount += Main.mouseItem.stack;
					Main.mouseItem = new Item();
				}
				if (amount > 0)
				{
					// Integer division halves the total and rounds down. For example, 7 ore gives
					// 3 shards and 1 ore gives 0, but the ore is removed either way.
					PutItemInInventory(STWItemSets.shardToOreMap[STWItemSets.instanceOres[i]], -1, amount / 2); // halve amount of ore for shard
				}
			}
		}

		//Apply anything to player quest data they aquire when picking up an item
		public override void GetItemSTW(int plrIndex, Item item)
		{
			// Each pickup sets at most one TutorialTroubles flag, because the else-if chain stops
			// at the first match. A flag only moves from 0 to 1 and is never cleared here.
			if (item.type == 8 && Main.player[plrIndex].questDataMap[STWQuestID.TutorialTroubles][8] == 0)
			{
				Main.player[plrIndex].questDataMap[STWQuestID.TutorialTroubles][8] = 1;
			}
			else if (item.type == 502 && Main.player[plrIndex].questDataMap[STWQuestID.TutorialTroubles][5] == 0)
			{
				Main.player[plrIndex].questDataMap[STWQuestID.TutorialTroubles][5] = 1;
			}
			else if (item.type == 4119 && Main.player[plrIndex].questDataMap[STWQuestID.TutorialTroubles][6] == 0)
			{
				Main.player[plrIndex].questDataMap[STWQuestID.TutorialTroubles][6] = 1;
			}
			else if (item.type == 23 && Main.player[plrIndex].questDataMap[STWQuestID.TutorialTroubles][7] == 0)
			{
				Main.player[plrIndex].questDataMap[STWQuestID.TutorialTroubles][7] = 1;
			}
		}

		public override void UseItem(Item item)
		{
			//CHEMISTRY
			if (item.type == 4120)
			{
				Main.NewText("You drink the potion... At least it tasted better than it smelled.");
				// The tutorial advances only from step 22 to 23. Drinking at any other step only
				// shows the message.
				short tutorialStep = questStatusMap[STWQuestID.TutorialTroubles];
				if (tutorialStep == 22)
				{
					tutorialStep++;
					Main.player[Main.myPlayer].updateQuestData(STWQuestID.TutorialTroubles, tutorialStep);
				}
				// Setting itemTime to the item's useTime starts the normal use cooldown, so the
				// potion cannot be spammed.
				itemTime = item.useTime;
				//not a consumable since this item isn't used up, don't need to set stack to 0
			}
			else if (item.weaponType == WeaponType.Focus)
			{ // if is a summoning talisman. there may be support for other focii thus the else if
				SummonMinionSTW(item);
				itemTime = item.useTime;
			}
		}

		/// <summary>
		/// Returns if the player is in a jail cell based on where they are in the map generation
		/// </summary>
		/// <returns>if in a jail cell</returns>
		public bool inJailCell()
		{
			// The player's X is divided by 16 to get a tile column, which is compared with a fixed
			// boundary per map. Sivania counts as jail at or left of the boundary, and
			// Ferrousanguis at or right of it. This reads the local player, not this.
			if (Main.currentMap == Main.Sivania && Main.player[Main.myPlayer].position.X / 16 <= 3533)
			{
				return true;
			}
			else if (Main.currentMap == Main.Ferrousanguis && Main.player[Main.myPlayer].position.X / 16 >= 5719)
			{
				return true;
			}
			return false;
		}

		//route admin command to its correct place
		public void ParseAdminCommand(string command)
		{
			//split command into NAME[0] [PARAM1] [PARAM2]
			string[] arrComm = command.Split(' ');
			//if there are less than 2 parameters, print error
			if ((arrComm.Length < 2 && !arrComm[0].Equals("tele")) || (arrComm[0].Equals("set") && arrComm.Length < 3 && !arrComm[1].Equals("resetchem")))
			{
				// Split always yields at least one token. Fewer than two tokens is an error unless
				// the command is "tele", and "set" needs three unless the second token is
				// "resetchem". For example, "set melee" prints this message.
				Main.NewText("not enough args");
			}
			//SET
			else if (arrComm[0].Equals("set"))
			{
				//--------------SET SKILLS--------------
				if (arrComm[1].Equals("melee"))
				{
					// Int32.Parse throws on non-numeric text and nothing in this branch catches
					// it. Only the "time" branch handles parse errors.
					int m = Int32.Parse(arrComm[2]);
					meleeLvl = m;
					// XP-to-next is recomputed for the new level so the level and its threshold
					// agree.
					meleeXPtoNext = XP.xpToNextLevel(m);
				}
				else if (arrComm[1].Equals("range"))
				{
					int r = Int32.Parse(arrComm[2]);
					rangeLvl = r;
					rangeXPtoNext = XP.xpToNextLevel(r);
				}
				else if (arrComm[1].Equals("magic"))
				{
					int m = Int32.Parse(arrComm[2]);
					magicLvl = m;
					magicXPtoNext = XP.xpToNextLevel(m);
				}
				//--------------SET JOBS--------------
				else if (arrComm[1].Equals("mining"))
				{
					int m = Int32.Parse(arrComm[2]);
					miningLvl = m;
					miningXPtoNext = XP.xpToNextLevel(m);
				}
				else if (arrComm[1].Equals("crafting"))
				{
					int c = Int32.Parse(arrComm[2]);
					craftingLvl = c;
					craftingXPtoNext = XP.xpToNextLevel(c);
				}
				else if (arrComm[1].Equals("chemistry"))
				{
					int c = Int32.Parse(arrComm[2]);
					chemistryLvl = c;
					chemistryXPtoNext = XP.xpToNextLevel(c);
				}
				else if (arrComm[1].Equals("fishing"))
				{
					int f = Int32.Parse(arrComm[2]);
					fishingLvl = f;
					fishingXPtoNext = XP.xpToNextLevel(f);
				}
				//--------------SET CHEMISTRY--------------
				else if (arrComm[1].Equals("chempoints"))
				{
					int points = Int32.Parse(arrComm[2]);
					potionUnlockPoints = points;
				}
				else if (arrComm[1].Equals("resetchem"))
				{
					// ToList takes a snapshot of the entries, so values can be reassigned during
					// the loop without invalidating a live dictionary enumerator.
					foreach (KeyValuePair<short, bool> p in potionUnlockedMap.ToList())
					{ // first, clear normal potion unlocks (not t1 specific unlocks)
						this.potionUnlockedMap[p.Key] = false;
					}
					// The tier-one unlocks form a 4 by 12 grid, and every cell is cleared.
					for (int i = 0; i < 4; i++)
					{ // now clear t1 potion unlocks
						for (int j = 0; j < 12; j++)
						{
							t1PotUnlocked[i][j] = false;
						}
					}
				}
				//--------------MISC SETTINGS---------------
				else if (arrComm[1].Equals("accessories"))
				{
					extraAccessory = true;
					extraAccessorySlots = Int32.Parse(arrComm[2]);
				}
				else if (arrComm[1].Equals("size"))
				{
					float scale = float.Parse(arrComm[2]);
					// Scaling truncates and compounds across calls. For example, width 20 at 1.5
					// becomes 30, and a second 1.5 makes 45.
					width = (int)(width * scale);
					height = (int)(height * scale);
				}
				else if (arrComm[1].Equals("time"))
				{
					try
					{
						// A numeric value is used directly. Text that is too large reports an
						// error, and non-numeric text falls through to the named times below. An
						// unknown word is silently ignored.
						int time = Int32.Parse(arrComm[2]);
						Main.time = time;
					}
					catch (OverflowException)
					{
						Main.NewText(arrComm[2] + " is not a valid time");
					}
					catch (FormatException)
					{
						if (arrComm[2].Equals("dawn"))
						{
							// Each named time sets both the day/night flag and a tick count within
							// that phase. Dawn and dusk both start their phase at 0.
							Main.dayTime = true;
							Main.time = 0;
						}
						else if (arrComm[2].Equals("dusk"))
						{
							Main.dayTime = false;
							Main.time = 0;
						}
						else if (arrComm[2].Equals("noon"))
						{
							Main.dayTime = true;
							Main.time = 27000;
						}
						else if (arrComm[2].Equals("midnight"))
						{
							Main.dayTime = false;
							Main.time = 16200;
						}
					}
				}
				else if (arrComm[1].Equals("bg"))
				{
					HouseBackground = Int32.Parse(arrComm[2]);
				}
				else if (arrComm[1].Equals("charges"))
				{
					int charge = Int32.Parse(arrComm[2]);
					// The charge count is written onto the currently selected hotbar item.
					inventory[selectedItem].charges = charge;
				}
				else
				{
					Main.NewText("command not found");
				}
			}
			//GIVE 
			else if (arrComm[0].Equals("give") || arrComm[0].Equals("item") || arrComm[0].Equals("i"))
			{
				if (arrComm.Length < 2)
				{
					Main.NewText("syntax is give|item|i <itemID> <number>");
				}
				else
				{
					int item = 0;
					int count = 1;
					// A non-numeric item ID is silently ignored. A bad or missing count falls back
					// to 1.
					if (Int32.TryParse(arrComm[1], out item))
					{
						if (arrComm.Length > 2)
						{
							if (!Int32.TryParse(arrComm[2], out count))
							{
								count = 1;
							}
						}
						// The item is dropped at the player's world position in pixels.
						Item.NewItem((int)position.X, (int)position.Y, 0, 0, item, count);
					}
				}
			}
			else if (arrComm[0].Equals("givestw") || arrComm[0].Equals("istw") || arrComm[0].Equals("is"))
			{ //give ItemStw
				if (arrComm.Length < 2)
				{
					Main.NewText("syntax is givestw|istw|is <itemID> <number>");
				}
				else
				{
					int item = 0;
					int count = 1;
					if (Int32.TryParse(arrComm[1], out item))
					{
						if (arrComm.Length > 2)
						{
							if (!Int32.TryParse(arrComm[2], out count))
							{
								count = 1;
							}
						}
						// Only IDs above 422 spawn anything, shifted by 3797. For example, 423
						// becomes 4220.
						if (item > 422)
						{ //if we need the new items
							item = item + 3797;
							Item.NewItem((int)position.X, (int)position.Y, 0, 0, item, count);
						}
					}
				}
			}
			//TELEPORT
			else if (arrComm[0].Equals("tele"))
			{
				if (arrComm.Length < 2)
				{
					if (arrComm.Length == 1)
					{
						// This only runs for a bare "tele": it teleports to the tile under the
						// cursor and still prints the syntax hint afterwards.
						TeleportToLocation(Player.tileTargetX, Player.tileTargetY, true);
					}
					Main.NewText("syntax is tele <x> <y>");
				}
				else
				{
					int x = (int)position.X, y = (int)position.Y;
					// x and y are tile coordinates, and both must parse. A failed parse falls to
					// the syntax message.
					if (arrComm.Length > 2 && Int32.TryParse(arrComm[1], out x) && Int32.TryParse(arrComm[2], out y))
					{
						bool write = true;
						if (x < 0 || x >= Main.maxTilesX)
						{
							Main.NewText("x must be greater than 0 and less than " + Main.maxTilesX);
							write = false;
						}
						if (y < 0 || y >= Main.maxTilesY)
						{
							Main.NewText("y must be greater than 0 and less than " + Main.maxTilesY);
							write = false;
						}
						if (write)
						{
							TeleportToLocation(x, y, true);
						}
					}
					else
					{
						Main.NewText("syntax is tele <x> <y>");
					}
				}
			}
			//SPAWN NPC
			else if (arrComm[0].Equals("spawn") || arrComm[0].Equals("npc") || arrComm[0].Equals("n"))
			{
				if (arrComm.Length < 2)
				{
					Main.NewText("syntax is spawn|npc|n <NPCID>");
				}
				else
				{
					int idNum = 0;
					if (Int32.TryParse(arrComm[1], out idNum))
					{
						// Accepted IDs are 1 through 546. The NPC's type and name are looked up
						// and it is spawned at the player's tile.
						if (idNum > 0 && idNum < 547)
						{
							STWNPC n = STWUtils.GetNPCById(idNum);
							STWNPC.SpawnNPC(n.type, n.name, 1, (int)position.X / 16, (int)position.Y / 16, 10, 10);
						}
						else
						{
							Main.NewText(idNum + " is an invalid NPC ID.");
						}
					}
				}
			}
			else if (arrComm[0].Equals("spawnstw") || arrComm[0].Equals("sstw") || arrComm[0].Equals("ss"))
			{
				if (arrComm.Length < 2)
				{
					Main.NewText("syntax is spawnstw|sstw|ss <STWNPCID> <x> <y>");
				}
				else
				{
					int idNum = 0;
					int xS = (int)position.X / 16;
					int yS = (int)position.Y / 16;
					if (Int32.TryParse(arrComm[1], out idNum))
					{
						if (arrComm.Length > 2)
							Int32.TryParse(arrComm[2], out xS);
						if (arrComm.Length > 3)
							Int32.TryParse(arrComm[3], out yS);
						// STW IDs 0 through 40 map to types 547 through 587. If a tile differing
						// from the player's tile is given, NPC.NewNPC is used at pixel
						// coordinates; otherwise SpawnNPC is used at the player's tile. For
						// example, "ss 3 100 200" calls NPC.NewNPC(1600, 3200, 550).
						if (idNum >= 0 && idNum < 41 && (xS != ((int)position.X / 16) || yS != ((int)position.Y / 16)))
						//if the position is valid and isn't where the player is currently
						{
							NPC.NewNPC(xS * 16, yS * 16, idNum + 547); // normal NPC below
						}
						else if (idNum >= 0 && idNum < 41) // only STW npc up to 41
						{
							STWNPC n = STWUtils.GetNPCById(idNum + 547);
							STWNPC.SpawnNPC(n.type, n.name, 1, xS, yS, 10, 10);
						}
						else
						{
							Main.NewText(idNum + " is an invalid STW NPC ID.");
						}
					}
				}
			}
			else if (arrComm[0].Equals("getnpcbyname") || arrComm[0].Equals("getnpc") || arrComm[0].Equals("gn"))
			{
				if (arrComm.Length < 2)
				{
					Main.NewText("syntax is getnpcbyname|getnpc|gn <NPCName>");
				}
				else
				{
					String name = arrComm[1];
					for (int i = 0; i < Main.npc.Length; i++)
					{
						// Every NPC slot whose name matches is printed, with its position in tile
						// units.
						if (Main.npc[i].name.Equals(name))
						{
							Main.NewText("NPC Index: " + i + " located at [" + (Main.npc[i].position.X / 16) + "," + (Main.npc[i].position.Y / 16) + "]");
						}
					}
				}
			}
			else if (arrComm[0].Equals("killnpcbyindex") || arrComm[0].Equals("killnpc") || arrComm[0].Equals("kn"))
			{
				if (arrComm.Length < 2)
				{
					Main.NewText("syntax is killnpcbyindex|killnpc|kn <NPCIndex>");
				}
				else
				{
					int idx = -1;
					if (Int32.TryParse(arrComm[1], out idx) && idx >= 0 && idx < Main.npc.Length)
					{
						// The very large damage is meant to kill any NPC in the given slot.
						Main.npc[idx].StrikeNPC(9999999, 0, 0);
					}
				}
			}
			else if (arrComm[0].Equals("debug") || arrComm[0].Equals("dbg"))
			{
				if (arrComm.Length < 2)
				{
					Main.NewText("syntax is debug|dbg <on|off>");
				}
				else
				{
					if (arrComm[1].Equals("on"))
					{
						Main.debug = true;
					}
					else if (arrComm[1].Equals("off"))
					{
						Main.debug = false;
					}
					else Main.NewText("syntax is debug|dbg <on|off>");
				}
			}
			else if (arrComm[0].Equals("new"))
			{
				if (arrComm.Length < 2)
				{
					Main.NewText("syntax is new <worldType>");
				}
				else
				{
					int i = -1;
					if (Int32.TryParse(arrComm[1], out i))
					{
						// Values of 6 or more are rejected. Only 1 (Forest) and 2 (PlayerHouse)
						// create and store an instance; other accepted values change nothing.
						if (i >= 6)
						{
							Main.NewText("must be less than " + 6);
						}
						else
						{
							InstanceWorld instance = new InstanceWorld();
							if (i == 1)
							{
								Main.currentInstance = instance.CreateNewInstanceWorld(WorldType.Forest);
							}
							if (i == 2)
							{
								Main.currentInstance = instance.CreateNewInstanceWorld(WorldType.PlayerHouse);
							}
						}
					}
					else
					{
						Main.NewText("syntax is new <worldType>");
					}
				}
			}
			else if (arrComm[0].Equals("leave"))
			{
				// Leaving works from an instance or from the map with ID 1. On any other map the
				// command does nothing.
				if (Main.currentMap.isInstance)
				{
					Main.transferWorld = WorldID.getSTWMap(currentMap);
					SaveAndTransfer();
				}
				else if (Main.currentMap.MAP_ID == 1)
				{ //if in custom house
					Main.transferWorld = WorldID.getSTWMap(currentMap);
					SaveAndTransfer();
				}
			}
			else if (arrComm[0].Equals("setQuestStep") || arrComm[0].Equals("setQuest") || arrComm[0].Equals("sqs"))
			{
				if (arrComm.Length < 3)
				{
					Main.NewText("syntax is setQuestStep|setQuest|sqs <QuestID> <QuestStep>");
				}
				else
				{
					int q = -1;
					Int16 qs = -1;
					// Both the quest ID and the step must parse, or nothing changes. A step
					// outside the short range fails Int16.TryParse.
					if (Int32.TryParse(arrComm[1], out q))
					{
						if (Int16.TryParse(arrComm[2], out qs))
						{
							questStatusMap[(STWQuestID)q] = qs;
						}
					}
				}
			}
		}
	}
}
