/*
 * Decorates an already-built dungeon in one pass, using placement counts picked by world size. It
 * places demon altars in corrupt and crimson areas, orbs or hearts and bee larvae in rooms, pit
 * traps in dual dungeons, and desert, snow and cavern drop traps. It then adds sand, fossil, snow
 * and slush clumps and runs each room's own early features. After that it sets up the jungle
 * room's lihzahrd altar and, for default dungeons only, scatters random pit traps. Rooms are
 * grouped by style in a local dictionary that the later steps share, and every random choice comes
 * from WorldGen.genRand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Terraria.GameContent.Generation.Dungeon.Rooms;
using Terraria.ID;
using Terraria.Utilities;
using Terraria.WorldBuilding;

namespace Terraria.GameContent.Generation.Dungeon.Features
{
	//! @note This class is used to define dungeon features that are global to early dual dungeon creation
	public class DungeonGlobalEarlyDualDungeonFeatures : GlobalDungeonFeature
	{
		/// <summary>
		/// Creating an instance adds it to the current dungeon's feature list straight away, so
		/// building one is enough to register it.
		/// </summary>
		public DungeonGlobalEarlyDualDungeonFeatures(DungeonFeatureSettings settings) : base(settings)
		{
			DungeonCrawler.CurrentDungeonData.dungeonFeatures.Add(this);
		}

		/// <summary>
		/// The flag is cleared for the duration of the work and set once it finishes; the method
		/// reports success unconditionally, whatever the individual placements managed.
		/// </summary>
		public override bool GenerateFeature(DungeonData data)
		{
			generated = false;
			EarlyDungeonFeatures(data);
			generated = true;
			return true;
		}

		public void EarlyDungeonFeatures(DungeonData data)
		{
			// Every draw uses the world generator's shared random source, so adding, removing or
			// reordering any rand call here changes all later placements for the same seed.
			UnifiedRandom rand = WorldGen.genRand;
			// These starting values equal the small-world case, so a world size outside 0 to 2
			// behaves like a small world.
			int numAltars = 20;
			int numPerforatorLargeUnit = 8;
			int numPerforatorSmallUnit = 8;
			int numBigMimicTraps = 6;
			int numStatues = 4;
			int numPaintings = 4;
			int globalSpikeAttempts = 40;
			int globalThinIceBlockAttempts = 40;

			int worldSize = WorldGen.GetWorldSize();

			switch (worldSize)
			{
				case 0: //small
					numAltars = 20;

					numPerforatorLargeUnit = 8;
					numPerforatorSmallUnit = 8;
					numBigMimicTraps = 6;

					numStatues = 4;
					numPaintings = 4;

					globalSpikeAttempts = 40;
					globalThinIceBlockAttempts = 40;
					break;
				case 1: //medium
					numAltars = 30;

					numPerforatorLargeUnit = 14;
					numPerforatorSmallUnit = 12;
					numBigMimicTraps = 10;

					numStatues = 6;
					numPaintings = 8;

					globalSpikeAttempts = 60;
					globalThinIceBlockAttempts = 60;
					break;
				case 2: //largest
					numAltars = 40;

					numPerforatorLargeUnit = 18;
					numPerforatorSmallUnit = 16;
					numBigMimicTraps = 14;

					numStatues = 8;
					numPaintings = 12;

					globalSpikeAttempts = 80;
					globalThinIceBlockAttempts = 80;
					break;
			}

			// This seed variation zeroes only the desert, snow and cavern drop-trap budgets;
			// altars, orbs, hearts, larvae, pit traps and clumps are unaffected.
			if (WorldGen.SecretSeed.Variations.actuallyNoTrapsForRealIMeanIt)
			{
				numPerforatorSmallUnit = 0;
				numBigMimicTraps = 0;
				numStatues = 0;
			}

			// generate altars in corrupt and crimson styles
			for (int j = 0; j < data.genVars.dungeonGenerationStyles.Count; ++j)
			{
				DungeonGenerationStyleData styleData = data.genVars.dungeonGenerationStyles[j];
				byte dungeonStyle = styleData.Style;

				// outerProgressionBounds is indexed in parallel with the style list and is read
				// before the style filter, so it needs at least as many entries as there are
				// styles.
				DungeonBounds path = data.outerProgressionBounds[j];
				if (dungeonStyle != DungeonGenerationStyles.DungeonStyle.Corrupt && dungeonStyle != DungeonGenerationStyles.DungeonStyle.Crimson)
					continue;

				bool crimson = dungeonStyle == DungeonGenerationStyles.DungeonStyle.Crimson;

				int altarsLeft = numAltars;

				// Each style gets at most 999 random tries, so a region with few valid floor spots
				// ends with fewer altars than numAltars instead of looping forever.
				int attemptsLeft = 1000;
				while (altarsLeft > 0) // corruption
				{
					attemptsLeft -= 1;
					if (attemptsLeft <= 0)
						break;

					int i2 = path.Left + rand.Next(path.Width);
					int j2 = path.Top + rand.Next(path.Height);
					Tile tile = Main.tile[i2, j2];
					Tile tileBelow = Main.tile[i2, j2 + 1];
					// Drop straight down from a random point until hitting a solid tile or
					// reaching 10 rows above the bottom of the world.
					while (!tile.active() && j2 < Main.maxTilesY - 10)
					{
						j2++;
						tile = Main.tile[i2, j2];
					}
					// Step back up one row so j2 is the empty cell resting on the floor, which is
					// where the altar's bottom row goes.
					j2--;
					tile = Main.tile[i2, j2];
					tileBelow = Main.tile[i2, j2 + 1];
					// A spot qualifies only if it is empty with this style's brick wall and the
					// floor below belongs to the matching corrupt or crimson style. The floor must
					// also not be that style's cracked brick or pit-trap tile.
					if (!tile.active() && tile.wall == styleData.BrickWallType)
					{
						DungeonGenerationStyleData tileStyleData = DungeonGenerationStyles.GetStyleForTile(data.genVars.dungeonGenerationStyles, tileBelow.type);
						if (tileStyleData != null && tileStyleData.Style == (crimson ? DungeonGenerationStyles.DungeonStyle.Crimson : DungeonGenerationStyles.DungeonStyle.Corrupt))
						{
							if (tileBelow.type != tileStyleData.BrickCrackedTileType && tileBelow.type != tileStyleData.PitTrapTileType)
							{
								WorldGen.Place3x2(i2, j2, TileID.DemonAltar, crimson ? 1 : 0);
								tile = Main.tile[i2, j2];
								// Place3x2 can refuse a spot, so the budget only goes down when an
								// altar tile is actually found at the anchor afterwards.
								if (tile.active() && tile.type == TileID.DemonAltar)
									altarsLeft -= 1;
							}
						}
					}
				}
			}

			// prepare rooms
			Dictionary<int, List<DungeonRoom>> rooms = new Dictionary<int, List<DungeonRoom>>();
			// If several jungle biome rooms exist, the last one in dungeonRooms is kept.
			BiomeDungeonRoom jungleRoom = null;

			// order rooms by style
			for (int i = 0; i < data.dungeonRooms.Count; ++i)
			{
				DungeonRoom currentRoom = data.dungeonRooms[i];
				byte currentStyle = currentRoom.settings.StyleData.Style;

				// add to rooms
				if (!rooms.ContainsKey(currentStyle))
					rooms.Add(currentStyle, new List<DungeonRoom>());
				// Rooms are keyed by their style byte, so each list keeps the order of
				// dungeonRooms.
				rooms[currentStyle].Add(currentRoom);

				// try get the jungle room, where the lihzahrd altar generates
				if (currentRoom is BiomeDungeonRoom && currentRoom.settings.StyleData.Style == DungeonGenerationStyles.DungeonStyle.Jungle)
					jungleRoom = (BiomeDungeonRoom)currentRoom;
			}

			if (rooms.ContainsKey(DungeonGenerationStyles.DungeonStyle.Corrupt)) // place shadow orbs in corrupt rooms
			{
				int numRoomsOrbsPlaced = numPerforatorLargeUnit;
				// A copy is taken so removing tried rooms does not shrink the dictionary's list.
				// Each room is tried once, at its inner center, until numPerforatorLargeUnit
				// succeed or rooms run out.
				List<DungeonRoom> corruptRooms = rooms[DungeonGenerationStyles.DungeonStyle.Corrupt].ToList();
				while (corruptRooms.Count > 0 && numRoomsOrbsPlaced > 0)
				{
					DungeonRoom currentRoom = corruptRooms[rand.Next(corruptRooms.Count)];
					Point currentRoomCenter = currentRoom.InnerBounds.Center;

					Tile centerTile = Main.tile[currentRoomCenter.X, currentRoomCenter.Y];
					WorldGen.AddShadowOrb(currentRoomCenter.X, currentRoomCenter.Y, false);

					// Success is judged by the tile type left at the room center, not by a return
					// value.
					if (Main.tile[currentRoomCenter.X, currentRoomCenter.Y].type == TileID.ShadowOrbs)
						numRoomsOrbsPlaced -= 1;

					corruptRooms.Remove(currentRoom);
				}
			}

			if (rooms.ContainsKey(DungeonGenerationStyles.DungeonStyle.Crimson)) // place crimson hearts in crimson rooms
			{
				// Crimson rooms get their own budget of the same size; AddShadowOrb is called with
				// true, and success uses the same tile check as the corrupt branch.
				int numRoomsOrbsPlaced = numPerforatorLargeUnit;
				List<DungeonRoom> corruptRooms = rooms[DungeonGenerationStyles.DungeonStyle.Crimson].ToList();
				while (corruptRooms.Count > 0 && numRoomsOrbsPlaced > 0)
				{
					DungeonRoom currentRoom = corruptRooms[rand.Next(corruptRooms.Count)];
					Point currentRoomCenter = currentRoom.InnerBounds.Center;

					Tile centerTile = Main.tile[currentRoomCenter.X, currentRoomCenter.Y];
					WorldGen.AddShadowOrb(currentRoomCenter.X, currentRoomCenter.Y, true);

					if (Main.tile[currentRoomCenter.X, currentRoomCenter.Y].type == TileID.ShadowOrbs)
						numRoomsOrbsPlaced -= 1;

					corruptRooms.Remove(currentRoom);
				}
			}

			if (rooms.ContainsKey(DungeonGenerationStyles.DungeonStyle.Hive)) // larva
			{
				List<DungeonRoom> hiveRooms = rooms[DungeonGenerationStyles.DungeonStyle.Hive].ToList();
				while (hiveRooms.Count > 0)
				{
					// Every hive room gets one larva, placed 1 left of and 3 above its inner
					// center, with no budget and no success check.
					DungeonRoom currentRoom = hiveRooms[0];
					Point currentRoomCenter = currentRoom.InnerBounds.Center;
					WorldGen.AddBeeLarva(currentRoomCenter.X - 1, currentRoomCenter.Y - 3);
					hiveRooms.Remove(currentRoom);
				}
			}

			if (data.Type == DungeonType.DualDungeon) // generate pit traps in dual dungeons
			{
				for (int i = 0; i < data.genVars.dungeonGenerationStyles.Count; ++i)
				{
					DungeonGenerationStyleData styleData = data.genVars.dungeonGenerationStyles[i];
					List<DungeonRoom> rs;
					// rs is the dictionary's own list, not a copy, so rooms removed below also
					// disappear from the lists the desert, snow and cavern passes read later.
					rooms.TryGetValue(styleData.Style, out rs);
					if (rs == null)
						continue;

					// Each style gets numPaintings successful pit traps at most. The first
					// numFloodedPit successes are flooded, and any later one has a 1 in 8 chance.
					int numTraps = numPaintings;
					int numFloodedPit = 2;
					switch (WorldGen.GetWorldSize())
					{
						case 0: numFloodedPit = 2; break;
						case 1: numFloodedPit = 4; break;
						case 2: numFloodedPit = 6; break;
					}
					while (rs.Count > 0 && numTraps > 0)
					{
						DungeonRoom r = rs[rand.Next(rs.Count)];
						if (r is BiomeDungeonRoom) { rs.Remove(r); continue; }

						// Example: inner bounds 41 wide and 30 high give width 20 and height 22,
						// anchored 5 rows above the inner bottom at the center column.
						int x = r.InnerBounds.Center.X;
						int y = r.InnerBounds.Bottom - 5;
						int width = r.InnerBounds.Width / 2;
						int height = (int)((float)r.InnerBounds.Height * 0.75f);

						bool flooded = numFloodedPit > 0 || rand.Next(8) == 0;

						DungeonGenerationStyleData fs = r.settings.StyleData;
						DungeonPitTrap pitTrap = new DungeonPitTrap(new DungeonPitTrapSettings() { Style = fs, Width = width, Height = height, EdgeWidth = 2, EdgeHeight = 2, TopDensity = 8, ConnectedRoom = r, Flooded = flooded }, false);

						// Every size attempt is first checked by the room's style; a refusal drops
						// the room without trying smaller sizes.
						if (!r.settings.StyleData.CanGenerateFeatureAt(data, r, pitTrap, x, y))
						{
							rs.Remove(r);
							continue;
						}

						if (!pitTrap.GenerateFeature(data, x, y))
						{
							// Second try: half the inner height, but never below 10; for the
							// example room this is 15.
							height = Math.Max(10, (int)((float)r.InnerBounds.Height * 0.5f));
							pitTrap = new DungeonPitTrap(new DungeonPitTrapSettings() { Style = fs, Width = width, Height = height, EdgeWidth = 2, EdgeHeight = 2, TopDensity = 8, ConnectedRoom = r, Flooded = flooded }, false);

							if (!r.settings.StyleData.CanGenerateFeatureAt(data, r, pitTrap, x, y))
							{
								rs.Remove(r);
								continue;
							}

							if (!pitTrap.GenerateFeature(data, x, y))
							{
								// Third try keeps the reduced height and uses three quarters of
								// the half width; for the example room, 20 becomes 15.
								width = (int)((float)(r.InnerBounds.Width / 2) * 0.75f);
								pitTrap = new DungeonPitTrap(new DungeonPitTrapSettings() { Style = fs, Width = width, Height = height, EdgeWidth = 2, EdgeHeight = 2, TopDensity = 8, ConnectedRoom = r, Flooded = flooded }, false);

								if (!r.settings.StyleData.CanGenerateFeatureAt(data, r, pitTrap, x, y)) { rs.Remove(r); continue; }

								if (pitTrap.GenerateFeature(data, x, y))
								{
									DungeonCrawler.CurrentDungeonData.dungeonFeatures.Add(pitTrap);

									// The flooded budget only counts down for traps that were
									// actually flooded, so random flooded pits after the quota do
									// not push it below zero.
									if (flooded && numFloodedPit > 0)
										numFloodedPit--;
									numTraps--;
								}
							}
							else
							{
								DungeonCrawler.CurrentDungeonData.dungeonFeatures.Add(pitTrap);

								if (flooded && numFloodedPit > 0)
									numFloodedPit -= 1;
								numTraps -= 1;
							}
						}
						else
						{
							DungeonCrawler.CurrentDungeonData.dungeonFeatures.Add(pitTrap);

							if (flooded && numFloodedPit > 0)
								numFloodedPit -= 1;
							numTraps -= 1;
						}

						// Each room gets one pit-trap attempt, up to three sizes, whether it
						// succeeded or not.
						rs.Remove(r);
					}
				}
			}

			if (rooms.ContainsKey(DungeonGenerationStyles.DungeonStyle.Desert))
			{
				List<DungeonRoom> desertRooms = rooms[DungeonGenerationStyles.DungeonStyle.Desert].ToList();
				// numPerforatorSmallUnit is a budget shared by all desert rooms. Each chosen room
				// gets up to 20 random probes before it is dropped, so one room can take several
				// traps.
				while (desertRooms.Count > 0 && numPerforatorSmallUnit > 0)
				{
					DungeonRoom currentRoom = desertRooms[rand.Next(desertRooms.Count)];

					int numTries2 = 20;
					while (numTries2 > 0 && numPerforatorSmallUnit > 0)
					{
						numTries2 -= 1;

						int bottomX = currentRoom.InnerBounds.Left + rand.Next(currentRoom.InnerBounds.Width);
						int bottomY = currentRoom.InnerBounds.Top + rand.Next(currentRoom.InnerBounds.Height);
						// Probes within 25 tiles of the world edge are skipped before any tile is
						// read.
						if (!WorldGen.InWorld(bottomX, bottomY, 25))
							continue;
						Tile bottomTile = Main.tile[bottomX, bottomY];
						// Fall from the probe point to the first solid tile, stopping 10 rows
						// above the underworld layer.
						while (bottomY < Main.UnderworldLayer - 10 && !bottomTile.active())
						{
							bottomY++;
							bottomTile = Main.tile[bottomX, bottomY];
						}

						// A drop trap is only attempted when the landing tile is desert brick; a
						// probe that stops in open space is wasted.
						if (!bottomTile.active() || bottomTile.type != DungeonGenerationStyles.Desert.BrickTileType)
							continue;

						// Quicksand and desert fossil traps are chosen with equal odds.
						DungeonDropTrap dropTrap = new DungeonDropTrap(new DungeonDropTrapSettings() { StyleData = DungeonGenerationStyles.Desert, DropTrapType = rand.Next(2) != 0 ? DungeonDropTrapType.QuickSand : DungeonDropTrapType.DesertFossil }, false);
						if (dropTrap.GenerateFeature(data, bottomX, bottomY))
						{
							DungeonCrawler.CurrentDungeonData.dungeonFeatures.Add(dropTrap);
							numPerforatorSmallUnit -= 1;
						}
					}

					desertRooms.Remove(currentRoom);
				}
			}

			if (rooms.ContainsKey(DungeonGenerationStyles.DungeonStyle.Snow))
			{
				List<DungeonRoom> snowRooms = rooms[DungeonGenerationStyles.DungeonStyle.Snow].ToList();
				// Snow rooms follow the desert pattern, spending numBigMimicTraps on slush drop
				// traps that must sit on snow brick.
				while (snowRooms.Count > 0 && numBigMimicTraps > 0)
				{
					DungeonRoom currentRoom = snowRooms[rand.Next(snowRooms.Count)];

					int numTries2 = 20;
					while (numTries2 > 0 && numBigMimicTraps > 0)
					{
						numTries2 -= 1;

						int bottomX = currentRoom.InnerBounds.Left + rand.Next(currentRoom.InnerBounds.Width);
						int bottomY = currentRoom.InnerBounds.Top + rand.Next(currentRoom.InnerBounds.Height);
						if (!WorldGen.InWorld(bottomX, bottomY, 25))
							continue;
						Tile bottomTile = Main.tile[bottomX, bottomY];
						while (bottomY < Main.UnderworldLayer - 10 && !bottomTile.active())
						{
							bottomY++;
							bottomTile = Main.tile[bottomX, bottomY];
						}

						if (!bottomTile.active() || bottomTile.type != DungeonGenerationStyles.Snow.BrickTileType)
							continue;

						DungeonDropTrap dropTrap = new DungeonDropTrap(new DungeonDropTrapSettings() { StyleData = DungeonGenerationStyles.Snow, DropTrapType = DungeonDropTrapType.Slush }, false);
						if (dropTrap.GenerateFeature(data, bottomX, bottomY))
						{
							DungeonCrawler.CurrentDungeonData.dungeonFeatures.Add(dropTrap);
							numBigMimicTraps -= 1;
						}
					}

					snowRooms.Remove(currentRoom);
				}
			}

			if (rooms.ContainsKey(DungeonGenerationStyles.DungeonStyle.Cavern))
			{
				List<DungeonRoom> cavernRooms = rooms[DungeonGenerationStyles.DungeonStyle.Cavern].ToList();
				// Cavern rooms follow the same pattern, spending numStatues on silt drop traps
				// that must sit on cavern brick.
				while (cavernRooms.Count > 0 && numStatues > 0)
				{
					DungeonRoom currentRoom = cavernRooms[rand.Next(cavernRooms.Count)];

					int numTries2 = 20;
					while (numTries2 > 0 && numStatues > 0)
					{
						numTries2 -= 1;

						int bottomX = currentRoom.InnerBounds.Left + rand.Next(currentRoom.InnerBounds.Width);
						int bottomY = currentRoom.InnerBounds.Top + rand.Next(currentRoom.InnerBounds.Height);
						if (!WorldGen.InWorld(bottomX, bottomY, 25))
							continue;
						Tile bottomTile = Main.tile[bottomX, bottomY];
						while (bottomY < Main.UnderworldLayer - 10 && !bottomTile.active())
						{
							bottomY++;
							bottomTile = Main.tile[bottomX, bottomY];
						}

						if (!bottomTile.active() || bottomTile.type != DungeonGenerationStyles.Cavern.BrickTileType)
							continue;

						DungeonDropTrap dropTrap = new DungeonDropTrap(new DungeonDropTrapSettings() { StyleData = DungeonGenerationStyles.Cavern, DropTrapType = DungeonDropTrapType.Silt }, false);
						if (dropTrap.GenerateFeature(data, bottomX, bottomY))
						{
							DungeonCrawler.CurrentDungeonData.dungeonFeatures.Add(dropTrap);
							numStatues -= 1;
						}
					}

					cavernRooms.Remove(currentRoom);
				}
			}

			// generate blocks
			for (int j = 0; j < data.genVars.dungeonGenerationStyles.Count; ++j)
			{
				DungeonGenerationStyleData styleData = data.genVars.dungeonGenerationStyles[j];
				byte dungeonStyle = styleData.Style;

				// Clumps are seeded anywhere in this style's outer bounds, not only inside rooms.
				DungeonBounds path = data.outerProgressionBounds[j];
				if (dungeonStyle == DungeonGenerationStyles.DungeonStyle.Desert)
				{
					int desertAttempts = 1000;
					int desertRemovals = globalSpikeAttempts;
					while (desertRemovals > 0) // generate sand
					{
						desertAttempts -= 1;
						if (desertAttempts <= 0)
							break;

						int i2 = path.Left + rand.Next(path.Width);
						int j2 = path.Top + rand.Next(path.Height);
						Tile tile = Main.tile[i2, j2];
						// A seed point needs this style's brick wall and a tile that resolves to
						// the desert style; tiles of other styles sharing the area are skipped.
						if (tile.wall != styleData.BrickWallType)
							continue;

						DungeonGenerationStyleData tileData = DungeonGenerationStyles.GetStyleForTile(data.genVars.dungeonGenerationStyles, tile.type);
						if (tileData == null || tileData.Style != DungeonGenerationStyles.DungeonStyle.Desert)
							continue;

						(new DungeonTileClump(new DungeonTileClumpSettings() { RandomSeed = rand.Next(), Strength = 25 + rand.Next(10), Steps = 25 + rand.Next(10), TileType = TileID.Sand, WallType = WallID.HardenedSand, AreaToGenerateIn = null, OnlyReplaceThisTileType = tileData.BrickTileType, OnlyReplaceThisWallType = tileData.BrickWallType }, false)).GenerateFeature(data, i2, j2);

						// The budget drops once per clump call, whether or not the clump changed
						// any tiles. Each pass is also capped at 999 tries.
						desertRemovals -= 1;
					}

					desertAttempts = 1000;
					desertRemovals = globalSpikeAttempts;
					while (desertRemovals > 0) // generate hardened sand
					{
						desertAttempts -= 1;
						if (desertAttempts <= 0)
							break;

						int i2 = path.Left + rand.Next(path.Width);
						int j2 = path.Top + rand.Next(path.Height);
						Tile tile = Main.tile[i2, j2];
						if (tile.wall != styleData.BrickWallType)
							continue;

						DungeonGenerationStyleData tileData = DungeonGenerationStyles.GetStyleForTile(data.genVars.dungeonGenerationStyles, tile.type);
						if (tileData == null || tileData.Style != DungeonGenerationStyles.DungeonStyle.Desert)
							continue;

						(new DungeonTileClump(new DungeonTileClumpSettings() { RandomSeed = rand.Next(), Strength = 25 + rand.Next(10), Steps = 25 + rand.Next(10), TileType = TileID.HardenedSand, WallType = WallID.HardenedSand, AreaToGenerateIn = null, OnlyReplaceThisTileType = tileData.BrickTileType, OnlyReplaceThisWallType = tileData.BrickWallType }, false)).GenerateFeature(data, i2, j2);

						desertRemovals -= 1;
					}

					desertAttempts = 1000;
					// Fossil clumps get twice the budget but are smaller: strength and steps are
					// 15 to 19, against 25 to 34 for sand.
					desertRemovals = globalSpikeAttempts * 2;
					while (desertRemovals > 0) // generate desert fossil
					{
						desertAttempts -= 1;
						if (desertAttempts <= 0)
							break;

						int i2 = path.Left + rand.Next(path.Width);
						int j2 = path.Top + rand.Next(path.Height);
						Tile tile = Main.tile[i2, j2];
						if (tile.wall != styleData.BrickWallType)
							continue;

						DungeonGenerationStyleData tileData = DungeonGenerationStyles.GetStyleForTile(data.genVars.dungeonGenerationStyles, tile.type);
						// Because each clump only replaces the style's brick tile and wall, tiles
						// already turned to sand or hardened sand are not overwritten by fossil.
						if (tileData == null || tileData.Style != DungeonGenerationStyles.DungeonStyle.Desert)
							continue;

						(new DungeonTileClump(new DungeonTileClumpSettings() { RandomSeed = rand.Next(), Strength = 15 + rand.Next(5), Steps = 15 + rand.Next(5), TileType = TileID.DesertFossil, WallType = WallID.DesertFossil, AreaToGenerateIn = null, OnlyReplaceThisTileType = tileData.BrickTileType, OnlyReplaceThisWallType = tileData.BrickWallType }, false)).GenerateFeature(data, i2, j2);

						desertRemovals -= 1;
					}
				}

				if (dungeonStyle == DungeonGenerationStyles.DungeonStyle.Snow)
				{
					int snowAttempts = 1000;
					// Snow gets two passes of globalThinIceBlockAttempts clumps each, snow blocks
					// then slush, both with the same strength range and attempt cap as desert
					// sand.
					int snowRemovals = globalThinIceBlockAttempts;
					while (snowRemovals > 0) // generate snow
					{
						snowAttempts -= 1;
						if (snowAttempts <= 0)
							break;

						int i2 = path.Left + rand.Next(path.Width);
						int j2 = path.Top + rand.Next(path.Height);
						Tile tile = Main.tile[i2, j2];
						if (tile.wall != styleData.BrickWallType)
							continue;

						DungeonGenerationStyleData tileData = DungeonGenerationStyles.GetStyleForTile(data.genVars.dungeonGenerationStyles, tile.type);
						if (tileData == null || tileData.Style != DungeonGenerationStyles.DungeonStyle.Snow)
							continue;

						(new DungeonTileClump(new DungeonTileClumpSettings() { RandomSeed = rand.Next(), Strength = 25 + rand.Next(10), Steps = 25 + rand.Next(10), TileType = TileID.SnowBlock, WallType = WallID.SnowWallUnsafe, AreaToGenerateIn = null, OnlyReplaceThisTileType = tileData.BrickTileType, OnlyReplaceThisWallType = tileData.BrickWallType }, false)).GenerateFeature(data, i2, j2);

						snowRemovals -= 1;
					}

					snowAttempts = 1000;
					snowRemovals = globalThinIceBlockAttempts;
					while (snowRemovals > 0) // generate slush
					{
						snowAttempts -= 1;
						if (snowAttempts <= 0)
							break;

						int i2 = path.Left + rand.Next(path.Width);
						int j2 = path.Top + rand.Next(path.Height);
						Tile tile = Main.tile[i2, j2];
						if (tile.wall != styleData.BrickWallType)
							continue;

						DungeonGenerationStyleData tileData = DungeonGenerationStyles.GetStyleForTile(data.genVars.dungeonGenerationStyles, tile.type);
						if (tileData == null || tileData.Style != DungeonGenerationStyles.DungeonStyle.Snow)
							continue;

						(new DungeonTileClump(new DungeonTileClumpSettings() { RandomSeed = rand.Next(), Strength = 25 + rand.Next(10), Steps = 25 + rand.Next(10), TileType = TileID.Slush, WallType = WallID.SnowWallUnsafe, AreaToGenerateIn = null, OnlyReplaceThisTileType = tileData.BrickTileType, OnlyReplaceThisWallType = tileData.BrickWallType }, false)).GenerateFeature(data, i2, j2);

						snowRemovals -= 1;
					}
				}
			}

			// generate room features
			for (int i = 0; i < data.dungeonRooms.Count; ++i)
				data.dungeonRooms[i].GenerateEarlyDungeonFeaturesInRoom(data);

			// lihzahrd altar
			if (jungleRoom != null)
			{
				// Search starts halfway between the room's top and center; for example, top 100
				// and center 120 give row 110.
				int x = jungleRoom.InnerBounds.Center.X;
				int y = (jungleRoom.InnerBounds.Top + jungleRoom.InnerBounds.Center.Y) / 2;
				Tile tile = Main.tile[x, y];
				// This downward scan has no lower limit, so it relies on the room having a floor
				// below that row.
				while (!tile.active())
				{
					y++;
					tile = Main.tile[x, y];
				}

				// Each of the three columns around x is filled with lihzahrd brick down to the
				// ground, so the altar sits on a solid row three tiles wide. The center column's
				// tile at y is already solid and is left as it is.
				for (int xOffset = -1; xOffset <= 1; ++xOffset)
				{
					int x2 = x + xOffset;
					int y2 = y;

					Tile tile2 = Main.tile[x2, y2];
					while (!tile2.active())
					{
						tile2.ClearTile();
						tile2.active(true);
						tile2.type = TileID.LihzahrdBrick;
						y2++;
						tile2 = Main.tile[x2, y2];
					}
				}

				// The altar is anchored one column left of center and two rows above the floor
				// row.
				WorldGen.AddLihzahrdAltar(x - 1, y - 2);
			}

			// traps within everything
			if (data.Type != DungeonType.Default)
				return;

			// Only default dungeons reach this point. The loop bound scales with world width: 4200
			// tiles and a step scalar of 1 give 8400.
			numPaintings = (int)((double)Main.maxTilesX * 2 * (double)data.dungeonStepScalar);

			for (int i = 0; i < numPaintings; ++i)
			{
				int centerX = rand.Next(data.dungeonBounds.Left, data.dungeonBounds.Right);
				int progressionStart = data.dungeonBounds.Top;
				// The vertical range starts at whichever is lowest of the dungeon top, 25 rows
				// under dungeonY and the world surface.
				if (progressionStart < Main.dungeonY + 25)
					progressionStart = Main.dungeonY + 25;
				if (progressionStart < Main.worldSurface)
					progressionStart = (int)Main.worldSurface;
				int centerY = rand.Next(progressionStart, data.dungeonBounds.Bottom);

				// A pending flooded request forces flooding and is cleared by the first flooded
				// trap that succeeds; otherwise there is a 1 in 8 chance.
				bool flooded = data.makeNextPitTrapFlooded || rand.Next(8) == 0;

				// The same 6 to 9 value sets both EdgeHeight and TopDensity. Unlike the
				// dual-dungeon traps, these are not added to dungeonFeatures here.
				int density = rand.Next(6, 10);
				if (new DungeonPitTrap(new DungeonPitTrapSettings() { Style = data.genVars.dungeonStyle, Width = rand.Next(8, 19), Height = rand.Next(19, 46), EdgeWidth = rand.Next(6, 10), EdgeHeight = density, TopDensity = density, Flooded = flooded }, true).GenerateFeature(data, centerX, centerY))
				{
					if (flooded)
						data.makeNextPitTrapFlooded = false;

					// A success advances i by 1501 in total and a failure by 2, so the loop bound
					// limits successes; with a bound of 8400 at most six traps can be placed.
					i += 1500;
				}
				else
					i += 1;
			}
		}
	}
}
