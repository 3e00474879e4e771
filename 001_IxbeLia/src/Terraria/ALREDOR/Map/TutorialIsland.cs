/*
 * Builds and maintains the tutorial island's scripted state inside the shared tile world. Load
 * places fixed multi-tile objects. It then registers teleports, fishing, ore, enemy and zone areas
 * with Main.TutorialIsland, along with the hermit spawn point and a breakable crystal area; Reload
 * only re-places the objects. setIslandTiles snapshots selected tiles into the static
 * dictionaries. updateIslandTiles removes parts of the map according to the TutorialTroubles quest
 * stage, and resetIslandTiles writes the snapshots back, so both do nothing useful until the
 * snapshots exist. CheckCoordsMisc reads switch frames and the player's tile position to move the
 * quest from stage 1 to 2, 4 to 5 and 6 to 7.
 */
using System.Collections.Generic;
using Terraria;
using Terraria.ID;
using Terraria.STWID;
using Terraria.GameContent.Achievements;
using Terraria.ObjectData;
using Microsoft.Xna.Framework;

namespace Terraria.ALREDOR.Map
{
    public class TutorialIsland
    {
        static TriggerConditions triggerFindInfoLeave;
        static TriggerConditions triggerHermitClear;
        static TriggerConditions triggerCrystalDestructionTeleport;
        static TriggerConditions triggerLockedRoomClear;
        static TriggerConditions triggerFindInfoMountain;

        /// <summary>
        /// Snapshots of original tiles keyed by world tile coordinate, filled by the Set* methods
        /// and read by resetIslandTiles, updateIslandTiles and handleBreakableArea. Each value is a
        /// separate Tile copied from the world, so later edits to the world cell leave the saved
        /// state unchanged.
        /// </summary>
        public static Dictionary<Point, Tile> tunnelRubble = new Dictionary<Point, Tile>();
        public static Dictionary<Point, Tile> cobwebs = new Dictionary<Point, Tile>();
        public static Dictionary<Point, Tile> pitfallMud = new Dictionary<Point, Tile>();
        public static Dictionary<Point, Tile> pitfallLeaves = new Dictionary<Point, Tile>();
        public static Dictionary<Point, Tile> corruptionCrystal = new Dictionary<Point, Tile>();
        public static Dictionary<Point, Tile> backgroundCorruptionCrystal = new Dictionary<Point, Tile>();
        public static Dictionary<Point, Tile> hallowCrystals = new Dictionary<Point, Tile>();
        /// <summary>
        /// Spawn points passed to STWNPC.SpawnTownNPC; addNPCs appends the only entry.
        /// </summary>
        public static List<Point> hermitSpawnLocations = new List<Point>();
        public static List<Area> crystalAreas = new List<Area>();

        /// <summary>
        /// Tile placement runs before area registration. hermitSpawnLocations and crystalAreas are
        /// appended to, so a second Load would duplicate their entries. Reload repeats only the
        /// placement step, which skips anything already in place.
        /// </summary>
        public static void Load()
        {
            placeTraps();
            placeCustomTiles();

            placeChests();

            addFishingAreas();
            addTeleports();
            addAreaTriggers();
            addOreAreas();
            addEnemySpawnAreas();
            addZoneAreas();
            addNPCs();
            addCrystalAreas();
        }

        public static void Reload()
        {
            placeCustomTiles();
            placeTraps();
        }

        /// <summary>
        /// The switch check runs before the position check. Each one raises the TutorialTroubles
        /// stage by one, and only from one specific stage, so a single call cannot skip stages
        /// through either path.
        /// </summary>
        public static void CheckCoordsMisc(ALREDORPlayer myPlayer)
        {
            checkTiles();
            checkAreasForTutorialTrouble(myPlayer);
        }

        #region spawn NPCs and Spawn section

        public static void addNPCs()
        {
            hermitSpawnLocations.Add(new Point(3396, 340));
        }

        /// <summary>
        /// Counts active town NPCs of type 571 and, only when WorldGen.spawnNPC is 0, passes that
        /// count and the hermit points to STWNPC.SpawnTownNPC.
        /// </summary>
        public static void SpawnNPCs()
        {
            int hermitCount = 0;

            for (int n = 0; n < Main.npc.Length; n++)
            {
                if (Main.npc[n].active && Main.npc[n].townNPC)
                {
                    if (Main.npc[n].type == 571)
                    {
                        hermitCount++;
                    }
                }
            }
            if (WorldGen.spawnNPC == 0)
            {
                STWNPC.SpawnTownNPC(hermitSpawnLocations, 571, hermitCount);
            }
        }

