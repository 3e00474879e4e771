/*
 * Builds small themed instance worlds (Forest, Desert, Crimson, Tundra) by queueing a chosen
 * sequence of generation passes on the shared WorldGen generator and then running them all at
 * once; the Default type is handed to the stock WorldGen.generateWorld instead. Each private
 * helper either changes global size and level settings at once or registers one or more pass
 * lambdas that only run when FinalCleanUp calls GenerateWorld, in the order they were added. The
 * passes share state through instance fields (surface and cavern rows, ore tiers, dungeonSide,
 * snow bounds) and through Main and WorldGen statics. Reset and Terrain have to be queued first,
 * because most later passes read the tiers and rows they set. Counts and ranges are scaled from
 * Main.maxTilesX and Main.maxTilesY, so several features round down to zero on the 1000 by 600
 * instance maps.
 */
using System;
using Microsoft.Xna.Framework;
using Terraria.GameContent.Generation;
using Terraria.IO;
using Terraria.ALREDOR.UI;
using Terraria.World.Generation;
using Terraria.ID;

namespace Terraria.ALREDOR.Map {
	/// <summary>
	/// Derives from Terraria.WorldGen so inherited members such as AddGenerationPass, genRand and
	/// _generator can be used unqualified. One instance holds the per-world state that the queued
	/// lambdas reach through this, so the fields are read when each pass runs, not when it is
	/// registered.
	/// </summary>
	class InstanceWorldGen : Terraria.WorldGen {
		/// <summary>
		/// Running surface row while Terrain walks the columns; once that pass ends it holds the
		/// row of the last column, which FullDesert uses as the desert's Y. Rows grow downward:
		/// Terrain fills from this row to the bottom, so a smaller value means higher ground.
		/// </summary>
		private double worldSurface = 0.0;

		/// <summary>
		/// Largest, that is deepest, surface row seen over all columns in Terrain, while
		/// WorldGen.worldSurfaceLow keeps the smallest. Many passes draw their depths from the band
		/// between the two.
		/// </summary>
		private double worldSurfaceHigh = 0.0;

		//
		// Summary:
		//     The Y coordinate of the cavern layer.
		private double rockLayer = 0.0;

		//
		// Summary:
		//     The lowest Y coordinate of the cavern layer's surface.
		private double rockLayerLow = 0.0;

		//
		// Summary:
		//     The highest Y coordinate of the cavern layer's surface.
		private double rockLayerHigh = 0.0;
		//
		// Summary:
		//     The tile type used for copper-tier ore.
		private int copper = 7;

		//
		// Summary:
		//     The tile type used for iron-tier ore.
		private int iron = 6;

		//
		// Summary:
		//     The tile type used for silver-tier ore.
		private int silver = 9;

		//
		// Summary:
		//     The tile type used for gold-tier ore.
		private int gold = 8;

		/// <summary>
		/// Left at 0 until the Reset pass sets it to 1 or -1 at random. The Sand edge regions, the
		/// slush centre and FullDesert all choose a side from its sign.
		/// </summary>
		private int dungeonSide = 0;

		/// <summary>
		/// Starts at 1, so the Reset pass maps it through its 0..4 table and stores 120. A value
		/// outside 0..4 is left as it is.
		/// </summary>
		private ushort jungleHut = 1;

		/// <summary>
		/// Extra depth, kept between 0 and 10, that DirtWallBackgrounds carries from column to
		/// column as a random walk, so the wall fringe below the surface changes gradually across
		/// the map.
		/// </summary>
		private int howFar = 0;

		/// <summary>
		/// Pyramid candidate spots filled by the Sand pass. It sizes both arrays to its region
		/// count and records at most one spot per region, so numPyr stays within their length.
		/// </summary>
		private int[] PyrX = null;

		private int[] PyrY = null;

		private int numPyr = 0;

		/// <summary>
		/// Per-row snow span, from snowMinX inclusive to snowMaxX exclusive, written by a slush
		/// check pass and read by Slush. Both arrays are sized from Main.maxTilesY when the
		/// instance is constructed.
		/// </summary>
		private int[] snowMinX = new int[Main.maxTilesY];

		private int[] snowMaxX = new int[Main.maxTilesY];

		/// <summary>
		/// Row range that Slush walks: snowTop is Main.worldSurface at check time, and snowBottom
		/// is the deepest row the check reached.
		/// </summary>
		private int snowTop = 0;

		private int snowBottom = 0;

		/// <summary>
		/// World width divided by 4200, set when DefaultInitSetup registers its passes;
		/// NormalChests uses it to decide how many early chests go deep. For width 1000 it is about
		/// 0.238.
		/// </summary>
		private float dub2 = 0f;

		private int skyLakes = 0;

		//
		// Summary:
		//     Procures the generation of a world instance under the specified world type.
		//
		// Parameters:
		//   type:
		//     The world type.
		//
		//   customProgressObject:
		//     Allows for a custom progress object to be passed in, otherwise the game will
		//     generate one
		//
		public static void generateInstanceWorld(WorldType type, Terraria.World.Generation.GenerationProgress customProgressObject = null) {
			// The instance only carries state for the queued lambdas. The generator, the random
			// source and the structure map are all created fresh on every call.
			InstanceWorldGen w = new InstanceWorldGen();
			// A new WorldGenerator drops any passes queued by an earlier call, and every
			// AddGenerationPass below adds to this one.
			Terraria.WorldGen._generator = new Terraria.World.Generation.WorldGenerator();
			// Seeded from the clock ticks, so each call gives a different world. The long is cast
			// to int because System.Random takes an int seed.
			Terraria.WorldGen.genRand = new System.Random((int)System.DateTime.Now.Ticks);
			Terraria.World.Generation.MicroBiome.ResetAll();
			// One structure map is shared by NormalChests and FullDesert, so cave houses and the
			// desert biome are checked against each other's placements.
			Terraria.World.Generation.StructureMap _structures = new Terraria.World.Generation.StructureMap();
			Terraria.WorldGen.worldSurfaceLow = 0.0;
			// The defaults set both ocean widths to 0 on these small maps.
			w.SetOceanSize();
			// Set before the type branch, so Default worlds get expert mode as well.
			Main.expertMode = true;

			// Chest tables are built on the first call and reused on later ones.
			if (!ChestTables.isInitialized()) {
				ChestTables.InitTables();
			}
			// Default runs the stock generator with its own passes, and the
			// SpawnPoint/FinalCleanUp block at the end is skipped for it.
			if (type == WorldType.Default) { Terraria.WorldGen.generateWorld(-1, customProgressObject); }
			else if (type == WorldType.Forest) {

				// SetSize runs now, not as a pass, so every pass registered below sees 1000 by
				// 600. SetHellLevel(0) then puts hellLevel on row 600, the bottom of the map.
				w.SetSize(1000, 600);
				w.SetHellLevel(0);

				// Queues Reset and Terrain first. Grass and every later pass read the surface and
				// cavern rows these set, so this must be the first call that adds passes.
				w.DefaultInitSetup(0);
				w.Grass();

				// Spreads type 60 over type 59 and then culls small tile clusters, after the caves
				// and lakes have been cut.
				w.MudCavesToGrass();

				// Smoothing, liquid settling and waterfall shaping run before ores, traps and
				// chests are placed.
				w.SmoothAndSettle();

				w.PreHardmodeOres();
				w.Traps();
				// Triples the base density: 600000 × 1.6e-5 × 3 gives 28.8 buried chest attempts
				// on a 1000 by 600 map.
				w.NormalChests(type, _structures, 3d);
				w.CleanUpDirt();
				w.SpreadGrass();
				w.LivingTrees();
				w.PlantDefaultPlants();
				// Tile cleanup is queued after every pass that places tiles in this branch, so the
				// multi-tile objects it rebuilds are already in place.
				w.TileCleanUp(0);
			}
			else if (type == WorldType.Desert) {
				// There is no SetHellLevel call here, so Main.hellLevel keeps its previous value,
				// and NormalChests caps maxDepth from that value.
				w.SetSize(1000, 600);

				w.DefaultInitSetup(0);
				// Sand records the desert strips and pyramid spots before FullDesert places the
				// desert biome structure.
				w.Sand();
				w.FullDesert(_structures);
				w.SmoothAndSettle();

				w.PreHardmodeOres();
				w.Traps();
				w.NormalChests(type, _structures, 3d);
				w.CleanUpDirt();
				w.PlantDefaultPlants();
				w.TileCleanUp(0);
			}
			else if (type == WorldType.Crimson) {
				// Set at once, but the Reset pass rolls WorldGen.crimson again later. FullCrimson
				// sets it back to true as a pass before DemonOres runs, so the ore pass places
				// Crimtane.
				Terraria.WorldGen.crimson = true;

				w.SetSize(1000, 600);
				w.SetHellLevel(0);
				// Not a pass: it writes the spawn rate on Main.currentMap right away.
				w.SetSpawnRate(3);

				// The stone argument 203 reaches only RocksInDirt, because DefaultInitSetup always
				// calls Terrain with 1. ReStonifyWorld(203) at the end converts the remaining type
				// 1 tiles.
				w.DefaultInitSetup(0, 203);
				w.FullCrimson(0);

				w.SmoothAndSettle();

				w.PreHardmodeOres();
				// Adds 300 more ore runners with doubled strength: sizes come from Next(4, 8) and
				// steps from Next(6, 8), upper bounds exclusive.
				w.DemonOres(300, 2);

				w.Traps();
				w.NormalChests(type, _structures, 3d);

				w.CleanUpDirt();
				w.SpreadGrass();
				w.TileCleanUp(0);

				// Queued after TileCleanUp, so every type 1 cell left by the earlier passes
				// becomes 203.
				w.ReStonifyWorld(203);
			}
			else if (type == WorldType.Tundra) {
				w.SetSize(1000, 600);
				w.SetHellLevel(0);

				w.DefaultInitSetup(0);
				// FullWorldSlushCheck must come before Slush, because it fills snowTop, snowBottom
				// and the per-row bounds that Slush walks.
				w.FullWorldSlushCheck();
				w.Slush();
				// Ice and IceWalls run before SmoothAndSettle, so the liquid they see is what
				// Lakes and the cave passes left behind, before it has been settled.
				w.Ice();
				w.IceWalls();

				w.SmoothAndSettle();

				w.PreHardmodeOres();
				w.Traps();
				w.NormalChests(type, _structures, 3d);
				w.CleanUpDirt();
				w.TileCleanUp(0);
			}

			// Only the custom types get a spawn point and the final pass. FinalCleanUp must be
			// last because it starts GenerateWorld, which runs every pass queued so far.
			if (type != WorldType.Default) {
				w.SpawnPoint();

				w.FinalCleanUp(customProgressObject, 1);
			}
		}

		#region Size
		/// <summary>
		/// Takes effect at once, not as a pass. setWorldSize is called after the assignments, so it
		/// sees the new dimensions.
		/// </summary>
		private void SetSize(int x, int y) {
			Main.maxTilesX = x; Main.maxTilesY = y; WorldGen.setWorldSize();
		}

		/// <summary>
		/// height is counted up from the bottom row, so 0 puts hellLevel at maxTilesY, for example
		/// 600 on a 600-row map.
		/// </summary>
		private void SetHellLevel(int height) {
			Main.hellLevel = Main.maxTilesY - height;
		}

		private void SetSpawnRate(int increase) {
			Main.currentMap.spawnRate = increase;
		}

		private void SetOceanSize(int x = 0, int y = 0) {
			Main.leftOcean = x; Main.rightOcean = y;
		}
		#endregion

		#region INVISIBLE
		/// <summary>
		/// Registers, in order, the base passes every custom type starts with. Only the passes are
		/// deferred; dub2 and the boss item cap are set immediately. RocksInDirt gets the stone
		/// argument, but Terrain always gets 1, so the base column fill is type 1 whatever stone
		/// is.
		/// </summary>
		private void DefaultInitSetup(ushort dirt = 0, ushort stone = 1) {
			Reset();
			Terrain(dirt, 1);
			Tunnels();
			MountCaves();
			DirtWallBackgrounds();
			RocksInDirt(stone);
			DirtInRocks(dirt);
			Clay(dirt);
			SmallHoles();
			DirtLayerCaves();
			RockLayerCaves();
			SurfaceLayerCaves();
			Lakes();
			// Computed at registration from the size SetSize has already applied, so NormalChests
			// can use it when it builds its closure.
			this.dub2 = (float)Main.maxTilesX / 4200f;
			ChestGen.SetMaxBossItems(1);
		}

		/// <summary>
		/// Smoothing first fixes the slopes that liquid then settles over, and Waterfalls runs last
		/// so it sees the settled liquid next to tiles.
		/// </summary>
		private void SmoothAndSettle() {
			SmoothWorld();
			SettleLiquids();
			Waterfalls();
		}

		private void PlantDefaultPlants() {
			PlantNormalTrees(); PlantHerbs();
		}

		/// <summary>
		/// Resets the generator state and picks the ore tiers and world themes.
		/// </summary>
		private void Reset() {
			// Runs as the first pass. It clears weather, timers and generator counters, then rolls
			// the ore tiers, the evil type, the style sets and dungeonSide from genRand, so every
			// later pass sees the rolled values.
			AddGenerationPass("Reset", (GenerationProgress progress) => {

				// noTileActions and gen stay set for the whole run; the Final Cleanup pass clears
				// both.
				WorldGen.noTileActions = true;
				progress.Message = "";
				WorldGen.SetupStatueList();
				WorldGen.RandomizeWeather();

				Main.cloudAlpha = 0f;
				Main.maxRaining = 0f;

				WorldFile.tempMaxRain = 0f;
				Main.raining = false;
				WorldGen.heartCount = 0;
				Main.checkXMas();
				Main.checkHalloween();
				WorldGen.gen = true;
				WorldGen.ResetGenerator();
				WorldGen.numLarva = 0;
				// num is the span for the random timers: slimeRainTime becomes a negative value
				// from -259199 to -172800, and cloudBGActive one from -86399 to -8640.
				int num = 86400;
				Main.slimeRainTime = -WorldGen.genRand.Next(num * 2, num * 3);
				Main.cloudBGActive = -WorldGen.genRand.Next(8640, 86400);
				// The default tiers and bars are written first. Each of the four coin flips below
				// then overrides one tier in both the instance field and the WorldGen statics, so
				// ore placement and bar lookups agree.
				WorldGen.CopperTierOre = 7;
				WorldGen.IronTierOre = 6;
				WorldGen.SilverTierOre = 9;
				WorldGen.GoldTierOre = 8;
				WorldGen.copperBar = 20;
				WorldGen.ironBar = 22;
				WorldGen.silverBar = 21;
				WorldGen.goldBar = 19;

				if (WorldGen.genRand.Next(2) == 0) {
					copper = TileID.Tin;
					WorldGen.copperBar = ItemID.TinBar;
					WorldGen.CopperTierOre = TileID.Tin;
				}

				if (WorldGen.genRand.Next(2) == 0) {
					iron = TileID.Lead;
					WorldGen.ironBar = ItemID.LeadBar;
					WorldGen.IronTierOre = TileID.Lead;
				}

				if (WorldGen.genRand.Next(2) == 0) {
					silver = TileID.Tungsten;
					WorldGen.silverBar = ItemID.TungstenBar;
					WorldGen.SilverTierOre = TileID.Tungsten;
				}

				if (WorldGen.genRand.Next(2) == 0) {
					gold = TileID.Platinum;
					WorldGen.goldBar = ItemID.PlatinumBar;
					WorldGen.GoldTierOre = TileID.Platinum;
				}

				// For the Crimson type this roll is replaced later by the FullCrimson pass.
				WorldGen.crimson = WorldGen.genRand.Next(2) == 0;
				// Maps a small index to a tile type; with the field's starting value of 1 the
				// result is 120.
				if (jungleHut == 0) {
					jungleHut = 119;
				}
				else if (jungleHut == 1) {
					jungleHut = 120;
				}
				else if (jungleHut == 2) {
					jungleHut = 158;
				}
				else if (jungleHut == 3) {
					jungleHut = 175;
				}
				else if (jungleHut == 4) {
					jungleHut = 45;
				}
				WorldGen.RandomizeTreeStyle();
				WorldGen.RandomizeCaveBackgrounds();
				WorldGen.RandomizeBackgrounds();
				WorldGen.RandomizeMoonState();
				// Next(2) == 0 gives -1 and anything else gives 1, so the value is never 0 after
				// this pass.
				dungeonSide = ((WorldGen.genRand.Next(2) != 0) ? 1 : (-1));
			});
		}

