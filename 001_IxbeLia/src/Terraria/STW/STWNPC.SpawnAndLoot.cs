/*
 * Drops loot and moves quests forward when NPCs die, spawns NPCs around each player from the
 * current map's NPC areas, and runs a timed biome-goblin spawn whose death opens an instance
 * portal. SpawnNPCSTW averages the settings of the areas a player stands in, picks an area, an NPC
 * type and a tile, then records the new NPC in that Area's spawnCount, spawnList and npcList.
 * HandleDeadSTW undoes that record when the NPC dies. The static goblinTimer is shared state:
 * SpawnGoblin counts it down on each SpawnNPCSTW call, and a goblin spawn resets it. Experience
 * goes from StrikeNPCForExp, which collects (player, skill) pairs in struckBy, to giveExp, which
 * splits the reward among those pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Terraria;
using Terraria.ID;
using Terraria.STW.ID;
using Terraria.STW.Map;
using Terraria.STW.Projectiles;
using Terraria.STW.STWUI;
using Terraria.STW.ID.Items;
using Microsoft.Xna.Framework;
using Terraria.Graphics.Effects;
using Terraria.GameInput;
using Terraria.Graphics.Capture;
using Terraria.Graphics.Shaders;
using Microsoft.Xna.Framework.Graphics;
using Terraria.DataStructures;
using Terraria.STWID;

namespace Terraria.STW
{
	/// <summary>
	/// Handles STW misc NPC stuff
	/// </summary>
	public class STWNPC : NPC
	{
		// maps npcs to quests they give
		public static Dictionary<int, List<STWQuestID>> npcQuestsMap;

		// how long until another goblin shows up
		private static int goblinTimer = 0;

		/// <summary>
		/// The base loot runs only outside adventure mode, but boss bags always drop. After that,
		/// one branch of the type chain adds the drops and quest progress for that NPC type.
		/// </summary>
		public override void NPCLoot ()
		{
			if (!Main.adventureMod)
			{
				base.NPCLoot();
			}
			DropBossBags();
			if (type == 547)
			{
				// Next(1, 3) excludes its upper bound, so this drops 1 or 2 items.
				Item.NewItem((int)position.X, (int)position.Y, width, height, 23, Main.rand.Next(1, 3));
				short result;
				// The quest status is a stage number. TryGetValue skips all quest handling when
				// the player has no MushroomPicking entry.
				if (Main.player[Main.myPlayer].questStatusMap.TryGetValue(STWQuestID.MushroomPicking, out result))
				{
					// Stage 2 advances the quest to 3 and always drops 3897. At stage 3 or higher,
					// the drop has a 1-in-3 chance, because Next(3) returns 0, 1 or 2.
					if (result == 2)
					{
						++result;
						Main.player[Main.myPlayer].updateQuestData(STWQuestID.MushroomPicking, result);
						Item.NewItem((int)position.X, (int)position.Y, width, height, 3897, 1, false, -1);
					}
					else if (result > 2 && Main.rand.Next(3) == 0)
					{
						Item.NewItem((int)position.X, (int)position.Y, width, height, 3897, 1, false, -1);
					}
				}
			}
			else if (type == 549)
			{
				short result;
				if (Main.player[Main.myPlayer].questStatusMap.TryGetValue(STWQuestID.FrozenMirror, out result))
				{
					// Every FrozenMirror stage from 1 up gets the drops below, but the stage
					// itself only advances when it is exactly 1.
					if (result >= 1)
					{
						if (Main.player[Main.myPlayer].HasItem(3974))
						{
							Main.NewText("You already have the Merchant's Diary", 255, 255, 255);
						}
						else
						{
							Main.NewText("Use the Merchant's Diary to unlock a new lore! Press O to view your unlocked lore books.", 255, 255, 255);
							// Slot 5 of the quest data goes from 0 to 1 on the first diary drop
							// and is left alone after that.
							if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][5] == 0)
							{
								Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][5] = 1;
							}
							Item.NewItem((int)position.X, (int)position.Y, width, height, 3974, 1, false, -1);
						}
						// Holding either 3975 or 4177 counts as owning the crystal, so neither one
						// causes another drop.
						if (Main.player[Main.myPlayer].HasItem(3975) || Main.player[Main.myPlayer].HasItem(4177))
						{
							Main.NewText("You already have the Ice Crystal", 255, 255, 255);
						}
						else
						{
							if (Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][6] == 0)
							{
								Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][6] = 1;
							}
							Item.NewItem((int)position.X, (int)position.Y, width, height, 3975, 1, false, -1);
						}
						// The drops come before the stage check, so a kill at stage 1 both drops
						// items and moves the quest to stage 2.
						if (result == 1)
						{
							++result;
							Main.player[Main.myPlayer].updateQuestData(STWQuestID.FrozenMirror, result);
						}
					}
				}				
			}
			else if (type == 550)
			{
				// 3975 drops on every kill, but the quest only advances from stage 6 to 7.
				Item.NewItem((int)position.X, (int)position.Y, width, height, 3975, 1, false, -1);
				short result;
				if (Main.player[Main.myPlayer].questStatusMap.TryGetValue(STWQuestID.FrozenMirror, out result))
				{
					if (result == 6)
					{
						++result;
						Main.player[Main.myPlayer].updateQuestData(STWQuestID.FrozenMirror, result);
					}	
				}	
			}
			else if (type == 552)
			{
				// FindItem returns -1 when the item is absent. Armor slots are searched only when
				// neither item is in the inventory.
				int bottleIndex = Main.player[Main.myPlayer].FindItem(ItemID.Bottle);
				int bottleClipSlot = Main.player[Main.myPlayer].FindItem(53);
				if (bottleIndex == -1 && bottleClipSlot == -1)
				{
					// The && short-circuits. If 53 is equipped, the Bottle check never runs and
					// bottleIndex stays -1, so the equipped 53 is charged as it is.
					if (!Main.player[Main.myPlayer].HasItemEquipped(53, out bottleClipSlot) && !Main.player[Main.myPlayer].HasItemEquipped(ItemID.Bottle, out bottleIndex))
					{
						Main.NewText("You do not have a Bottle to store any clouds.");
					}
					else
					{
						// A plain Bottle is turned into item 53 in the same slot with zero
						// charges, then charged like an existing one.
						if (bottleIndex > -1)
						{
							Main.player[Main.myPlayer].armor[bottleIndex].SetDefaults(53);
							Main.player[Main.myPlayer].armor[bottleIndex].charges = 0;
							bottleClipSlot = bottleIndex;
						}
						// Each kill adds 100 charges, capped at 200. Starting from 0, the second
						// kill reaches 200 and prints the full message, and later kills print it
						// again.
						Main.player[Main.myPlayer].armor[bottleClipSlot].charges += 100;
						if (Main.player[Main.myPlayer].armor[bottleClipSlot].charges >= 200)
						{
							Main.player[Main.myPlayer].armor[bottleClipSlot].charges = 200;
							Main.NewText("Your Cloud in a Bottle is fully charged!");
						}
					}
				}
				else
				{
					if (bottleIndex > -1 || bottleClipSlot > -1)
					{
						// When both items are in the inventory, the Bottle is converted and
						// charged, and the existing 53 is left unchanged.
						if (bottleIndex > -1)
						{
							Main.player[Main.myPlayer].inventory[bottleIndex].SetDefaults(53);
							Main.player[Main.myPlayer].inventory[bottleIndex].charges = 0;
							bottleClipSlot = bottleIndex;
						}
						Main.player[Main.myPlayer].inventory[bottleClipSlot].charges += 100;
						if (Main.player[Main.myPlayer].inventory[bottleClipSlot].charges >= 200)
						{
							Main.player[Main.myPlayer].inventory[bottleClipSlot].charges = 200;
							Main.NewText("Your Cloud in a Bottle is fully charged!");
						}
					}
					else
					{
						Main.NewText("You do not have a Bottle to store any clouds.");
					}
				}
			}
			else if (type == -3 || type == 1 || type == 537 || type == -10)
			{
				// These types drop 1–2 gel and 0–9 of item 71.
				Item.NewItem((int)position.X, (int)position.Y, width, height, ItemID.Gel, Main.rand.Next(1, 3));
				Item.NewItem((int)position.X, (int)position.Y, width, height, 71, Main.rand.Next(0, 10));
			}
			else if (type == -6)
			{
				Item.NewItem((int)position.X, (int)position.Y, width, height, ItemID.Gel, Main.rand.Next(1, 3));
				Item.NewItem((int)position.X, (int)position.Y, width, height, 71, Main.rand.Next(15, 25));
				// There is a 1-in-10 bonus roll, split evenly between 12 and 699, with 1–2 of
				// either.
				if (Main.rand.Next(10) == 0)
				{
					if (Main.rand.Next(2) == 0)
					{
						Item.NewItem((int)position.X, (int)position.Y, width, height, 12, Main.rand.Next(1, 3));
					}
					else
					{
						Item.NewItem((int)position.X, (int)position.Y, width, height, 699, Main.rand.Next(1, 3));
					}
				}
			}
			else if (type == 49)
			{
				// Drops 50–89 of item 71, since the upper bound is excluded.
				Item.NewItem((int)position.X, (int)position.Y, width, height, 71, Main.rand.Next(50, 90));
			}
			else if (type == 150)
			{
				Item.NewItem((int)position.X, (int)position.Y, width, height, 72, Main.rand.Next(1, 3));
			}
			else if (type == 584 || type == 585)
			{
				// Drops 5–19 of item 72.
				Item.NewItem((int)position.X, (int)position.Y, width, height, 72, Main.rand.Next(5, 20));
			}
			else if (type == 44)
			{
				Item.NewItem((int)position.X, (int)position.Y, width, height, 71, Main.rand.Next(15, 25));
				// Two tiers: first a 1-in-10 roll for 11 or 700. Only if that fails, a 1-in-5 roll
				// for 12 or 699, which comes to 9/10 × 1/5 = 18% overall.
				if (Main.rand.Next(10) == 0)
				{
					if (Main.rand.Next(2) == 0)
					{
						Item.NewItem((int)position.X, (int)position.Y, width, height, 11, Main.rand.Next(1, 3));
					}
					else
					{
						Item.NewItem((int)position.X, (int)position.Y, width, height, 700, Main.rand.Next(1, 3));
					}
				}
				else if (Main.rand.Next(5) == 0)
				{
					if (Main.rand.Next(2) == 0)
					{
						Item.NewItem((int)position.X, (int)position.Y, width, height, 12, Main.rand.Next(1, 3));
					}
					else
					{
						Item.NewItem((int)position.X, (int)position.Y, width, height, 699, Main.rand.Next(1, 3));
					}
				}
			}
			else if (type == 61)
			{
				Item.NewItem((int)position.X, (int)position.Y, width, height, 71, Main.rand.Next(15, 25));
				Main.rand.Next(5);
				// A 1-in-5 chance of a single 317.
				if (Main.rand.Next(5) == 0)
				{
					Item.NewItem((int)position.X, (int)position.Y, width, height, 317);
				}
			}
		}

		/// <summary>
		/// Registers the quests each NPC type offers, each under its own new list. npcQuestsMap
		/// must already exist, and Dictionary.Add throws on a key already present, so a second call
		/// without clearing fails.
		/// </summary>
		public static void PopulateNPCQuestsMap()
		{
			List<STWQuestID> list = new List<STWQuestID>();
			list.Add(STWQuestID.MushroomPicking);
			npcQuestsMap.Add(22, list);
			list = new List<STWQuestID>();
			list.Add(STWQuestID.FrozenMirror);
			npcQuestsMap.Add(548, list);
			list = new List<STWQuestID>();
			list.Add(STWQuestID.MinecartMadness);
			npcQuestsMap.Add(38, list);
			list = new List<STWQuestID>();
			list.Add(STWQuestID.MikisDeliveryService);
			npcQuestsMap.Add(553, list);
			list = new List<STWQuestID>();
			list.Add(STWQuestID.MikisDeliveryService);
			npcQuestsMap.Add(555, list);
			list = new List<STWQuestID>();
			list.Add(STWQuestID.MikisDeliveryService);
			npcQuestsMap.Add(554, list);
			list = new List<STWQuestID>();
			list.Add(STWQuestID.DryadsDistress);
			npcQuestsMap.Add(20, list);
			list = new List<STWQuestID>();
			list.Add(STWQuestID.MikisDeliveryService);
			// 561 is the only type registered here with two quests.
			list.Add(STWQuestID.AGhoulishTask);
			npcQuestsMap.Add(561, list);
			list = new List<STWQuestID>();
			list.Add(STWQuestID.TutorialTroubles);
			npcQuestsMap.Add(571, list);
		}

		/// <summary>
		/// Creates amount NPCs, each at its own random clear tile within the given ranges of the
		/// start tile. It returns at once when netMode is 1 (multiplayer client).
		/// </summary>
		public static void SpawnNPC(int type, string name, int amount, int startTileX, int startTileY, int tileXRange = 100, int tileYRange = 50)
		{
			if (Main.netMode == 1)
			{
				return;
			}
			for (int i = 0; i < amount; i++)
			{
				int tileX;
				int tileY;
				STWUtils.GetRandomClearTileWithInRange(startTileX, startTileY, tileXRange, tileYRange, out tileX, out tileY);
				// Tile coordinates times 16 give world pixel coordinates.
				NPC.NewNPC(tileX * 16, tileY * 16, type);
			}
		}

		/// <summary>
		/// For each player slot, this decides whether a spawn happens, picks an area and type, and
		/// searches up to 50 random tiles for a spot. Quest.TrySpawning runs first on every call,
		/// even when the map has no NPC areas.
		/// </summary>
		public static void SpawnNPCSTW()
		{
			Quest.TrySpawning();
			int maxSpawns = 200;
			int type = 0;
			int spawnX = 0;
			int spawnY = 0;
			int tileType = 0;
			int tileX;
			int tileY;
			int spawnTime = 0;
			int maxSpawn = 0;
			int count = 0;
			int size = 0;
			// SpawnGoblin is evaluated once per call, before the player loop, because it
			// decrements the shared timer. A true result forces a spawn attempt for the first
			// eligible player.
			bool spawnGoblin = SpawnGoblin();
			int j = Main.myPlayer;
			int attempts = 0;
			if (Main.currentMap.npcAreas.Count == 0)
			{
				return;
			}
			// Starting value only. The selection loop replaces it for every player who reaches
			// that step, since a match is guaranteed once size is above zero.
			Area a = Main.currentMap.npcAreas[0].Item1;
			for (j = 0; j < 255; j++)
			{
				spawnTime = 0; maxSpawn = 0; count = 0; size = 0;
				tileX = (int)Main.player[j].position.X / 16;
				tileY = (int)Main.player[j].position.Y / 16;
				foreach (var currentArea in Main.currentMap.npcAreas)
				{
					if (currentArea.Item1.containsLocation(tileX, tileY))
					{
						spawnTime += currentArea.Item1.spawnTime;
						maxSpawn += currentArea.Item1.spawnMax;
						count += currentArea.Item1.spawnCount;
						size++;
					}
				}
				if (size == 0)
				{
					continue;
				}
				// These are integer averages over overlapping areas. For example, spawnTime 600
				// and 300 give 450, and spawnMax 10 and 5 give 7.
				spawnTime /= size;
				maxSpawn /= size;
				// count is a sum, not an average. With counts 4 and 4, the total 8 is at least the
				// averaged max of 7, so no spawn happens.
				if (count >= maxSpawn)
				{
					continue;
				}
				if (!Main.player[j].active || Main.player[j].dead)
				{
					continue;
				}
				// Normally a spawn needs activeNPCs below maxSpawn and a 1-in-spawnTime roll. A
				// pending goblin bypasses both checks.
				if ((Main.player[j].activeNPCs >= maxSpawn || Main.rand.Next(spawnTime) != 0) && !spawnGoblin)
				{
					continue;
				}
				// The spawn box is 70% of the screen size in tiles. The safe box, 52%, is the area
				// around the player where spawns are rejected.
				NPC.spawnRangeX = (int)(NPC.sWidth / 16 * 0.7);
				NPC.spawnRangeY = (int)(NPC.sHeight / 16 * 0.7);
				NPC.safeRangeX = (int)(NPC.sWidth / 16 * 0.52);
				NPC.safeRangeY = (int)(NPC.sHeight / 16 * 0.52);
				int minX = (int)(Main.player[j].position.X / 16f) - NPC.spawnRangeX;
				int maxX = (int)(Main.player[j].position.X / 16f) + NPC.spawnRangeX;
				int minY = (int)(Main.player[j].position.Y / 16f) - NPC.spawnRangeY;
				int maxY = (int)(Main.player[j].position.Y / 16f) + NPC.spawnRangeY;
				int safeMinX = (int)(Main.player[j].position.X / 16f) - NPC.safeRangeX;
				int safeMaxX = (int)(Main.player[j].position.X / 16f) + NPC.safeRangeX;
				int safeMinY = (int)(Main.player[j].position.Y / 16f) - NPC.safeRangeY;
				int safeMaxY = (int)(Main.player[j].position.Y / 16f) + NPC.safeRangeY;
				// Clamp the spawn box to the world bounds before picking random tiles from it.
				if (minX < 0)
				{
					minX = 0;
				}
				if (maxX > Main.maxTilesX)
				{
					maxX = Main.maxTilesX;
				}
				if (minY < 0)
				{
					minY = 0;
				}
				if (maxY > Main.maxTilesY)
				{
					maxY = Main.maxTilesY;
				}
				attempts = 0;
				bool valid = false;
				// Picks one containing area uniformly: randIndex counts down over the matching
				// areas. For example, with size 3 and randIndex 2, the third match is chosen. The
				// type is then drawn uniformly from that area's list.
				int randIndex = Main.rand.Next(size);
				foreach (var currentArea in Main.currentMap.npcAreas)
				{
					if (currentArea.Item1.containsLocation(tileX, tileY))
					{
						if (randIndex == 0)
						{
							type = currentArea.Item2[Main.rand.Next(currentArea.Item2.Count)];
							a = currentArea.Item1;
							break;
						}
						randIndex--;
					}
				}
				while (attempts < 50 && !valid)
				{
					// Areas flagged spawnEnemiesOnScreen replace the screen-based box with their
					// own bounds.
					if (a.spawnEnemiesOnScreen)
					{
						minX = a.min.x;
						maxX = a.max.x;
						minY = a.min.y;
						maxY = a.max.y;
					}
					// Next excludes its maximum, so the last column and row of the box are never
					// picked.
					tileX = Main.rand.Next(minX, maxX);
					tileY = Main.rand.Next(minY, maxY);
					// An active solid tile at the chosen point uses up an attempt and a new point
					// is tried.
					if (Main.tile[tileX, tileY].nactive() && Main.tileSolid[(int)Main.tile[tileX, tileY].type])
					{
						attempts++;
						continue;
					}
					// Scans downward from the chosen tile. When the area needs solid ground,
					// non-solid tiles are skipped until the first solid one; otherwise the
					// starting tile is used. The scan ends at that first candidate whether or not
					// it passes.
					for (int i = tileY; i < Main.maxTilesY; i++)
					{
						if ((!Main.tile[tileX, i].nactive() || !Main.tileSolid[(int)Main.tile[tileX, i].type]) && a.spawnOnSolidTile)
						{
							continue;
						}
						// A candidate must lie outside the safe box unless the area spawns on
						// screen, and must also pass the per-type requirements.
						if (a.spawnEnemiesOnScreen || tileX < safeMinX || tileX > safeMaxX || i < safeMinY || i > safeMaxY)
						{
							if (NPCSpawnRequirements(tileX, i, type, a))
							{
								tileType = Main.tile[tileX, i].type;
								spawnX = tileX;
								spawnY = i;
								valid = true;
							}
						}
						break;
					}
					attempts++;
				}
				if (valid)
				{
					// The goblin uses the map's goblin type instead of the picked type and resets
					// the timer to 18000. Clearing the flag makes later players in this call go
					// through normal spawning. The goblin is not added to the area's counts.
					if (spawnGoblin)
					{
						NPC.NewNPC(spawnX * 16, spawnY * 16, STWMap.GetGoblinType());
						Main.NewText("A Biome Goblin has spawned! Kill it to gain access to an instance world!", 255, 255, 255);
						ResetGoblinTimer();
						spawnGoblin = false;
					}
					else
					{
						// Regular spawns are recorded in the area and linked back through
						// spawnArea, so HandleDeadSTW can lower spawnCount when they die.
						int npcIndex = NPC.NewNPC(spawnX * 16, spawnY * 16, type);
						a.spawnCount++;
						a.spawnList.Add(type);
						a.npcList.Add(npcIndex);
						Main.npc[npcIndex].spawnArea = a;
					}
				}
			}
		}

		/// <summary>
		/// Scatters dust of type 68, 69 or 70 over a 9×7 tile box centred on (x, y), then spawns
		/// one 572 with both ranges 0.
		/// </summary>
		public static void SpawnObserver(int x, int y)
		{
			Area a = new Area(x - 4, y - 3, x + 4, y + 3, "");
			for (int i = a.min.x; i <= a.max.x; i++)
			{
				for (int j = a.min.y; j <= a.max.y; j++)
				{
					int dustIdx = WorldGen.genRand.Next(68, 71);
					Dust.NewDust(new Vector2(i * 16, j * 16), 16, 16, dustIdx, 0, 0, 0,
						default(Color), 1f);
				}
			}
			SpawnNPC(572, "Observer", 1, x, y, 0, 0);
		}

		// checks if any conditions are tripped for spawning a goblin
		private static bool SpawnGoblin()
		{
			// No goblin while any biome goblin or portal is active, or when the map's goblin type
			// is 0. The timer does not count down in either case.
			if (AnyInstanceGoblins() || STWMap.GetGoblinType() == 0)
			{
				return false;
			}
			// After a reset to 18000, the next goblin needs 18000 further calls with no goblin or
			// portal alive.
			if (goblinTimer > 0)
			{
				goblinTimer--;
				return false;
			}
			return true;
		}

		private static void ResetGoblinTimer()
		{
			goblinTimer = 18000;
		}

		public static bool AnyInstanceGoblins()
		{
			// Scans every NPC slot. Either a biome-goblin AI or a biome portal counts.
			for (int i = 0; i < Main.maxNPCs; i++)
			{
				if (Main.npc[i].active && (isBiomeGoblinAI(Main.npc[i].aiStyle) || isBiomePortal(Main.npc[i])))
				{
					return true;
				}
			}
			return false;
		}

		public static int GetGoblinPortal(int goblinType)
		{
			// Maps each goblin type to its portal type, or 0 for any other type. GetPortalWorld
			// below must list the same portal types.
			switch (goblinType)
			{
				case 575:
					return 576;
				case 581:
					return 582;
				case 579:
					return 580;
			}
			return 0;
		}

		public static WorldType GetPortalWorld(int portalType)
		{
			switch (portalType)
			{
				case 576:
					return WorldType.Forest;
				case 582:
					return WorldType.Crimson;
				case 580:
					return WorldType.Tundra;
			}
			return WorldType.Default;
		}

		/// <summary>
		/// Only handles forest worlds on instance maps. It returns true only when it performed a
		/// summon.
		/// </summary>
		public static bool UseSummoningItem(STWPlayer player, Item item)
		{
			WorldType worldType = InstanceWorld.getCurrentWorldType();
			if (Main.currentMap.isInstance)
			{
				if (worldType == WorldType.Forest)
				{
					if (item.type == 560)
					{
						player.itemTime = item.useTime;
						SummonNPC(player, 50);
						return true;
					}
					if (item.type == 43)
					{
						// During the day, sets time to the start of night before summoning 4.
						if (Main.dayTime)
						{
							Main.dayTime = false;
							Main.time = 0.0;
						}
						player.itemTime = item.useTime;
						SummonNPC(player, 4);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The sound plays locally. A client sends message 61 with the player index and NPC id;
		/// otherwise the NPC is spawned directly on the local player.
		/// </summary>
		private static void SummonNPC(STWPlayer player, int npcID)
		{
			Main.PlaySound(15, (int)player.position.X, (int)player.position.Y, 0);
			if (Main.netMode == 1)
			{
				NetMessage.SendData(61, -1, -1, "", player.whoAmI, (float)npcID);
			}
			else
			{
				NPC.SpawnOnPlayer(Main.myPlayer, npcID);
			}
		}

		public static void HandleDeadSTW(NPC npc)
		{
			if (npc.type == 573)
			{
				// A dying 573 sets ai[0] to 1 on the NPC whose index it stores in its own ai[0].
				Main.npc[(int)npc.ai[0]].ai[0] = 1f;
			}
			else if (npc.type == 572)
			{
				// The indexer throws KeyNotFoundException when the player has no TutorialTroubles
				// entry. Stage 23 advances to 24.
				short result = Main.player[Main.myPlayer].questStatusMap[STWQuestID.TutorialTroubles];
				if (result == 23)
				{
					result++;
					Main.player[Main.myPlayer].updateQuestData(STWQuestID.TutorialTroubles, result);
				}
				if (Filters.Scene["STWBoss"].IsActive())
				{
					Filters.Scene.Deactivate("STWBoss", new object[] { Main.player[Main.myPlayer].position, new object[0] });
				}
			}
			else if (isBiomeGoblinAI(npc.aiStyle))
			{
				// The portal is placed (6, 31) pixels from the goblin's centre and faces the same
				// way.
				int xPos = (int)npc.Center.X + 6;
				int yPos = (int)npc.Center.Y + 31;
				int portalIndex = NPC.NewNPC(xPos, yPos, GetGoblinPortal(npc.type));
				Main.npc[portalIndex].direction = npc.direction;
				Main.npc[portalIndex].spriteDirection = Main.npc[portalIndex].direction;
			}
			else if (npc.type == 551)
			{
				STWPlayer player = Main.player[Main.myPlayer];
				Item item = player.inventory[player.selectedItem];
				// A 551 dying to a direct hit, while the player holds 4177 and is not blocking,
				// fires projectile 118.
				if (item.type == 4177 && !player.blocking && npc.justHit)
				{
					STWProjectile.createWeaponProjectile(player, item, 118);
				}
			}
			// Area bookkeeping runs after the type-specific handling, for every NPC that has a
			// spawnArea.
			if (npc.spawnArea == null)
			{
				return;
			}
			// Remove returns false when the type is not listed, so spawnCount drops only once per
			// recorded spawn. It removes the first matching type entry, which is the same value
			// for every NPC of that type.
			if (npc.spawnArea.spawnList.Remove(npc.type))
			{
				npc.spawnArea.npcList.Remove(npc.whoAmI);
				npc.spawnArea.spawnCount--;
			}
		}

		public static void UpdateQuestStatusOnDeath(NPC npc)
		{
			// Every player in struckBy of a dying 578 gets slot 3 of AGhoulishTask set from 0 to
			// 1.
			if (npc.type == 578)
			{
				foreach (var tuple in npc.struckBy)
				{
					if (tuple.Item1.questDataMap[STWQuestID.AGhoulishTask][3] == 0)
					{
						tuple.Item1.questDataMap[STWQuestID.AGhoulishTask][3] = 1;
					}
				}
			}
		}

		public static bool STWNPCDeathText(NPC npc)
		{
			// Returns true only when it has printed the goblin death message.
			if (isBiomeGoblinAI(npc.aiStyle))
			{
				Main.NewText("A " + npc.displayName + " has been slain and a portal has opened to a new instance!", 255, 255, 255);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Defaults to true. Only 556 on Sivania or Ferrousanguis, and 583 on OdinsFjord, add tile
		/// checks.
		/// </summary>
		private static bool NPCSpawnRequirements(int x, int y, int npcID, Area spawnArea)
		{
			bool canSpawn = true;
			switch (npcID)
			{
				case 556:
					if (Main.currentMap == Main.Sivania)
					{
						// On Sivania, the wall just above the tile must be 183 or 35.
						if (Main.tile[x, y - 1].wall != 183 && Main.tile[x, y - 1].wall != 35)
						{
							canSpawn = false;
						}
						break;
					}
					else if (Main.currentMap == Main.Ferrousanguis)
					{
						// On Ferrousanguis, all three must hold: wall 147 above, tile 273 at the
						// spot, and tile 152 below.
						if (Main.tile[x, y - 1].wall != 147 || Main.tile[x, y].type != 273 || Main.tile[x, y + 1].type != 152)
						{
							canSpawn = false;
						}
						break;
					}
					break;
				case 583:
					if (Main.currentMap == Main.OdinsFjord)
					{
						// The tile and its four orthogonal neighbours must all have wall 185 with
						// wall colour 29.
						if (!(Main.tile[x, y].wall == 185 && (Main.tile[x, y].wall != 185 || Main.tile[x, y].wallColor() == 29) && Main.tile[x - 1, y].wall == 185
							&& (Main.tile[x - 1, y].wall != 185 || Main.tile[x - 1, y].wallColor() == 29)
							&& Main.tile[x + 1, y].wall == 185 && (Main.tile[x + 1, y].wall != 185 || Main.tile[x + 1, y].wallColor() == 29)
							&& Main.tile[x, y - 1].wall == 185 && (Main.tile[x, y - 1].wall != 185 || Main.tile[x, y - 1].wallColor() == 29)
							&& Main.tile[x, y + 1].wall == 185 && (Main.tile[x, y + 1].wall != 185 || Main.tile[x, y + 1].wallColor() == 29)))
							canSpawn = false;
						else
							canSpawn = true;
						break;
					}
					break;
			}
			return canSpawn;
		}

		/// <summary>
		/// Returns the list stored in npcQuestsMap itself, so changing it changes the mapping.
		/// Unknown types get a fresh empty list.
		/// </summary>
		public List<STWQuestID> GetQuests()
		{
			List<STWQuestID> list = new List<STWQuestID>();
			if (npcQuestsMap.TryGetValue(type, out list))
			{
				return list;
			}
			else
			{
				return new List<STWQuestID>();
			}
		}
		/// <summary>
		/// Scans five buff slots for buff 196. While it is active and the NPC can take damage,
		/// positive regen is zeroed and then 4 is subtracted, so regen 3 becomes -4.
		/// </summary>
		public override void UpdateNPCSTW()
		{
			shadowDamage = false;
			for (int k = 0; k < 5; k++)
			{
				if (buffType[k] > 0 && buffTime[k] > 0 && buffType[k] == 196)
				{
					shadowDamage = true;
				}
			}
			if (!dontTakeDamage)
			{
				if (shadowDamage)
				{
					if (lifeRegen > 0)
					{
						lifeRegen = 0;
					}
					lifeRegen -= 4;
				}
			}
			if (type == 583)
			{
				// Adds light only while the first animation frame is shown.
				if (frame.Y == 0)
				{
					Lighting.AddLight((int)(position.X + width / 2) / 16, (int)(position.Y + 4f) / 16, 0f, 0.12f, 0.15f);
				}
			}
			else if (type == 150)
			{
				// Resets knockBackResist to 1 on every update, overriding any other value.
				knockBackResist = 1f;
			}
		}

		public override void PostUpdateNPC()
		{
		}

		public void StrikeNPCForExpMP(STWPlayer player, Skill skill, int damage)
		{
			if (lifeMax <= 5)
			{
				return;
			}
			var tuple = Tuple.Create(player, skill, damage);
		}

		/// <summary>
		/// Does nothing for NPCs with lifeMax 5 or less. Types 11 and 12 credit the NPC at index
		/// ai[3], which must be type 10, so every hit counts toward that one NPC's struckBy.
		/// </summary>
		public void StrikeNPCForExp(STWPlayer player, Skill skill)
		{
			if (lifeMax <= 5)
			{
				return;
			}
			if (type == 11 || type == 12)
			{
				STWNPC npc;
				for (npc = this; npc.type != 10; npc = Main.npc[(int)ai[3]]) { }
				npc.StrikeNPCForExp(player, skill);
				return;
			}
			var tuple = Tuple.Create(player, skill);
			// Tuple equality compares values, so repeat hits with the same skill add nothing.
			// Another skill from the same player adds a second entry, which also gets its own
			// share.
			if (!struckBy.Contains(tuple))
			{
				struckBy.Add(tuple);
			}

		}

		public static void giveExpMP(NPC npc)
		{
			int exp = (npc.damage + npc.defense + npc.lifeMax);
			int divident = 0;
			int char_exp = npc.struckBy.Count;
			int skill_exp = 0;
		}

		/// <summary>
		/// The reward is damage + defense + lifeMax, integer-divided by the entry count. For
		/// example, 20 + 10 + 100 = 130 over 3 entries gives 43 each. No entries means no
		/// experience.
		/// </summary>
		public static void giveExp(NPC npc)
		{
			int exp = (npc.damage + npc.defense + npc.lifeMax);
			if (npc.struckBy.Count < 1)
			{
				return;
			}

			exp /= npc.struckBy.Count;
			foreach (var tuple in npc.struckBy)
			{
				tuple.Item1.UpdateExperience(tuple.Item2, exp);
			}

		}
	}
}