        /// <summary>
        /// Sets fixed stats for id -10, the only id in the tutorial enemy spawn area, and for
        /// 164/165, the ids spawnSpider counts. A match on either type or netID is enough. life is
        /// set equal to lifeMax, so the NPC starts at full health.
        /// </summary>
        public static void setNPCDefaults(NPC npc)
        {
            if (npc.type == -10 || npc.netID == -10)
            {
                npc.damage = 4;
                npc.defense = 0;
                npc.life = 10;
                npc.lifeMax = 10;
            }
            else if (npc.type == 164 || npc.netID == 164 || npc.type == 165 || npc.netID == 165)
            {
                npc.damage = 3;
                npc.defense = 1;
                npc.life = 15;
                npc.lifeMax = 15;
            }
        }

        #endregion

        #region custom map methods

        public static void placeTraps()
        {
        }

        /// <summary>
        /// Every block follows one pattern. If the tile at a fixed coordinate is not the expected
        /// type, whatever is there is destroyed without dropping an item (the last KillTile
        /// argument), and the expected tile is placed. Multi-tile objects go through
        /// TileObject.CanPlace/Place with a style and direction and are then reframed with
        /// SquareTileFrame; single placements use WorldGen.PlaceTile with a style argument. Because
        /// matching tiles are skipped, running this again only repairs missing or replaced pieces.
        /// </summary>
        public static void placeCustomTiles()
        {
            //Custom Tiles
            if (Main.tile[3922, 502].type != 499)
            {
                WorldGen.KillTile(3922, 502, false, false, true);
                TileObject obj;
                // CanPlace takes style 0 and direction 1 and fills obj for Place. The next block
                // uses direction -1, so these two objects of the same type face opposite ways.
                TileObject.CanPlace(3922, 502, 499, 0, 1, out obj);
                TileObject.Place(obj);
                WorldGen.SquareTileFrame(3922, 502);
            }
            if (Main.tile[3929, 502].type != 499)
            {
                WorldGen.KillTile(3929, 502, false, false, true);
                TileObject obj;
                TileObject.CanPlace(3929, 502, 499, 0, -1, out obj);
                TileObject.Place(obj);
                WorldGen.SquareTileFrame(3929, 502);
            }
            if (Main.tile[3946, 508].type != 499)
            {
                WorldGen.KillTile(3946, 508, false, false, true);
                WorldGen.PlaceTile(3946, 508, 499, false, false, -1, 0);
            }
            if (Main.tile[3986, 505].type != 499)
            {
                WorldGen.KillTile(3986, 505, false, false, true);
                TileObject obj;
                TileObject.CanPlace(3986, 505, 499, 0, -1, out obj);
                TileObject.Place(obj);
                WorldGen.SquareTileFrame(3986, 505);
            }
            if (Main.tile[3942, 512].type != 499)
            {
                WorldGen.KillTile(3942, 512, false, false, true);
                TileObject obj;
                TileObject.CanPlace(3942, 512, 499, 0, 1, out obj);
                TileObject.Place(obj);
                WorldGen.SquareTileFrame(3942, 512);
            }

            // Same type as above, but with style 1 instead of 0.
            if (Main.tile[3691, 340].type != 499)
            {
                WorldGen.KillTile(3691, 340, false, false, true);
                TileObject obj;
                TileObject.CanPlace(3691, 340, 499, 1, -1, out obj);
                TileObject.Place(obj);
                WorldGen.SquareTileFrame(3691, 340);
            }
            if (Main.tile[3579, 384].type != 488)
            {
                WorldGen.KillTile(3579, 384, false, false, true);
                WorldGen.PlaceTile(3579, 384, 488, false, false, -1, 3);
            }
            if (Main.tile[3758, 340].type != 498)
            {
                WorldGen.KillTile(3758, 340, false, false, true);
                WorldGen.PlaceTile(3758, 340, 498, false, false, -1, 0);
            }
            if (Main.tile[3987, 498].type != 501)
            {
                WorldGen.KillTile(3987, 498, false, false, true);
                TileObject obj;
                TileObject.CanPlace(3987, 498, 501, 0, -1, out obj);
                TileObject.Place(obj);
                WorldGen.SquareTileFrame(3987, 498);
            }
            if (Main.tile[3960, 508].type != 500)
            {
                WorldGen.KillTile(3960, 508, false, false, true);
                TileObject obj;
                TileObject.CanPlace(3960, 508, 500, 0, 1, out obj);
                TileObject.Place(obj);
                WorldGen.SquareTileFrame(3960, 508);
            }
            if (Main.tile[3956, 508].type != 500)
            {
                WorldGen.KillTile(3956, 508, false, false, true);
                WorldGen.PlaceTile(3956, 508, 500, false, false, -1, 1);
            }

            // These four placements and the door below are repeated unconditionally in
            // resetIslandTiles. Keep their coordinates, styles and wire hits matching in both
            // places.
            if (Main.tile[3574, 373].type != 473)
            {
                WorldGen.KillTile(3574, 373, false, false, true);
                WorldGen.PlaceTile(3574, 373, 473, false, false, -1, 0);
            }
            if (Main.tile[3590, 369].type != 473)
            {
                WorldGen.KillTile(3590, 369, false, false, true);
                WorldGen.PlaceTile(3590, 369, 473, false, false, -1, 1);
                // Only the three positions that get a wire hit here are the ones checkTiles reads
                // frameY from to decide whether the door at 3571,377 opens.
                ALREDORWiring.HitWireSingle(3590, 369);
            }
            if (Main.tile[3602, 362].type != 473)
            {
                WorldGen.KillTile(3602, 362, false, false, true);
                WorldGen.PlaceTile(3602, 362, 473, false, false, -1, 0);
                ALREDORWiring.HitWireSingle(3602, 362);
            }
            if (Main.tile[3612, 357].type != 473)
            {
                WorldGen.KillTile(3612, 357, false, false, true);
                WorldGen.PlaceTile(3612, 357, 473, false, false, -1, 0);
                ALREDORWiring.HitWireSingle(3612, 357);
            }
            // Either of the two door types counts as present, so a door already of type 472 is not
            // torn down and replaced.
            if (Main.tile[3571, 377].type != 471 && Main.tile[3571, 377].type != 472)
            {
                WorldGen.KillTile(3571, 377, false, false, true);
                TileObject obj;
                TileObject.CanPlace(3571, 377, 471, 2, 1, out obj);
                TileObject.Place(obj);
                WorldGen.SquareTileFrame(3571, 377);
            }
        }