		/// <summary>
		/// Generates random terrain. 
		/// </summary>
		private void Terrain(ushort dirt = 0, ushort stone = 1) {
			// Walks the columns from left to right, carrying the surface row and the cavern row as
			// random walks, and rewrites each column: air above the surface, the dirt type down to
			// the cavern row, the stone type below it. Terrain styles last for random runs of
			// columns. Main.worldSurface, Main.rockLayer, waterLine and lavaLine are derived once
			// the walk ends.
			AddGenerationPass("Terrain", (GenerationProgress progress) => {
				progress.Message = Lang.gen[0];
				// Vertical scale for maps under 1200 rows: 600 rows give 0.5, which halves the
				// padding and the water and lava offsets below.
				float scale = (Main.maxTilesY < 1200) ? (Main.maxTilesY / 1200f) : 1f;
				int terrainType = 0;
				int num936 = 0;
				// Starting rows on a 600-row map: 180 × (0.45..0.545) gives a surface of 81 to 98,
				// and the cavern row is that plus 120, times 0.90..1.09. The clamp further down
				// raises a start of 90 to 102 on the first column.
				this.worldSurface = (double)Main.maxTilesY * 0.3;
				this.worldSurface *= WorldGen.genRand.Next(90, 110) * 0.005;
				this.rockLayer = this.worldSurface + (double)Main.maxTilesY * 0.2;
				this.rockLayer *= (double)WorldGen.genRand.Next(90, 110) * 0.01;
				WorldGen.worldSurfaceLow = this.worldSurface;
				this.worldSurfaceHigh = this.worldSurface;
				this.rockLayerLow = this.rockLayer;
				this.rockLayerHigh = this.rockLayer;
				int num934 = 0;
				while (num934 < Main.maxTilesX) {
					float num935 = (float)num934 / (float)Main.maxTilesX;
					progress.Set(num935);
					// The extremes are updated before this column's step, so they cover every row
					// that is actually written.
					if (this.worldSurface < WorldGen.worldSurfaceLow) {
						WorldGen.worldSurfaceLow = this.worldSurface;
					}
					if (this.worldSurface > this.worldSurfaceHigh) {
						this.worldSurfaceHigh = this.worldSurface;
					}
					if (this.rockLayer < this.rockLayerLow) {
						this.rockLayerLow = this.rockLayer;
					}
					if (this.rockLayer > this.rockLayerHigh) {
						this.rockLayerHigh = this.rockLayer;
					}
					// When a run ends, a new style 0..4 and a length of 5..39 columns are drawn.
					// Style 0 runs are multiplied by (int)(Next(5,30) × 0.2), which is 1 to 5; for
					// example 20 × (int)3.4 gives 60 columns.
					if (num936 <= 0) {
						terrainType = WorldGen.genRand.Next(0, 5);
						num936 = WorldGen.genRand.Next(5, 40);
						if (terrainType == 0) {
							num936 *= (int)(WorldGen.genRand.Next(5, 30) * 0.2);
						}
					}
					num936--;
					// Between 43% and 57% of the width, styles 3 and 4 are replaced by 0..2, and
					// between 47% and 53% the style is forced to 0. For width 1000 those bands are
					// columns 431..569 and 471..529.
					if (num934 > Main.maxTilesX * 0.43 && num934 < Main.maxTilesX * 0.57 && terrainType >= 3) {
						terrainType = WorldGen.genRand.Next(3);
					}
					if (num934 > Main.maxTilesX * 0.47 && num934 < Main.maxTilesX * 0.53) {
						terrainType = 0;
					}
					// Each style moves the surface row in bursts whose length is geometric. Style
					// 0 drifts both ways, 1 and 3 mostly lower the row (higher ground), 2 and 4
					// mostly raise it, and 3 and 4 move faster because their loops continue on a
					// 1-in-2 chance.
					if (terrainType == 0) {
						while (WorldGen.genRand.Next(0, 7) == 0) {
							this.worldSurface += (double)WorldGen.genRand.Next(-1, 2);
						}
					}
					else if (terrainType == 1) {
						while (WorldGen.genRand.Next(0, 4) == 0) {
							this.worldSurface -= 1.0;
						}
						while (WorldGen.genRand.Next(0, 10) == 0) {
							this.worldSurface += 1.0;
						}
					}
					else if (terrainType == 2) {
						while (WorldGen.genRand.Next(0, 4) == 0) {
							this.worldSurface += 1.0;
						}
						while (WorldGen.genRand.Next(0, 10) == 0) {
							this.worldSurface -= 1.0;
						}
					}
					else if (terrainType == 3) {
						while (WorldGen.genRand.Next(0, 2) == 0) {
							this.worldSurface -= 1.0;
						}
						while (WorldGen.genRand.Next(0, 6) == 0) {
							this.worldSurface += 1.0;
						}
					}
					else if (terrainType == 4) {
						while (WorldGen.genRand.Next(0, 2) == 0) {
							this.worldSurface += 1.0;
						}
						while (WorldGen.genRand.Next(0, 5) == 0) {
							this.worldSurface -= 1.0;
						}
					}
					// Keeps the surface between 17% and 30% of the height, rows 102 to 180 on 600
					// rows. Hitting either bound ends the run, so the next column draws a new
					// style.
					if (this.worldSurface < Main.maxTilesY * 0.17) {
						this.worldSurface = Main.maxTilesY * 0.17;
						num936 = 0;
					}
					else if (this.worldSurface > Main.maxTilesY * 0.3) {
						this.worldSurface = Main.maxTilesY * 0.3;
						num936 = 0;
					}
					// Within 275 columns of either edge the surface row is held at or above 25% of
					// the height, row 150 on 600 rows. Setting num936 to 1 keeps the current style
					// for one more column.
					if (((num934 < 275 || num934 > Main.maxTilesX - 275) && this.worldSurface > Main.maxTilesY * 0.25)) {
						this.worldSurface = Main.maxTilesY * 0.25;
						num936 = 1;
					}
					// The cavern row drifts by -2..2 per burst and is pushed one row back into the
					// band from 5% to 35% of the height below the surface, which is 30 to 210 rows
					// on a 600-row map.
					while (WorldGen.genRand.Next(0, 3) == 0) {
						this.rockLayer += (double)WorldGen.genRand.Next(-2, 3);
					}
					if (this.rockLayer < this.worldSurface + (Main.maxTilesY * 0.05)) {
						this.rockLayer += 1.0;
					}
					if (this.rockLayer > this.worldSurface + (Main.maxTilesY * 0.35)) {
						this.rockLayer -= 1.0;
					}
					// Every cell in the column is rewritten, frames included: the ones above the
					// surface row become inactive and the rest become active dirt or stone.
					for (int k = 0; k < this.worldSurface; k++) {
						Main.tile[num934, k].active(false);
						Main.tile[num934, k].frameX = -1;
						Main.tile[num934, k].frameY = -1;
					}
					for (int k = (int)this.worldSurface; k < Main.maxTilesY; k++) {
						if (k < this.rockLayer) {
							Main.tile[num934, k].active(true);
							Main.tile[num934, k].type = dirt;
							Main.tile[num934, k].frameX = -1;
							Main.tile[num934, k].frameY = -1;
						}
						else {
							Main.tile[num934, k].active(true);
							Main.tile[num934, k].type = stone;
							Main.tile[num934, k].frameX = -1;
							Main.tile[num934, k].frameY = -1;
						}
					}
					num934++;
				}
				// Main.worldSurface lies 25 × scale rows under the deepest surface, 12.5 rows at
				// scale 0.5. Main.rockLayer is then snapped so its distance from that is a
				// multiple of 6: worldSurface 160.5 and rockLayerHigh 250 give (int)(89.5 / 6) =
				// 14, so 84 rows and rockLayer 244.5.
				Main.worldSurface = this.worldSurfaceHigh + (25 * scale);
				Main.rockLayer = this.rockLayerHigh;
				double num937 = (int)((Main.rockLayer - Main.worldSurface) / 6.0) * 6;
				Main.rockLayer = Main.worldSurface + num937;
				// waterLine starts midway between the cavern row and the bottom, then shifts by
				// Next(-100, 20) × 0.5 rows, and lavaLine lies 25 to 39 rows below it. With
				// rockLayer 244 the midpoint is (244 + 600) / 2 = 422 before the shift.
				WorldGen.waterLine = ((int)Main.rockLayer + Main.maxTilesY) / 2;
				WorldGen.waterLine += (int)(WorldGen.genRand.Next(-100, 20) * scale);
				WorldGen.lavaLine = WorldGen.waterLine + (int)(WorldGen.genRand.Next(50, 80) * scale);
			});
		}

		/// <summary>
		/// Large tunnels called back in the day "Tons O' Tunnels."
		/// </summary>
		private void Tunnels() {
			// The count is (int)(width × 0.0015), so one group on a 1000-wide map. Each group
			// probes ten columns from a start in [450, width − 450), stepping 5 to 10 columns
			// right, and fires two runners per point with tile type 0 and the add flag set, one
			// drifting left and one right, both slightly upward.
			AddGenerationPass("Tunnels", (GenerationProgress progress) => {
				// roughly, how many large caves depend on the world size
				for (int j = 0; j < (int)(Main.maxTilesX * 0.0015); j++) {
					int[] array = new int[10];
					int[] array2 = new int[10];
					int i = WorldGen.genRand.Next(450, Main.maxTilesX - 450);
					int k = 0;
					int num939 = 0;
					while (num939 < 10) {
						// Scans down to the first active tile. This pass runs right after Terrain,
						// which leaves every column solid from its surface row down, so the scan
						// ends.
						while (!Main.tile[i, k].active()) {
							k++;
						}
						array[num939] = i;
						// Each runner starts 11 to 15 rows above that first solid tile.
						array2[num939] = k - WorldGen.genRand.Next(11, 16);
						i += WorldGen.genRand.Next(5, 11);
						num939++;
					}
					for (int l = 0; l < 10; l++) {
						WorldGen.TileRunner(array[l], array2[l],
							WorldGen.genRand.Next(5, 8),
							WorldGen.genRand.Next(6, 9), 0, true, -2f, -0.3f);
						WorldGen.TileRunner(array[l], array2[l],
							WorldGen.genRand.Next(5, 8),
							WorldGen.genRand.Next(6, 9), 0, true, 2f, -0.3f);
					}
				}
			});
		}