        public static void addFishingAreas()
        {
            List<int> fishingArea1PoolIDs = new List<int> { 4119 };
            // One fishing rectangle with a single-entry pool id list and an empty label.
            Main.TutorialIsland.AddFishArea(3132, 351, 3155, 358, fishingArea1PoolIDs, "");
        }

        public static void addAreaTriggers()
        {

        }

        public static void addEnemySpawnAreas()
        {
            List<int> tutorialMonsterIDs = new List<int>(new int[] { -10 });
            // A rectangle of 3119–3568 by 317–390 that spawns only id -10, whose stats
            // setNPCDefaults fixes.
            Main.TutorialIsland.AddEnemySpawnArea(3119, 317, 3568, 390, tutorialMonsterIDs, 300, 5, "", false, true);
        }

        public static void addOreAreas()
        {
            List<ushort> tutorialOreIDs = new List<ushort>(new ushort[] { 7 });
            // A two-tile strip at y 343 holding only ore id 7. It lies inside the TutorialTunnel
            // zone registered in addZoneAreas.
            Main.TutorialIsland.AddOreArea(3735, 343, 3736, 343, tutorialOreIDs, false, 600, false);
        }

        /// <summary>
        /// Each call registers a source rectangle and a destination tile, then four flags and an
        /// optional TriggerConditions delegate returning bool. The first two are a pair: the box
        /// 3961,511–3966,514 sends the player to 3924,360. That point lies in the box
        /// 3921,359–3926,362, which sends back to 3964,512 and is also the trapdoor area in
        /// checkAreasForTutorialTrouble.
        /// </summary>
        public static void addTeleports()
        {
            Main.TutorialIsland.AddTeleports(3961, 511, 3966, 514, 3924, 360,
                true, false, false, false,
                new TriggerConditions(delegate
                {
                    ALREDORPlayer myPlayer = Main.player[Main.myPlayer];
                    // At stage 2 or above the delegate returns true without any checks or
                    // messages.
                    if (myPlayer.questStatusMap[ALREDORQuestID.TutorialTroubles] >= 2)
                    {
                        return true;
                    }
                    else if (myPlayer.questDataMap[ALREDORQuestID.TutorialTroubles][0] == 1 && (myPlayer.HasItem(4115) || myPlayer.HasItem(3506)) && myPlayer.questDataMap[ALREDORQuestID.TutorialTroubles][1] == 1 && (myPlayer.HasItem(4114) || myPlayer.HasItem(3509)))
                    {
                        // Reached only when questData slots 0 and 1 are both 1 and the player
                        // holds one item from each of the pairs 4115/3506 and 4114/3509. Slot 2
                        // then decides between returning true and false.
                        if (myPlayer.questDataMap[ALREDORQuestID.TutorialTroubles][2] == 1)
                        {
                            // gotMessage limits the text: once any of the three lines has set it,
                            // none of them prints again while it stays true.
                            if (!Main.player[Main.myPlayer].gotMessage)
                            {
                                Main.NewText("Press UP to exit the ship.", 255, 255, 255);
                                Main.player[Main.myPlayer].gotMessage = true;
                            }
                            return true;
                        }
                        else
                        {
                            if (!Main.player[Main.myPlayer].gotMessage)
                            {
                                Main.NewText("I should look for some information about what happened before leaving.", 255, 255, 255);
                                Main.player[Main.myPlayer].gotMessage = true;
                            }
                            return false;
                        }
                    }
                    else
                    {
                        // Taken when either questData slot is not 1 or either item pair is missing
                        // entirely.
                        if (!Main.player[Main.myPlayer].gotMessage)
                        {
                            Main.NewText("The exit is blocked. I should find some tools to clear it.", 255, 255, 255);
                            Main.player[Main.myPlayer].gotMessage = true;
                        }
                        return false;
                    }
                }
            ));
            Main.TutorialIsland.AddTeleports(3921, 359, 3926, 362, 3964, 512, true, false, false, false);
            Main.TutorialIsland.AddTeleports(3273, 336, 3278, 338, 2763, 268, true, false, false, false);
            Main.TutorialIsland.AddTeleports(2756, 257, 2756, 272, 3276, 336, false, false, true, false,
                new TriggerConditions(delegate
                {
                    // Returns false while any NPC of type 572 is active. This strip lies inside
                    // the TutorialMountain zone, as does 2763,268, the destination of the 3273,336
                    // teleport.
                    if (NPC.AnyNPCs(572))
                    {
                        return false;
                    }
                    return true;
                }
            ));
            // A vertical pair linking the upper box near 3209,335 with the lower box near
            // 3211,509.
            Main.TutorialIsland.AddTeleports(3207, 333, 3211, 337, 3211, 509, true, false, false, false);
            Main.TutorialIsland.AddTeleports(3209, 507, 3213, 511, 3209, 335, true, false, false, false);
            // This call and the next share one source strip and test the same condition with
            // opposite results, so exactly one delegate returns true at any time. Before the quest
            // reaches Quest.CompletedStage the target is 518,343, inside the TutorialFakeBeach
            // zone; afterwards it is 279,342.
            Main.TutorialIsland.AddTeleports(3077, 306, 3077, 335, 518, 343, false, false, true, false,
                new TriggerConditions(delegate
                {
                    if (Main.player[Main.myPlayer].questStatusMap[ALREDORQuestID.TutorialTroubles] == Quest.CompletedStage)
                    {
                        return false;
                    }
                    return true;
                }));
            Main.TutorialIsland.AddTeleports(3077, 306, 3077, 335, 279, 342, false, false, true, false,
                new TriggerConditions(delegate
                {
                    if (Main.player[Main.myPlayer].questStatusMap[ALREDORQuestID.TutorialTroubles] == Quest.CompletedStage)
                    {
                        return true;
                    }
                    return false;
                }));
            // The fake beach exits at x 528 and x 393, and the strip at x 285, all lead back to
            // 3087,332, next to the strip at x 3077 that sent the player out.
            Main.TutorialIsland.AddTeleports(528, 336, 528, 343, 3087, 332, false, false, false, true);
            // Always returns true; it only prints the line the first time gotMessage is false.
            Main.TutorialIsland.AddTeleports(393, 332, 393, 341, 3087, 332, false, false, true, false, new TriggerConditions(delegate
            {
                if (!Main.player[Main.myPlayer].gotMessage)
                {
                    Main.NewText("You wander the beach for a while, before returning to the jungle.", 255, 255, 255);
                    Main.player[Main.myPlayer].gotMessage = true;
                }
                return true;
            }));
            Main.TutorialIsland.AddTeleports(285, 333, 285, 342, 3087, 332, false, false, false, true);
            // Leaves the island for Main.Sivania from a rectangle at the far left of the map.
            Main.TutorialIsland.AddWorldExit(157, 330, 163, 350, Main.Sivania, false, false, true);
        }

        public static void addZoneAreas()
        {
            // The tunnel rectangle contains both the ore strip and the SetTunnelRubble snapshot
            // area. The pitfall at x 3655–3666 lies just west of it.
            Main.TutorialIsland.addZoneArea(3679, 284, 3783, 355, ALREDORZoneID.TutorialTunnel);
            Main.TutorialIsland.addZoneArea(2754, 225, 2900, 283, ALREDORZoneID.TutorialMountain);
            Main.TutorialIsland.addZoneArea(360, 317, 541, 359, ALREDORZoneID.TutorialFakeBeach);
        }

        /// <summary>
        /// The area sits inside the TutorialMountain zone and contains the SetCorruptionCrystal
        /// rectangle. Because left is set and right is not, handleBreakableArea takes its left
        /// branch for this area.
        /// </summary>
        public static void addCrystalAreas()
        {
            Area breakThisCrystal = new Area(2860, 260, 2876, 273, "");
            breakThisCrystal.spawnCount = 0;
            breakThisCrystal.left = true;
            crystalAreas.Add(breakThisCrystal);
        }

        /// <summary>
        /// Plays a trail of eight dust puffs and spawns an observer eight tiles past the trail's
        /// start; right is checked before left. The right branch runs up and to the right from
        /// max.x, the left branch up and to the left from min.x, and otherwise a vertical column
        /// rises from the horizontal middle. For example, with min.x 2860 and min.y 260, the left
        /// branch puts dust on tiles 2860,260 through 2853,253 and the observer at 2852,252. Tile
        /// coordinates are multiplied by 16 to get the pixel positions Dust.NewDust expects.
        /// </summary>
        public static void handleBreakableArea(Area breakable)
        {
            if (breakable.right)
            {
                int dustType;
                for (int i = 0; i < 8; ++i)
                {
                    // Next excludes its upper bound, so the dust type is 68, 69 or 70.
                    dustType = Main.rand.Next(68, 71);
                    Dust.NewDust(new Vector2((float)((breakable.max.x + i) * 16), (float)((breakable.min.y - i) * 16)), 16, 16, dustType, 0f, 0f, 0, default(Color), 1f);
                }
                STWNPC.SpawnObserver(breakable.max.x + 8, breakable.min.y - 8);
            }
            else if (breakable.left)
            {
                int dustType;
                for (int i = 0; i < 8; ++i)
                {
                    dustType = Main.rand.Next(68, 71);
                    Dust.NewDust(new Vector2((float)((breakable.min.x - i) * 16), (float)((breakable.min.y - i) * 16)), 16, 16, dustType, 0f, 0f, 0, default(Color), 1f);
                }
                STWNPC.SpawnObserver(breakable.min.x - 8, breakable.min.y - 8);
            }
            else
            {
                int dustType;
                int i;
                // Integer division rounds down; min.x 2860 and max.x 2876 give 2868.
                int middle = (breakable.max.x + breakable.min.x) / 2;
                for (i = 0; i < 8; ++i)
                {
                    dustType = Main.rand.Next(68, 71);
                    Dust.NewDust(new Vector2((float)(middle * 16), (float)((breakable.min.y - i) * 16)), 16, 16, dustType, 0f, 0f, 0, default(Color), 1f);
                }
                STWNPC.SpawnObserver(middle, breakable.min.y - 8);
            }
            // Clears any background crystal cell still holding type 385 by swapping in a fresh
            // Tile, with no reframe. If SetBackgroundCorruptionCrystal never ran, the dictionary
            // is empty and nothing changes.
            foreach (KeyValuePair<Point, Tile> kvp in backgroundCorruptionCrystal)
            {
                if (Main.tile[kvp.Key.X, kvp.Key.Y].type == 385)
                {
                    Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                }
            }
        }