		/// <summary>
		/// Places the desert sand regions and records pyramid spots.
		/// </summary>
		private void Sand() {
			// Lays strips of type 53 down from the surface in several regions whose ends taper,
			// noting possible pyramid spots, and then scatters patches of type 53 between
			// Main.worldSurface and Main.rockLayer, both of which Terrain has set by this point.
			AddGenerationPass("Sand", (GenerationProgress progress) => {
				progress.Message = Lang.gen[1];
				// For width 1000 this is Next(0, 2), so 0 or 1, and the region count becomes 2 or
				// 3.
				int num1102 = WorldGen.genRand.Next((int)((double)Main.maxTilesX * 0.0008), (int)((double)Main.maxTilesX * 0.0025));
				num1102 += 2; // ensures at least two desert regions
				PyrX = new int[num1102];
				PyrY = new int[num1102];
				for (int num1103 = 0; num1103 < num1102; num1103++) {
					int num1104 = WorldGen.genRand.Next(Main.maxTilesX);
					// Draws again until the centre lies outside the band from 40% to 60% of the
					// width.
					while (num1104 > Main.maxTilesX * 0.4f && num1104 < Main.maxTilesX * 0.6f) {
						num1104 = WorldGen.genRand.Next(Main.maxTilesX);
					}
					// num1106 and num1107 determine how large each desert region is
					// there's two of them (one for either side of the desert), and the average becomes the midpoint of the desert
					int l = WorldGen.genRand.Next(35, 90);
					// Region 1 is the widened one: its left half-width gets Next(20, 40) × num1105
					// added, and both half-widths are doubled.
					if (num1103 == 1) {
						double num1105 = Main.maxTilesX / 4200;
						l += (int)(WorldGen.genRand.Next(20, 40) * num1105);
					}
					if (WorldGen.genRand.Next(3) == 0) {
						l *= 2;
					}
					if (num1103 == 1) {
						l *= 2;
					}
					int num1106 = num1104 - l;
					l = WorldGen.genRand.Next(35, 90);
					if (WorldGen.genRand.Next(3) == 0) {
						l *= 2;
					}
					if (num1103 == 1) {
						l *= 2;
					}
					int num1107 = num1104 + l;
					if (num1106 < 0) {
						num1106 = 0;
					}
					if (num1107 > Main.maxTilesX) {
						num1107 = Main.maxTilesX;
					}
					// Regions 0 and 2 replace the random span. Region 0 runs from column 0 to
					// 260..299, and 40 columns further when dungeonSide is 1. Region 2 runs from
					// width − (260..299) to the right edge, starting 40 columns further left when
					// dungeonSide is -1.
					if (num1103 == 0) {
						num1106 = 0;
						num1107 = WorldGen.genRand.Next(260, 300);
						if (dungeonSide == 1)
							num1107 += 40;
					}
					else if (num1103 == 2) {
						num1106 = Main.maxTilesX - WorldGen.genRand.Next(260, 300);
						num1107 = Main.maxTilesX;
						if (dungeonSide == -1)
							num1106 -= 40;
					}
					// slopeY is the strip depth, a random walk kept within 50..100 rows. Near the
					// region ends the depth is cut to the distance from the end, so the strips
					// thin toward both ends: 10 columns from the left end with slopeY 80, the
					// depth is 10 plus Next(5).
					int slopeY = WorldGen.genRand.Next(50, 100);
					for (int num1110 = num1106; num1110 < num1107; num1110++) {
						if (WorldGen.genRand.Next(2) == 0) {
							slopeY += WorldGen.genRand.Next(-1, 2);
							if (slopeY < 50) {
								slopeY = 50;
							}
							if (slopeY > 100) {
								slopeY = 100;
							}
						}
						for (int num1112 = 0; (double)num1112 < Main.worldSurface; num1112++) {
							if (Main.tile[num1110, num1112].active()) {
								// Only the exact midpoint column can record a spot, on a 1-in-6
								// roll, and the break after the first active tile allows at most
								// one record per region.
								if (num1110 == (num1106 + num1107) / 2 && WorldGen.genRand.Next(6) == 0) {
									this.PyrX[this.numPyr] = num1110;
									this.PyrY[this.numPyr] = num1112;
									this.numPyr++;
								}
								int num1113 = slopeY;
								if (num1110 - num1106 < num1113) {
									num1113 = num1110 - num1106;
								}
								if (num1107 - num1110 < num1113) {
									num1113 = num1107 - num1110;
								}
								num1113 += WorldGen.genRand.Next(5);
								for (int num1114 = num1112; num1114 < num1112 + num1113; num1114++) {
									// Each cell draws a fresh 0..4 margin at both ends, which
									// gives ragged borders. Only the type changes and the active
									// flag is left alone, so empty cells in the strip stay empty.
									if (num1110 > num1106 + WorldGen.genRand.Next(5) && num1110 < num1107 - WorldGen.genRand.Next(5)) {
										Main.tile[num1110, num1114].type = 53;
									}
								}
								break;
							}
						}
					}
				}
				// Gives (int)(width × height × 8e-6) patches, 4 on a 1000 by 600 map.
				for (int num1115 = 0; num1115 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 8E-06); num1115++) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX),
						WorldGen.genRand.Next((int)Main.worldSurface, (int)Main.rockLayer),
						WorldGen.genRand.Next(15, 70),
						WorldGen.genRand.Next(20, 130), 53, false, 0f, 0f);
				}
			});
		}

		private void MountCaves() {
			// Places mountain features on the surface, away from the centre and from each other,
			// and records each one in WorldGen.mCaveX and mCaveY. The count is (int)(width ×
			// 0.0008), which is 0 for width 1000.
			AddGenerationPass("Mount Caves", (GenerationProgress progress) => {
				WorldGen.numMCaves = 0;
				progress.Message = Lang.gen[2];
				for (int num1069 = 0; num1069 < (int)((double)Main.maxTilesX * 0.0008); num1069++) {
					int num1075 = 0;
					bool flag63 = false;
					bool flag64 = false;
					int num1070 = WorldGen.genRand.Next((int)((double)Main.maxTilesX * 0.25), (int)((double)Main.maxTilesX * 0.75));
					// Draws a new column until it is at least 100 from the centre and 50 from
					// every recorded site; after 200 clashes with recorded sites flag63 drops this
					// attempt.
					while (!flag64) {
						flag64 = true;
						while (num1070 > Main.maxTilesX / 2 - 100 && num1070 < Main.maxTilesX / 2 + 100) {
							num1070 = WorldGen.genRand.Next((int)((double)Main.maxTilesX * 0.25), (int)((double)Main.maxTilesX * 0.75));
						}
						for (int num1071 = 0; num1071 < WorldGen.numMCaves; num1071++) {
							if (num1070 > WorldGen.mCaveX[num1071] - 50 && num1070 < WorldGen.mCaveX[num1071] + 50) {
								num1075++;
								flag64 = false;
								break;
							}
						}
						if (num1075 >= 200) {
							flag63 = true;
							break;
						}
					}
					if (!flag63) {
						for (int num1072 = 0; (double)num1072 < Main.worldSurface; num1072++) {
							if (Main.tile[num1070, num1072].active()) {
								for (int num1073 = num1070 - 50; num1073 < num1070 + 50; num1073++) {
									for (int num1074 = num1072 - 25; num1074 < num1072 + 25; num1074++) {
										// Any tile of type 53, 151 or 274 in the 100 by 50 box
										// around the surface point vetoes the site. flag63 is not
										// cleared afterwards, so deeper active rows in the column
										// cannot place one either.
										if (Main.tile[num1073, num1074].active() && (Main.tile[num1073, num1074].type == 53 || Main.tile[num1073, num1074].type == 151 || Main.tile[num1073, num1074].type == 274)) {
											flag63 = true;
										}
									}
								}
								if (!flag63) {
									WorldGen.Mountinater(num1070, num1072);
									WorldGen.mCaveX[WorldGen.numMCaves] = num1070;
									WorldGen.mCaveY[WorldGen.numMCaves] = num1072;
									WorldGen.numMCaves++;
									break;
								}
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Adds earthern walls to dirt tiles that have an air gap within a couple tiles.
		/// </summary>
		private void DirtWallBackgrounds() {
			// Walks down each column to the surface row plus howFar. Once it has passed a solid
			// block three wide and two high, it paints a wall on every later cell. The wall type
			// follows the last active tile seen: 40 after type 147, otherwise 2. Cells that
			// already have wall 64 keep it.
			AddGenerationPass("Dirt Wall Backgrounds", (GenerationProgress progress) => {
				progress.Message = Lang.gen[3];
				for (int num1064 = 1; num1064 < Main.maxTilesX - 1; num1064++) {
					byte b24 = 2;
					float num1065 = (float)num1064 / (float)Main.maxTilesX;
					progress.Set(num1065);
					bool flag62 = false;
					this.howFar += WorldGen.genRand.Next(-1, 2);
					if (this.howFar < 0) {
						this.howFar = 0;
					}
					if (this.howFar > 10) {
						this.howFar = 10;
					}
					for (int num1066 = 0; (double)num1066 < Main.worldSurface + 10.0 && (double)num1066 <= Main.worldSurface + (double)this.howFar; num1066++) {
						if (Main.tile[num1064, num1066].active() && (int)Main.tile[num1064, num1066].type == 147) {
							b24 = 40; // turns snow into snow wall
						}
						else if (Main.tile[num1064, num1066].active()) {
							b24 = 2; // turns soil type into dirt wall
						}
						// The wall is written before this row's solidity test, so painting starts
						// on the row after the block is found.
						if (flag62 && Main.tile[num1064, num1066].wall != 64) {
							Main.tile[num1064, num1066].wall = b24;
						}
						if (Main.tile[num1064, num1066].active() && Main.tile[num1064 - 1, num1066].active() && Main.tile[num1064 + 1, num1066].active() && Main.tile[num1064, num1066 + 1].active() && Main.tile[num1064 - 1, num1066 + 1].active() && Main.tile[num1064 + 1, num1066 + 1].active()) {
							flag62 = true;
						}
					}
				}
			});
		}

		/// <summary>
		/// Puts Stone in Dirt.
		/// </summary>
		/// <param name="stone">Stone.</param>
		private void RocksInDirt(ushort stone = 1) {
			// Three batches of stone runners: above the highest surface row, in the surface band,
			// and between the deepest surface and cavern rows. On 1000 by 600 the batches are 90,
			// 120 and 2700 runners.
			AddGenerationPass("Rocks In Dirt", (GenerationProgress progress) => {
				progress.Message = Lang.gen[4];
				int num1082 = 0;
				while (num1082 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.00015)) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next(0, (int)WorldGen.worldSurfaceLow + 1), WorldGen.genRand.Next(4, 15), WorldGen.genRand.Next(5, 40), (int)stone, false, 0f, 0f);
					num1082++;
				}
				int num1083 = 0;
				while (num1083 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.0002)) {
					int num1084 = WorldGen.genRand.Next(0, Main.maxTilesX);
					int num1085 = WorldGen.genRand.Next((int)WorldGen.worldSurfaceLow, (int)this.worldSurfaceHigh + 1);
					// Draws again once if the cell 10 rows above is empty; the second draw is used
					// whatever it finds.
					if (!Main.tile[num1084, num1085 - 10].active()) {
						num1085 = WorldGen.genRand.Next((int)WorldGen.worldSurfaceLow, (int)this.worldSurfaceHigh + 1);
					}
					WorldGen.TileRunner(num1084, num1085, WorldGen.genRand.Next(4, 10), WorldGen.genRand.Next(5, 30), (int)stone, false, 0f, 0f);
					num1083++;
				}
				int num1086 = 0;
				while (num1086 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.0045)) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)this.worldSurfaceHigh, (int)this.rockLayerHigh + 1), WorldGen.genRand.Next(2, 7), WorldGen.genRand.Next(2, 23), (int)stone, false, 0f, 0f);
					num1086++;
				}
			});
		}

		/// <summary>
		/// Puts dirt patches into the rock layer.
		/// </summary>
		/// <param name="dirt">Dirt.</param>
		private void DirtInRocks(ushort dirt = 0) {
			// (int)(600000 × 0.005) gives 3000 small dirt runners between the shallowest cavern
			// row and the bottom of a 1000 by 600 map.
			AddGenerationPass("Dirt In Rocks", (GenerationProgress progress) => {
				progress.Message = Lang.gen[5];
				int num1129 = 0;
				while (num1129 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.005)) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX),
						WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), WorldGen.genRand.Next(2, 6), WorldGen.genRand.Next(2, 40), (int)dirt, false, 0f, 0f);
					num1129++;
				}
			});
		}

		private void Clay(ushort dirt = 0) {
			// Places type 40 patches in three depth bands, 12, 30 and 12 runners on 1000 by 600.
			// Afterwards, in the five cells starting at each column's first active tile, any type
			// 40 is turned back into the dirt type.
			AddGenerationPass("Clay", (GenerationProgress progress) => {
				progress.Message = Lang.gen[6];
				int num1096 = 0;
				while (num1096 < (int)((double)(Main.maxTilesX * Main.maxTilesY) * 2E-05)) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next(0, (int)WorldGen.worldSurfaceLow), WorldGen.genRand.Next(4, 14), WorldGen.genRand.Next(10, 50), 40, false, 0f, 0f);
					num1096++;
				}
				int num1097 = 0;
				while (num1097 < (int)((double)(Main.maxTilesX * Main.maxTilesY) * 5E-05)) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)WorldGen.worldSurfaceLow, (int)this.worldSurfaceHigh + 1), WorldGen.genRand.Next(8, 14), WorldGen.genRand.Next(15, 45), 40, false, 0f, 0f);
					num1097++;
				}
				int num1098 = 0;
				while (num1098 < (int)((double)(Main.maxTilesX * Main.maxTilesY) * 2E-05)) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)this.worldSurfaceHigh, (int)this.rockLayerHigh + 1), WorldGen.genRand.Next(8, 15), WorldGen.genRand.Next(5, 50), 40, false, 0f, 0f);
					num1098++;
				}
				for (int i = 5; i < Main.maxTilesX - 5; i++) {
					for (int k = 1; (double)k < Main.worldSurface - 1.0; k++) {
						if (Main.tile[i, k].active()) {
							for (int l = k; l < k + 5; l++) {
								if (Main.tile[i, l].type == 40) {
									Main.tile[i, l].type = dirt;
								}
							}
							break;
						}
					}
				}
			});
		}

		/// <summary>
		/// Makes small holes in the ground.
		/// </summary>
		private void SmallHoles() {
			// On 1000 by 600 this runs 900 times, each firing a small runner and a medium runner
			// from the deepest surface row to the bottom. The type is -1, or -2 on a 1-in-5 roll.
			AddGenerationPass("Small Holes", (GenerationProgress progress) => {
				progress.Message = Lang.gen[7];
				int num1237 = 0;
				while (num1237 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.0015)) {
					float num1238 = (float)((double)num1237 / ((double)Main.maxTilesX * (double)Main.maxTilesY * 0.0015));
					progress.Set(num1238);
					int num1239 = -1;
					if (WorldGen.genRand.Next(5) == 0) {
						num1239 = -2;
					}
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)this.worldSurfaceHigh, Main.maxTilesY),
						WorldGen.genRand.Next(2, 5), WorldGen.genRand.Next(2, 20),
						num1239, false, 0f, 0f, false, true);
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)this.worldSurfaceHigh, Main.maxTilesY),
						WorldGen.genRand.Next(8, 15), WorldGen.genRand.Next(7, 30),
						num1239, false, 0f, 0f, false, true);
					num1237++;
				}
			});
		}

		private void DirtLayerCaves() {
			// (int)(600000 × 3e-5) gives 18 runners between the highest surface row and the
			// deepest cavern row, with type -2 on a 1-in-6 roll. The rockLayerHigh check skips
			// runners when the cavern row is below the map.
			AddGenerationPass("Dirt Layer Caves", (GenerationProgress progress) => {
				progress.Message = Lang.gen[8];
				int num1243 = 0;
				while (num1243 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 3E-05)) {
					float num1244 = (float)((double)num1243 / ((double)Main.maxTilesX * (double)Main.maxTilesY * 0.00003));
					progress.Set(num1244);
					if (this.rockLayerHigh <= Main.maxTilesY) {
						int num1245 = -1;
						if (WorldGen.genRand.Next(6) == 0) {
							num1245 = -2;
						}
						WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)WorldGen.worldSurfaceLow, (int)this.rockLayerHigh + 1), WorldGen.genRand.Next(5, 15), WorldGen.genRand.Next(30, 200), num1245, false, 0f, 0f, false, true);
					}
					num1243++;
				}
			});
		}

		private void RockLayerCaves() {
			// Gives 78 runners on 1000 by 600, from the deepest cavern row to the bottom. They are
			// longer than the dirt-layer ones, 50 to 299 steps, and use type -2 on a 1-in-10 roll.
			AddGenerationPass("Rock Layer Caves", (GenerationProgress progress) => {
				progress.Message = Lang.gen[9];
				int num1239 = 0;
				while (num1239 < (int)((double)(Main.maxTilesX * Main.maxTilesY) * 0.00013)) {
					float num1240 = (float)((double)num1239 / ((double)(Main.maxTilesX * Main.maxTilesY) * 0.00013));
					progress.Set(num1240);
					if (this.rockLayerHigh <= Main.maxTilesY) {
						int num1241 = -1;
						if (WorldGen.genRand.Next(10) == 0) {
							num1241 = -2;
						}
						WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)this.rockLayerHigh, Main.maxTilesY), WorldGen.genRand.Next(6, 20), WorldGen.genRand.Next(50, 300), num1241, false, 0f, 0f, false, true);
					}
					num1239++;
				}
			});
		}

		private void SurfaceLayerCaves() {
			// The lambda captures num1246 and only uses it to hold the chosen column.
			int num1246 = 0;
			// Four groups of openings, each starting at the first active tile of a random column
			// outside a central band and heading down with a random sideways drift. Group counts
			// are width × 0.002, 0.0007, 0.0003 and 0.0004, which gives 2, 0, 0 and 0 for width
			// 1000, so only the small first group appears on instance maps.
			AddGenerationPass("Surface Caves", (GenerationProgress progress) => {
				progress.Message = Lang.gen[10];
				for (int num1247 = 0; num1247 < (int)((double)Main.maxTilesX * 0.002); num1247++) {
					num1246 = WorldGen.genRand.Next(0, Main.maxTilesX);
					while (num1246 > Main.maxTilesX * 0.45 && num1246 < Main.maxTilesX * 0.55) {
						num1246 = WorldGen.genRand.Next(0, Main.maxTilesX);
					}
					for (int num1248 = 0; (double)num1248 < this.worldSurfaceHigh; num1248++) {
						if (Main.tile[num1246, num1248].active()) {
							WorldGen.TileRunner(num1246, num1248,
								WorldGen.genRand.Next(3, 6),
								WorldGen.genRand.Next(5, 50),
								-1, false, (float)WorldGen.genRand.Next(-10, 11) * 0.1f, 1f, false, true);
							break;
						}
					}
				}
				for (int num1249 = 0; num1249 < (int)((double)Main.maxTilesX * 0.0007); num1249++) {
					num1246 = WorldGen.genRand.Next(0, Main.maxTilesX);
					while (num1246 > Main.maxTilesX * 0.43 && num1246 < Main.maxTilesX * 0.58) {
						num1246 = WorldGen.genRand.Next(0, Main.maxTilesX);
					}
					for (int num1250 = 0; (double)num1250 < this.worldSurfaceHigh; num1250++) {
						if (Main.tile[num1246, num1250].active()) {
							WorldGen.TileRunner(num1246, num1250,
								WorldGen.genRand.Next(10, 15),
								WorldGen.genRand.Next(50, 130),
								-1, false, (float)WorldGen.genRand.Next(-10, 11) * 0.1f, 2f, false, true);
							break;
						}
					}
				}
				for (int num1251 = 0; num1251 < (int)((double)Main.maxTilesX * 0.0003); num1251++) {
					num1246 = WorldGen.genRand.Next(0, Main.maxTilesX);
					while (num1246 > Main.maxTilesX * 0.4 && num1246 < Main.maxTilesX * 0.6) {
						num1246 = WorldGen.genRand.Next(0, Main.maxTilesX);
					}
					for (int num1252 = 0; (double)num1252 < this.worldSurfaceHigh; num1252++) {
						if (Main.tile[num1246, num1252].active()) {
							WorldGen.TileRunner(num1246, num1252,
								WorldGen.genRand.Next(12, 25),
								WorldGen.genRand.Next(150, 500),
								-1, false, (float)WorldGen.genRand.Next(-10, 11) * 0.1f, 4f, false, true);
							WorldGen.TileRunner(num1246, num1252,
								WorldGen.genRand.Next(8, 17),
								WorldGen.genRand.Next(60, 200),
								-1, false, (float)WorldGen.genRand.Next(-10, 11) * 0.1f, 2f, false, true);
							WorldGen.TileRunner(num1246, num1252,
								WorldGen.genRand.Next(5, 13),
								WorldGen.genRand.Next(40, 170),
								-1, false, (float)WorldGen.genRand.Next(-10, 11) * 0.1f, 2f, false, true);
							break;
						}
					}
				}
				for (int num1253 = 0; num1253 < (int)((double)Main.maxTilesX * 0.0004); num1253++) {
					num1246 = WorldGen.genRand.Next(0, Main.maxTilesX);
					while (num1246 > Main.maxTilesX * 0.4 && num1246 < Main.maxTilesX * 0.6) {
						num1246 = WorldGen.genRand.Next(0, Main.maxTilesX);
					}
					for (int num1254 = 0; (double)num1254 < this.worldSurfaceHigh; num1254++) {
						if (Main.tile[num1246, num1254].active()) {
							WorldGen.TileRunner(num1246, num1254,
								WorldGen.genRand.Next(7, 12),
								WorldGen.genRand.Next(150, 250),
								-1, false, 0f, 1f, true, true);
							break;
						}
					}
				}
				// The loop runs while cave < 5 × width / 4200, which is 1.19 for width 1000, so
				// Caverer is called twice. An exception from either call is caught, so the pass
				// carries on.
				float worldScale = Main.maxTilesX / 4200f;
				for (int cave = 0; (double)cave < 5.0 * worldScale; cave++) {
					try {
						WorldGen.Caverer(WorldGen.genRand.Next(100, Main.maxTilesX - 100),
							WorldGen.genRand.Next((int)Main.rockLayer, Main.maxTilesY - 400));
					} catch {
					}
				}
			});
		}

		/// <summary>
		/// Handles checking for snow/ice biomes.
		/// </summary>
		private void SlushCheck() {
			// Picks a snow centre between 55% and 70% of the width when dungeonSide is 1,
			// otherwise between 30% and 45%, with half-widths of 50..89 plus scaled extras. Going
			// down to lavaLine − 140, the edges jitter each row (left by -4..3, right by -3..4),
			// the span is recorded per row, and soil, stone and walls are converted.
			AddGenerationPass("Slush Check", (GenerationProgress progress) => {
				progress.Message = Lang.gen[56];
				this.snowTop = (int)Main.worldSurface;
				int num1287 = WorldGen.genRand.Next(Main.maxTilesX);
				if (dungeonSide == 1) {
					while (num1287 < Main.maxTilesX * 0.55f || num1287 > Main.maxTilesX * 0.7f) {
						num1287 = WorldGen.genRand.Next(Main.maxTilesX);
					}
				}
				else {
					while (num1287 < Main.maxTilesX * 0.3f || num1287 > Main.maxTilesX * 0.45f) {
						num1287 = WorldGen.genRand.Next(Main.maxTilesX);
					}
				}
				int num1288 = WorldGen.genRand.Next(50, 90);
				double num1289 = Main.maxTilesX / 4200;
				num1288 += (int)(WorldGen.genRand.Next(20, 40) * num1289);
				num1288 += (int)(WorldGen.genRand.Next(20, 40) * num1289);
				int num1291 = num1287 - num1288;
				num1288 = WorldGen.genRand.Next(50, 90);
				num1288 += (int)(WorldGen.genRand.Next(20, 40) * num1289);
				num1288 += (int)(WorldGen.genRand.Next(20, 40) * num1289);
				int num1292 = num1287 + num1288;
				if (num1291 < 0) {
					num1291 = 0;
				}
				if (num1292 > Main.maxTilesX) {
					num1292 = Main.maxTilesX;
				}
				int num1294 = 10;
				for (int num1295 = 0; (double)num1295 <= (double)WorldGen.lavaLine - 140.0; num1295++) {
					num1291 += WorldGen.genRand.Next(-4, 4);
					num1292 += WorldGen.genRand.Next(-3, 5);
					this.snowMinX[num1295] = num1291;
					this.snowMaxX[num1295] = num1292;
					for (int num1296 = num1291; num1296 < num1292; num1296++) {
						// Rows above lavaLine − 140 convert only the row itself. The last row,
						// equal to lavaLine − 140, falls into the else branch and converts a strip
						// in each column whose depth num1294 drifts across x, which gives a ragged
						// lower edge.
						if (num1295 < WorldGen.lavaLine - 140) {
							if (Main.tile[num1296, num1295].wall == 2) {
								Main.tile[num1296, num1295].wall = 40; // Dirt Wall -> Snow Wall
							}
							switch (Main.tile[num1296, num1295].type) {
								case 0:
								case 2:
								case 23:
								case 40:
								case 53:
								Main.tile[num1296, num1295].type = 147; // Most soil types -> snow
								break;
								case 1:
								Main.tile[num1296, num1295].type = 161; // Stone -> ice
								break;
							}
						}
						else {
							// Drift per column is -3..3, plus -4..4 on a 1-in-3 roll and -6..6 on
							// a further 1-in-3 roll. A value below 0 resets to 0..2 and one above
							// 50 resets to 48..50.
							num1294 += WorldGen.genRand.Next(-3, 4);
							if (WorldGen.genRand.Next(3) == 0) {
								num1294 += WorldGen.genRand.Next(-4, 5);
								if (WorldGen.genRand.Next(3) == 0) {
									num1294 += WorldGen.genRand.Next(-6, 7);
								}
							}
							if (num1294 < 0) {
								num1294 = WorldGen.genRand.Next(3);
							}
							else if (num1294 > 50) {
								num1294 = 50 - WorldGen.genRand.Next(3);
							}
							for (int num1297 = num1295; num1297 < num1295 + num1294; num1297++) {
								if (Main.tile[num1296, num1297].wall == 2) {
									Main.tile[num1296, num1297].wall = 40;
								}
								switch (Main.tile[num1296, num1297].type) {
									case 0:
									case 2:
									case 23:
									case 40:
									case 53:
									Main.tile[num1296, num1297].type = 147;
									break;
									case 1:
									Main.tile[num1296, num1297].type = 161;
									break;
								}
							}
						}
					}
					// snowBottom ends on the last row index reached, and Slush uses it as an
					// exclusive end.
					if (this.snowBottom < num1295) {
						this.snowBottom = num1295;
					}
				}
			});
		}

		/// <summary>
		/// Handles Slushing the snow biomes.
		/// </summary>
		private void FullWorldSlushCheck() {
			// Same conversion as the slush check above, but over the full width and down to
			// lavaLine itself, so the whole upper world turns to the snow and ice types, with the
			// ragged strip on the lavaLine row.
			AddGenerationPass("Slush Check", (GenerationProgress progress) => {
				progress.Message = Lang.gen[56];
				this.snowTop = (int)Main.worldSurface;
				int num1287 = WorldGen.genRand.Next(Main.maxTilesX);
				if (dungeonSide == 1) {
					while (num1287 < Main.maxTilesX * 0.55f || num1287 > Main.maxTilesX * 0.7f) {
						num1287 = WorldGen.genRand.Next(Main.maxTilesX);
					}
				}
				else {
					while (num1287 < Main.maxTilesX * 0.3f || num1287 > Main.maxTilesX * 0.45f) {
						num1287 = WorldGen.genRand.Next(Main.maxTilesX);
					}
				}
				// These bounds are still drawn, which uses up genRand values, but the region below
				// replaces them with 0 and the full width.
				int num1288 = WorldGen.genRand.Next(50, 90);
				double num1289 = Main.maxTilesX / 4200;
				num1288 += (int)(WorldGen.genRand.Next(20, 40) * num1289);
				num1288 += (int)(WorldGen.genRand.Next(20, 40) * num1289);
				int num1291 = num1287 - num1288;
				num1288 = WorldGen.genRand.Next(50, 90);
				num1288 += (int)(WorldGen.genRand.Next(20, 40) * num1289);
				num1288 += (int)(WorldGen.genRand.Next(20, 40) * num1289);
				int num1292 = num1287 + num1288;
				if (num1291 < 0) {
					num1291 = 0;
				}
				if (num1292 > Main.maxTilesX) {
					num1292 = Main.maxTilesX;
				}
				#region removed randomness to ensure full coverage
				num1291 = 0;
				num1292 = Main.maxTilesX;
				#endregion
				int num1294 = 10;
				for (int num1295 = 0; (double)num1295 <= (double)WorldGen.lavaLine; num1295++) {
					this.snowMinX[num1295] = num1291;
					this.snowMaxX[num1295] = num1292;
					for (int num1296 = num1291; num1296 < num1292; num1296++) {
						if (num1295 < WorldGen.lavaLine) {
							if (Main.tile[num1296, num1295].wall == 2) {
								Main.tile[num1296, num1295].wall = 40;
							}
							switch (Main.tile[num1296, num1295].type) {
								case 0:
								case 2:
								case 23:
								case 40:
								case 53:
								Main.tile[num1296, num1295].type = 147;
								break;
								case 1:
								Main.tile[num1296, num1295].type = 161;
								break;
							}
						}
						else {
							num1294 += WorldGen.genRand.Next(-3, 4);
							if (WorldGen.genRand.Next(3) == 0) {
								num1294 += WorldGen.genRand.Next(-4, 5);
								if (WorldGen.genRand.Next(3) == 0) {
									num1294 += WorldGen.genRand.Next(-6, 7);
								}
							}
							if (num1294 < 0) {
								num1294 = WorldGen.genRand.Next(3);
							}
							else if (num1294 > 50) {
								num1294 = 50 - WorldGen.genRand.Next(3);
							}
							for (int num1297 = num1295; num1297 < num1295 + num1294; num1297++) {
								if (Main.tile[num1296, num1297].wall == 2) {
									Main.tile[num1296, num1297].wall = 40;
								}
								switch (Main.tile[num1296, num1297].type) {
									case 0:
									case 2:
									case 23:
									case 40:
									case 53:
									Main.tile[num1296, num1297].type = 147;
									break;
									case 1:
									Main.tile[num1296, num1297].type = 161;
									break;
								}
							}
						}
					}
					if (this.snowBottom < num1295) {
						this.snowBottom = num1295;
					}
				}
			});
		}

		/// <summary>
		/// Converts silt, mud and stone inside the snow area.
		/// </summary>
		private void Slush() {
			// Walks rows snowTop through snowBottom − 1 inside each row's recorded span. These
			// values come from a slush check pass, so this pass has to be queued after one.
			AddGenerationPass("Slush", (GenerationProgress progress) => {
				for (int num1309 = this.snowTop; (double)num1309 < (double)this.snowBottom; num1309++) {
					for (int num1310 = this.snowMinX[num1309]; (double)num1310 < (double)this.snowMaxX[num1309]; num1310++) {
						if (Main.tile[num1310, num1309].type == 123) {
							Main.tile[num1310, num1309].type = 224; // Silt -> Slush
						}
						else if (Main.tile[num1310, num1309].type == 59) {
							bool flag65 = true;
							// The break only leaves the inner loop, but once any cell in the 7 by
							// 7 box has type 60, 70, 71 or 72, flag65 stays false.
							for (int num1311 = num1310 - 3; num1311 <= num1310 + 3; num1311++) {
								for (int num1312 = num1309 - 3; num1312 <= num1309 + 3; num1312++) {
									if (Main.tile[num1311, num1312].type == 60 || Main.tile[num1311, num1312].type == 70 || Main.tile[num1311, num1312].type == 71 || Main.tile[num1311, num1312].type == 72) {
										flag65 = false;
										break;
									}
								}
							}
							if (flag65) {
								Main.tile[num1310, num1309].type = 224; // Mud -> Slush (i.e. no jungle grass in 7x7 area)
							}
						}
						else if (Main.tile[num1310, num1309].type == 1) {
							Main.tile[num1310, num1309].type = 161;
						}
					}
				}
			});
		}

		private void Ice() {
			// Calls MakeWateryIceThing on every cell holding non-lava liquid from
			// Main.worldSurface down to 100 rows above the bottom, 10 columns in from each side.
			// Afterwards types 226 and 162 count as not solid; NormalChests turns them back on
			// only during its buried chest pass.
			AddGenerationPass("Ice", (GenerationProgress progress) => {
				for (int num1313 = 10; num1313 < Main.maxTilesX - 10; num1313++) {
					for (int num1314 = (int)Main.worldSurface; num1314 < Main.maxTilesY - 100; num1314++) {
						if (Main.tile[num1313, num1314].liquid > 0 && !Main.tile[num1313, num1314].lava()) {
							WorldGen.MakeWateryIceThing(num1313, num1314);
						}
					}
				}
				Main.tileSolid[226] = false;
				Main.tileSolid[162] = false;
			});
		}

		private void IceWalls() {
			// Two wall phases. First, (int)(width × 0.04) = 40 seeds below the midpoint of the
			// surface and cavern rows; a seed is accepted when countTiles finds 10 to 1499 cells,
			// within 500 retries. Second, (int)(width × 0.02) = 20 seeds inside wall 64 regions
			// call Wall2 with 15, within 1000 retries.
			AddGenerationPass("Ice Walls", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[63];
				WorldGen.maxTileCount = 1500;
				for (int num1236 = 0; num1236 < (int)((double)Main.maxTilesX * 0.04); num1236++) {
					float num1238 = (float)((double)num1236 / ((double)Main.maxTilesX * 0.04));
					progress.Set(num1238 * 0.66f);
					int num1250 = 0;
					int num1251 = WorldGen.genRand.Next(200, Main.maxTilesX - 200);
					int num1252 = WorldGen.genRand.Next((int)(Main.worldSurface + Main.rockLayer) / 2, Main.maxTilesY - 220);
					int num1253 = WorldGen.countTiles(num1251, num1252, false, true);
					while ((num1253 >= 1500 || num1253 < 10) && num1250 < 500) {
						num1250++;
						num1251 = WorldGen.genRand.Next(200, Main.maxTilesX - 200);
						num1252 = WorldGen.genRand.Next((int)(Main.worldSurface + Main.rockLayer) / 2, Main.maxTilesY - 220);
						num1253 = WorldGen.countTiles(num1251, num1252, false, true);
					}
					if (num1250 < 500) {
						int num1255 = WorldGen.genRand.Next(2);
						// The wall type follows the counts left by the last countTiles call: 40 or
						// 71 if it found ice, 79 if it found lava, otherwise one of 59, 61, 170 or
						// 171.
						if (WorldGen.iceCount > 0) {
							if (num1255 == 0) {
								num1255 = 40;
							}
							else if (num1255 == 1) {
								num1255 = 71;
							}
						}
						else if (WorldGen.lavaCount > 0) {
							num1255 = 79;
						}
						else {
							num1255 = WorldGen.genRand.Next(4);
							if (num1255 == 0) {
								num1255 = 59;
							}
							else if (num1255 == 1) {
								num1255 = 61;
							}
							else if (num1255 == 2) {
								num1255 = 170;
							}
							else if (num1255 == 3) {
								num1255 = 171;
							}
						}
						WorldGen.Spread.Wall((int)num1251, (int)num1252, (int)num1255);
					}
				}
				WorldGen.maxTileCount = 1500;
				for (int num1281 = 0; num1281 < (int)((double)Main.maxTilesX * 0.02); num1281++) {
					float num1283 = (float)((double)num1281 / ((double)Main.maxTilesX * 0.02));
					progress.Set(num1283 * 0.34f + 0.66f);
					int num1284 = 0;
					int num1285 = WorldGen.genRand.Next(200, Main.maxTilesX - 200);
					int num1286 = WorldGen.genRand.Next((int)Main.worldSurface, WorldGen.lavaLine);
					int num1287 = 0;
					// Only a start on wall 64 is counted; anywhere else num1287 stays 0, which
					// keeps the retry loop going. Cells with house walls skip the update, so the
					// rejected count carries over to the next try.
					if (Main.tile[num1285, num1286].wall == 64) {
						num1287 = WorldGen.countTiles(num1285, num1286, true, false);
					}
					while ((num1287 >= 1500 || num1287 < 10) && num1284 < 1000) {
						num1284++;
						num1285 = WorldGen.genRand.Next(200, Main.maxTilesX - 200);
						num1286 = WorldGen.genRand.Next((int)Main.worldSurface, WorldGen.lavaLine);
						if (!Main.wallHouse[(int)Main.tile[num1285, num1286].wall]) {
							if (Main.tile[num1285, num1286].wall == 64) {
								num1287 = WorldGen.countTiles(num1285, num1286, true, false);
							}
							else {
								num1287 = 0;
							}
						}
					}
					if (num1284 < 1000) {
						WorldGen.Spread.Wall2((int)num1285, (int)num1286, 15);
					}
				}
			});
		}
		#endregion

		private void SpawnPoint() {
			// First scans columns near the centre, starting within ±5 and widening by one per try,
			// takes the first active tile from the top, and tries again while the cell above it
			// holds liquid. Then, while the spawn row is still below Main.worldSurface, it samples
			// columns in a window that grows from ±10 around the centre.
			AddGenerationPass("Spawn Point", (GenerationProgress progress) => {
				int num1355 = 5;
				bool flag25 = true;
				while (flag25) {
					int num1356 = Main.maxTilesX / 2 + WorldGen.genRand.Next(-num1355, num1355 + 1);
					for (int j = 0; j < Main.maxTilesY; j++) {
						// If the column has no active tile, Main.spawnTileX and spawnTileY keep
						// their previous values, and the liquid check reads those.
						if (Main.tile[num1356, j].active()) {
							Main.spawnTileX = num1356;
							Main.spawnTileY = j;
							break;
						}
					}
					flag25 = false;
					num1355++;
					if (Main.tile[Main.spawnTileX, Main.spawnTileY - 1].liquid > 0) {
						flag25 = true;
					}
				}
				for (int num1358 = 10; (double)Main.spawnTileY > Main.worldSurface; num1358++) {
					int num1359 = WorldGen.genRand.Next(Main.maxTilesX / 2 - num1358, Main.maxTilesX / 2 + num1358);
					for (int l = 0; l < Main.maxTilesY; l++) {
						if (Main.tile[num1359, l].active()) {
							Main.spawnTileX = num1359;
							Main.spawnTileY = l;
							break;
						}
					}
				}
			});
		}
		#region Biomes
		private void Grass() {
			// (int)(600000 × 0.002) gives 1200 iterations. Each one samples a cell in the surface
			// band and a cell above the highest surface row, and a sample becomes active type 2
			// when all four orthogonal neighbours are active type 0.
			AddGenerationPass("Grass", (GenerationProgress progress) => {
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.002); i++) {
					int num1331 = WorldGen.genRand.Next(1, Main.maxTilesX - 1);
					int num1332 = WorldGen.genRand.Next((int)WorldGen.worldSurfaceLow, (int)this.worldSurfaceHigh);
					// The clamp keeps the y + 1 neighbour read inside the map.
					if (num1332 >= Main.maxTilesY)
						num1332 = Main.maxTilesY - 2;
					if (Main.tile[num1331 - 1, num1332].active() && Main.tile[num1331 - 1, num1332].type == 0 && Main.tile[num1331 + 1, num1332].active() && Main.tile[num1331 + 1, num1332].type == 0 && Main.tile[num1331, num1332 - 1].active() && Main.tile[num1331, num1332 - 1].type == 0 && Main.tile[num1331, num1332 + 1].active() && Main.tile[num1331, num1332 + 1].type == 0) {
						Main.tile[num1331, num1332].active(true);
						Main.tile[num1331, num1332].type = 2;
					}
					num1331 = WorldGen.genRand.Next(1, Main.maxTilesX - 1);
					num1332 = WorldGen.genRand.Next(0, (int)WorldGen.worldSurfaceLow);
					if (num1332 >= Main.maxTilesY)
						num1332 = Main.maxTilesY - 2;
					if (Main.tile[num1331 - 1, num1332].active() && Main.tile[num1331 - 1, num1332].type == 0 && Main.tile[num1331 + 1, num1332].active() && Main.tile[num1331 + 1, num1332].type == 0 && Main.tile[num1331, num1332 - 1].active() && Main.tile[num1331, num1332 - 1].type == 0 && Main.tile[num1331, num1332 + 1].active() && Main.tile[num1331, num1332 + 1].type == 0) {
						Main.tile[num1331, num1332].active(true);
						Main.tile[num1331, num1332].type = 2;
					}
				}
			});
		}

		private void MudCavesToGrass() {
			// The first sweep calls SpreadGrass from type 59 to type 60 at every active tile,
			// resetting grassSpread each time. The second sweep, 10 cells in from each edge,
			// measures each active tile's cluster with tileCounter and calls tileCounterKill when
			// the count is below tileCounterMax. Progress runs 0 to 0.2, then 0.2 to 1.
			AddGenerationPass("Mud Caves To Grass", (GenerationProgress progress) => {
				progress.Message = Lang.gen[77];
				for (int num1390 = 0; num1390 < Main.maxTilesX; num1390++) {
					for (int num1391 = 0; num1391 < Main.maxTilesY; num1391++) {
						if (Main.tile[num1390, num1391].active()) {
							Terraria.WorldGen.grassSpread = 0;
							Terraria.WorldGen.SpreadGrass(num1390, num1391, 59, 60, true, 0);
						}
						progress.Set(0.2f * ((float)(num1390 * Main.maxTilesY + num1391) / (float)(Main.maxTilesX * Main.maxTilesY)));
					}
				}
				for (int num1392 = 10; num1392 < Main.maxTilesX - 10; num1392++) {
					for (int num1393 = 10; num1393 < Main.maxTilesY - 10; num1393++) {
						if (Main.tile[num1392, num1393].active()) {
							int num1394 = Terraria.WorldGen.tileCounter(num1392, num1393);
							if (num1394 < Terraria.WorldGen.tileCounterMax) {
								Terraria.WorldGen.tileCounterKill();
							}
						}
						float num1395 = (float)((num1392 - 10) * (Main.maxTilesY - 20) + (num1393 - 10)) / (float)((Main.maxTilesX - 20) * (Main.maxTilesY - 20));
						progress.Set(0.2f + num1395 * 0.8f);
					}
				}

			});
		}

		private void MudCavesToGrass2() {
			// Goes back to each site recorded by the mountain pass and runs CaveOpenater and
			// Cavinator on it, with a size of 40 to 49. With no recorded sites it does nothing.
			AddGenerationPass("Mud Caves To Grass", (GenerationProgress progress) => {
				progress.Message = Lang.gen[21];

				for (int k = 0; k < Terraria.WorldGen.numMCaves; k++) {
					int num1631 = Terraria.WorldGen.mCaveX[k];
					int num1632 = Terraria.WorldGen.mCaveY[k];
					Terraria.WorldGen.CaveOpenater(num1631, num1632);
					Terraria.WorldGen.Cavinator(num1631, num1632, Terraria.WorldGen.genRand.Next(40, 50));
				}
			});
		}

		private void MudToDirt() {
			// (int)(600000 × 0.001) gives 600 runners of type 59, placed from the shallowest
			// cavern row to the bottom.
			AddGenerationPass("Mud To Dirt", (GenerationProgress progress) => {
				progress.Message = Lang.gen[14];
				for (int num1346 = 0; num1346 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.001); num1346++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), Terraria.WorldGen.genRand.Next(2, 6), Terraria.WorldGen.genRand.Next(2, 40), 59, false, 0f, 0f);
				}
			});
		}
		#endregion

		private void PreHardmodeOres() {
			// Places each tier in depth bands, each with its own density. On 1000 by 600 the
			// runner counts are copper 36, 48 and 120, iron 18, 48 and 120, silver 15, 90 and 102,
			// and gold 72 and 72, using the tier fields after Reset's coin flips.
			AddGenerationPass("Shinies", (GenerationProgress progress) => {
				progress.Message = Lang.gen[16];
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 6E-05); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)Terraria.WorldGen.worldSurfaceLow, (int)this.worldSurfaceHigh), Terraria.WorldGen.genRand.Next(3, 6), Terraria.WorldGen.genRand.Next(2, 6), this.copper, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 8E-05); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)this.worldSurfaceHigh, (int)this.rockLayerHigh), Terraria.WorldGen.genRand.Next(3, 7), Terraria.WorldGen.genRand.Next(3, 7), this.copper, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.0002); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), Terraria.WorldGen.genRand.Next(4, 9), Terraria.WorldGen.genRand.Next(4, 8), this.copper, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 3E-05); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)Terraria.WorldGen.worldSurfaceLow, (int)this.worldSurfaceHigh), Terraria.WorldGen.genRand.Next(3, 7), Terraria.WorldGen.genRand.Next(2, 5), this.iron, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 8E-05); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)this.worldSurfaceHigh, (int)this.rockLayerHigh), Terraria.WorldGen.genRand.Next(3, 6), Terraria.WorldGen.genRand.Next(3, 6), this.iron, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.0002); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), Terraria.WorldGen.genRand.Next(4, 9), Terraria.WorldGen.genRand.Next(4, 8), this.iron, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 2.6E-05); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)this.worldSurfaceHigh, (int)this.rockLayerHigh), Terraria.WorldGen.genRand.Next(3, 6), Terraria.WorldGen.genRand.Next(3, 6), this.silver, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.00015); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), Terraria.WorldGen.genRand.Next(4, 9), Terraria.WorldGen.genRand.Next(4, 8), this.silver, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.00017); i++) {
					// This silver band and the last gold band draw from row 0 down to
					// worldSurfaceLow, the highest surface row; the gold band stops 20 rows
					// higher.
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next(0, (int)Terraria.WorldGen.worldSurfaceLow), Terraria.WorldGen.genRand.Next(4, 9), Terraria.WorldGen.genRand.Next(4, 8), this.silver, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.00012); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), Terraria.WorldGen.genRand.Next(4, 8), Terraria.WorldGen.genRand.Next(4, 8), this.gold, false, 0f, 0f);
				}
				for (int i = 0; i < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 0.00012); i++) {
					Terraria.WorldGen.TileRunner(Terraria.WorldGen.genRand.Next(0, Main.maxTilesX), Terraria.WorldGen.genRand.Next(0, (int)Terraria.WorldGen.worldSurfaceLow - 20), Terraria.WorldGen.genRand.Next(4, 8), Terraria.WorldGen.genRand.Next(4, 8), this.gold, false, 0f, 0f);
				}
			});
		}

		/// <summary>
		/// Not a pass: it runs when called and reads WorldGen.crimson and rockLayerLow as they
		/// stand at that moment. On 1000 by 600 it fires 12 runners.
		/// </summary>
		private void DemonOres() {
			if (WorldGen.crimson) {
				for (int num1609 = 0; num1609 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 2E-05); num1609++) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), WorldGen.genRand.Next(2, 4), WorldGen.genRand.Next(3, 6), TileID.Crimtane, false, 0f, 0f);
				}
			}
			else {
				for (int num1610 = 0; num1610 < (int)((double)Main.maxTilesX * (double)Main.maxTilesY * 2E-05); num1610++) {
					WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), WorldGen.genRand.Next(2, 4), WorldGen.genRand.Next(3, 6), TileID.Demonite, false, 0f, 0f);
				}
			}
		}

		/// <summary>
		/// Pass version with an explicit count and a strength multiplier applied to both ranges.
		/// Crimtane is drawn from worldSurfaceLow down, Demonite only from rockLayerLow down.
		/// </summary>
		private void DemonOres(int numSpawns, int strengthMod = 1) {
			AddGenerationPass("Demon Ores", (GenerationProgress progress) => {
				progress.Message = Lang.gen[16];
				int min = 2 * strengthMod;
				int max = 4 * strengthMod;
				int stMin = 3 * strengthMod;
				int stMax = 4 * strengthMod;

				if (WorldGen.crimson) {
					for (int i = 0; i < numSpawns; i++) {
						WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)WorldGen.worldSurfaceLow, Main.maxTilesY), WorldGen.genRand.Next(min, max), WorldGen.genRand.Next(stMin, stMax), TileID.Crimtane, false, 0f, 0f);
					}
				}
				else {
					for (int j = 0; j < numSpawns; j++) {
						WorldGen.TileRunner(WorldGen.genRand.Next(0, Main.maxTilesX), WorldGen.genRand.Next((int)this.rockLayerLow, Main.maxTilesY), WorldGen.genRand.Next(min, max), WorldGen.genRand.Next(stMin, stMax), TileID.Demonite, false, 0f, 0f);
					}
				}
			});
		}

		private void DirtRockWallRunner() {
			// Samples as many random cells as the map is wide, between row 10 and
			// Main.worldSurface, and runs DirtyRockRunner from each one that has wall 2.
			AddGenerationPass("Dirt Rock Wall Runner", (GenerationProgress progress) => {
				for (int num1155 = 0; num1155 < Main.maxTilesX; num1155++) {
					int num1156 = WorldGen.genRand.Next(10, Main.maxTilesX - 10);
					int num1157 = WorldGen.genRand.Next(10, (int)Main.worldSurface);
					if (Main.tile[num1156, num1157].wall == 2) {
						WorldGen.DirtyRockRunner(num1156, num1157);
					}
				}
			});
		}
		#region Plants
		private void LivingTrees() {
			// maxTrees is Next(0, (int)(3 × width / 4200)), which is Next(0, 0) = 0 for width
			// 1000, so no tree is tried. A tree needs a column 300 or more from the edges and
			// outside the centre ±100, type 0 ground below row 150, and no type 41, 43, 44, 189 or
			// 196 in the 100 by 100 box around it.
			AddGenerationPass("Living Trees", (GenerationProgress progress) => {
				float scale = Main.maxTilesX / 4200f;
				int maxTrees = WorldGen.genRand.Next(0, (int)(3 * scale));
				int maxTries = 0;
				while (maxTries < maxTrees) {
					bool flag26 = false;
					int num1080 = 0;
					while (!flag26) {
						num1080++;
						if (num1080 > 1000) {
							flag26 = true;
						}
						int num1081 = WorldGen.genRand.Next(300, Main.maxTilesX - 300);
						if (num1081 <= Main.maxTilesX / 2 - 100 || num1081 >= Main.maxTilesX / 2 + 100) {
							int num1082 = 0;
							while (!Main.tile[num1081, num1082].active() && num1082 < Main.worldSurface) {
								num1082++;
							}
							if (Main.tile[num1081, num1082].type == 0) {
								num1082 += -1;
								if (num1082 > 150) {
									bool flag27 = true;
									for (int num1083 = num1081 - 50; num1083 < num1081 + 50; num1083++) {
										for (int num1084 = num1082 - 50; num1084 < num1082 + 50; num1084++) {
											if (Main.tile[num1083, num1084].active()) {
												int type = Main.tile[num1083, num1084].type;
												if (type == 41 || type == 43 || type == 44 || type == 189 || type == 196) {
													flag27 = false;
												}
											}
										}
									}

									if (flag27)
										flag26 = WorldGen.GrowLivingTree(num1081, num1082);
								}

							}
						}
					}
					maxTries++;
				}
				// Type 192 is marked as not solid once tree growing is done.
				Main.tileSolid[192] = false;
			});

			// For cells of type 191 or beside one, sets wall 78 when all four diagonal cells are
			// type 191 or already have wall 78; the two != tests pick only the corners of the 3 by
			// 3 block. Rows are scanned top to bottom, so a wall set on one row can satisfy the
			// test on the next.
			AddGenerationPass("Wood Tree Walls", (GenerationProgress progress) => {
				for (int num1155 = 25; num1155 < Main.maxTilesX - 25; num1155++) {
					for (int num1156 = 25; (double)num1156 < Main.worldSurface; num1156++) {
						if (Main.tile[num1155, num1156].type == 191 || Main.tile[num1155, num1156 - 1].type == 191 || Main.tile[num1155 - 1, num1156].type == 191 || Main.tile[num1155 + 1, num1156].type == 191 || Main.tile[num1155, num1156 + 1].type == 191) {
							bool flag72 = true;
							for (int num1157 = num1155 - 1; num1157 <= num1155 + 1; num1157++) {
								for (int num1158 = num1156 - 1; num1158 <= num1156 + 1; num1158++) {
									if (num1157 != num1155 && num1158 != num1156) {
										if (Main.tile[num1157, num1158].type != 191 && Main.tile[num1157, num1158].wall != 78) {
											flag72 = false;
										}
									}
								}
							}
							if (flag72) {
								Main.tile[num1155, num1156].wall = 78; // Tree walls
							}
						}
					}
				}
			});
		}
		#endregion

		private void Lakes() {
			// The lake count is Next(2, (int)(width × 0.005)), 2 to 4 for width 1000. Columns are
			// drawn from 300 to width − 301 outside the centre ±100, so 300..400 or 600..699 for
			// width 1000. Lakinater starts at the first active tile found scanning down from 20
			// rows above worldSurfaceLow.
			AddGenerationPass("Lakes", (GenerationProgress progress) => {
				progress.Message = Lang.gen[19];
				int numLakes = WorldGen.genRand.Next(2, (int)(Main.maxTilesX * 0.005));
				for (int i = 0; i < numLakes; i++) {
					float num = (float)i / (float)numLakes;
					progress.Set(num);
					int num2 = WorldGen.genRand.Next(300, Main.maxTilesX - 300);
					for (; num2 > Main.maxTilesX / 2 - 100 && num2 < Main.maxTilesX / 2 + 100; num2 = WorldGen.genRand.Next(300, Main.maxTilesX - 300)) { }
					int j;
					for (j = (int)WorldGen.worldSurfaceLow - 20; !Main.tile[num2, j].active(); j++) { }
					WorldGen.Lakinater(num2, j);
				}
			});
		}

		/// <summary>
		/// Slopes and smooths exposed tile edges.
		/// </summary>
		private void SmoothWorld() {
			// Two sweeps, 20 cells in from every edge. The first skips types 48, 137, 232, 191,
			// 151 and 274: exposed solid surface tiles get slope 2 or 1 or a half brick where one
			// side drops away, lone tiles are removed, empty ledge cells get a copy of the tile
			// below plus a slope, and solid tiles over an empty cell get slope 3 or 4. The second
			// adds random corner slopes and flattens slopes that face a non-solid side.
			AddGenerationPass("Smooth World", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[60];
				for (int i = 20; (double)i < (double)Main.maxTilesX - 20.0; i++) {
					float num = (float)i / (float)Main.maxTilesX;
					progress.Set(num);
					for (int j = 20; (double)j < (double)Main.maxTilesY - 20.0; j++) {
						if (Main.tile[i, j].type != 48 && Main.tile[i, j].type != 137 && Main.tile[i, j].type != 232 && Main.tile[i, j].type != 191 && Main.tile[i, j].type != 151 && Main.tile[i, j].type != 274) {
							if (!Main.tile[i, j - 1].active()) {
								// CanBeClearedDuringGeneration keeps types not listed in that set
								// out of the reshaping.
								if (WorldGen.SolidTile(i, j) && Terraria.ID.TileID.Sets.CanBeClearedDuringGeneration[Main.tile[i, j].type]) {
									if (!Main.tile[i - 1, j].halfBrick() && !Main.tile[i + 1, j].halfBrick() && Main.tile[i - 1, j].slope() == 0 && Main.tile[i + 1, j].slope() == 0) {
										if (WorldGen.SolidTile(i, j + 1)) {
											if (!WorldGen.SolidTile(i - 1, j) && !Main.tile[i - 1, j + 1].halfBrick() && WorldGen.SolidTile(i - 1, j + 1) && WorldGen.SolidTile(i + 1, j) && !Main.tile[i + 1, j - 1].active()) {
												if (WorldGen.genRand.Next(2) == 0) {
													WorldGen.SlopeTile(i, j, 2);
												}
												else {
													WorldGen.PoundTile(i, j);
												}
											}
											else if (!WorldGen.SolidTile(i + 1, j) && !Main.tile[i + 1, j + 1].halfBrick() && WorldGen.SolidTile(i + 1, j + 1) && WorldGen.SolidTile(i - 1, j) && !Main.tile[i - 1, j - 1].active()) {
												if (WorldGen.genRand.Next(2) == 0) {
													WorldGen.SlopeTile(i, j, 1);
												}
												else {
													WorldGen.PoundTile(i, j);
												}
											}
											else if (WorldGen.SolidTile(i + 1, j + 1) && WorldGen.SolidTile(i - 1, j + 1) && !Main.tile[i + 1, j].active() && !Main.tile[i - 1, j].active()) {
												WorldGen.PoundTile(i, j);
											}
											if (WorldGen.SolidTile(i, j)) {
												if (WorldGen.SolidTile(i - 1, j) && WorldGen.SolidTile(i + 1, j + 2) && !Main.tile[i + 1, j].active() && !Main.tile[i + 1, j + 1].active() && !Main.tile[i - 1, j - 1].active()) {
													WorldGen.KillTile(i, j, false, false, false);
												}
												else if (WorldGen.SolidTile(i + 1, j) && WorldGen.SolidTile(i - 1, j + 2) && !Main.tile[i - 1, j].active() && !Main.tile[i - 1, j + 1].active() && !Main.tile[i + 1, j - 1].active()) {
													WorldGen.KillTile(i, j, false, false, false);
												}
												else if (!Main.tile[i - 1, j + 1].active() && !Main.tile[i - 1, j].active() && WorldGen.SolidTile(i + 1, j) && !WorldGen.SolidTile(i, j + 2)) {
													if (WorldGen.genRand.Next(5) == 0) {
														WorldGen.KillTile(i, j, false, false, false);
													}
													else if (WorldGen.genRand.Next(5) == 0) {
														WorldGen.PoundTile(i, j);
													}
													else {
														WorldGen.SlopeTile(i, j, 2);
													}
												}
												else if (!Main.tile[i + 1, j + 1].active() && !Main.tile[i + 1, j].active() && WorldGen.SolidTile(i - 1, j) && !WorldGen.SolidTile(i, j + 2)) {
													if (WorldGen.genRand.Next(5) == 0) {
														WorldGen.KillTile(i, j, false, false, false);
													}
													else if (WorldGen.genRand.Next(5) == 0) {
														WorldGen.PoundTile(i, j);
													}
													else {
														WorldGen.SlopeTile(i, j, 1);
													}
												}
											}
										}
										// A solid tile with neither horizontal neighbour active is
										// removed, whatever the slope steps above decided.
										if (WorldGen.SolidTile(i, j) && !Main.tile[i - 1, j].active() && !Main.tile[i + 1, j].active()) {
											WorldGen.KillTile(i, j, false, false, false);
										}
									}
								}
								else if (!Main.tile[i, j].active() && Main.tile[i, j + 1].type != 151 && Main.tile[i, j + 1].type != 274) {
									if (Main.tile[i + 1, j].type != 190 && Main.tile[i + 1, j].type != 48 && Main.tile[i + 1, j].type != 232 && WorldGen.SolidTile(i - 1, j + 1) && WorldGen.SolidTile(i + 1, j) && !Main.tile[i - 1, j].active() && !Main.tile[i + 1, j - 1].active()) {
										WorldGen.PlaceTile(i, j, (int)Main.tile[i, j + 1].type, false, false, -1, 0);
										if (WorldGen.genRand.Next(2) == 0) {
											WorldGen.SlopeTile(i, j, 2);
										}
										else {
											WorldGen.PoundTile(i, j);
										}
									}
									if (Main.tile[i - 1, j].type != 190 && Main.tile[i - 1, j].type != 48 && Main.tile[i - 1, j].type != 232 && WorldGen.SolidTile(i + 1, j + 1) && WorldGen.SolidTile(i - 1, j) && !Main.tile[i + 1, j].active() && !Main.tile[i - 1, j - 1].active()) {
										WorldGen.PlaceTile(i, j, (int)Main.tile[i, j + 1].type, false, false, -1, 0);
										if (WorldGen.genRand.Next(2) == 0) {
											WorldGen.SlopeTile(i, j, 1);
										}
										else {
											WorldGen.PoundTile(i, j);
										}
									}
								}
							}
							else if (!Main.tile[i, j + 1].active() && WorldGen.genRand.Next(2) == 0 && WorldGen.SolidTile(i, j) && !Main.tile[i - 1, j].halfBrick() && !Main.tile[i + 1, j].halfBrick() && Main.tile[i - 1, j].slope() == 0 && Main.tile[i + 1, j].slope() == 0 && !WorldGen.SolidTile(i, j - 1)) {
								if (WorldGen.SolidTile(i - 1, j) && !WorldGen.SolidTile(i + 1, j) && !WorldGen.SolidTile(i - 1, j - 1)) {
									WorldGen.SlopeTile(i, j, 3);
								}
								else if (WorldGen.SolidTile(i + 1, j) && !WorldGen.SolidTile(i - 1, j) && !WorldGen.SolidTile(i + 1, j - 1)) {
									WorldGen.SlopeTile(i, j, 4);
								}
							}
						}
					}
				}
				for (int k = 20; (double)k < (double)Main.maxTilesX - 20.0; k++) {
					for (int l = 20; (double)l < (double)Main.maxTilesY - 20.0; l++) {
						if (WorldGen.genRand.Next(2) == 0 && !Main.tile[k, l - 1].active() && Main.tile[k, l].type != 137 && Main.tile[k, l].type != 48 && Main.tile[k, l].type != 232 && Main.tile[k, l].type != 191 && Main.tile[k, l].type != 151 && Main.tile[k, l].type != 274 && Main.tile[k, l].type != 75 && Main.tile[k, l].type != 76 && WorldGen.SolidTile(k, l) && Main.tile[k - 1, l].type != 137 && Main.tile[k + 1, l].type != 137) {
							if (WorldGen.SolidTile(k, l + 1) && WorldGen.SolidTile(k + 1, l) && !Main.tile[k - 1, l].active()) {
								WorldGen.SlopeTile(k, l, 2);
							}
							if (WorldGen.SolidTile(k, l + 1) && WorldGen.SolidTile(k - 1, l) && !Main.tile[k + 1, l].active()) {
								WorldGen.SlopeTile(k, l, 1);
							}
						}
						// Slopes 1 and 2 whose side neighbour is not solid are set back to 0 and
						// the tile is pounded instead.
						if (Main.tile[k, l].slope() == 1 && !WorldGen.SolidTile(k - 1, l)) {
							WorldGen.SlopeTile(k, l, 0);
							WorldGen.PoundTile(k, l);
						}
						if (Main.tile[k, l].slope() == 2 && !WorldGen.SolidTile(k + 1, l)) {
							WorldGen.SlopeTile(k, l, 0);
							WorldGen.PoundTile(k, l);
						}
					}
				}
				// The solid flags change only after both sweeps, so every SolidTile check above
				// used the earlier settings.
				Main.tileSolid[137] = true;
				Main.tileSolid[190] = false;
				Main.tileSolid[192] = false;
			});
		}

		private void Waterfalls() {
			// First half: a solid tile on solid ground, with both sides empty and liquid on one of
			// them, is pounded, unless its column holds a half brick from 8..19 rows above to
			// 8..19 rows below; types 75 and 76 only pass on a 1-in-10 roll. Second half pounds a
			// solid tile with one open side and a half brick on the other side that has liquid two
			// cells away, skipping types 48 and 232.
			AddGenerationPass("Waterfalls", (GenerationProgress progress) => {
				progress.Message = Lang.gen[69];
				for (int num1154 = 20; num1154 < Main.maxTilesX - 20; num1154++) {
					float num1155 = (float)num1154 / (float)Main.maxTilesX;
					progress.Set(num1155 * 0.5f);
					for (int num1156 = 20; num1156 < Main.maxTilesY - 20; num1156++) {
						if (WorldGen.SolidTile(num1154, num1156) && !Main.tile[num1154 - 1, num1156].active() && WorldGen.SolidTile(num1154, num1156 + 1) && !Main.tile[num1154 + 1, num1156].active() && (Main.tile[num1154 - 1, num1156].liquid > 0 || Main.tile[num1154 + 1, num1156].liquid > 0)) {
							bool flag30 = true;
							int num1157 = WorldGen.genRand.Next(8, 20);
							int num1158 = WorldGen.genRand.Next(8, 20);
							num1157 = num1156 - num1157;
							num1158 += num1156;
							for (int num1159 = num1157; num1159 <= num1158; num1159++) {
								if (Main.tile[num1154, num1159].halfBrick()) {
									flag30 = false;
								}
							}
							if ((Main.tile[num1154, num1156].type == 75 || Main.tile[num1154, num1156].type == 76) && WorldGen.genRand.Next(10) != 0) {
								flag30 = false;
							}
							if (flag30) {
								WorldGen.PoundTile(num1154, num1156);
							}
						}
					}
				}
				for (int num1160 = 20; num1160 < Main.maxTilesX - 20; num1160++) {
					float num1161 = (float)num1160 / (float)Main.maxTilesX;
					progress.Set(num1161 * 0.5f + 0.5f);
					for (int num1162 = 20; num1162 < Main.maxTilesY - 20; num1162++) {
						if ((Main.tile[num1160, num1162].type != 48 && Main.tile[num1160, num1162].type != 232) && WorldGen.SolidTile(num1160, num1162) && WorldGen.SolidTile(num1160, num1162 + 1)) {
							if (!WorldGen.SolidTile(num1160 + 1, num1162) && Main.tile[num1160 - 1, num1162].halfBrick() && Main.tile[num1160 - 2, num1162].liquid > 0) {
								WorldGen.PoundTile(num1160, num1162);
							}
							if (!WorldGen.SolidTile(num1160 - 1, num1162) && Main.tile[num1160 + 1, num1162].halfBrick() && Main.tile[num1160 + 2, num1162].liquid > 0) {
								WorldGen.PoundTile(num1160, num1162);
							}
						}
					}
				}
			});
		}

		private void Traps() {
			// (int)(width × 0.05) gives 50 traps. Each one samples up to 1000 cells from
			// Main.worldSurface to 300 rows above the bottom, only where there is no wall, and
			// stops at the first placeTrap that succeeds.
			AddGenerationPass("Traps", (GenerationProgress progress) => {
				progress.Message = Lang.gen[34];
				for (int num1072 = 0; num1072 < (int)(Main.maxTilesX * 0.05); num1072++) {
					float num1073 = (float)(num1072 / (Main.maxTilesX * 0.05));
					progress.Set(num1073);
					int num1074 = 0;
					while (num1074 < 1000) {
						int num1075 = WorldGen.genRand.Next(200, Main.maxTilesX - 200);
						int num1076 = WorldGen.genRand.Next((int)Main.worldSurface, Main.maxTilesY - 300);
						if (Main.tile[num1075, num1076].wall == 0 && WorldGen.placeTrap(num1075, num1076, -1)) {
							break;
						}
						num1074++;
					}
				}
			});
		}

		/// <summary>
		/// Modern mineable moss patches.
		/// Not to be confused with Classic Moss.
		/// </summary>
		private void Moss() {
			// Four moss stages, followed by a spreading sweep: seeded spreads in cave pockets,
			// single stone swaps, swaps of stone tiles that are enclosed on all four sides, and
			// type 381 near water. The last sweep spreads each moss tile onto the adjacent type 1
			// tiles.
			AddGenerationPass("Moss", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[61];
				WorldGen.randMoss();
				WorldGen.maxTileCount = 2500;
				for (int num10 = 0; num10 < (int)((double)Main.maxTilesX * 0.01); num10++) {
					float num11 = (float)((double)num10 / ((double)Main.maxTilesX * 0.01));
					progress.Set(num11);
					int num12 = 0;
					int num13 = WorldGen.genRand.Next(200, Main.maxTilesX - 200);
					int num14 = WorldGen.genRand.Next((int)(Main.worldSurface + Main.rockLayer) / 2, WorldGen.waterLine);
					int num15 = WorldGen.countTiles(num13, num14, false, false);
					// A pocket is rejected when countTiles reports 2500 or more cells or fewer
					// than 10, any lava or ice, or no rock. Retries draw from rockLayer + 30 down
					// to 230 rows above the bottom, row 370 on a 600-row map, and stop after 1000.
					while ((num15 >= 2500 || num15 < 10 || WorldGen.lavaCount > 0 || WorldGen.iceCount > 0 || WorldGen.rockCount == 0) && num12 < 1000) {
						num12++;
						num13 = WorldGen.genRand.Next(200, Main.maxTilesX - 200);
						num14 = WorldGen.genRand.Next((int)Main.rockLayer + 30, Main.maxTilesY - 230);
						num15 = WorldGen.countTiles(num13, num14, false, false);
					}
					if (num12 < 1000) {
						WorldGen.setMoss(num13, num14);
						WorldGen.Spread.Moss(num13, num14);
					}
				}

				for (int num17 = 0; num17 < Main.maxTilesX; num17++) {
					int num18 = WorldGen.genRand.Next(50, Main.maxTilesX - 50);
					int num19 = WorldGen.genRand.Next((int)(Main.worldSurface + Main.rockLayer) / 2, WorldGen.lavaLine);
					if (Main.tile[num18, num19].type == 1) {
						WorldGen.setMoss(num18, num19);
						Main.tile[num18, num19].type = WorldGen.mossTile;
					}
				}
				// Loops until 5% of the width, 50 tiles for width 1000, of enclosed type 1 have
				// become moss; the counter only drops on a success.
				for (float num20 = (float)Main.maxTilesX * 0.05f; num20 > 0f; ) {
					int num21 = WorldGen.genRand.Next(50, Main.maxTilesX - 50);
					int num22 = WorldGen.genRand.Next((int)(Main.worldSurface + Main.rockLayer) / 2, WorldGen.lavaLine);
					if (Main.tile[num21, num22].type == 1 && Main.tile[num21 - 1, num22].active() && Main.tile[num21 + 1, num22].active() && Main.tile[num21, num22 - 1].active() && Main.tile[num21, num22 + 1].active()) {
						WorldGen.setMoss(num21, num22);
						Main.tile[num21, num22].type = WorldGen.mossTile;
						num20 -= 1f;
					}
				}
				// A budget of 6.5% of the width. Each conversion to type 381 costs 1, while an
				// enclosed stone tile with 20 or fewer water cells in its 50 by 50 box costs
				// 0.002, so 500 such misses use up one unit.
				for (float num23 = (float)Main.maxTilesX * 0.065f; num23 > 0f; ) {
					int num24 = WorldGen.genRand.Next(50, Main.maxTilesX - 50);
					int num25 = WorldGen.genRand.Next(WorldGen.waterLine, Main.hellLevel);
					if (Main.tile[num24, num25].type == 1 && Main.tile[num24 - 1, num25].active() && Main.tile[num24 + 1, num25].active() && Main.tile[num24, num25 - 1].active() && Main.tile[num24, num25 + 1].active()) {
						int num26 = 25;
						int num27 = 0;
						for (int num28 = num24 - num26; num28 < num24 + num26; num28++) {
							for (int num29 = num25 - num26; num29 < num25 + num26; num29++) {
								if (Main.tile[num28, num29].liquid > 0 && !Main.tile[num28, num29].lava()) {
									num27++;
								}
							}
						}
						if (num27 > 20) {
							Main.tile[num24, num25].type = 381;
							num23 -= 1f;
						}
						else {
							num23 -= 0.002f;
						}
					}
				}
				for (int num30 = 0; num30 < Main.maxTilesX; num30++) {
					for (int num31 = 0; num31 < Main.maxTilesY; num31++) {
						if (Main.tile[num30, num31].active() && Main.tileMoss[(int)Main.tile[num30, num31].type]) {
							for (int num32 = 0; num32 < 4; num32++) {
								int num33 = num30;
								int num34 = num31;
								if (num32 == 0) {
									num33--;
								}
								if (num32 == 1) {
									num33++;
								}
								if (num32 == 2) {
									num34--;
								}
								if (num32 == 3) {
									num34++;
								}
								// If SpreadGrass throws, the same spread is tried once more with
								// its fifth argument set to false.
								try {
									WorldGen.grassSpread = 0;
									WorldGen.SpreadGrass(num33, num34, 1, (int)Main.tile[num30, num31].type, true, 0);
								} catch {
									WorldGen.grassSpread = 0;
									WorldGen.SpreadGrass(num33, num34, 1, (int)Main.tile[num30, num31].type, false, 0);
								}
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Plants cacti in the middle of the world and sea plants near the edges on surface sand.
		/// </summary>
		private void Moss2() {
			// Works on the first surface tile of type 53 whose cell above is empty and has no
			// wall. Cacti go in the centre span on 1 column in 8; on the outer 275 columns of each
			// side, 1 column in 4 gets type 81 or 324 under deep liquid, or type 324 in dry air.
			// For width 1000 the centre span is 400..599, so columns 275..399 and 600..724 get
			// nothing.
			AddGenerationPass("Moss", (GenerationProgress progress) => {
				progress.Message = Lang.gen[38];
				int centerChance = 8;
				int centerMargin = 400;
				int edgeChance = 4;
				int edgeWidth = 275;
				for (int section = 0; section < 3; section++) {
					int start;
					int end;
					bool plantCactus;
					int chance;
					switch (section) {
						case 1:
						start = centerMargin;
						end = Main.maxTilesX - centerMargin;
						plantCactus = true;
						chance = centerChance;
						break;
						case 2:
						start = Main.maxTilesX - edgeWidth;
						end = Main.maxTilesX - 5;
						plantCactus = false;
						chance = edgeChance;
						break;
						default:
						start = 5;
						end = edgeWidth;
						plantCactus = false;
						chance = edgeChance;
						break;
					}
					for (int x = start; x < end; x++) {
						if (WorldGen.genRand.Next(chance) == 0) {
							for (int y = 0; (double)y < Main.worldSurface - 1.0; y++) {
								Tile tile = Main.tile[x, y];
								if (tile.active() && tile.type == 53) {
									Tile above = Main.tile[x, y - 1];
									if (!above.active() && above.wall == 0) {
										if (plantCactus) {
											WorldGen.PlantCactus(x, y);
											break;
										}
										// The three cells from 2 to 4 above the ground must all
										// hold 255 liquid. Otherwise a dry cell 2 above gives type
										// 324, and partly wet spots let the scan carry on down the
										// column.
										if (Main.tile[x, y - 2].liquid == 255 && Main.tile[x, y - 3].liquid == 255 && Main.tile[x, y - 4].liquid == 255) {
											if (WorldGen.genRand.Next(2) == 0) {
												WorldGen.PlaceTile(x, y - 1, 81, true, false, -1, 0);
												break;
											}
											WorldGen.PlaceTile(x, y - 1, 324, true, false, -1, WorldGen.genRand.Next(2));
											break;
										}
										if (Main.tile[x, y - 2].liquid == 0) {
											WorldGen.PlaceTile(x, y - 1, 324, true, false, -1, WorldGen.genRand.Next(2));
											break;
										}
									}
								}
							}
						}
					}
				}
			});
		}

		private void SettleLiquids() {
			// Runs up to 10 settling rounds with Liquid.quickSettle on, each updating until no
			// liquid is left active. Round 1 reports 0.33 to 0.66 from the largest settled
			// fraction seen so far; after each round progress is 0.66 + round × 0.1 / 3, about
			// 0.993 after round 10.
			AddGenerationPass("Settle Liquids", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[27];
				Liquid.QuickWater(3, -1, -1);
				WorldGen.WaterCheck();
				int num1041 = 0;
				Liquid.quickSettle = true;
				float num1042 = 0f;
				while (num1041 < 10) {
					int num1043 = Liquid.numLiquid + LiquidBuffer.numLiquidBuffer;
					num1041++;
					float num1044 = 0f;
					// num1042 counts updates over all rounds, and the inner loop breaks when it
					// equals 10000.
					while (Liquid.numLiquid > 0) {
						num1042 += 1f;
						if (num1042 == 10000f) {
							break;
						}
						float num1045 = (float)(num1043 - (Liquid.numLiquid + LiquidBuffer.numLiquidBuffer)) / (float)num1043;
						// If the liquid count grows, the baseline is raised so the fraction stays
						// at or below 1, and num1044 stops the reported value from going
						// backwards.
						if (Liquid.numLiquid + LiquidBuffer.numLiquidBuffer > num1043) {
							num1043 = Liquid.numLiquid + LiquidBuffer.numLiquidBuffer;
						}
						if (num1045 > num1044) {
							num1044 = num1045;
						}
						else {
							num1045 = num1044;
						}
						if (num1041 == 1) {
							progress.Set(num1045 / 3f + 0.33f);
						}
						Liquid.UpdateLiquid();
					}
					WorldGen.WaterCheck();
					progress.Set((float)num1041 * 0.1f / 3f + 0.66f);
				}
				Liquid.quickSettle = false;
				Liquid.superStuckCount = 0;

				Main.tileSolid[190] = true;
			});
		}

		private void CleanUpDirt() {
			// Two sweeps over the area above Main.worldSurface, left to right and then right to
			// left. Each strips walls 2, 40 and 64 from the open sky down to the first solid tile,
			// and clears walls 2 and 40 on the neighbours one column away every time and two or
			// three columns away on a coin flip. The left sweep skips the neighbour clearing at
			// tiles of types 53, 112 and 234, the right sweep only at type 53.
			AddGenerationPass("Clean Up Dirt", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[25];

				#region Cleanup Left
				for (int num1049 = 3; num1049 < Main.maxTilesX - 3; num1049++) {
					float num1050 = (float)num1049 / (float)Main.maxTilesX;
					progress.Set(0.5f * num1050);
					bool flag = true;
					for (int num1052 = 0; (double)num1052 < Main.worldSurface; num1052++) {
						if (flag) {
							if (Main.tile[num1049, num1052].wall == 2 || Main.tile[num1049, num1052].wall == 40 || Main.tile[num1049, num1052].wall == 64) {
								Main.tile[num1049, num1052].wall = 0;
							}
							if (Main.tile[num1049, num1052].type != 53 && Main.tile[num1049, num1052].type != 112 && Main.tile[num1049, num1052].type != 234) {
								if (Main.tile[num1049 - 1, num1052].wall == 2 || Main.tile[num1049 - 1, num1052].wall == 40 || Main.tile[num1049 - 1, num1052].wall == 40) {
									Main.tile[num1049 - 1, num1052].wall = 0;
								}
								if ((Main.tile[num1049 - 2, num1052].wall == 2 || Main.tile[num1049 - 2, num1052].wall == 40 || Main.tile[num1049 - 2, num1052].wall == 40) && WorldGen.genRand.Next(2) == 0) {
									Main.tile[num1049 - 2, num1052].wall = 0;
								}
								if ((Main.tile[num1049 - 3, num1052].wall == 2 || Main.tile[num1049 - 3, num1052].wall == 40 || Main.tile[num1049 - 3, num1052].wall == 40) && WorldGen.genRand.Next(2) == 0) {
									Main.tile[num1049 - 3, num1052].wall = 0;
								}
								if (Main.tile[num1049 + 1, num1052].wall == 2 || Main.tile[num1049 + 1, num1052].wall == 40 || Main.tile[num1049 + 1, num1052].wall == 40) {
									Main.tile[num1049 + 1, num1052].wall = 0;
								}
								if ((Main.tile[num1049 + 2, num1052].wall == 2 || Main.tile[num1049 + 2, num1052].wall == 40 || Main.tile[num1049 + 2, num1052].wall == 40) && WorldGen.genRand.Next(2) == 0) {
									Main.tile[num1049 + 2, num1052].wall = 0;
								}
								if ((Main.tile[num1049 + 3, num1052].wall == 2 || Main.tile[num1049 + 3, num1052].wall == 40 || Main.tile[num1049 + 3, num1052].wall == 40) && WorldGen.genRand.Next(2) == 0) {
									Main.tile[num1049 + 3, num1052].wall = 0;
								}
								if (Main.tile[num1049, num1052].active()) {
									flag = false;
								}
							}
						}
						else if (Main.tile[num1049, num1052].wall == 0 && Main.tile[num1049, num1052 + 1].wall == 0 && Main.tile[num1049, num1052 + 2].wall == 0 && Main.tile[num1049, num1052 + 3].wall == 0 && Main.tile[num1049, num1052 + 4].wall == 0 && Main.tile[num1049 - 1, num1052].wall == 0 && Main.tile[num1049 + 1, num1052].wall == 0 && Main.tile[num1049 - 2, num1052].wall == 0 && Main.tile[num1049 + 2, num1052].wall == 0 && !Main.tile[num1049, num1052].active() && !Main.tile[num1049, num1052 + 1].active() && !Main.tile[num1049, num1052 + 2].active() && !Main.tile[num1049, num1052 + 3].active()) {
							flag = true;
						}
					}
				}
				#endregion
				#region Cleanup Right
				for (int num1056 = Main.maxTilesX - 5; num1056 >= 5; num1056--) {
					float num1057 = (float)num1056 / (float)Main.maxTilesX;
					// x counts down here, so 1 − 0.5 × x / width rises from about 0.5 to 1,
					// carrying on from the left sweep's 0 to 0.5.
					progress.Set(1f - 0.5f * num1057);
					bool flag2 = true;
					for (int num1059 = 0; (double)num1059 < Main.worldSurface; num1059++) {
						if (flag2) {
							if (Main.tile[num1056, num1059].wall == 2 || Main.tile[num1056, num1059].wall == 40 || Main.tile[num1056, num1059].wall == 64) {
								Main.tile[num1056, num1059].wall = 0;
							}
							if (Main.tile[num1056, num1059].type != 53) {
								if (Main.tile[num1056 - 1, num1059].wall == 2 || Main.tile[num1056 - 1, num1059].wall == 40 || Main.tile[num1056 - 1, num1059].wall == 40) {
									Main.tile[num1056 - 1, num1059].wall = 0;
								}
								if ((Main.tile[num1056 - 2, num1059].wall == 2 || Main.tile[num1056 - 2, num1059].wall == 40 || Main.tile[num1056 - 2, num1059].wall == 40) && WorldGen.genRand.Next(2) == 0) {
									Main.tile[num1056 - 2, num1059].wall = 0;
								}
								if ((Main.tile[num1056 - 3, num1059].wall == 2 || Main.tile[num1056 - 3, num1059].wall == 40 || Main.tile[num1056 - 3, num1059].wall == 40) && WorldGen.genRand.Next(2) == 0) {
									Main.tile[num1056 - 3, num1059].wall = 0;
								}
								if (Main.tile[num1056 + 1, num1059].wall == 2 || Main.tile[num1056 + 1, num1059].wall == 40 || Main.tile[num1056 + 1, num1059].wall == 40) {
									Main.tile[num1056 + 1, num1059].wall = 0;
								}
								if ((Main.tile[num1056 + 2, num1059].wall == 2 || Main.tile[num1056 + 2, num1059].wall == 40 || Main.tile[num1056 + 2, num1059].wall == 40) && WorldGen.genRand.Next(2) == 0) {
									Main.tile[num1056 + 2, num1059].wall = 0;
								}
								if ((Main.tile[num1056 + 3, num1059].wall == 2 || Main.tile[num1056 + 3, num1059].wall == 40 || Main.tile[num1056 + 3, num1059].wall == 40) && WorldGen.genRand.Next(2) == 0) {
									Main.tile[num1056 + 3, num1059].wall = 0;
								}
								if (Main.tile[num1056, num1059].active()) {
									flag2 = false;
								}
							}
						}
						else if (Main.tile[num1056, num1059].wall == 0 && Main.tile[num1056, num1059 + 1].wall == 0 && Main.tile[num1056, num1059 + 2].wall == 0 && Main.tile[num1056, num1059 + 3].wall == 0 && Main.tile[num1056, num1059 + 4].wall == 0 && Main.tile[num1056 - 1, num1059].wall == 0 && Main.tile[num1056 + 1, num1059].wall == 0 && Main.tile[num1056 - 2, num1059].wall == 0 && Main.tile[num1056 + 2, num1059].wall == 0 && !Main.tile[num1056, num1059].active() && !Main.tile[num1056, num1059 + 1].active() && !Main.tile[num1056, num1059 + 2].active() && !Main.tile[num1056, num1059 + 3].active()) {
							flag2 = true;
						}
					}
				}
				#endregion
			});
		}

		private void QuickCleanup() {
			// Types 137 and 130 are marked not solid first, so they give no support. Top-sloped or
			// half-brick tiles with no solid tile below, and bottom-sloped tiles with no solid
			// tile above, are deactivated, as are sloped or half tiles next to a type 137. Type 19
			// and types not in CanBeClearedDuringGeneration are kept.
			AddGenerationPass("Quick Cleanup", delegate (GenerationProgress progress) {
				Main.tileSolid[137] = false;
				Main.tileSolid[130] = false;
				for (int num = 0; num < Main.maxTilesX; num++) {
					for (int num2 = 0; num2 < Main.maxTilesY; num2++) {
						if (Main.tile[num, num2].type != 19 && Terraria.ID.TileID.Sets.CanBeClearedDuringGeneration[Main.tile[num, num2].type]) {
							if (Main.tile[num, num2].topSlope() || Main.tile[num, num2].halfBrick()) {
								if (!WorldGen.SolidTile(num, num2 + 1)) {
									Main.tile[num, num2].active(false);
								}
								if (Main.tile[num + 1, num2].type == 137 || Main.tile[num - 1, num2].type == 137) {
									Main.tile[num, num2].active(false);
								}
							}
							else if (Main.tile[num, num2].bottomSlope()) {
								if (!WorldGen.SolidTile(num, num2 - 1)) {
									Main.tile[num, num2].active(false);
								}
								if (Main.tile[num + 1, num2].type == 137 || Main.tile[num - 1, num2].type == 137) {
									Main.tile[num, num2].active(false);
								}
							}
						}
					}
				}
			});
		}

		private void SpreadGrass() {
			// In each column, spreads type 2 from a type 0 tile when it is the first active tile
			// after open cells with no wall, and stops once the row passes worldSurfaceHigh. A
			// cell that has a wall does not set flag17 again, so grass does not start under a
			// background wall. If SpreadGrass throws, it is tried again with its fifth argument
			// false.
			AddGenerationPass("Spreading Grass", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[37];
				for (int num985 = 0; num985 < Main.maxTilesX; num985++) {
					int num986 = num985;
					bool flag17 = true;
					for (int num987 = 0; (double)num987 < Main.worldSurface - 1.0; num987++) {
						if (Main.tile[num986, num987].active()) {
							if (flag17 && Main.tile[num986, num987].type == 0) {
								try {
									WorldGen.grassSpread = 0;
									WorldGen.SpreadGrass(num986, num987, 0, 2, true, 0);
								} catch {
									WorldGen.grassSpread = 0;
									WorldGen.SpreadGrass(num986, num987, 0, 2, false, 0);
								}
							}
							if ((double)num987 > this.worldSurfaceHigh) {
								break;
							}
							flag17 = false;
						}
						else if (Main.tile[num986, num987].wall == 0) {
							flag17 = true;
						}
					}
				}
			});
		}

		private void GrassWall() {
			// First sweep: on 1 cell in 4 above Main.worldSurface − 10, a type 2 tile on wall 2 or
			// 63 with an open, wall-free cell next to it spreads wall 63 via Wall2 from a
			// non-solid neighbour holding wall 2 or 15, provided countDirtTiles returns less than
			// 3500. Second sweep: turns 1 wall 63 in 10 into 65 and spreads grass on dirt tiles
			// whose wall is 63 or 65.
			AddGenerationPass("Grass Wall", delegate (GenerationProgress progress) {
				WorldGen.maxTileCount = 3500;
				for (int num1097 = 50; num1097 < Main.maxTilesX - 50; num1097++) {
					int num1098 = num1097;
					for (int num1099 = 0; num1099 < Main.worldSurface - 10.0; num1099++) {
						if (WorldGen.genRand.Next(4) == 0) {
							bool flag43 = false;
							int num1097b = -1;
							int num1098b = -1;
							if (Main.tile[num1098, num1099].active() && Main.tile[num1098, num1099].type == 2 && (Main.tile[num1098, num1099].wall == 2 || Main.tile[num1098, num1099].wall == 63)) {
								for (int num1100 = num1098 - 1; num1100 <= num1098 + 1; num1100++) {
									for (int num1101 = num1099 - 1; num1101 <= num1099 + 1; num1101++) {
										if (Main.tile[num1100, num1101].wall == 0 && !WorldGen.SolidTile(num1100, num1101)) {
											flag43 = true;
										}
									}
								}
								if (flag43) {
									for (int num1102 = num1098 - 1; num1102 <= num1098 + 1; num1102++) {
										for (int num1103 = num1099 - 1; num1103 <= num1099 + 1; num1103++) {
											if ((Main.tile[num1102, num1103].wall == 2 || Main.tile[num1102, num1103].wall == 15) && !WorldGen.SolidTile(num1102, num1103)) {
												// The scan goes by x, then y, so the last qualifying
												// neighbour, with the largest x and then the largest
												// y, becomes the origin of the spread.
												num1097b = num1102;
												num1098b = num1103;
											}
										}
									}
								}
							}
							if (flag43 && num1097b > -1 && num1098b > -1) {
								int num1104 = WorldGen.countDirtTiles(num1097b, num1098b);
								if (num1104 < WorldGen.maxTileCount) {
									try {
										WorldGen.Spread.Wall2(num1097b, num1098b, 63);
									} catch {
									}
								}
							}
						}
					}
				}
				for (int num1105 = 5; num1105 < Main.maxTilesX - 5; num1105++) {
					for (int num1106 = 10; (double)num1106 < Main.worldSurface - 1.0; num1106++) {
						if (Main.tile[num1105, num1106].wall == 63 && WorldGen.genRand.Next(10) == 0) {
							Main.tile[num1105, num1106].wall = 65;
						}
						if (Main.tile[num1105, num1106].active() && Main.tile[num1105, num1106].type == 0) {
							bool flag44 = false;
							for (int num1107 = num1105 - 1; num1107 <= num1105 + 1; num1107++) {
								for (int num1108 = num1106 - 1; num1108 <= num1106 + 1; num1108++) {
									if (Main.tile[num1105, num1106].wall == 63 || Main.tile[num1105, num1106].wall == 65) {
										flag44 = true;
										break;
									}
								}
							}
							if (flag44) {
								WorldGen.SpreadGrass(num1105, num1106, 0, 2, true, 0);
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Handles generating and planting trees.
		/// </summary>
		private void PlantNormalTrees() {
			// Grows (width × 0.003) groves, 3 for width 1000. Each covers 50 to 98 columns centred
			// on a random column and calls GrowEpicTree on every row from 20 to Main.worldSurface;
			// AddTrees runs once after all groves.
			AddGenerationPass("Planting Trees", (GenerationProgress progress) => {
				progress.Message = Lang.gen[40];
				for (int num1124 = 0; (double)num1124 < (double)Main.maxTilesX * 0.003; num1124++) {
					int num1125 = WorldGen.genRand.Next(50, Main.maxTilesX - 50);
					int num1126 = WorldGen.genRand.Next(25, 50);
					int num1127 = num1125 - num1126;
					while (num1127 < num1125 + num1126) {
						for (int i = 20; (double)i < Main.worldSurface; i++) {
							WorldGen.GrowEpicTree(num1127, i);
						}
						num1127++;
					}
				}
				WorldGen.AddTrees();
			});
		}

		private void PlantHerbs() {
			// Calls PlantAlch 1.7 × width times, 1700 for width 1000.
			AddGenerationPass("Herbs", (GenerationProgress progress) => {
				progress.Message = Lang.gen[41];
				for (int num1137 = 0; (double)num1137 < (double)Main.maxTilesX * 1.7; num1137++) {
					WorldGen.PlantAlch();
				}
			});
		}

		private void TileCleanUp(ushort dirt = 0) {
			// One sweep, 40 cells in from each edge. It turns empty, dry cells below non-solid
			// cells into type 373, 374 or 375 according to the kind of liquid found above or
			// below, plain, lava or honey. It also clears type 137 neighbours, removes type 162
			// tiles with no liquid below, drains walls 13 and 14, and rewrites types 31, 12, 21,
			// 28 and 26 as whole 2 by 2 or 3 by 2 blocks on solid ground.
			AddGenerationPass("Tile Cleanup", (delegate (GenerationProgress progress) {
				for (int num1011 = 40; num1011 < Main.maxTilesX - 40; num1011++) {
					for (int num1012 = 40; num1012 < Main.maxTilesY - 40; num1012++) {
						if (!Main.tile[num1011, num1012].active() && Main.tile[num1011, num1012].liquid == 0 && WorldGen.genRand.Next(3) != 0 && !WorldGen.SolidTile(num1011, num1012 - 1)) {
							int num1013 = WorldGen.genRand.Next(15, 21);
							for (int num1014 = num1012 - 2; num1014 >= num1012 - num1013; num1014--) {
								if (Main.tile[num1011, num1014].liquid >= 128) {
									int num1015 = 373;
									if (Main.tile[num1011, num1014].lava()) {
										num1015 = 374;
									}
									else if (Main.tile[num1011, num1014].honey()) {
										num1015 = 375;
									}
									// The chance falls with distance above: Next(d) ≤ 1 always
									// holds for d = 2 and holds 2 times in 10 for d = 10.
									int num1016 = num1012 - num1014;
									if (WorldGen.genRand.Next(num1016) <= 1) {
										Main.tile[num1011, num1012].type = (ushort)num1015;
										Main.tile[num1011, num1012].frameX = 0;
										Main.tile[num1011, num1012].frameY = 0;
										Main.tile[num1011, num1012].active(true);
										break;
									}
								}
							}
							if (!Main.tile[num1011, num1012].active()) {
								// Below the cell, the liquid must be 200 or more within 3 to 10
								// cells, and the chance is Next(3d) ≤ 1: 2 in 3 one cell down, 2
								// in 9 three cells down.
								num1013 = WorldGen.genRand.Next(3, 11);
								for (int num1017 = num1012 + 1; num1017 <= num1012 + num1013; num1017++) {
									if (Main.tile[num1011, num1017].liquid >= 200) {
										int num1018 = 373;
										if (Main.tile[num1011, num1017].lava()) {
											num1018 = 374;
										}
										else if (Main.tile[num1011, num1017].honey()) {
											num1018 = 375;
										}
										int num1019 = num1017 - num1012;
										if (WorldGen.genRand.Next(num1019 * 3) <= 1) {
											Main.tile[num1011, num1012].type = (ushort)num1018;
											Main.tile[num1011, num1012].frameX = 0;
											Main.tile[num1011, num1012].frameY = 0;
											Main.tile[num1011, num1012].active(true);
											break;
										}
									}
								}
							}
						}
						if (Main.tile[num1011, num1012].type == 137) {
							// For type 137 with frameY up to 52, frameX below 18 selects the left
							// neighbour and anything else the right one; that neighbour is
							// deactivated unless it is sloped or a half brick.
							if (Main.tile[num1011, num1012].frameY <= 52) {
								int num1020 = -1;
								if (Main.tile[num1011, num1012].frameX >= 18) {
									num1020 = 1;
								}
								if (!Main.tile[num1011 + num1020, num1012].halfBrick() && Main.tile[num1011 + num1020, num1012].slope() == 0) {
									Main.tile[num1011 + num1020, num1012].active(false);
								}
							}
						}
						else if (Main.tile[num1011, num1012].type == 162 && Main.tile[num1011, num1012 + 1].liquid == 0) {
							Main.tile[num1011, num1012].active(false);
						}
						if (Main.tile[num1011, num1012].wall == 13 || Main.tile[num1011, num1012].wall == 14) {
							Main.tile[num1011, num1012].liquid = 0;
						}
						if (Main.tile[num1011, num1012].type == 31) {
							// For type 31 the style taken from frameX is overwritten, becoming 1
							// when crimson and 0 otherwise; only the column and row offsets worked
							// out from frameX and frameY are kept.
							int num1021 = (int)(Main.tile[num1011, num1012].frameX / 18);
							int num1022 = 0;
							int num1023 = num1011;
							num1022 += num1021 / 2;
							int num1024;
							if (WorldGen.crimson) {
								num1024 = 1;
							}
							else {
								num1024 = 0;
							}
							num1022 = num1024;
							num1021 %= 2;
							num1023 -= num1021;
							int num1025 = (int)(Main.tile[num1011, num1012].frameY / 18);
							int num1026 = 0;
							int num1027 = num1012;
							num1026 += num1025 / 2;
							num1025 %= 2;
							num1027 -= num1025;
							for (int num1028 = 0; num1028 < 2; num1028++) {
								for (int num1029 = 0; num1029 < 2; num1029++) {
									int num1030 = num1023 + num1028;
									int num1031 = num1027 + num1029;
									Main.tile[num1030, num1031].active(true);
									Main.tile[num1030, num1031].slope(0);
									Main.tile[num1030, num1031].halfBrick(false);
									Main.tile[num1030, num1031].type = 31;
									Main.tile[num1030, num1031].frameX = (short)(num1028 * 18 + 36 * num1022);
									Main.tile[num1030, num1031].frameY = (short)(num1029 * 18 + 36 * num1026);
								}
							}
						}
						if (Main.tile[num1011, num1012].type == 12) {
							// frameX / 18 is the column index in the sheet, index / 2 the style
							// and index % 2 the offset from the block's left edge. Example: frameX
							// 54 gives index 3, style 1 and offset 1, so the block starts one
							// column to the left and its frames become 36 and 54.
							int num1032 = (int)(Main.tile[num1011, num1012].frameX / 18);
							int num1033 = 0;
							int num1034 = num1011;
							num1033 += num1032 / 2;
							num1032 %= 2;
							num1034 -= num1032;
							int num1035 = (int)(Main.tile[num1011, num1012].frameY / 18);
							int num1036 = 0;
							int num1037 = num1012;
							num1036 += num1035 / 2;
							num1035 %= 2;
							num1037 -= num1035;
							for (int num1038 = 0; num1038 < 2; num1038++) {
								for (int num1039 = 0; num1039 < 2; num1039++) {
									int num1040 = num1034 + num1038;
									int num1041 = num1037 + num1039;
									Main.tile[num1040, num1041].active(true);
									Main.tile[num1040, num1041].slope(0);
									Main.tile[num1040, num1041].halfBrick(false);
									Main.tile[num1040, num1041].type = 12;
									Main.tile[num1040, num1041].frameX = (short)(num1038 * 18 + 36 * num1033);
									Main.tile[num1040, num1041].frameY = (short)(num1039 * 18 + 36 * num1036);
								}
								// The row two below the scanned cell is made active, set to the
								// dirt type if its type is not solid or only solid on top, and
								// flattened.
								if (!Main.tile[num1034 + num1038, num1012 + 2].active()) {
									Main.tile[num1034 + num1038, num1012 + 2].active(true);
									if (!Main.tileSolid[(int)Main.tile[num1034 + num1038, num1012 + 2].type] || Main.tileSolidTop[(int)Main.tile[num1034 + num1038, num1012 + 2].type]) {
										Main.tile[num1034 + num1038, num1012 + 2].type = dirt;
									}
								}
								Main.tile[num1034 + num1038, num1012 + 2].slope(0);
								Main.tile[num1034 + num1038, num1012 + 2].halfBrick(false);
							}
						}
						if (Main.tile[num1011, num1012].type == 21) {
							int num1042 = (int)(Main.tile[num1011, num1012].frameX / 18);
							int num1043 = 0;
							int num1044 = num1011;
							int i;
							// Here the loop only brings num1042 down to the column offset, frameY
							// / 18 gives the row offset, and the rebuilt frames have no vertical
							// style.
							for (num1043 += num1042 / 2; num1042 >= 2; num1042 -= 2) {
							}
							num1044 -= num1042;
							i = num1012 - (int)(Main.tile[num1011, num1012].frameY / 18);
							for (int num1045 = 0; num1045 < 2; num1045++) {
								for (int num1046 = 0; num1046 < 2; num1046++) {
									int num1047 = num1044 + num1045;
									int num1048 = i + num1046;
									Main.tile[num1047, num1048].active(true);
									Main.tile[num1047, num1048].slope(0);
									Main.tile[num1047, num1048].halfBrick(false);
									Main.tile[num1047, num1048].type = 21;
									Main.tile[num1047, num1048].frameX = (short)(num1045 * 18 + 36 * num1043);
									Main.tile[num1047, num1048].frameY = (short)(num1046 * 18);
								}
								if (!Main.tile[num1044 + num1045, num1012 + 2].active()) {
									Main.tile[num1044 + num1045, num1012 + 2].active(true);
									if (!Main.tileSolid[(int)Main.tile[num1044 + num1045, num1012 + 2].type] || Main.tileSolidTop[(int)Main.tile[num1044 + num1045, num1012 + 2].type]) {
										Main.tile[num1044 + num1045, num1012 + 2].type = dirt;
									}
								}
								Main.tile[num1044 + num1045, num1012 + 2].slope(0);
								Main.tile[num1044 + num1045, num1012 + 2].halfBrick(false);
							}
						}
						if (Main.tile[num1011, num1012].type == 28) {
							int num1049 = (int)(Main.tile[num1011, num1012].frameX / 18);
							int num1050 = 0;
							int num1051 = num1011;
							// Repeated subtraction works out the style and offset: frameX 90 gives
							// index 5, then 3 and 1, so style 2 and offset 1.
							while (num1049 >= 2) {
								num1050++;
								num1049 -= 2;
							}
							num1051 -= num1049;
							int num1052 = (int)(Main.tile[num1011, num1012].frameY / 18);
							int num1053 = 0;
							int num1054 = num1012;
							while (num1052 >= 2) {
								num1053++;
								num1052 -= 2;
							}
							num1054 -= num1052;
							for (int num1055 = 0; num1055 < 2; num1055++) {
								for (int num1056 = 0; num1056 < 2; num1056++) {
									int num1057 = num1051 + num1055;
									int num1058 = num1054 + num1056;
									Main.tile[num1057, num1058].active(true);
									Main.tile[num1057, num1058].slope(0);
									Main.tile[num1057, num1058].halfBrick(false);
									Main.tile[num1057, num1058].type = 28;
									Main.tile[num1057, num1058].frameX = (short)(num1055 * 18 + 36 * num1050);
									Main.tile[num1057, num1058].frameY = (short)(num1056 * 18 + 36 * num1053);
								}
								if (!Main.tile[num1051 + num1055, num1012 + 2].active()) {
									Main.tile[num1051 + num1055, num1012 + 2].active(true);
									if (!Main.tileSolid[(int)Main.tile[num1051 + num1055, num1012 + 2].type] || Main.tileSolidTop[(int)Main.tile[num1051 + num1055, num1012 + 2].type]) {
										Main.tile[num1051 + num1055, num1012 + 2].type = dirt;
									}
								}
								Main.tile[num1051 + num1055, num1012 + 2].slope(0);
								Main.tile[num1051 + num1055, num1012 + 2].halfBrick(false);
							}
						}
						if (Main.tile[num1011, num1012].type == 26) {
							int num1059 = (int)(Main.tile[num1011, num1012].frameX / 18);
							int num1060 = 0;
							int num1061 = num1011;
							int i2;
							// Three columns per style: frameX 108 gives index 6, style 2 and
							// offset 0, and the frames are rebuilt as 108, 126 and 144.
							for (num1060 += num1059 / 3; num1059 >= 3; num1059 -= 3) {
							}
							num1061 -= num1059;
							i2 = num1012 - (int)(Main.tile[num1011, num1012].frameY / 18);
							for (int num1062 = 0; num1062 < 3; num1062++) {
								for (int num1063 = 0; num1063 < 2; num1063++) {
									int num1064 = num1061 + num1062;
									int num1065 = i2 + num1063;
									Main.tile[num1064, num1065].active(true);
									Main.tile[num1064, num1065].slope(0);
									Main.tile[num1064, num1065].halfBrick(false);
									Main.tile[num1064, num1065].type = 26;
									Main.tile[num1064, num1065].frameX = (short)(num1062 * 18 + 54 * num1060);
									Main.tile[num1064, num1065].frameY = (short)(num1063 * 18);
								}
								// The ground under a type 26 is made active only if it is not
								// already a full solid tile, and any slope or half brick is
								// cleared in either case.
								if (!(Main.tile[num1061 + num1062, i2 + 2].active() && Main.tileSolid[(int)Main.tile[num1061 + num1062, i2 + 2].type] && !Main.tileSolidTop[(int)Main.tile[num1061 + num1062, i2 + 2].type])) {
									Main.tile[num1061 + num1062, i2 + 2].active(true);
									if (!Main.tileSolid[(int)Main.tile[num1061 + num1062, i2 + 2].type] || Main.tileSolidTop[(int)Main.tile[num1061 + num1062, i2 + 2].type]) {
										Main.tile[num1061 + num1062, i2 + 2].type = dirt;
									}
									if (Main.tile[num1061 + num1062, i2 + 2].slope() > 0 || Main.tile[num1061 + num1062, i2 + 2].halfBrick()) {
										Main.tile[num1061 + num1062, i2 + 2].halfBrick(false);
										Main.tile[num1061 + num1062, i2 + 2].slope(0);
									}
								}
								Main.tile[num1061 + num1062, i2 + 2].slope(0);
								Main.tile[num1061 + num1062, i2 + 2].halfBrick(false);
							}
						}
					}
				}
			}));
		}

		private void FullCrimson(ushort dirt = 0) {
			// On width 1000 the loop runs while num < 1.1, giving two regions centred on 350 and
			// 700, each reaching 100 to 299 columns to either side. For each region: CrimStart,
			// then the 10 to 13 cells below the surface lose types 59 and 60 to dirt, then a band
			// down to 30..50 rows below Main.worldSurface has its tiles and walls converted, then
			// 10 to 14 altars of type 26 are placed.
			AddGenerationPass("Full Crimson", (GenerationProgress progress) => {
				progress.Message = Lang.gen[72];
				WorldGen.crimson = true;
				for (int num = 0; num < Main.maxTilesX * 0.0011; num++) {
					float num2 = (float)(num / (Main.maxTilesX * 0.001));
					progress.Set(num2);
					int center = 350 + 350 * num;
					int left = center - WorldGen.genRand.Next(200) - 100;
					int right = center + WorldGen.genRand.Next(200) + 100;
					// CrimStart is seeded at the region centre, 10 rows above the highest surface
					// row.
					WorldGen.CrimStart(center, (int)WorldGen.worldSurfaceLow - 10, false);
					for (int x = left; x < right; x++) {
						for (int y = (int)WorldGen.worldSurfaceLow; y < Main.worldSurface - 1.0; y++) {
							if (Main.tile[x, y].active()) {
								int depth = y + WorldGen.genRand.Next(10, 14);
								for (int y2 = y; y2 < depth; y2++) {
									if ((Main.tile[x, y2].type == 59 || Main.tile[x, y2].type == 60) && x >= left + WorldGen.genRand.Next(5) && x < right - WorldGen.genRand.Next(5)) {
										Main.tile[x, y2].type = dirt;
									}
								}
								break;
							}
						}
					}
					double bottom = Main.worldSurface + 40.0;
					for (int x = left; x < right; x++) {
						bottom += WorldGen.genRand.Next(-2, 3);
						if (bottom < Main.worldSurface + 30.0) {
							bottom = Main.worldSurface + 30.0;
						}
						if (bottom > Main.worldSurface + 50.0) {
							bottom = Main.worldSurface + 50.0;
						}
						// grassSpread is set at the column's first active tile, so only that tile
						// can start spreading type 199.
						bool grassSpread = false;
						for (int y = (int)WorldGen.worldSurfaceLow; y < bottom; y++) {
							if (Main.tile[x, y].active()) {
								if (Main.tile[x, y].type == 53 && x >= left + WorldGen.genRand.Next(5) && x <= right - WorldGen.genRand.Next(5)) {
									Main.tile[x, y].type = 234;
								}
								if (Main.tile[x, y].type == 0 && y < Main.worldSurface - 1.0 && !grassSpread) {
									WorldGen.grassSpread = 0;
									WorldGen.SpreadGrass(x, y, 0, 199, true, 0);
								}
								grassSpread = true;
								if (Main.tile[x, y].wall == 216) {
									Main.tile[x, y].wall = 218;
								}
								else if (Main.tile[x, y].wall == 187) {
									Main.tile[x, y].wall = 221;
								}
								if (Main.tile[x, y].type == 1) {
									if (x >= left + WorldGen.genRand.Next(5) && x <= right - WorldGen.genRand.Next(5)) {
										Main.tile[x, y].type = 203;
									}
								}
								else if (Main.tile[x, y].type == 2) {
									Main.tile[x, y].type = 199;
								}
								else if (Main.tile[x, y].type == 161) {
									Main.tile[x, y].type = 200;
								}
								else if (Main.tile[x, y].type == 396) {
									Main.tile[x, y].type = 401;
								}
								else if (Main.tile[x, y].type == 397) {
									Main.tile[x, y].type = 399;
								}
							}
						}
					}
					// Each altar samples around its region, widening the window by one column and
					// half a row after every 100 misses. Until the spread passes 10 it only
					// accepts a spot resting on type 203; after that it accepts any spot where
					// Place3x2 leaves a type 26, and it stops once the spread passes 100.
					int altarCount = WorldGen.genRand.Next(10, 15);
					for (int n = 0; n < altarCount; n++) {
						int tries = 0;
						bool placed = false;
						int spread = 0;
						while (!placed) {
							tries++;
							int altarX = WorldGen.genRand.Next(left - spread, right + spread);
							int altarY = WorldGen.genRand.Next((int)(Main.worldSurface - spread / 2), (int)(Main.worldSurface + 100.0 + spread));
							if (tries > 100) {
								spread++;
								tries = 0;
							}
							// An empty cell drops down onto the first active tile below it; a
							// filled cell climbs until it is empty or reaches Main.worldSurface.
							if (!Main.tile[altarX, altarY].active()) {
								while (!Main.tile[altarX, altarY].active()) {
									altarY++;
								}
								altarY--;
							}
							else {
								while (Main.tile[altarX, altarY].active() && altarY > Main.worldSurface) {
									altarY--;
								}
							}
							if (spread > 10 || (Main.tile[altarX, altarY + 1].active() && Main.tile[altarX, altarY + 1].type == 203)) {
								WorldGen.Place3x2(altarX, altarY, 26, 1);
								if (Main.tile[altarX, altarY].type == 26) {
									placed = true;
								}
							}
							if (spread > 100) {
								placed = true;
							}
						}
					}
				}
			});
		}

		private void Campsites(Terraria.World.Generation.StructureMap structures) {
			// Runs immediately, not as a pass. The count is Next(6, 12) times area / 5.04e6, which
			// is 0.119 for 1000 by 600, so 0 or 1, and the loop calls Place until that many have
			// succeeded.
			float scale = Main.maxTilesX * Main.maxTilesY / 5.04E+06f;
			int count = (int)(WorldGen.genRand.Next(6, 12) * scale);
			int placed = 0;
			while (placed < count) {
				if (Terraria.World.Generation.Biomes<Terraria.GameContent.Biomes.CampsiteBiome>.Place(WorldGen.RandomWorldPoint((int)Main.worldSurface, 50, 200, 50), structures)) {
					placed++;
				}
			}
		}

		private void MiningExplosives(Terraria.World.Generation.StructureMap structures) {
			// Same scheme with Next(14, 30), giving 1 to 3 on 1000 by 600, with points taken below
			// this.rockLayer as it stands when called.
			float scale = Main.maxTilesX * Main.maxTilesY / 5.04E+06f;
			int count = (int)(WorldGen.genRand.Next(14, 30) * scale);
			int placed = 0;
			while (placed < count) {
				if (Terraria.World.Generation.Biomes<Terraria.GameContent.Biomes.MiningExplosivesBiome>.Place(WorldGen.RandomWorldPoint((int)this.rockLayer, 50, 200, 50), structures)) {
					placed++;
				}
			}
		}

		/// <summary>
		/// Converts unsupported falling tiles to their stable forms, then runs the generator.
		/// </summary>
		/// <param name="customProgressObject">Custom progress object.</param>
		/// <param name="stone">Stone.</param>
		private void FinalCleanUp(Terraria.World.Generation.GenerationProgress customProgressObject = null, ushort stone = 1) {
			// The last pass queued. Every active tile without a solid tile in both of the two
			// cells below it is swapped for another type: 53 to 397, 112 to 398, 234 to 399, 224
			// to 147 and 123 to the stone argument; any other type is left as it is. Then
			// noTileActions and gen are cleared and the angler quest is swapped.
			AddGenerationPass("Final Cleanup", delegate (GenerationProgress progress) {
				for (int num796 = 0; num796 < Main.maxTilesX; num796++) {
					for (int num797 = 0; num797 < Main.maxTilesY; num797++) {
						if (Main.tile[num796, num797].active() &&
							(!WorldGen.SolidTile(num796, num797 + 1) ||
							!WorldGen.SolidTile(num796, num797 + 2))) {
							ushort type2 = Main.tile[num796, num797].type;
							// The nested tests split at 112: values up to 112 cover 53 and 112,
							// and the higher branch covers 123, 224 and 234.
							if (type2 <= 112) {
								if (type2 != 53) {
									if (type2 == 112) {
										Main.tile[num796, num797].type = 398;
									}
								}
								else {
									Main.tile[num796, num797].type = 397;
								}
							}
							else if (type2 != 123) {
								if (type2 != 224) {
									if (type2 == 234) {
										Main.tile[num796, num797].type = 399;
									}
								}
								else {
									Main.tile[num796, num797].type = 147;
								}
							}
							else {
								Main.tile[num796, num797].type = (ushort)stone;
							}

						}
					}
				}
				WorldGen.noTileActions = false;
				WorldGen.gen = false;
				Main.AnglerQuestSwap();
			});

			// Runs every queued pass in the order they were added, this one included; a pass added
			// after this call would not run in this generation.
			Terraria.WorldGen._generator.GenerateWorld(customProgressObject);
			// The metadata is taken after generation has finished.
			Main.WorldFileMetadata = FileMetadata.FromCurrentSettings(FileType.World);
		}

		#region Chests
		/// <summary>
		/// Evaluated at registration: num1234 and maxDepth capture the size and hellLevel in force
		/// at the time. Example: 600000 × 1.6e-5 × 3 gives 28.8, and with hellLevel 600 and
		/// maxTilesY / 6 = 100, maxDepth is capped at 500.
		/// </summary>
		private void NormalChests(WorldType type, Terraria.World.Generation.StructureMap structures, double chestNumMod = 1d) {
			double num1234 = (double)Main.maxTilesX * (double)Main.maxTilesY * 1.6E-05 * chestNumMod;

			double maxDepth = (double)Main.hellLevel;
			int num = Main.maxTilesY / 6;
			if (maxDepth > (double)(Main.maxTilesY - num)) {
				maxDepth = Main.maxTilesY - num;
			}

			#region buried chests
			// Types 226, 162 and 225 are marked solid only while this pass runs, so chest and
			// house placement treats them as solid.
			AddGenerationPass("Buried Chests", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[30];
				Main.tileSolid[226] = true;
				Main.tileSolid[162] = true;
				Main.tileSolid[225] = true;
				for (int m = 0; m < (int)num1234; m++) {
					float num424 = (float)((double)m / num1234);
					progress.Set(num424);
					bool flag24 = false;
					int num425 = 0;
					while (!flag24) {
						// The first chests go deep: num426 is Next((int)(5 × dub2), (int)(8 × dub2
						// + 1)), which is Next(1, 2) = 1 when dub2 is 0.238. So chests 0 and 1 use
						// AddBuriedChest between maxDepth and 10 rows above the bottom, and the
						// rest try cave houses.
						float num426 = (float)WorldGen.genRand.Next((int)(5f * this.dub2), (int)(8f * this.dub2 + 1f));
						int num427 = WorldGen.genRand.Next(20, Main.maxTilesX - 20);
						int num428 = WorldGen.genRand.Next((int)(this.worldSurfaceHigh + 20.0), (int)maxDepth);
						if ((double)m <= (double)num426) {
							num428 = WorldGen.genRand.Next((int)maxDepth, Main.maxTilesY - 10);
						}
						int num429 = 0;
						// Spots on dungeon walls are drawn again; after 1000 redraws even the
						// early chests fall back to the shallow range.
						while (Main.wallDungeon[(int)Main.tile[num427, num428].wall]) {
							num429++;
							num427 = WorldGen.genRand.Next(1, Main.maxTilesX);
							num428 = WorldGen.genRand.Next((int)(this.worldSurfaceHigh + 20.0), (int)maxDepth);
							if (num429 < 1000 && (double)m <= (double)num426) {
								num428 = WorldGen.genRand.Next((int)maxDepth, Main.maxTilesY - 10);
							}
						}
						// Cave houses get ten placement attempts per outer try, and the outer loop
						// stops after 1000 tries either way, so that chest may not be placed.
						if ((double)m > (double)num426) {
							for (int num430 = 10; num430 > 0; num430--) {
								if (Terraria.World.Generation.Biomes<Terraria.GameContent.Biomes.CaveHouseBiome>.Place(WorldGen.genRand.Next(80, Main.maxTilesX - 80), WorldGen.genRand.Next((int)(this.worldSurfaceHigh + 20.0), (int)maxDepth), structures)) {
									flag24 = true;
									break;
								}
							}
						}
						else if (Terraria.WorldGen.AddBuriedChest(num427, num428, 0, false, -1)) {
							flag24 = true;
						}
						num425++;
						if (num425 >= 1000) {
							flag24 = true;
						}
					}
				}
				// (int)(2 × area / 5.04e6) is 0 on 1000 by 600, and the loop runs while num2 ≥ 0,
				// so one house is tried in the underground desert within 1001 attempts. None is
				// tried when UndergroundDesertLocation is empty.
				int num2 = (int)(2f * (Main.maxTilesX * Main.maxTilesY) / 5.04E+06f);
				int num3 = 1000;
				while (num3 >= 0 && num2 >= 0) {
					if (WorldGen.UndergroundDesertLocation == Rectangle.Empty) {
						break;
					}
					if (Terraria.World.Generation.Biomes<Terraria.GameContent.Biomes.CaveHouseBiome>.Place(WorldGen.RandomRectanglePoint(WorldGen.UndergroundDesertLocation), structures)) {
						num2--;
					}
					num3--;
				}
				Main.tileSolid[226] = false;
				Main.tileSolid[162] = false;
				Main.tileSolid[225] = false;
			});
			#endregion

			#region surface chests
			// (int)(width × 0.005) gives 5 surface chests. Each tries up to 2000 cells above
			// Main.worldSurface that have a wall but no tile, and hands them to ChestGen.AddChests
			// with WorldType.Default.
			AddGenerationPass("Surface Chests", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[31];
				for (int i = 0; i < (int)((double)Main.maxTilesX * 0.005); i++) {
					float num431 = (float)((double)i / ((double)Main.maxTilesX * 0.005));
					progress.Set(num431);
					int num432 = 0;
					while (true) {
						int x2 = WorldGen.genRand.Next(10, Main.maxTilesX - 10);
						int num433 = WorldGen.genRand.Next((int)WorldGen.worldSurfaceLow, (int)Main.worldSurface);
						bool flag26 = false;
						if (Main.tile[x2, num433].wall > 0 && !Main.tile[x2, num433].active()) {
							flag26 = true;
						}
						if (flag26 && ChestGen.AddChests(x2, num433, 0, true, -1, WorldType.Default)) {
							break;
						}
						num432++;
						if (num432 >= 2000) {
							break;
						}
					}
				}
			});
			#endregion
		}
		#endregion

		/// <summary>
		/// A stone of 1 queues nothing; any other value queues a sweep that changes every cell of
		/// type 1, active or not, to that type.
		/// </summary>
		private void ReStonifyWorld(ushort stone = 1) {
			if (stone != 1) {
				AddGenerationPass("ReStonifying", (GenerationProgress progress) => {
					for (int x = 0; x < Main.maxTilesX; x++) {
						for (int y = 0; y < Main.maxTilesY; y++) {
							if (Main.tile[x, y].type == 1) {
								Main.tile[x, y].type = stone;
							}
						}
					}
				});
			}
		}

		private void ShowWorldGen() {
			// Switches the map to full screen over the whole world and shows a UIWorldLoadSpecial
			// tied to this pass's progress object. The scale fits the world width into 80% of the
			// screen: 1920 / 1000 × 0.8 = 1.536.
			AddGenerationPass("Showing World", (GenerationProgress progress) => {
				progress.Message = "Setting up Special World Gen Progress";
				Main.refreshMap = true;
				Main.updateMap = false;
				Main.mapFullscreen = true;
				Main.mapStyle = 0;
				Main.mapReady = true;
				UIWorldLoadSpecial worldLoadState = new UIWorldLoadSpecial(progress, Main.itemTexture[4], Main.itemTexture[3520]);
				Main.MenuUI.SetState(worldLoadState);
				Main.mapFullscreenScale = (float)Main.screenWidth / (float)Main.maxTilesX * 0.8f;
				Main.mapFullscreen = true;
				Main.mapMinX = 0;
				Main.mapMinY = 0;
				Main.mapMaxX = Main.maxTilesX;
				Main.mapMaxY = Main.maxTilesY;
				Main.mapFullscreenPos = new Vector2((float)(Main.maxTilesX / 2), (float)(Main.maxTilesY / 2));
			});
		}

		#region Biome Distribution
		private void FullDesert(Terraria.World.Generation.StructureMap structures) {
			// Places a DesertBiome at row this.worldSurface, the surface of the last column
			// Terrain wrote, to the left of centre when dungeonSide is 1 and to the right when it
			// is -1. The first offset is Next(m) / 8 + m / 8, 62 to 124 for width 1000, so columns
			// 376 to 438 when dungeonSide is 1. Failed placements retry with Next(m) / 2 + m / 8,
			// 62 to 311, and after 1000 failures the side flips.
			AddGenerationPass("Full Desert", delegate (GenerationProgress progress) {
				progress.Message = Lang.gen[78];
				int n = dungeonSide;
				int m = Main.maxTilesX / 2;
				int schratx;
				schratx = WorldGen.genRand.Next(m) / 8;
				schratx += m / 8;
				int newX = m + schratx * -n;
				int tryCount = 0;
				while (!Terraria.World.Generation.Biomes<Terraria.GameContent.Biomes.DesertBiome>.Place(new Microsoft.Xna.Framework.Point(newX, (int)worldSurface), structures)) {
					schratx = WorldGen.genRand.Next(m) / 2;
					schratx += m / 8;
					newX = m + schratx * -n;
					if (++tryCount > 1000) {
						n *= -1;
						tryCount = 0;
					}
				}
			});
		}
		#endregion
	}
}