        #endregion

        #region save and load methods

        public static void placeChests()
        {
        }

        /// <summary>
        /// Runs on every CheckCoordsMisc call, so once all three switches qualify the door-open
        /// call repeats each time. The stage only moves from 6 to 7 once, because the status == 6
        /// check guards it.
        /// </summary>
        public static void checkTiles()
        {
            // Frame rows are 18 pixels tall, so 18 * 4 = 72 means each switch must show one of its
            // first four frame rows.
            if (Main.tile[3612, 357].frameY < 18 * 4 && Main.tile[3602, 362].frameY < 18 * 4 && Main.tile[3590, 369].frameY < 18 * 4)
            {
                ALREDORMap.OpenLargeDoor(3571, 377, -1);
                short status = Main.player[Main.myPlayer].questStatusMap[ALREDORQuestID.TutorialTroubles];
                if (status == 6)
                {
                    ++status;
                    Main.player[Main.myPlayer].updateQuestData(ALREDORQuestID.TutorialTroubles, status);
                }
            }
        }

        /// <summary>
        /// Converts the player's top-left pixel position to a tile by dividing by 16 and
        /// truncating. For example, a position of 62760,5760 gives tile 3922,360, which is inside
        /// the trapdoor box, so stage 1 becomes 2. status is read once, and both areas compare
        /// against that value.
        /// </summary>
        private static void checkAreasForTutorialTrouble(ALREDORPlayer player)
        {
            int tileX = (int)(player.position.X / 16f);
            int tileY = (int)(player.position.Y / 16f);
            short status = player.questStatusMap[ALREDORQuestID.TutorialTroubles];
            Area trapdoorArea = new Area(3921, 359, 3926, 362, "");
            if (trapdoorArea.containsLocation(tileX, tileY))
            {
                if (status == 1)
                {
                    ++status;
                    player.updateQuestData(ALREDORQuestID.TutorialTroubles, status);
                }
            }
            // While the player stands here, every call kills the pitfall block again (already
            // empty cells are unaffected) and calls spawnSpider, which spawns only when no spider
            // is active. Moving from stage 4 to 5 matches the stage-5 test in updateIslandTiles,
            // which reopens the pit after a reload.
            Area pitfallArea = new Area(3655, 333, 3666, 336, "");
            if (pitfallArea.containsLocation(tileX, tileY))
            {
                triggerPitFall();
                spawnSpider();
                if (status == 4)
                {
                    ++status;
                    player.updateQuestData(ALREDORQuestID.TutorialTroubles, status);
                }
            }
        }

        /// <summary>
        /// Destroys a 12 by 10 block without item drops. Rows 336–345 cover both the leaf rows
        /// (336–337) and the mud rows (338–345) that the snapshots save, so resetIslandTiles can
        /// rebuild it.
        /// </summary>
        public static void triggerPitFall()
        {
            for (int x = 3655; x <= 3666; ++x)
            {
                for (int y = 336; y <= 345; ++y)
                {
                    WorldGen.KillTile(x, y, false, false, true);
                }
            }
        }

        /// <summary>
        /// Counts active NPCs of type 164 or 165 and spawns a single 164 only when the count is 0.
        /// This keeps repeated pitfall checks from stacking spiders.
        /// </summary>
        public static void spawnSpider()
        {
            int spiderCount = 0;

            for (int n = 0; n < Main.npc.Length; n++)
            {
                if (Main.npc[n].type == 164 || Main.npc[n].type == 165)
                {
                    if (Main.npc[n].active)
                    {
                        spiderCount++;
                    }
                }
            }
            if (spiderCount == 0)
            {
                STWNPC hangingSpider = ALREDORUtils.GetNPCById(164);
                // Tile 3623,360 lies inside the cobweb snapshot rectangle of 3617–3630 by 357–367.
                STWNPC.SpawnNPC(hangingSpider.type, hangingSpider.name, 1, 3623, 360, 0, 0);
            }
        }

        /// <summary>
        /// Every Set* method scans an inclusive rectangle and saves a copy of each non-null cell of
        /// one tile type. Dictionary.Add throws on a duplicate key, so these must not run twice
        /// without clearing the dictionaries first.
        /// </summary>
        public static void SetTunnelRubble()
        {
            for (int x = 3717; x <= 3722; ++x)
            {
                for (int y = 333; y <= 341; ++y)
                {
                    if (Main.tile[x, y] != null && Main.tile[x, y].type == 123)
                    {
                        Tile tile = new Tile();
                        tile.CopyFrom(Main.tile[x, y]);
                        tunnelRubble.Add(new Point(x, y), tile);
                    }
                }
            }
        }

        public static void SetCobwebs()
        {
            for (int x = 3617; x <= 3630; ++x)
            {
                for (int y = 357; y <= 367; ++y)
                {
                    if (Main.tile[x, y] != null && Main.tile[x, y].type == TileID.Cobweb)
                    {
                        Tile tile = new Tile();
                        tile.CopyFrom(Main.tile[x, y]);
                        cobwebs.Add(new Point(x, y), tile);
                    }
                }
            }
        }

        /// <summary>
        /// These rows start just below the leaf rows saved by SetPitfallLeaves, and together the
        /// two cover the whole triggerPitFall block.
        /// </summary>
        public static void SetPitfallMud()
        {
            for (int x = 3655; x <= 3666; ++x)
            {
                for (int y = 338; y <= 345; ++y)
                {
                    if (Main.tile[x, y] != null && Main.tile[x, y].type == TileID.Mud)
                    {
                        Tile tile = new Tile();
                        tile.CopyFrom(Main.tile[x, y]);
                        pitfallMud.Add(new Point(x, y), tile);
                    }
                }
            }
        }

        public static void SetPitfallLeaves()
        {
            for (int x = 3655; x <= 3666; ++x)
            {
                for (int y = 336; y <= 337; ++y)
                {
                    if (Main.tile[x, y] != null && Main.tile[x, y].type == 384)
                    {
                        Tile tile = new Tile();
                        tile.CopyFrom(Main.tile[x, y]);
                        pitfallLeaves.Add(new Point(x, y), tile);
                    }
                }
            }
        }

        /// <summary>
        /// This rectangle lies inside the crystal Area registered by addCrystalAreas.
        /// </summary>
        public static void SetCorruptionCrystal()
        {
            for (int x = 2862; x <= 2874; ++x)
            {
                for (int y = 261; y <= 272; ++y)
                {
                    if (Main.tile[x, y] != null && Main.tile[x, y].type == 385)
                    {
                        Tile tile = new Tile();
                        tile.CopyFrom(Main.tile[x, y]);
                        corruptionCrystal.Add(new Point(x, y), tile);
                    }
                }
            }
        }

        /// <summary>
        /// These cells are cleared by handleBreakableArea and by updateIslandTiles from stage 24
        /// onward.
        /// </summary>
        public static void SetBackgroundCorruptionCrystal()
        {
            for (int x = 3234; x <= 3237; ++x)
            {
                for (int y = 310; y <= 313; ++y)
                {
                    if (Main.tile[x, y] != null && Main.tile[x, y].type == 385)
                    {
                        Tile tile = new Tile();
                        tile.CopyFrom(Main.tile[x, y]);
                        backgroundCorruptionCrystal.Add(new Point(x, y), tile);
                    }
                }
            }
        }

        public static void SetHallowCrystals()
        {
            for (int x = 3196; x <= 3227; ++x)
            {
                for (int y = 489; y <= 510; ++y)
                {
                    if (Main.tile[x, y] != null && Main.tile[x, y].type == 129)
                    {
                        Tile tile = new Tile();
                        tile.CopyFrom(Main.tile[x, y]);
                        hallowCrystals.Add(new Point(x, y), tile);
                    }
                }
            }
        }

        /// <summary>
        /// The seven rectangles do not overlap, so the call order does not matter. Run this once
        /// before updateIslandTiles, resetIslandTiles or handleBreakableArea reads the
        /// dictionaries.
        /// </summary>
        public static void setIslandTiles()
        {
            SetTunnelRubble();
            SetCobwebs();
            SetPitfallMud();
            SetPitfallLeaves();
            SetCorruptionCrystal();
            SetBackgroundCorruptionCrystal();
            SetHallowCrystals();
        }

        /// <summary>
        /// Reapplies lasting quest effects to the freshly loaded tiles: from stage 5 the pit is
        /// open again, and from stage 24 both crystal sets are removed. Stage 24 is above 5, so at
        /// that stage both effects apply.
        /// </summary>
        public static void updateIslandTiles()
        {
            if (Main.player[Main.myPlayer].questStatusMap[ALREDORQuestID.TutorialTroubles] >= 5)
            {
                triggerPitFall();
            }
            if (Main.player[Main.myPlayer].questStatusMap[ALREDORQuestID.TutorialTroubles] >= 24)
            {
                foreach (KeyValuePair<Point, Tile> kvp in corruptionCrystal)
                {
                    if (Main.tile[kvp.Key.X, kvp.Key.Y].type == 385)
                    {
                        // A fresh Tile empties the cell. No SquareTileFrame follows here, unlike
                        // the restore path.
                        Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                    }
                }
                foreach (KeyValuePair<Point, Tile> kvp in backgroundCorruptionCrystal)
                {
                    if (Main.tile[kvp.Key.X, kvp.Key.Y].type == 385)
                    {
                        Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the island from the snapshots, then unconditionally re-places the switches,
        /// door and pot.
        /// </summary>
        public static void resetIslandTiles()
        {
            for (int x = 3717; x <= 3722; ++x)
            {
                // Rubble is restored for every saved cell, whatever now occupies it, walking each
                // column from bottom to top.
                for (int y = 341; y >= 333; --y)
                {
                    Point point = new Point(x, y);
                    if (tunnelRubble.ContainsKey(point))
                    {
                        // A new Tile receives a copy, so the world cell never shares the snapshot
                        // instance, and the snapshot stays intact for later resets.
                        Main.tile[x, y] = new Tile();
                        Main.tile[x, y].CopyFrom(tunnelRubble[point]);
                        WorldGen.SquareTileFrame(x, y, false);
                    }
                }
            }
            // The remaining sets are restored only where the cell no longer holds the saved type,
            // so untouched tiles keep their current frames.
            foreach (KeyValuePair<Point, Tile> kvp in cobwebs)
            {
                if (Main.tile[kvp.Key.X, kvp.Key.Y].type != TileID.Cobweb)
                {
                    Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                    Main.tile[kvp.Key.X, kvp.Key.Y].CopyFrom(kvp.Value);
                    WorldGen.SquareTileFrame(kvp.Key.X, kvp.Key.Y, false);
                }
            }
            foreach (KeyValuePair<Point, Tile> kvp in pitfallMud)
            {
                if (Main.tile[kvp.Key.X, kvp.Key.Y].type != TileID.Mud)
                {
                    Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                    Main.tile[kvp.Key.X, kvp.Key.Y].CopyFrom(kvp.Value);
                    WorldGen.SquareTileFrame(kvp.Key.X, kvp.Key.Y, false);
                }
            }
            foreach (KeyValuePair<Point, Tile> kvp in pitfallLeaves)
            {
                if (Main.tile[kvp.Key.X, kvp.Key.Y].type != 384)
                {
                    Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                    Main.tile[kvp.Key.X, kvp.Key.Y].CopyFrom(kvp.Value);
                    WorldGen.SquareTileFrame(kvp.Key.X, kvp.Key.Y, false);
                }
            }
            foreach (KeyValuePair<Point, Tile> kvp in corruptionCrystal)
            {
                if (Main.tile[kvp.Key.X, kvp.Key.Y].type != 385)
                {
                    Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                    Main.tile[kvp.Key.X, kvp.Key.Y].CopyFrom(kvp.Value);
                    WorldGen.SquareTileFrame(kvp.Key.X, kvp.Key.Y, false);
                }
            }
            foreach (KeyValuePair<Point, Tile> kvp in backgroundCorruptionCrystal)
            {
                if (Main.tile[kvp.Key.X, kvp.Key.Y].type != 385)
                {
                    Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                    Main.tile[kvp.Key.X, kvp.Key.Y].CopyFrom(kvp.Value);
                    WorldGen.SquareTileFrame(kvp.Key.X, kvp.Key.Y, false);
                }
            }
            foreach (KeyValuePair<Point, Tile> kvp in hallowCrystals)
            {
                if (Main.tile[kvp.Key.X, kvp.Key.Y].type != 129)
                {
                    Main.tile[kvp.Key.X, kvp.Key.Y] = new Tile();
                    Main.tile[kvp.Key.X, kvp.Key.Y].CopyFrom(kvp.Value);
                    WorldGen.SquareTileFrame(kvp.Key.X, kvp.Key.Y, false);
                }
            }
            // Same placements and wire hits as in placeCustomTiles, but forced even when the right
            // type is already there. This also resets the switches' frames, which checkTiles
            // reads.
            WorldGen.KillTile(3574, 373, false, false, true);
            WorldGen.PlaceTile(3574, 373, 473, false, false, -1, 0);
            WorldGen.KillTile(3590, 369, false, false, true);
            WorldGen.PlaceTile(3590, 369, 473, false, false, -1, 1);
            ALREDORWiring.HitWireSingle(3590, 369);
            WorldGen.KillTile(3602, 362, false, false, true);
            WorldGen.PlaceTile(3602, 362, 473, false, false, -1, 0);
            ALREDORWiring.HitWireSingle(3602, 362);
            WorldGen.KillTile(3612, 357, false, false, true);
            WorldGen.PlaceTile(3612, 357, 473, false, false, -1, 0);
            ALREDORWiring.HitWireSingle(3612, 357);
            WorldGen.KillTile(3571, 377, false, false, true);
            TileObject obj;
            TileObject.CanPlace(3571, 377, 471, 2, 1, out obj);
            TileObject.Place(obj);
            WorldGen.SquareTileFrame(3571, 377, false);
            // A pot is placed fresh on every reset at 3659,362. That is below the pitfall block's
            // x range, at y 362 rather than 336–345.
            WorldGen.KillTile(3659, 362, false, false, true);
            WorldGen.PlacePot(3659, 362, 28, 7);
        }

        #endregion
    }
}
