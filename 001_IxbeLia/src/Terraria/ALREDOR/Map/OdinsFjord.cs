/*
 * Sets up one map region and runs its Frozen Mirror cavern logic. Load registers tiles, fishing,
 * teleports, enemy spawn areas, a zone, town NPC spawn points and one breakable area on
 * Main.OdinsFjord and this class's static lists; Reload repeats only the tile placement. Tile
 * placement reads each anchor's type and rebuilds it only when that type differs, so repeated
 * calls leave matching tiles alone. FrozenMirror quest status and quest data slot 7 gate several
 * teleports: handleBreakableArea moves slot 7 to 1, and updateLostCavern and resetLostCaverns act
 * on the same areas. REWRITECheckCaverns calls REWRITECheckCavern once per cavern in a fixed
 * order, tracks progress in curCavern, and sends the player to a fixed entrance after a wrong
 * step.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Terraria.ID;
using Terraria.STWID;

namespace Terraria.ALREDOR.Map
{
    public class OdinsFjord
    {
        //Misc Shit
        static TriggerConditions tempTrigger1;
        static TriggerConditions tempTrigger2;
        static TriggerConditions tempTrigger3;
        static TriggerConditions tempTrigger4;
        static TriggerConditions tempTrigger5;
        static TriggerConditions tempTrigger6;
        static TriggerConditions tempTrigger7;
        static TriggerConditions tempTrigger8;
        static TriggerConditions tempTrigger9;
        static TriggerConditions tempTrigger10;
        static TriggerConditions tempTrigger11;
        static TriggerConditions tempTrigger12;
        static TriggerConditions tempTrigger13;

        /// <summary>
        /// Possible Spawn locations for Vikings
        /// </summary>
        public static List<Point> vikingSpawnLocations = new List<Point>();
        /// <summary>
        /// Possible Spawn locations for Vikings with the roast
        /// </summary>
        public static List<Point> vikingWithRoastSpawnLocations = new List<Point>();
        /// <summary>
        /// Areas that get destroyed when enemies are spawned and killed.
        /// Frozen Mirror Quest
        /// </summary>
        public static List<Area> breakableAreas = new List<Area>();

        /// <summary>
        /// Call all the methods that need to be run on map load.
        /// </summary>
        public static void Load()
        {
            // Tile work runs first (placeTraps, placeCustomTiles, placeChests), then the
            // registrations on Main.OdinsFjord, then the static lists. addNPCs and
            // addBreakableAreas only append and never clear, so a second Load call adds the same
            // spawn points and breakable area again.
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
            addBreakableAreas();
        }

        /// <summary>
        /// Reload any Custom Tiles and Traps.
        /// </summary>
        public static void Reload()
        {
            // Only tile placement repeats here, so Reload can run any number of times without
            // growing vikingSpawnLocations, vikingWithRoastSpawnLocations or breakableAreas.
            // placeTraps makes no changes, so running it after placeCustomTiles, in the opposite
            // order to Load, has no effect.
            placeCustomTiles();
            placeTraps();
        }

        #region Misc
        /// <summary>
        /// Checks misc coord based events.
        /// </summary>
        public static void CheckCoordsMisc(ALREDORPlayer myPlayer)
        {
        }

        /// <summary>
        /// Add any NPCs to the world.
        /// </summary>
        public static void addNPCs()
        {
            // Two candidate points for the type-548 town NPC go into vikingSpawnLocations and one
            // point for type 586 goes into vikingWithRoastSpawnLocations. SpawnNPCs reads these
            // lists, so Load must have run before it.
            vikingSpawnLocations.Add(new Point(635, 458));
            vikingSpawnLocations.Add(new Point(3741, 462));
            vikingWithRoastSpawnLocations.Add(new Point(270, 403));
        }

        /// <summary>
        /// Spawns azgard NPCs. This method should only be called once when the world first loads.
        /// </summary>
        public static void SpawnNPCs()
        {
            // These count the live copies of each town NPC type already in the world. They are
            // passed to STWNPC.SpawnTownNPC along with the spawn-point lists.
            int vikingCount = 0;
            int vikingWithRoastCount = 0;
            // Every slot of Main.npc is scanned. Inactive slots and NPCs that are not flagged
            // townNPC are skipped, so a non-town NPC of type 548 or 586 is never counted.
            for (int n = 0; n < Main.npc.Length; n++)
            {
                if (Main.npc[n].active && Main.npc[n].townNPC)
                {
                    // Only types 548 and 586 are tallied, and any other town NPC is ignored.
                    // Example: one active 548 and no 586 gives vikingCount 1 and
                    // vikingWithRoastCount 0.
                    if (Main.npc[n].type == 548)
                    {
                        vikingCount++;
                    }
                    else if (Main.npc[n].type == 586)
                    {
                        vikingWithRoastCount++;
                    }
                }
            }
            // Spawning is attempted only while WorldGen.spawnNPC is 0. Otherwise the counts are
            // computed and dropped, and nothing spawns on this call.
            if (WorldGen.spawnNPC == 0)
            {
                ALREDORPlayer myPlayer = Main.player[Main.myPlayer];
                // Each type is spawned against its own list: type 548 uses vikingSpawnLocations
                // and type 586 uses vikingWithRoastSpawnLocations. If addNPCs has not run, these
                // lists reach SpawnTownNPC empty.
                STWNPC.SpawnTownNPC(vikingSpawnLocations, 548, vikingCount);
                STWNPC.SpawnTownNPC(vikingWithRoastSpawnLocations, 586, vikingWithRoastCount);
            }
        }

        /// <summary>
        /// Add any traps to the world.
        /// </summary>
        public static void placeTraps()
        {
        }

        /// <summary>
        /// Add any custom tiles to the world.
        /// </summary>
        public static void placeCustomTiles()
        {
            // These six anchors get PlaceTile with no KillTile before it, unlike the later blocks
            // in this method. Each placement is tried only while the anchor's type is not 508.
            if (Main.tile[592, 550].type != 508)
            {
                WorldGen.PlaceTile(592, 550, 508);
            }
            if (Main.tile[633, 607].type != 508)
            {
                WorldGen.PlaceTile(633, 607, 508);
            }
            if (Main.tile[478, 688].type != 508)
            {
                WorldGen.PlaceTile(478, 688, 508);
            }
            if (Main.tile[478, 957].type != 508)
            {
                WorldGen.PlaceTile(478, 957, 508);
            }
            if (Main.tile[555, 963].type != 508)
            {
                WorldGen.PlaceTile(555, 963, 508);
            }
            if (Main.tile[288, 956].type != 508)
            {
                WorldGen.PlaceTile(288, 956, 508);
            }
            // Here the spot is cleared first and then type 498 is placed with 1 as its final,
            // style argument. This check, like all that follow, compares only the type, so an
            // existing 498 tile of another style stays.
            if (Main.tile[286, 956].type != 498)
            {
                WorldGen.KillTile(286, 956, false, false, true);
                WorldGen.PlaceTile(286, 956, 498, false, false, -1, 1);
            }

            //OdinsFjord_Entrances
            if (Main.tile[728, 1035].type != 471 && Main.tile[728, 1035].type != 472)
            {
                // An anchor holding either 471 or 472 counts as correct and is not rebuilt. Only
                // an anchor with some other type is cleared and rebuilt as a 471 door.
                WorldGen.KillTile(728, 1035, false, false, true);
                TileObject tileObject;
                // CanPlace fills tileObject for type 471 with style 3 and -1 as the alternate.
                // Place then builds the object described by that filled-in value.
                TileObject.CanPlace(728, 1035, 471, 3, -1, out tileObject);
                TileObject.Place(tileObject);
                // SquareTileFrame recomputes the frames at and around the anchor, so the new
                // multi-tile object and its neighbours match after the placement.
                WorldGen.SquareTileFrame(728, 1035);
                // The two doors of each pair face each other: 728 opens with direction 1 and 735
                // with -1, and the same holds for 858 and 865. The door-teleport condition in
                // addTeleports looks for type 471 at 728 and 735.
                ALREDORMap.OpenLargeDoor(728, 1035, 1);
            }
            if (Main.tile[735, 1035].type != 471 && Main.tile[735, 1035].type != 472)
            {
                WorldGen.KillTile(735, 1035, false, false, true);
                TileObject tileObject;
                TileObject.CanPlace(735, 1035, 471, 3, -1, out tileObject);
                TileObject.Place(tileObject);
                WorldGen.SquareTileFrame(735, 1035);
                ALREDORMap.OpenLargeDoor(735, 1035, -1);
            }
            if (Main.tile[858, 1033].type != 471 && Main.tile[858, 1033].type != 472)
            {
                WorldGen.KillTile(858, 1033, false, false, true);
                TileObject tileObject;
                TileObject.CanPlace(858, 1033, 471, 3, -1, out tileObject);
                TileObject.Place(tileObject);
                WorldGen.SquareTileFrame(858, 1033);
                ALREDORMap.OpenLargeDoor(858, 1033, 1);
            }
            if (Main.tile[865, 1033].type != 471 && Main.tile[865, 1033].type != 472)
            {
                WorldGen.KillTile(865, 1033, false, false, true);
                TileObject tileObject;
                TileObject.CanPlace(865, 1033, 471, 3, -1, out tileObject);
                TileObject.Place(tileObject);
                WorldGen.SquareTileFrame(865, 1033);
                ALREDORMap.OpenLargeDoor(865, 1033, -1);
            }
            // Type 507 has no second accepted type. It is rebuilt with style 0 and alternate 1
            // through the same CanPlace, Place and SquareTileFrame steps, but with no door-opening
            // call.
            if (Main.tile[870, 1033].type != 507)
            {
                WorldGen.KillTile(870, 1033, false, false, true);
                TileObject tileObject;
                TileObject.CanPlace(870, 1033, 507, 0, 1, out tileObject);
                TileObject.Place(tileObject);
                WorldGen.SquareTileFrame(870, 1033);
            }

            //OdinsFjord1_ClothShower
            if (Main.tile[645, 663].type != 485)
            {
                // The rest of this method repeats one pattern: test the anchor's type, clear the
                // spot with KillTile (the final true is the noItem flag), then call PlaceTile with
                // the style as the last argument. Type 485 appears with many different styles.
                // Because only the type is tested, changing a style here has no effect where a 485
                // tile already stands.
                WorldGen.KillTile(645, 663, false, false, true);
                WorldGen.PlaceTile(645, 663, 485, false, false, -1, 14);
            }

            //OdinsFjord1_ThrillHouse
            if (Main.tile[512, 815].type != 485)
            {
                WorldGen.KillTile(512, 815, false, false, true);
                WorldGen.PlaceTile(512, 815, 485, false, false, -1, 14);
            }

            //OdinsFjord2_WhackAVike
            if (Main.tile[441, 951].type != 485)
            {
                WorldGen.KillTile(441, 951, false, false, true);
                WorldGen.PlaceTile(441, 951, 485, false, false, -1, 14);
            }

            //OdinsFjord1_Balloons
            if (Main.tile[444, 673].type != 485)
            {
                WorldGen.KillTile(444, 673, false, false, true);
                // Type 485 with style 8 is used for the next four anchors, which spread across
                // both upper and lower rooms. Only the coordinates and the style matter to the
                // code.
                WorldGen.PlaceTile(444, 673, 485, false, false, -1, 8);
            }

            //OdinsFjord1_ThrillHouse
            if (Main.tile[451, 808].type != 485)
            {
                WorldGen.KillTile(451, 808, false, false, true);
                WorldGen.PlaceTile(451, 808, 485, false, false, -1, 8);
            }

            //OdinsFjord2_WhackAVike
            if (Main.tile[514, 955].type != 485)
            {
                WorldGen.KillTile(514, 955, false, false, true);
                WorldGen.PlaceTile(514, 955, 485, false, false, -1, 8);
            }

            //OdinsFjord2_EnergyBarrrier
            if (Main.tile[577, 1028].type != 485)
            {
                WorldGen.KillTile(577, 1028, false, false, true);
                WorldGen.PlaceTile(577, 1028, 485, false, false, -1, 8);
            }

            //OdinsFjord1
            if (Main.tile[655, 663].type != 485)
            {
                WorldGen.KillTile(655, 663, false, false, true);
                WorldGen.PlaceTile(655, 663, 485, false, false, -1, 9);
            }

            //OdinsFjord1_AzgardSplinterers
            if (Main.tile[713, 740].type != 485)
            {
                WorldGen.KillTile(713, 740, false, false, true);
                WorldGen.PlaceTile(713, 740, 485, false, false, -1, 9);
            }

            //OdinsFjord2_SpawnAreaRobot
            if (Main.tile[577, 810].type != 485)
            {
                WorldGen.KillTile(577, 810, false, false, true);
                WorldGen.PlaceTile(577, 810, 485, false, false, -1, 9);
            }
            if (Main.tile[723, 874].type != 485)
            {
                WorldGen.KillTile(723, 874, false, false, true);
                WorldGen.PlaceTile(723, 874, 485, false, false, -1, 9);
            }

            //OdinsFjord2_SpawnAreaRobot
            if (Main.tile[571, 954].type != 485)
            {
                WorldGen.KillTile(571, 954, false, false, true);
                WorldGen.PlaceTile(571, 954, 485, false, false, -1, 9);
            }

            //OdinsFjord1
            if (Main.tile[573, 551].type != 485)
            {
                // Both 573,550 and 573,551 are cleared before the placement at 551, so whatever
                // sits directly above the anchor is removed too. The type check itself reads only
                // 573,551.
                WorldGen.KillTile(573, 550, false, false, true);
                WorldGen.KillTile(573, 551, false, false, true);
                WorldGen.PlaceTile(573, 551, 485, false, false, -1, 15);
            }

            //OdinsFjord1_BridgeBuilder
            if (Main.tile[513, 601].type != 485)
            {
                WorldGen.KillTile(513, 601, false, false, true);
                WorldGen.PlaceTile(513, 601, 485, false, false, -1, 15);
            }

            //OdinsFjord1_GoldenWolfRescue
            if (Main.tile[519, 685].type != 485)
            {
                WorldGen.KillTile(519, 685, false, false, true);
                WorldGen.PlaceTile(519, 685, 485, false, false, -1, 15);
            }

            //OdinsFjord1_ThrillHouse
            if (Main.tile[441, 808].type != 485)
            {
                WorldGen.KillTile(441, 808, false, false, true);
                WorldGen.PlaceTile(441, 808, 485, false, false, -1, 15);
            }

            //OdinsFjord1_BlockRunner2
            if (Main.tile[649, 602].type != 485)
            {
                WorldGen.KillTile(649, 602, false, false, true);
                WorldGen.PlaceTile(649, 602, 485, false, false, -1, 12);
            }

            //OdinsFjord1_BlockRunner3
            if (Main.tile[577, 609].type != 485)
            {
                WorldGen.KillTile(577, 609, false, false, true);
                WorldGen.PlaceTile(577, 609, 485, false, false, -1, 12);
            }

            //OdinsFjord1_BlockRunner4
            if (Main.tile[509, 685].type != 485)
            {
                WorldGen.KillTile(509, 685, false, false, true);
                WorldGen.PlaceTile(509, 685, 485, false, false, -1, 12);
            }

            //OdinsFjord1_GatheringSticks
            if (Main.tile[723, 662].type != 485)
            {
                WorldGen.KillTile(723, 662, false, false, true);
                WorldGen.PlaceTile(723, 662, 485, false, false, -1, 6);
            }

            //OdinsFjord1_BlockRunner3
            if (Main.tile[587, 810].type != 485)
            {
                WorldGen.KillTile(587, 810, false, false, true);
                WorldGen.PlaceTile(587, 810, 485, false, false, -1, 6);
            }

            //OdinsFjord1_ThrillHouse
            if (Main.tile[506, 955].type != 485)
            {
                WorldGen.KillTile(506, 955, false, false, true);
                WorldGen.PlaceTile(506, 955, 485, false, false, -1, 6);
            }

            //OdinsFjord2_AzgardCannonMounted
            if (Main.tile[508, 1027].type != 485)
            {
                WorldGen.KillTile(508, 1027, false, false, true);
                WorldGen.PlaceTile(508, 1027, 485, false, false, -1, 6);
            }

            //OdinsFjord1_Spawners
            if (Main.tile[436, 673].type != 485)
            {
                WorldGen.KillTile(436, 673, false, false, true);
                WorldGen.PlaceTile(436, 673, 485, false, false, -1, 7);
            }

            //OdinsFjord1_BlockRunner2
            if (Main.tile[587, 671].type != 485)
            {
                WorldGen.KillTile(587, 671, false, false, true);
                WorldGen.PlaceTile(587, 671, 485, false, false, -1, 7);
            }

            //OdinsFjord1_ThrillHouse
            if (Main.tile[504, 815].type != 485)
            {
                WorldGen.KillTile(504, 815, false, false, true);
                WorldGen.PlaceTile(504, 815, 485, false, false, -1, 7);
            }

            //OdinsFjord2_BlastZone
            if (Main.tile[639, 951].type != 485)
            {
                WorldGen.KillTile(639, 951, false, false, true);
                WorldGen.PlaceTile(639, 951, 485, false, false, -1, 7);
            }

            //OdinsFjord2_ElecricZone
            if (Main.tile[644, 1023].type != 485)
            {
                WorldGen.KillTile(644, 1023, false, false, true);
                WorldGen.PlaceTile(644, 1023, 485, false, false, -1, 7);
            }

            //OdinsFjord1_Trolls
            if (Main.tile[703, 740].type != 485)
            {
                WorldGen.KillTile(703, 740, false, false, true);
                WorldGen.PlaceTile(703, 740, 485, false, false, -1, 11);
            }

            //OdinsFjord2_CartoonAssassins
            if (Main.tile[648, 952].type != 485)
            {
                WorldGen.KillTile(648, 952, false, false, true);
                WorldGen.PlaceTile(648, 952, 485, false, false, -1, 11);
            }

            //OdinsFjord2_WormoRanger
            if (Main.tile[589, 954].type != 485)
            {
                WorldGen.KillTile(589, 954, false, false, true);
                WorldGen.PlaceTile(589, 954, 485, false, false, -1, 11);
            }

            //OdinsFjord1
            if (Main.tile[587, 609].type != 485)
            {
                WorldGen.KillTile(587, 609, false, false, true);
                WorldGen.PlaceTile(587, 609, 485, false, false, -1, 10);
            }

            //OdinsFjord1_AzgardianBuzzsaw
            if (Main.tile[577, 671].type != 485)
            {
                WorldGen.KillTile(577, 671, false, false, true);
                WorldGen.PlaceTile(577, 671, 485, false, false, -1, 10);
            }

            //OdinsFjord1_BaseJammers
            if (Main.tile[708, 739].type != 485)
            {
                WorldGen.KillTile(708, 739, false, false, true);
                WorldGen.PlaceTile(708, 739, 485, false, false, -1, 10);
            }

            //OdinsFjord1_StealthUndercover
            if (Main.tile[713, 874].type != 485)
            {
                WorldGen.KillTile(713, 874, false, false, true);
                WorldGen.PlaceTile(713, 874, 485, false, false, -1, 10);
            }

            //OdinsFjord2_NothingToblock
            if (Main.tile[634, 1023].type != 485)
            {
                WorldGen.KillTile(634, 1023, false, false, true);
                WorldGen.PlaceTile(634, 1023, 485, false, false, -1, 10);
            }

            //OdinsFjord1_GatheringSticks
            if (Main.tile[641, 602].type != 485)
            {
                WorldGen.KillTile(641, 602, false, false, true);
                WorldGen.PlaceTile(641, 602, 485, false, false, -1, 13);
            }

            //OdinsFjord1_BaseJammers
            if (Main.tile[713, 662].type != 485)
            {
                WorldGen.KillTile(713, 662, false, false, true);
                WorldGen.PlaceTile(713, 662, 485, false, false, -1, 13);
            }

            //OdinsFjord1_ThrillHouse
            if (Main.tile[644, 735].type != 485)
            {
                WorldGen.KillTile(644, 735, false, false, true);
                WorldGen.PlaceTile(644, 735, 485, false, false, -1, 13);
            }

            //OdinsFjord1_StealthUndercover
            if (Main.tile[582, 809].type != 485)
            {
                WorldGen.KillTile(582, 809, false, false, true);
                WorldGen.PlaceTile(582, 809, 485, false, false, -1, 13);
            }

            //OdinsFjord2_ThrillHouse
            if (Main.tile[630, 952].type != 485)
            {
                WorldGen.KillTile(630, 952, false, false, true);
                WorldGen.PlaceTile(630, 952, 485, false, false, -1, 13);
            }

            //OdinsFjord_SignCaverns
            if (Main.tile[153, 261].type != 488)
            {
                // Type 488 with style 0 goes to two western anchors and four eastern ones. Each
                // spot is cleared first, so any other tile standing there is destroyed when its
                // type differs.
                WorldGen.KillTile(153, 261, false, false, true);
                WorldGen.PlaceTile(153, 261, 488, false, false, -1, 0);
            }
            if (Main.tile[167, 412].type != 488)
            {
                WorldGen.KillTile(167, 412, false, false, true);
                WorldGen.PlaceTile(167, 412, 488, false, false, -1, 0);
            }
            //Site4_Entrance1
            if (Main.tile[3494, 398].type != 488)
            {
                WorldGen.KillTile(3494, 398, false, false, true);
                WorldGen.PlaceTile(3494, 398, 488, false, false, -1, 0);
            }
            if (Main.tile[3550, 402].type != 488)
            {
                WorldGen.KillTile(3550, 402, false, false, true);
                WorldGen.PlaceTile(3550, 402, 488, false, false, -1, 0);
            }
            if (Main.tile[3808, 403].type != 488)
            {
                WorldGen.KillTile(3808, 403, false, false, true);
                WorldGen.PlaceTile(3808, 403, 488, false, false, -1, 0);
            }
            if (Main.tile[3767, 466].type != 488)
            {
                WorldGen.KillTile(3767, 466, false, false, true);
                WorldGen.PlaceTile(3767, 466, 488, false, false, -1, 0);
            }
            //OdinsFjord_SignArrow
            if (Main.tile[231, 261].type != 487)
            {
                // These type-487 anchors use style 2. Later blocks reuse 487 with styles 9, 8, 6,
                // 7, 3 and 5, and each of those is also skipped whenever any 487 already stands on
                // its anchor.
                WorldGen.KillTile(231, 261, false, false, true);
                WorldGen.PlaceTile(231, 261, 487, false, false, -1, 2);
            }
            if (Main.tile[247, 256].type != 487)
            {
                WorldGen.KillTile(247, 256, false, false, true);
                WorldGen.PlaceTile(247, 256, 487, false, false, -1, 2);
            }
            if (Main.tile[152, 305].type != 487)
            {
                WorldGen.KillTile(152, 305, false, false, true);
                WorldGen.PlaceTile(152, 305, 487, false, false, -1, 2);
            }
            if (Main.tile[265, 305].type != 487)
            {
                WorldGen.KillTile(265, 305, false, false, true);
                WorldGen.PlaceTile(265, 305, 487, false, false, -1, 2);
            }
            if (Main.tile[292, 305].type != 487)
            {
                WorldGen.KillTile(292, 305, false, false, true);
                WorldGen.PlaceTile(292, 305, 487, false, false, -1, 2);
            }
            if (Main.tile[303, 305].type != 487)
            {
                WorldGen.KillTile(303, 305, false, false, true);
                WorldGen.PlaceTile(303, 305, 487, false, false, -1, 2);
            }
            if (Main.tile[186, 365].type != 487)
            {
                WorldGen.KillTile(186, 365, false, false, true);
                WorldGen.PlaceTile(186, 365, 487, false, false, -1, 2);
            }
            if (Main.tile[285, 346].type != 487)
            {
                WorldGen.KillTile(285, 346, false, false, true);
                WorldGen.PlaceTile(285, 346, 487, false, false, -1, 2);
            }
            if (Main.tile[179, 412].type != 487)
            {
                WorldGen.KillTile(179, 412, false, false, true);
                WorldGen.PlaceTile(179, 412, 487, false, false, -1, 2);
            }
            if (Main.tile[265, 405].type != 487)
            {
                WorldGen.KillTile(265, 405, false, false, true);
                WorldGen.PlaceTile(265, 405, 487, false, false, -1, 2);
            }
            if (Main.tile[279, 395].type != 487)
            {
                WorldGen.KillTile(279, 395, false, false, true);
                WorldGen.PlaceTile(279, 395, 487, false, false, -1, 2);
            }
            if (Main.tile[299, 395].type != 487)
            {
                WorldGen.KillTile(299, 395, false, false, true);
                WorldGen.PlaceTile(299, 395, 487, false, false, -1, 2);
            }
            if (Main.tile[303, 401].type != 487)
            {
                WorldGen.KillTile(303, 401, false, false, true);
                WorldGen.PlaceTile(303, 401, 487, false, false, -1, 2);
            }
            //Site4_Entrance1
            if (Main.tile[3521, 403].type != 487)
            {
                WorldGen.KillTile(3521, 403, false, false, true);
                WorldGen.PlaceTile(3521, 403, 487, false, false, -1, 2);
            }
            if (Main.tile[3570, 402].type != 487)
            {
                WorldGen.KillTile(3570, 402, false, false, true);
                WorldGen.PlaceTile(3570, 402, 487, false, false, -1, 2);
            }
            //Site4_Entrance2
            if (Main.tile[3782, 403].type != 487)
            {
                WorldGen.KillTile(3782, 403, false, false, true);
                WorldGen.PlaceTile(3782, 403, 487, false, false, -1, 2);
            }
            if (Main.tile[3784, 403].type != 487)
            {
                WorldGen.KillTile(3784, 403, false, false, true);
                WorldGen.PlaceTile(3784, 403, 487, false, false, -1, 2);
            }
            if (Main.tile[3755, 464].type != 487)
            {
                WorldGen.KillTile(3755, 464, false, false, true);
                WorldGen.PlaceTile(3755, 464, 487, false, false, -1, 2);
            }
            if (Main.tile[3775, 466].type != 487)
            {
                WorldGen.KillTile(3775, 466, false, false, true);
                WorldGen.PlaceTile(3775, 466, 487, false, false, -1, 2);
            }
            //Site4_Ravine
            if (Main.tile[4064, 402].type != 487)
            {
                WorldGen.KillTile(4064, 402, false, false, true);
                WorldGen.PlaceTile(4064, 402, 487, false, false, -1, 2);
            }
            if (Main.tile[4117, 407].type != 487)
            {
                WorldGen.KillTile(4117, 407, false, false, true);
                WorldGen.PlaceTile(4117, 407, 487, false, false, -1, 2);
            }
            if (Main.tile[4142, 407].type != 487)
            {
                WorldGen.KillTile(4142, 407, false, false, true);
                WorldGen.PlaceTile(4142, 407, 487, false, false, -1, 2);
            }
            if (Main.tile[4160, 408].type != 487)
            {
                WorldGen.KillTile(4160, 408, false, false, true);
                WorldGen.PlaceTile(4160, 408, 487, false, false, -1, 2);
            }
            #region ArrowPlacement
            //WestSide
            ALREDORMap.PlaceTileObjectData(233, 256, 524);
            // PlaceTileObjectData runs on every call with no type check here; whether an existing
            // object is kept is decided inside ALREDORMap. Three-argument calls pass no style, and
            // the four-argument calls further down add one.
            ALREDORMap.PlaceTileObjectData(234, 261, 511);
            ALREDORMap.PlaceTileObjectData(234, 259, 524);
            ALREDORMap.PlaceTileObjectData(144, 305, 510);
            ALREDORMap.PlaceTileObjectData(411, 312, 510);
            ALREDORMap.PlaceTileObjectData(419, 306, 511);
            ALREDORMap.PlaceTileObjectData(182, 365, 524);
            ALREDORMap.PlaceTileObjectData(188, 365, 510);
            ALREDORMap.PlaceTileObjectData(190, 365, 524);
            ALREDORMap.PlaceTileObjectData(156, 412, 524);
            ALREDORMap.PlaceTileObjectData(186, 412, 510);
            ALREDORMap.PlaceTileObjectData(281, 395, 524);
            ALREDORMap.PlaceTileObjectData(295, 395, 511);
            ALREDORMap.PlaceTileObjectData(304, 395, 524);
            //EastSide
            ALREDORMap.PlaceTileObjectData(3543, 402, 524);
            ALREDORMap.PlaceTileObjectData(3545, 402, 524);
            ALREDORMap.PlaceTileObjectData(3544, 400, 524);
            ALREDORMap.PlaceTileObjectData(3552, 402, 510);
            ALREDORMap.PlaceTileObjectData(3578, 402, 511);
            ALREDORMap.PlaceTileObjectData(3578, 400, 524);
            ALREDORMap.PlaceTileObjectData(3776, 403, 511);
            ALREDORMap.PlaceTileObjectData(3775, 401, 510);
            ALREDORMap.PlaceTileObjectData(3777, 401, 524);
            ALREDORMap.PlaceTileObjectData(3777, 399, 524);
            ALREDORMap.PlaceTileObjectData(3804, 403, 524);
            ALREDORMap.PlaceTileObjectData(3811, 403, 511);
            ALREDORMap.PlaceTileObjectData(3811, 401, 524);
            ALREDORMap.PlaceTileObjectData(3751, 464, 524);
            ALREDORMap.PlaceTileObjectData(3753, 464, 524);
            ALREDORMap.PlaceTileObjectData(3752, 462, 524);
            ALREDORMap.PlaceTileObjectData(3759, 464, 510);
            ALREDORMap.PlaceTileObjectData(3763, 466, 524);
            ALREDORMap.PlaceTileObjectData(3769, 466, 524);
            ALREDORMap.PlaceTileObjectData(3771, 466, 510);
            ALREDORMap.PlaceTileObjectData(3769, 464, 524);
            ALREDORMap.PlaceTileObjectData(3770, 462, 524);
            ALREDORMap.PlaceTileObjectData(3778, 466, 511);
            ALREDORMap.PlaceTileObjectData(3778, 464, 524);
            ALREDORMap.PlaceTileObjectData(4062, 402, 524);
            ALREDORMap.PlaceTileObjectData(4091, 402, 511);
            ALREDORMap.PlaceTileObjectData(4115, 407, 524);
            ALREDORMap.PlaceTileObjectData(4156, 407, 510);
            ALREDORMap.PlaceTileObjectData(4179, 409, 524);
            ALREDORMap.PlaceTileObjectData(4228, 411, 524);
            #endregion

            //OdinsFjord_SignPencilIcon
            if (Main.tile[416, 349].type != 485)
            {
                // Type 485 with style 16 goes to five western anchors and one eastern one, using
                // the same clear-then-place rule.
                WorldGen.KillTile(416, 349, false, false, true);
                WorldGen.PlaceTile(416, 349, 485, false, false, -1, 16);
            }
            //OdinsFjord_Const1
            if (Main.tile[156, 409].type != 485)
            {
                WorldGen.KillTile(156, 409, false, false, true);
                WorldGen.PlaceTile(156, 409, 485, false, false, -1, 16);
            }
            if (Main.tile[281, 398].type != 485)
            {
                WorldGen.KillTile(281, 398, false, false, true);
                WorldGen.PlaceTile(281, 398, 485, false, false, -1, 16);
            }
            if (Main.tile[290, 398].type != 485)
            {
                WorldGen.KillTile(290, 398, false, false, true);
                WorldGen.PlaceTile(290, 398, 485, false, false, -1, 16);
            }
            if (Main.tile[418, 401].type != 485)
            {
                WorldGen.KillTile(418, 401, false, false, true);
                WorldGen.PlaceTile(418, 401, 485, false, false, -1, 16);
            }
            //Site4_Entrance2
            if (Main.tile[4104, 399].type != 485)
            {
                WorldGen.KillTile(4104, 399, false, false, true);
                WorldGen.PlaceTile(4104, 399, 485, false, false, -1, 16);
            }

            //OdinsFjord_SignMountainIcon
            if (Main.tile[238, 261].type != 486)
            {
                // Type 486 appears with style 3 here and with style 4 further down. Once an anchor
                // reads 486, it keeps whichever style it was first built with.
                WorldGen.KillTile(238, 261, false, false, true);
                WorldGen.PlaceTile(238, 261, 486, false, false, -1, 3);
            }
            if (Main.tile[343, 261].type != 486)
            {
                WorldGen.KillTile(343, 261, false, false, true);
                WorldGen.PlaceTile(343, 261, 486, false, false, -1, 3);
            }
            if (Main.tile[383, 261].type != 486)
            {
                WorldGen.KillTile(383, 261, false, false, true);
                WorldGen.PlaceTile(383, 261, 486, false, false, -1, 3);
            }
            if (Main.tile[415, 312].type != 486)
            {
                WorldGen.KillTile(415, 312, false, false, true);
                WorldGen.PlaceTile(415, 312, 486, false, false, -1, 3);
            }
            if (Main.tile[290, 346].type != 486)
            {
                WorldGen.KillTile(290, 346, false, false, true);
                WorldGen.PlaceTile(290, 346, 486, false, false, -1, 3);
            }
            if (Main.tile[164, 412].type != 486)
            {
                WorldGen.KillTile(164, 412, false, false, true);
                WorldGen.PlaceTile(164, 412, 486, false, false, -1, 3);
            }
            if (Main.tile[260, 405].type != 486)
            {
                WorldGen.KillTile(260, 405, false, false, true);
                WorldGen.PlaceTile(260, 405, 486, false, false, -1, 3);
            }
            //Site4_Entrance2
            if (Main.tile[3486, 403].type != 486)
            {
                WorldGen.KillTile(3486, 403, false, false, true);
                WorldGen.PlaceTile(3486, 403, 486, false, false, -1, 3);
            }
            //Site4_Ravine
            if (Main.tile[4211, 411].type != 486)
            {
                WorldGen.KillTile(4211, 411, false, false, true);
                WorldGen.PlaceTile(4211, 411, 486, false, false, -1, 3);
            }
            //OdinsFjord_SignRockTonicon
            if (Main.tile[241, 261].type != 486)
            {
                WorldGen.KillTile(241, 261, false, false, true);
                WorldGen.PlaceTile(241, 261, 486, false, false, -1, 4);
            }
            //WestSide2
            if (Main.tile[332, 261].type != 486)
            {
                WorldGen.KillTile(332, 261, false, false, true);
                WorldGen.PlaceTile(332, 261, 486, false, false, -1, 4);
            }
            if (Main.tile[394, 261].type != 486)
            {
                WorldGen.KillTile(394, 261, false, false, true);
                WorldGen.PlaceTile(394, 261, 486, false, false, -1, 4);
            }
            //WestSide3
            if (Main.tile[418, 312].type != 486)
            {
                WorldGen.KillTile(418, 312, false, false, true);
                WorldGen.PlaceTile(418, 312, 486, false, false, -1, 4);
            }
            if (Main.tile[265, 346].type != 486)
            {
                WorldGen.KillTile(265, 346, false, false, true);
                WorldGen.PlaceTile(265, 346, 486, false, false, -1, 4);
            }
            if (Main.tile[161, 412].type != 486)
            {
                WorldGen.KillTile(161, 412, false, false, true);
                WorldGen.PlaceTile(161, 412, 486, false, false, -1, 4);
            }
            if (Main.tile[263, 405].type != 486)
            {
                WorldGen.KillTile(263, 405, false, false, true);
                WorldGen.PlaceTile(263, 405, 486, false, false, -1, 4);
            }
            if (Main.tile[420, 395].type != 486)
            {
                WorldGen.KillTile(420, 395, false, false, true);
                WorldGen.PlaceTile(420, 395, 486, false, false, -1, 4);
            }
            //Site4_Bridge
            if (Main.tile[4383, 403].type != 486)
            {
                WorldGen.KillTile(4383, 403, false, false, true);
                WorldGen.PlaceTile(4383, 403, 486, false, false, -1, 4);
            }
            //Site4_Ravine
            if (Main.tile[4226, 411].type != 486)
            {
                WorldGen.KillTile(4226, 411, false, false, true);
                WorldGen.PlaceTile(4226, 411, 486, false, false, -1, 4);
            }
            //OdinsFjord_Trap5
            if (Main.tile[422, 305].type != 483)
            {
                // Type 483 is placed with styles 1, 2 and 3 across the groups that follow. The
                // eastern spike anchors sit mostly on row 396, between x 3836 and 4034.
                WorldGen.KillTile(422, 305, false, false, true);
                WorldGen.PlaceTile(422, 305, 483, false, false, -1, 1);
            }
            if (Main.tile[190, 405].type != 483)
            {
                WorldGen.KillTile(190, 405, false, false, true);
                WorldGen.PlaceTile(190, 405, 483, false, false, -1, 1);
            }
            if (Main.tile[387, 401].type != 483)
            {
                WorldGen.KillTile(387, 401, false, false, true);
                WorldGen.PlaceTile(387, 401, 483, false, false, -1, 1);
            }
            //Site4_Spikes
            if (Main.tile[3836, 396].type != 483)
            {
                WorldGen.KillTile(3836, 396, false, false, true);
                WorldGen.PlaceTile(3836, 396, 483, false, false, -1, 1);
            }
            if (Main.tile[3858, 396].type != 483)
            {
                WorldGen.KillTile(3858, 396, false, false, true);
                WorldGen.PlaceTile(3858, 396, 483, false, false, -1, 1);
            }
            if (Main.tile[3884, 396].type != 483)
            {
                WorldGen.KillTile(3884, 396, false, false, true);
                WorldGen.PlaceTile(3884, 396, 483, false, false, -1, 1);
            }
            if (Main.tile[3905, 396].type != 483)
            {
                WorldGen.KillTile(3905, 396, false, false, true);
                WorldGen.PlaceTile(3905, 396, 483, false, false, -1, 1);
            }
            if (Main.tile[3932, 391].type != 483)
            {
                WorldGen.KillTile(3932, 391, false, false, true);
                WorldGen.PlaceTile(3932, 391, 483, false, false, -1, 1);
            }
            if (Main.tile[3938, 391].type != 483)
            {
                WorldGen.KillTile(3938, 391, false, false, true);
                WorldGen.PlaceTile(3938, 391, 483, false, false, -1, 1);
            }
            if (Main.tile[3964, 396].type != 483)
            {
                WorldGen.KillTile(3964, 396, false, false, true);
                WorldGen.PlaceTile(3964, 396, 483, false, false, -1, 1);
            }
            if (Main.tile[3986, 396].type != 483)
            {
                WorldGen.KillTile(3986, 396, false, false, true);
                WorldGen.PlaceTile(3986, 396, 483, false, false, -1, 1);
            }
            if (Main.tile[4012, 396].type != 483)
            {
                WorldGen.KillTile(4012, 396, false, false, true);
                WorldGen.PlaceTile(4012, 396, 483, false, false, -1, 1);
            }
            if (Main.tile[4034, 396].type != 483)
            {
                WorldGen.KillTile(4034, 396, false, false, true);
                WorldGen.PlaceTile(4034, 396, 483, false, false, -1, 1);
            }
            //OdinsFjord_Trap1
            if (Main.tile[419, 347].type != 483)
            {
                WorldGen.KillTile(419, 347, false, false, true);
                WorldGen.PlaceTile(419, 347, 483, false, false, -1, 2);
            }
            if (Main.tile[451, 399].type != 483)
            {

                WorldGen.KillTile(451, 399, false, false, true);
                WorldGen.PlaceTile(451, 399, 483, false, false, -1, 2);
            }
            //Site4_Spikes
            if (Main.tile[3842, 396].type != 483)
            {
                WorldGen.KillTile(3842, 396, false, false, true);
                WorldGen.PlaceTile(3842, 396, 483, false, false, -1, 2);
            }
            if (Main.tile[3868, 396].type != 483)
            {
                WorldGen.KillTile(3868, 396, false, false, true);
                WorldGen.PlaceTile(3868, 396, 483, false, false, -1, 2);
            }
            if (Main.tile[3890, 396].type != 483)
            {
                WorldGen.KillTile(3890, 396, false, false, true);
                WorldGen.PlaceTile(3890, 396, 483, false, false, -1, 2);
            }
            if (Main.tile[3916, 396].type != 483)
            {
                WorldGen.KillTile(3916, 396, false, false, true);
                WorldGen.PlaceTile(3916, 396, 483, false, false, -1, 2);
            }
            if (Main.tile[3954, 396].type != 483)
            {
                WorldGen.KillTile(3954, 396, false, false, true);
                WorldGen.PlaceTile(3954, 396, 483, false, false, -1, 2);
            }
            if (Main.tile[3980, 396].type != 483)
            {
                WorldGen.KillTile(3980, 396, false, false, true);
                WorldGen.PlaceTile(3980, 396, 483, false, false, -1, 2);
            }
            if (Main.tile[4002, 396].type != 483)
            {
                WorldGen.KillTile(4002, 396, false, false, true);
                WorldGen.PlaceTile(4002, 396, 483, false, false, -1, 2);
            }
            if (Main.tile[4028, 396].type != 483)
            {
                WorldGen.KillTile(4028, 396, false, false, true);
                WorldGen.PlaceTile(4028, 396, 483, false, false, -1, 2);
            }
            //OdinsFjord_Trap2
            if (Main.tile[145, 405].type != 483)
            {
                WorldGen.KillTile(145, 405, false, false, true);
                WorldGen.PlaceTile(145, 405, 483, false, false, -1, 3);
            }
            if (Main.tile[424, 402].type != 483)
            {
                WorldGen.KillTile(424, 402, false, false, true);
                WorldGen.PlaceTile(424, 402, 483, false, false, -1, 3);
            }
            //Site4_Spikes
            if (Main.tile[3852, 396].type != 483)
            {
                WorldGen.KillTile(3852, 396, false, false, true);
                WorldGen.PlaceTile(3852, 396, 483, false, false, -1, 3);
            }
            if (Main.tile[3874, 396].type != 483)
            {
                WorldGen.KillTile(3874, 396, false, false, true);
                WorldGen.PlaceTile(3874, 396, 483, false, false, -1, 3);
            }
            if (Main.tile[3900, 396].type != 483)
            {
                WorldGen.KillTile(3900, 396, false, false, true);
                WorldGen.PlaceTile(3900, 396, 483, false, false, -1, 3);
            }
            if (Main.tile[3921, 396].type != 483)
            {
                WorldGen.KillTile(3921, 396, false, false, true);
                WorldGen.PlaceTile(3921, 396, 483, false, false, -1, 3);
            }
            if (Main.tile[3948, 396].type != 483)
            {
                WorldGen.KillTile(3948, 396, false, false, true);
                WorldGen.PlaceTile(3948, 396, 483, false, false, -1, 3);
            }
            if (Main.tile[3970, 396].type != 483)
            {
                WorldGen.KillTile(3970, 396, false, false, true);
                WorldGen.PlaceTile(3970, 396, 483, false, false, -1, 3);
            }
            if (Main.tile[3996, 396].type != 483)
            {
                WorldGen.KillTile(3996, 396, false, false, true);
                WorldGen.PlaceTile(3996, 396, 483, false, false, -1, 3);
            }
            if (Main.tile[4018, 396].type != 483)
            {
                WorldGen.KillTile(4018, 396, false, false, true);
                WorldGen.PlaceTile(4018, 396, 483, false, false, -1, 3);
            }
            //OdinsFjord_Trap6
            if (Main.tile[245, 261].type != 489)
            {
                // Type 489 with style 1 goes to six western anchors and two eastern ones.
                WorldGen.KillTile(245, 261, false, false, true);
                WorldGen.PlaceTile(245, 261, 489, false, false, -1, 1);
            }
            if (Main.tile[275, 305].type != 489)
            {
                WorldGen.KillTile(275, 305, false, false, true);
                WorldGen.PlaceTile(275, 305, 489, false, false, -1, 1);
            }
            if (Main.tile[301, 305].type != 489)
            {
                WorldGen.KillTile(301, 305, false, false, true);
                WorldGen.PlaceTile(301, 305, 489, false, false, -1, 1);
            }
            if (Main.tile[421, 312].type != 489)
            {
                WorldGen.KillTile(421, 312, false, false, true);
                WorldGen.PlaceTile(421, 312, 489, false, false, -1, 1);
            }
            if (Main.tile[277, 346].type != 489)
            {
                WorldGen.KillTile(277, 346, false, false, true);
                WorldGen.PlaceTile(277, 346, 489, false, false, -1, 1);
            }
            if (Main.tile[257, 405].type != 489)
            {
                WorldGen.KillTile(257, 405, false, false, true);
                WorldGen.PlaceTile(257, 405, 489, false, false, -1, 1);
            }
            //Site4_Trap1
            if (Main.tile[3483, 399].type != 489)
            {
                WorldGen.KillTile(3483, 399, false, false, true);
                WorldGen.PlaceTile(3483, 399, 489, false, false, -1, 1);
            }
            if (Main.tile[4110, 407].type != 489)
            {
                WorldGen.KillTile(4110, 407, false, false, true);
                WorldGen.PlaceTile(4110, 407, 489, false, false, -1, 1);
            }
            #region ZapperSpikePlacement
            //WestSide
            ALREDORMap.PlaceTileObjectData(248, 258, 492, 7);
            // These four-argument calls place type 492 with style 7, then styles 4, 5 and 6 below;
            // the fourth argument is passed through as the style.
            ALREDORMap.PlaceTileObjectData(273, 300, 492, 7);
            ALREDORMap.PlaceTileObjectData(424, 307, 492, 7);
            ALREDORMap.PlaceTileObjectData(421, 349, 492, 7);
            ALREDORMap.PlaceTileObjectData(153, 405, 492, 7);
            ALREDORMap.PlaceTileObjectData(270, 398, 492, 7);
            //EastSide
            ALREDORMap.PlaceTileObjectData(3490, 396, 492, 7);
            //WestSide
            ALREDORMap.PlaceTileObjectData(161, 257, 492, 4);
            ALREDORMap.PlaceTileObjectData(269, 300, 492, 4);
            ALREDORMap.PlaceTileObjectData(292, 342, 492, 4);
            ALREDORMap.PlaceTileObjectData(183, 405, 492, 4);
            ALREDORMap.PlaceTileObjectData(262, 398, 492, 4);
            ALREDORMap.PlaceTileObjectData(394, 399, 492, 4);
            //EastSide
            ALREDORMap.PlaceTileObjectData(3487, 393, 492, 4);
            // Type 474 is placed once with no style argument and once with style 1.
            ALREDORMap.PlaceTileObjectData(4215, 409, 474);
            ALREDORMap.PlaceTileObjectData(241, 256, 474, 1);
            //WestSide
            ALREDORMap.PlaceTileObjectData(299, 300, 492, 5);
            ALREDORMap.PlaceTileObjectData(106, 361, 492, 5);
            ALREDORMap.PlaceTileObjectData(310, 398, 492, 5);
            ALREDORMap.PlaceTileObjectData(420, 391, 492, 5);
            //EastSide
            ALREDORMap.PlaceTileObjectData(3490, 393, 492, 5);
            ALREDORMap.PlaceTileObjectData(4107, 401, 492, 5);
            //WestSide
            ALREDORMap.PlaceTileObjectData(295, 300, 492, 6);
            ALREDORMap.PlaceTileObjectData(302, 398, 492, 6);
            ALREDORMap.PlaceTileObjectData(413, 401, 492, 6);
            //EastSide
            ALREDORMap.PlaceTileObjectData(3487, 396, 492, 6);
            #endregion
            //OdinsFjord_Arrows
            ALREDORMap.PlaceTileObjectData(261, 343, 485, 5);
            // Type 485 returns here with styles 5, 2, 3, 4, 13, 12, 8, 6, 15 and 1. The 261,343
            // style-5 object just above goes through PlaceTileObjectData rather than the type
            // check.
            if (Main.tile[351, 258].type != 485)
            {
                WorldGen.KillTile(351, 258, false, false, true);
                WorldGen.PlaceTile(351, 258, 485, false, false, -1, 5);
            }
            if (Main.tile[410, 391].type != 485)
            {
                WorldGen.KillTile(410, 391, false, false, true);
                WorldGen.PlaceTile(410, 391, 485, false, false, -1, 5);
            }
            //WestSide3
            if (Main.tile[375, 258].type != 485)
            {
                WorldGen.KillTile(375, 258, false, false, true);
                WorldGen.PlaceTile(375, 258, 485, false, false, -1, 2);
            }
            if (Main.tile[185, 361].type != 485)
            {
                WorldGen.KillTile(185, 361, false, false, true);
                WorldGen.PlaceTile(185, 361, 485, false, false, -1, 2);
            }
            //Site4_GatheringSticks2
            if (Main.tile[3497, 393].type != 485)
            {
                WorldGen.KillTile(3497, 393, false, false, true);
                WorldGen.PlaceTile(3497, 393, 485, false, false, -1, 2);
            }
            if (Main.tile[4121, 400].type != 485)
            {
                WorldGen.KillTile(4121, 400, false, false, true);
                WorldGen.PlaceTile(4121, 400, 485, false, false, -1, 2);
            }
            if (Main.tile[304, 341].type != 485)
            {
                WorldGen.KillTile(304, 341, false, false, true);
                WorldGen.PlaceTile(304, 341, 485, false, false, -1, 3);
            }
            if (Main.tile[179, 409].type != 485)
            {
                WorldGen.KillTile(179, 409, false, false, true);
                WorldGen.PlaceTile(179, 409, 485, false, false, -1, 3);
            }

            //OdinsFjord_Arrow1
            if (Main.tile[427, 308].type != 485)
            {
                WorldGen.KillTile(427, 308, false, false, true);
                WorldGen.PlaceTile(427, 308, 485, false, false, -1, 4);
            }
            //OdinsFjord_Arrow2
            if (Main.tile[363, 258].type != 485)
            {
                WorldGen.KillTile(363, 258, false, false, true);
                WorldGen.PlaceTile(363, 258, 485, false, false, -1, 13);
            }
            if (Main.tile[332, 256].type != 485)
            {
                WorldGen.KillTile(332, 256, false, false, true);
                WorldGen.PlaceTile(332, 256, 485, false, false, -1, 12);
            }
            if (Main.tile[343, 256].type != 485)
            {
                WorldGen.KillTile(343, 256, false, false, true);
                WorldGen.PlaceTile(343, 256, 485, false, false, -1, 8);
            }
            if (Main.tile[383, 256].type != 485)
            {
                WorldGen.KillTile(383, 256, false, false, true);
                WorldGen.PlaceTile(383, 256, 485, false, false, -1, 6);
            }
            if (Main.tile[394, 256].type != 485)
            {
                WorldGen.KillTile(394, 256, false, false, true);
                WorldGen.PlaceTile(394, 256, 485, false, false, -1, 15);
            }
            //OdinsFjord_Arrow3
            if (Main.tile[161, 302].type != 485)
            {
                WorldGen.KillTile(161, 302, false, false, true);
                WorldGen.PlaceTile(161, 302, 485, false, false, -1, 1);
            }
            //Site4_Ravine
            if (Main.tile[4084, 400].type != 485)
            {
                WorldGen.KillTile(4084, 400, false, false, true);
                WorldGen.PlaceTile(4084, 400, 485, false, false, -1, 1);
            }
            //OdinsFjord_SignClanRatIcon
            if (Main.tile[167, 305].type != 494)
            {
                // Type 494 with style 0 is placed at a single anchor.
                WorldGen.KillTile(167, 305, false, false, true);
                WorldGen.PlaceTile(167, 305, 494, false, false, -1, 0);
            }
            #region FirePlacement
            //WestSide
            ALREDORMap.PlaceTileObjectData(3322, 396, 512);
            // Types 512, 513 and 514 are placed only through PlaceTileObjectData, with no style.
            // The type-515 torches below mostly use the guarded KillTile and PlaceTile pattern
            // instead.
            ALREDORMap.PlaceTileObjectData(3334, 392, 512);
            ALREDORMap.PlaceTileObjectData(261, 401, 513);
            ALREDORMap.PlaceTileObjectData(269, 401, 513);
            ALREDORMap.PlaceTileObjectData(301, 401, 513);
            ALREDORMap.PlaceTileObjectData(309, 401, 513);
            ALREDORMap.PlaceTileObjectData(393, 402, 513);
            //EastSide
            ALREDORMap.PlaceTileObjectData(3377, 396, 513);
            ALREDORMap.PlaceTileObjectData(3385, 396, 513);
            ALREDORMap.PlaceTileObjectData(3417, 396, 513);
            ALREDORMap.PlaceTileObjectData(3425, 396, 513);
            ALREDORMap.PlaceTileObjectData(4108, 399, 513);
            //WestSide
            ALREDORMap.PlaceTileObjectData(150, 406, 514);
            ALREDORMap.PlaceTileObjectData(155, 406, 514);
            ALREDORMap.PlaceTileObjectData(180, 406, 514);
            ALREDORMap.PlaceTileObjectData(185, 406, 514);
            ALREDORMap.PlaceTileObjectData(391, 402, 514);
            ALREDORMap.PlaceTileObjectData(396, 402, 514);

            //EastSide
            ALREDORMap.PlaceTileObjectData(4092, 400, 514);
            //OdinsFjord_Burning Torch1
            if (Main.tile[277, 401].type != 515)
            {
                WorldGen.KillTile(277, 401, false, false, true);
                WorldGen.PlaceTile(277, 401, 515, false, false, -1, 0);
            }
            //OdinsFjord_Burning Torch2
            if (Main.tile[294, 401].type != 515)
            {
                WorldGen.KillTile(294, 401, false, false, true);
                WorldGen.PlaceTile(294, 401, 515, false, false, -1, 0);
            }
            //OdinsFjord_Burning Torch6
            if (Main.tile[3393, 396].type != 515)
            {
                WorldGen.KillTile(3393, 396, false, false, true);
                WorldGen.PlaceTile(3393, 396, 515, false, false, -1, 0);
            }
            // These two type-515 spots go through PlaceTileObjectData, while the neighbouring 515
            // anchors use the guarded PlaceTile path.
            ALREDORMap.PlaceTileObjectData(3409, 376, 515);
            ALREDORMap.PlaceTileObjectData(3410, 396, 515);
            //OdinsFjord_Burning Torch10
            if (Main.tile[4125, 399].type != 515)
            {
                WorldGen.KillTile(4125, 399, false, false, true);
                WorldGen.PlaceTile(4125, 399, 515, false, false, -1, 0);
            }
            //OdinsFjord_Burning Torch11
            if (Main.tile[4255, 407].type != 515)
            {
                WorldGen.KillTile(4255, 407, false, false, true);
                WorldGen.PlaceTile(4255, 407, 515, false, false, -1, 0);
            }
            //OdinsFjord_Burning Torch12
            if (Main.tile[4274, 407].type != 515)
            {
                WorldGen.KillTile(4274, 407, false, false, true);
                WorldGen.PlaceTile(4274, 407, 515, false, false, -1, 0);
            }
            //OdinsFjord_Water Candle1
            if (Main.tile[181, 309].type != 516)
            {
                // Five type-516 anchors sit two tiles apart at x 181 to 189 on row 309. The
                // WaterCandleShine block at the end of this method handles the same coordinates
                // again and paints the rows around them.
                WorldGen.KillTile(181, 309, false, false, true);
                WorldGen.PlaceTile(181, 309, 516, false, false, -1, 0);
            }
            if (Main.tile[183, 309].type != 516)
            {
                WorldGen.KillTile(183, 309, false, false, true);
                WorldGen.PlaceTile(183, 309, 516, false, false, -1, 0);
            }
            if (Main.tile[185, 309].type != 516)
            {
                WorldGen.KillTile(185, 309, false, false, true);
                WorldGen.PlaceTile(185, 309, 516, false, false, -1, 0);
            }
            if (Main.tile[187, 309].type != 516)
            {
                WorldGen.KillTile(187, 309, false, false, true);
                WorldGen.PlaceTile(187, 309, 516, false, false, -1, 0);
            }
            if (Main.tile[189, 309].type != 516)
            {
                WorldGen.KillTile(189, 309, false, false, true);
                WorldGen.PlaceTile(189, 309, 516, false, false, -1, 0);
            }
            //Site4_WaterCandle
            if (Main.tile[3315, 384].type != 516)
            {
                WorldGen.KillTile(3315, 384, false, false, true);
                WorldGen.PlaceTile(3315, 384, 516, false, false, -1, 0);
            }
            //Site4_MiscCrate
            if (Main.tile[3416, 378].type != 516)
            {
                WorldGen.KillTile(3416, 378, false, false, true);
                WorldGen.PlaceTile(3416, 378, 516, false, false, -1, 0);
            }
            //Site4_PondMapBackground
            if (Main.tile[4110, 385].type != 516)
            {
                WorldGen.KillTile(4110, 385, false, false, true);
                WorldGen.PlaceTile(4110, 385, 516, false, false, -1, 0);
            }
            //Site4_GatheringSticks4
            if (Main.tile[4274, 395].type != 516)
            {
                WorldGen.KillTile(4274, 395, false, false, true);
                WorldGen.PlaceTile(4274, 395, 516, false, false, -1, 0);
            }
            #endregion
            //OdinsFjord_SignSummit1
            if (Main.tile[183, 301].type != 522)
            {
                // Type 522 is placed with styles 2, 0 and 1 at separate anchors. The four adjacent
                // anchors at x 4174 to 4177 on row 405 mix those styles.
                WorldGen.KillTile(183, 301, false, false, true);
                WorldGen.PlaceTile(183, 301, 522, false, false, -1, 2);
            }
            //Site4_Ravine
            if (Main.tile[4174, 405].type != 522)
            {
                WorldGen.KillTile(4174, 405, false, false, true);
                WorldGen.PlaceTile(4174, 405, 522, false, false, -1, 2);
            }
            if (Main.tile[4176, 405].type != 522)
            {
                WorldGen.KillTile(4176, 405, false, false, true);
                WorldGen.PlaceTile(4176, 405, 522, false, false, -1, 2);
            }
            //Site4_Balloon
            if (Main.tile[4177, 405].type != 522)
            {
                WorldGen.KillTile(4177, 405, false, false, true);
                WorldGen.PlaceTile(4177, 405, 522, false, false, -1, 0);
            }
            //OdinsFjord_SignSuummit2
            if (Main.tile[184, 301].type != 522)
            {
                WorldGen.KillTile(184, 301, false, false, true);
                WorldGen.PlaceTile(184, 301, 522, false, false, -1, 1);
            }
            //Site4_Bridge
            if (Main.tile[4175, 405].type != 522)
            {
                WorldGen.KillTile(4175, 405, false, false, true);
                WorldGen.PlaceTile(4175, 405, 522, false, false, -1, 1);
            }
            //Site4_AzgardianCablecar
            if (Main.tile[4146, 405].type != 487) //Green Arrow
            {
                // Seven type-487 anchors on row 405 each get their own style (9, 8, 6, 7, 3, 3,
                // 5). As elsewhere, an anchor that already holds any 487 is not restyled.
                WorldGen.KillTile(4146, 405, false, false, true);
                WorldGen.PlaceTile(4146, 405, 487, false, false, -1, 9);
            }
            if (Main.tile[4148, 405].type != 487) //Wall Arrow
            {
                WorldGen.KillTile(4148, 405, false, false, true);
                WorldGen.PlaceTile(4148, 405, 487, false, false, -1, 8);
            }
            if (Main.tile[4150, 405].type != 487) //Cone
            {
                WorldGen.KillTile(4150, 405, false, false, true);
                WorldGen.PlaceTile(4150, 405, 487, false, false, -1, 6);
            }
            if (Main.tile[4152, 405].type != 487) //Yellow Arrow
            {
                WorldGen.KillTile(4152, 405, false, false, true);
                WorldGen.PlaceTile(4152, 405, 487, false, false, -1, 7);
            }
            if (Main.tile[4195, 405].type != 487) //Yellow Arrow
            {
                WorldGen.KillTile(4195, 405, false, false, true);
                WorldGen.PlaceTile(4195, 405, 487, false, false, -1, 3);
            }
            if (Main.tile[4197, 405].type != 487) //Cone
            {
                WorldGen.KillTile(4197, 405, false, false, true);
                WorldGen.PlaceTile(4197, 405, 487, false, false, -1, 3);
            }
            if (Main.tile[4192, 405].type != 487) //Wall Arrow
            {
                WorldGen.KillTile(4192, 405, false, false, true);
                WorldGen.PlaceTile(4192, 405, 487, false, false, -1, 5);
            }
            //OdinsFjord_Trap3
            if (Main.tile[169, 302].type != 477)
            {
                // Type 477 with style 1 goes to seven western anchors.
                WorldGen.KillTile(169, 302, false, false, true);
                WorldGen.PlaceTile(169, 302, 477, false, false, -1, 1);
            }
            if (Main.tile[308, 302].type != 477)
            {
                WorldGen.KillTile(308, 302, false, false, true);
                WorldGen.PlaceTile(308, 302, 477, false, false, -1, 1);
            }
            if (Main.tile[430, 309].type != 477)
            {
                WorldGen.KillTile(430, 309, false, false, true);
                WorldGen.PlaceTile(430, 309, 477, false, false, -1, 1);
            }
            if (Main.tile[277, 403].type != 477)
            {
                WorldGen.KillTile(277, 403, false, false, true);
                WorldGen.PlaceTile(277, 403, 477, false, false, -1, 1);
            }
            if (Main.tile[294, 403].type != 477)
            {
                WorldGen.KillTile(294, 403, false, false, true);
                WorldGen.PlaceTile(294, 403, 477, false, false, -1, 1);
            }
            if (Main.tile[301, 403].type != 477)
            {
                WorldGen.KillTile(301, 403, false, false, true);
                WorldGen.PlaceTile(301, 403, 477, false, false, -1, 1);
            }
            if (Main.tile[315, 396].type != 477)
            {
                WorldGen.KillTile(315, 396, false, false, true);
                WorldGen.PlaceTile(315, 396, 477, false, false, -1, 1);
            }
            #region MinecartPlacement

            //WestSide
            ALREDORMap.PlaceTileObjectData(158, 255, 504);
            // Types 504 and 505 are placed with no style here. The later lists place 505 with
            // style 1 as a fourth argument.
            ALREDORMap.PlaceTileObjectData(289, 299, 504);
            ALREDORMap.PlaceTileObjectData(165, 404, 504);
            ALREDORMap.PlaceTileObjectData(170, 404, 504);
            ALREDORMap.PlaceTileObjectData(405, 394, 504);

            //WestSide
            ALREDORMap.PlaceTileObjectData(230, 261, 505);
            ALREDORMap.PlaceTileObjectData(251, 261, 505);
            ALREDORMap.PlaceTileObjectData(136, 305, 505);
            ALREDORMap.PlaceTileObjectData(172, 305, 505);
            ALREDORMap.PlaceTileObjectData(267, 305, 505);
            ALREDORMap.PlaceTileObjectData(267, 346, 505);
            ALREDORMap.PlaceTileObjectData(274, 346, 505);
            ALREDORMap.PlaceTileObjectData(293, 346, 505);
            ALREDORMap.PlaceTileObjectData(300, 346, 505);
            ALREDORMap.PlaceTileObjectData(109, 365, 505);
            ALREDORMap.PlaceTileObjectData(172, 365, 505);
            ALREDORMap.PlaceTileObjectData(144, 412, 505);
            ALREDORMap.PlaceTileObjectData(281, 405, 505);
            ALREDORMap.PlaceTileObjectData(290, 405, 505);
            ALREDORMap.PlaceTileObjectData(400, 405, 505);
            //EastSide
            ALREDORMap.PlaceTileObjectData(3325, 397, 505);
            ALREDORMap.PlaceTileObjectData(3330, 397, 505);
            ALREDORMap.PlaceTileObjectData(3397, 400, 505);
            ALREDORMap.PlaceTileObjectData(3406, 400, 505);
            ALREDORMap.PlaceTileObjectData(3481, 403, 505);
            ALREDORMap.PlaceTileObjectData(3490, 403, 505);
            ALREDORMap.PlaceTileObjectData(3502, 403, 505);
            ALREDORMap.PlaceTileObjectData(4089, 402, 505);
            ALREDORMap.PlaceTileObjectData(4114, 407, 505);
            ALREDORMap.PlaceTileObjectData(4119, 407, 505);
            ALREDORMap.PlaceTileObjectData(4128, 407, 505);
            ALREDORMap.PlaceTileObjectData(4260, 410, 505);
            ALREDORMap.PlaceTileObjectData(4269, 410, 505);
            //WestSide2
            ALREDORMap.PlaceTileObjectData(336, 261, 505, 1);
            // This is the style-1 variant of type 505, placed along row 261 in the west and across
            // the eastern rows 397 to 410.
            ALREDORMap.PlaceTileObjectData(339, 261, 505, 1);
            ALREDORMap.PlaceTileObjectData(353, 261, 505, 1);
            ALREDORMap.PlaceTileObjectData(373, 261, 505, 1);
            ALREDORMap.PlaceTileObjectData(387, 261, 505, 1);
            ALREDORMap.PlaceTileObjectData(390, 261, 505, 1);
            //EastSide
            ALREDORMap.PlaceTileObjectData(3347, 397, 505, 1);
            ALREDORMap.PlaceTileObjectData(3363, 400, 505, 1);
            ALREDORMap.PlaceTileObjectData(3438, 400, 505, 1);
            ALREDORMap.PlaceTileObjectData(3449, 398, 505, 1);
            ALREDORMap.PlaceTileObjectData(3472, 403, 505, 1);
            ALREDORMap.PlaceTileObjectData(3524, 403, 505, 1);
            ALREDORMap.PlaceTileObjectData(3534, 402, 505, 1);
            ALREDORMap.PlaceTileObjectData(3589, 402, 505, 1);
            ALREDORMap.PlaceTileObjectData(3605, 399, 505, 1);
            ALREDORMap.PlaceTileObjectData(3615, 400, 505, 1);
            ALREDORMap.PlaceTileObjectData(3759, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3839, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3855, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3871, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3887, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3903, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3919, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3934, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3936, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3951, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3967, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3983, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3839, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3999, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(3839, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(4015, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(4031, 401, 505, 1);
            ALREDORMap.PlaceTileObjectData(4139, 406, 505, 1);
            ALREDORMap.PlaceTileObjectData(4159, 408, 505, 1);
            ALREDORMap.PlaceTileObjectData(4181, 409, 505, 1);
            ALREDORMap.PlaceTileObjectData(4208, 410, 505, 1);
            ALREDORMap.PlaceTileObjectData(4231, 410, 505, 1);
            #endregion
            #region RecordPlayerPlacement
            // Type 506 goes to two western and two eastern anchors, with no style.
            ALREDORMap.PlaceTileObjectData(153, 300, 506);
            ALREDORMap.PlaceTileObjectData(295, 390, 506);
            ALREDORMap.PlaceTileObjectData(3487, 389, 506);
            ALREDORMap.PlaceTileObjectData(3496, 389, 506);
            #endregion
            //OdinsFjord_ExcavatedCoffins2
            ALREDORMap.PlaceTileObjectData(282, 301, 503);
            // Type 503 is placed at four anchors, two under each label.
            ALREDORMap.PlaceTileObjectData(422, 352, 503);
            //OdinsFjord_ExcavatedCoffins1
            ALREDORMap.PlaceTileObjectData(151, 411, 503);
            ALREDORMap.PlaceTileObjectData(185, 411, 503);
            //Site4_Stump
            ALREDORMap.PlaceTileObjectData(3510, 403, 491);
            // Type 491 goes to 3510 with no style and to 3513 with style 1.
            ALREDORMap.PlaceTileObjectData(3513, 403, 491, 1);
            //OdinsFjord1_Doors
            ALREDORMap.PlaceTileObjectDataForDoor(354, 257, 471, 4, 1, true, true);
            // After the coordinates come type 471, style 4, a facing direction, and two flags.
            // Doors pair up facing each other (354 with 361, 365 with 372, 282 with 289). 177,301
            // stands alone and is the only call with the last flag false. The teleport rectangles
            // at x 355–360 and 366–371 lie between the first two pairs.
            ALREDORMap.PlaceTileObjectDataForDoor(361, 257, 471, 4, -1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(365, 257, 471, 4, 1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(372, 257, 471, 4, -1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(177, 301, 471, 4, -1, true, false);
            ALREDORMap.PlaceTileObjectDataForDoor(282, 401, 471, 4, 1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(289, 401, 471, 4, -1, true, true);
            //Site4_Doors
            ALREDORMap.PlaceTileObjectDataForDoor(3398, 396, 471, 4, 1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(3405, 396, 471, 4, -1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(3926, 397, 471, 4, 1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(3933, 397, 471, 4, -1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(3937, 397, 471, 4, 1, true, true);
            ALREDORMap.PlaceTileObjectDataForDoor(3944, 397, 471, 4, -1, true, true);
            //OdinsFjord1_Cloth1
            ALREDORMap.PlaceTileObjectData(179, 365, 517);
            // Type 517 goes to one western and one eastern anchor.
            ALREDORMap.PlaceTileObjectData(4078, 402, 517);
            // PlaceTileLegacy fills a horizontal run. x 3608 to 3612 inclusive gives five tiles of
            // type 518 on row 399.
            for (int x = 3608; x <= 3612; x++)
            {
                ALREDORMap.PlaceTileLegacy(x, 399, 518);
            }
            // x 179 to 190 inclusive gives twelve tiles of type 519 on row 306.
            for (int x = 179; x <= 190; x++)
            {
                ALREDORMap.PlaceTileLegacy(x, 306, 519);
            }
            // These add three more type-519 tiles on row 398 at x 3609 to 3611, directly above the
            // middle three tiles of the 518 run on row 399.
            ALREDORMap.PlaceTileLegacy(3609, 398, 519);
            ALREDORMap.PlaceTileLegacy(3610, 398, 519);
            ALREDORMap.PlaceTileLegacy(3611, 398, 519);
            //OdinsFjord1
            ALREDORMap.PlaceTileObjectData(183, 305, 18, 23);
            // Type 18 with style 23 goes to three anchors. Type 495 with style 2 then goes to
            // 185,304, one row above the 185,305 object.
            ALREDORMap.PlaceTileObjectData(185, 305, 18, 23);
            ALREDORMap.PlaceTileObjectData(187, 304, 18, 23);
            ALREDORMap.PlaceTileObjectData(185, 304, 495, 2);
            //Site4_Ravine
            ALREDORMap.PlaceTileObjectData(4164, 406, 495, 2);
            //OdinsFjord1
            ALREDORMap.PlaceTileObjectData(187, 303, 495, 3);
            //Site4_Ravine
            ALREDORMap.PlaceTileObjectData(4169, 406, 495, 3);
            //OdinsFjord1_GreekFountain
            ALREDORMap.PlaceTileObjectData(4202, 404, 520);
            //OdinsFjord1_Spikes
            ALREDORMap.PlaceTileObjectData(4220, 409, 521);
            //OdinsFjord1_MinecartCrashSign
            ALREDORMap.PlaceTileObjectData(172, 412, 523);
            //OdinsFjord1_SmashAZwords
            ALREDORMap.PlaceTileObjectData(305, 346, 523);
            //Site4_Bridge_Railcart
            ALREDORMap.PlaceTileObjectData(4097, 402, 523);
            //Site4_BridgeWorkers
            ALREDORMap.PlaceTileObjectData(4116, 398, 509);
            //Site4_Cart
            ALREDORMap.PlaceTileObjectData(403, 398, 525);
            //OdinsFjord_CeilingLeak
            ALREDORMap.PlaceTileObjectData(3610, 393, 502, 1);
            #region WaterCandleShine
            // The five candle coordinates from the type-516 block above are also passed to
            // PlaceTileObjectData, so both placement routes run for them on every call.
            ALREDORMap.PlaceTileObjectData(181, 309, 516);
            ALREDORMap.PlaceTileObjectData(183, 309, 516);
            ALREDORMap.PlaceTileObjectData(185, 309, 516);
            ALREDORMap.PlaceTileObjectData(187, 309, 516);
            ALREDORMap.PlaceTileObjectData(189, 309, 516);
            // This paints a 10-by-2 block: x 181 to 190 on rows 308 and 309, twenty tiles in all.
            // It covers the candle row and the row above it.
            for (int x = 181; x <= 190; x++)
            {
                for (int y = 308; y <= 309; y++)
                {
                    // Only tiles not already carrying paint 29 are repainted, so once the block is
                    // painted, later Reload calls change nothing here.
                    if (Main.tile[x, y].color() != 29)
                    {
                        WorldGen.paintTile(x, y, 29, false);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Add any fishing areas to the world.
        /// </summary>
        public static void addFishingAreas()
        {
            // Eleven item IDs make up the catch list for the single fishing area registered below.
            List<Int32> fish = new List<int>() { 3861, 2298, 2290, 2297, 2299, 2479, 2481, 2455, 2456, 2487, 2474 };
            // The area runs from (0,0) to Main.rightWorld and Main.worldSurface, both truncated to
            // int by the casts. It spans from the left edge to rightWorld and from the top down to
            // worldSurface.
            Main.OdinsFjord.AddFishArea(0, 0, (int)Main.rightWorld, (int)Main.worldSurface, fish);
        }

        /// <summary>
        /// Add all area triggers to the world.
        /// Triggers do not have to areas, they can be individual Point as well.
        /// </summary>
        public static void addAreaTriggers()
        {
        }
        /// <summary>
        /// Add any enemy spawn areas to the world.
        /// </summary>
        public static void addEnemySpawnAreas()
        {
            // Each spawn area gets a freshly built list holding only NPC type 583, so no two areas
            // share one list object.
            List<Int32> enemyInvasion = new List<int>()
            {
                583
            };
            // The arguments are two corners, the enemy list, the value 1, and a last value that
            // varies from 2 to 5 across the areas.
            Main.OdinsFjord.AddEnemySpawnArea(500, 592, 622, 579, enemyInvasion, 1, 3);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(430, 664, 492, 692, enemyInvasion, 1, 3);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(498, 653, 784, 694, enemyInvasion, 1, 5);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(569, 713, 815, 763, enemyInvasion, 1, 4);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(364, 800, 559, 831, enemyInvasion, 1, 5);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(565, 796, 650, 821, enemyInvasion, 1, 3);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(641, 867, 785, 889, enemyInvasion, 1, 4);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(393, 942, 544, 965, enemyInvasion, 1, 2);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(550, 940, 796, 979, enemyInvasion, 1, 5);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(550, 940, 796, 979, enemyInvasion, 1, 5);
            enemyInvasion = new List<int>()
            {
                583
            };
            Main.OdinsFjord.AddEnemySpawnArea(437, 1012, 652, 1040, enemyInvasion, 1, 5);
        }

        /// <summary>
        /// Add any ore areas to the world.
        /// </summary>
        public static void addOreAreas()
        {
        }

        /// <summary>
        /// Add any map teleports to the world. This includes doors, signs, caves, etc.
        /// </summary>
        public static void addTeleports()
        {
            // Two world exits are registered, one over x 555–576 and one over x 3704–3725, with
            // null in the argument before the four flags.
            Main.OdinsFjord.AddWorldExit(555, 435, 576, 458, null, true, false, false, false, new TriggerConditions(delegate ()
            {
                // The delegate assigns true to TravelZoneVikingBoat and returns that value.
                // Evaluating the condition therefore sets the flag and always lets the exit
                // through.
                return Main.player[Main.myPlayer].TravelZoneVikingBoat = true;
            }));

            Main.OdinsFjord.AddWorldExit(3704, 440, 3725, 463, null, true, false, false, false, new TriggerConditions(delegate ()
            {
                return Main.player[Main.myPlayer].TravelZoneVikingBoat = true;
            }));
            // Leaving through 655–658 × 454–457 lands at 402,953, but only once FrozenMirror
            // status is at least 1. The return teleport from 401–404 × 952–955 sends the player to
            // 657,455, inside this source area.
            Main.OdinsFjord.AddTeleports(655, 454, 658, 457, 402, 953, true, false, false, false, new TriggerConditions(() =>
            {
                if (Main.player[Main.myPlayer].questStatusMap[ALREDORQuestID.FrozenMirror] >= 1)
                {
                    return true;
                }
                else
                {
                    // gotMessage limits this hint to one showing. It is set here and nowhere in
                    // this class clears it, so later refusals are silent. The same flag also
                    // guards the hint on the route out of the room behind the Food.
                    if (!Main.player[Main.myPlayer].gotMessage)
                    {
                        Main.NewText("I shouldn't wonder off without talking to the Viking.", 255, 255, 255);
                        Main.player[Main.myPlayer].gotMessage = true;
                    }
                    return false;
                }
            }));
            //OdinsFjord_HiddenEntrances
            Main.OdinsFjord.AddTeleports(257, 950, 257, 953, 421, 960, false, false, true, false);
            // These entrances set the third or fourth flag instead of the first. The source
            // columns at 257 and 316 are one tile wide.
            Main.OdinsFjord.AddTeleports(316, 949, 316, 952, 698, 1032, false, false, false, true);
            Main.OdinsFjord.AddTeleports(401, 952, 404, 955, 657, 455, true, false, false, false);
            // Quest data slot 7 must equal 1 to open this route and the one from 696–700 ×
            // 1031–1035. handleBreakableArea is what moves slot 7 from 0 to 1.
            Main.OdinsFjord.AddTeleports(419, 948, 422, 962, 263, 951, true, false, false, false, new TriggerConditions(() =>
            {
                if (Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.FrozenMirror][7] == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }));
            // This source area lies inside the breakableAreas rectangle 696–700 × 1028–1035 built
            // in addBreakableAreas. The exit therefore opens only after slot 7 becomes 1.
            Main.OdinsFjord.AddTeleports(696, 1031, 700, 1035, 310, 950, true, false, false, false, new TriggerConditions(() =>
            {
                if (Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.FrozenMirror][7] == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }));
            //OdinsFjord_DoorTeleports
            Main.OdinsFjord.AddTeleports(729, 1035, 734, 1039, 862, 1035, true, false, false, false, new TriggerConditions(() =>
            {
                // The route is open while either entrance anchor, 728,1035 or 735,1035, still
                // reads type 471. If both read another type, including the 472 that
                // placeCustomTiles accepts, the teleport refuses.
                if (Main.tile[728, 1035].type == 471 || Main.tile[735, 1035].type == 471)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }));
            // The return from 858–865 × 1033–1037 to 731,1037 has no condition, so leaving the far
            // room never depends on the door type.
            Main.OdinsFjord.AddTeleports(858, 1033, 865, 1037, 731, 1037, true, false, false, false);

            //OdinsFjord1_DoorTeleport
            Main.OdinsFjord.AddTeleports(576, 553, 578, 556, 577, 615, true, false, false, false);
            // Teleports here come in pairs whose destinations land inside each other's source
            // rectangle. Example: 576–578 × 553–556 sends to 577,615, which lies inside 576–578 ×
            // 614–617, and that area sends back to 577,554, inside the first.
            Main.OdinsFjord.AddTeleports(576, 614, 578, 617, 577, 554, true, false, false, false);
            // 508–510 × 603–606 and 508–510 × 690–693 form a pair (destinations 509,691 and
            // 509,604), joining rows roughly 87 tiles apart.
            Main.OdinsFjord.AddTeleports(508, 603, 510, 606, 509, 691, true, false, false, false);
            Main.OdinsFjord.AddTeleports(508, 690, 510, 693, 509, 604, true, false, false, false);
            // This pair crosses columns: 586–588 × 614–617 lands at 577,677 in the 576 column, and
            // 576–578 × 676–679 returns to 587,615 in the 586 column.
            Main.OdinsFjord.AddTeleports(586, 614, 588, 617, 577, 677, true, false, false, false);
            Main.OdinsFjord.AddTeleports(576, 676, 578, 679, 587, 615, true, false, false, false);
            Main.OdinsFjord.AddTeleports(644, 604, 646, 607, 645, 669, true, false, false, false);
            Main.OdinsFjord.AddTeleports(644, 668, 646, 671, 645, 605, true, false, false, false);
            Main.OdinsFjord.AddTeleports(711, 601, 713, 604, 713, 668, true, false, false, false);
            Main.OdinsFjord.AddTeleports(712, 667, 714, 670, 712, 602, true, false, false, false);
            Main.OdinsFjord.AddTeleports(439, 675, 441, 678, 441, 814, true, false, false, false);
            Main.OdinsFjord.AddTeleports(440, 813, 442, 816, 440, 676, true, false, false, false);
            Main.OdinsFjord.AddTeleports(518, 690, 520, 693, 508, 818, true, false, false, false);
            Main.OdinsFjord.AddTeleports(507, 817, 509, 820, 519, 691, true, false, false, false);
            Main.OdinsFjord.AddTeleports(586, 676, 588, 679, 577, 816, true, false, false, false);
            Main.OdinsFjord.AddTeleports(576, 815, 578, 818, 587, 677, true, false, false, false);
            Main.OdinsFjord.AddTeleports(654, 668, 656, 671, 644, 741, true, false, false, false);
            Main.OdinsFjord.AddTeleports(643, 740, 645, 743, 655, 669, true, false, false, false);
            Main.OdinsFjord.AddTeleports(722, 667, 724, 670, 703, 746, true, false, false, false);
            Main.OdinsFjord.AddTeleports(702, 745, 704, 748, 723, 668, true, false, false, false);
            Main.OdinsFjord.AddTeleports(712, 745, 714, 748, 713, 880, true, false, false, false);
            Main.OdinsFjord.AddTeleports(712, 879, 714, 882, 713, 746, true, false, false, false);
            Main.OdinsFjord.AddTeleports(450, 813, 452, 816, 441, 957, true, false, false, false);
            Main.OdinsFjord.AddTeleports(440, 956, 442, 959, 451, 814, true, false, false, false);
            Main.OdinsFjord.AddTeleports(586, 815, 588, 818, 575, 957, true, false, false, false);
            Main.OdinsFjord.AddTeleports(574, 956, 576, 959, 587, 816, true, false, false, false);
            Main.OdinsFjord.AddTeleports(644, 813, 646, 816, 634, 955, true, false, false, false);
            Main.OdinsFjord.AddTeleports(633, 954, 635, 957, 645, 814, true, false, false, false);
            //Send the player into the Cave Behind the Food
            Main.OdinsFjord.AddTeleports(722, 879, 724, 882, 712, 1032, true, false, false, false);
            //Send Player to The Right of The Food
            Main.OdinsFjord.AddTeleports(711, 1031, 713, 1034, 723, 880, true, false, false, false, new TriggerConditions(() =>
            {
                // This uses the same slot-7 gate as the hidden entrances. On refusal, the one-time
                // hint shares the gotMessage flag, so if the earlier Viking hint already set it,
                // this message does not appear.
                if (Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.FrozenMirror][7] == 1)
                {
                    return true;
                }
                else
                {
                    if (!Main.player[Main.myPlayer].gotMessage)
                    {
                        Main.NewText("I should look around before leaving this room.", 255, 255, 255);
                        Main.player[Main.myPlayer].gotMessage = true;
                    }
                    return false;
                }
            }));
            // More pairs link the lower rooms: 509–511 × 957–960 with 507–509 × 1032–1035, and so
            // on down to 644–646 × 1084–1087.
            Main.OdinsFjord.AddTeleports(509, 957, 511, 960, 508, 1033, true, false, false, false);
            Main.OdinsFjord.AddTeleports(507, 1032, 509, 1035, 510, 958, true, false, false, false);
            Main.OdinsFjord.AddTeleports(584, 956, 586, 959, 577, 1034, true, false, false, false);
            Main.OdinsFjord.AddTeleports(576, 1033, 578, 1036, 585, 957, true, false, false, false);
            Main.OdinsFjord.AddTeleports(643, 954, 645, 957, 634, 1029, true, false, false, false);
            Main.OdinsFjord.AddTeleports(633, 1028, 635, 1031, 644, 955, true, false, false, false);
            Main.OdinsFjord.AddTeleports(643, 1028, 645, 1031, 645, 1085, true, false, false, false);
            Main.OdinsFjord.AddTeleports(644, 1084, 646, 1087, 644, 1029, true, false, false, false);

            //Cave1
            Main.OdinsFjord.AddTeleports(3326, 395, 3329, 397, 388, 403, true, false, false, false);
            // The return from the one-column cave entrance at 384, rows 403 to 405, sets the third
            // flag rather than the first.
            Main.OdinsFjord.AddTeleports(384, 403, 384, 405, 3328, 395, false, false, true, false);
            Main.OdinsFjord.AddTeleports(401, 403, 402, 405, 419, 351, true, false, false, false);
            Main.OdinsFjord.AddTeleports(418, 351, 419, 353, 402, 403, true, false, false, false);
            //Cave2
            Main.OdinsFjord.AddTeleports(3399, 396, 3404, 400, 285, 403, true, false, false, false);
            Main.OdinsFjord.AddTeleports(283, 401, 288, 405, 3402, 398, true, false, false, false);
            Main.OdinsFjord.AddTeleports(284, 392, 287, 395, 266, 344, true, false, false, false);
            //Court to Summit
            Area temp = new Area(259, 347, 260, 350, "");
            // forceTP is set on the Area before it is handed over, which the coordinate overload
            // gives no way to do. The condition passed with it always returns true.
            temp.forceTP = true;
            Main.OdinsFjord.AddTeleports(temp, 286, 393, true, false, false, false, new TriggerConditions(() =>
            {
                return true;
            }));
            temp = new Area(259, 407, 260, 409, "");
            temp.forceTP = true;
            Main.OdinsFjord.AddTeleports(temp, 140, 303, true, false, false, false, new TriggerConditions(() =>
            {
                return true;
            }));
            // 138–141 × 302–305 leads to 264,403, and no teleport here leads back from that spot.
            Main.OdinsFjord.AddTeleports(138, 302, 141, 305, 264, 403, true, false, false, false);
            // These are crossed pairs between rows 344 and 303. The areas at columns 268, 272, 294
            // and 298 on row 344 send to 299, 294, 273 and 268 on row 303, and each row-303 area
            // sends back to its partner, so left and right swap between the rows.
            Main.OdinsFjord.AddTeleports(268, 344, 269, 346, 299, 303, true, false, false, false);
            Main.OdinsFjord.AddTeleports(298, 303, 299, 305, 269, 344, true, false, false, false);
            Main.OdinsFjord.AddTeleports(272, 344, 273, 346, 294, 303, true, false, false, false);
            Main.OdinsFjord.AddTeleports(294, 303, 295, 305, 272, 344, true, false, false, false);
            Main.OdinsFjord.AddTeleports(294, 344, 295, 346, 273, 303, true, false, false, false);
            Main.OdinsFjord.AddTeleports(272, 303, 273, 305, 295, 344, true, false, false, false);
            Main.OdinsFjord.AddTeleports(298, 344, 299, 346, 268, 303, true, false, false, false);
            Main.OdinsFjord.AddTeleports(268, 303, 269, 305, 298, 344, true, false, false, false);
            //Access to Crouch Tunnel
            Main.OdinsFjord.AddTeleports(3488, 401, 3489, 403, 424, 310, true, false, false, false);
            // The return from 423–424 × 310–312 goes to 3488,401, the corner of the source area on
            // the line above.
            Main.OdinsFjord.AddTeleports(423, 310, 424, 312, 3488, 401, true, false, false, false);
            //Unused Tunnel
            Main.OdinsFjord.AddTeleports(3558, 396, 3565, 402, 3562, 462, true, false, false, false);
            // These are vertical pairs between rows near 400 and rows near 462. 3558–3565 ×
            // 396–402 sends to 3562,462 and back to 3562,400, and the 3790–3797 pair works the
            // same way between 401 and 463.
            Main.OdinsFjord.AddTeleports(3558, 458, 3565, 464, 3562, 400, true, false, false, false);
            Main.OdinsFjord.AddTeleports(3790, 397, 3797, 403, 3793, 463, true, false, false, false);
            Main.OdinsFjord.AddTeleports(3790, 459, 3797, 465, 3793, 401, true, false, false, false);
            Main.OdinsFjord.AddTeleports(3927, 397, 3932, 401, 368, 259, true, false, false, false);
            // 366–371 × 257–261 and 355–360 × 257–261 sit between the door pairs placed at 354/361
            // and 365/372. They link to the eastern door areas at 3927–3932 and 3938–3943.
            Main.OdinsFjord.AddTeleports(366, 257, 371, 261, 3929, 399, true, false, false, false);
            Main.OdinsFjord.AddTeleports(3938, 397, 3943, 401, 358, 259, true, false, false, false);
            Main.OdinsFjord.AddTeleports(355, 257, 360, 261, 3941, 399, true, false, false, false);
            Main.OdinsFjord.AddTeleports(4112, 405, 4113, 407, 174, 363, true, false, false, false);
            Main.OdinsFjord.AddTeleports(173, 363, 174, 365, 4112, 405, true, false, false, false);
            Main.OdinsFjord.AddTeleports(4120, 405, 4121, 407, 107, 363, true, false, false, false);
            Main.OdinsFjord.AddTeleports(107, 363, 108, 365, 4121, 405, true, false, false, false);
            // The two sources at 4262 and 4266 share the destination 147,410. The single return,
            // from column 143, goes to 4262,408.
            Main.OdinsFjord.AddTeleports(4262, 408, 4263, 410, 147, 410, true, false, false, false);
            Main.OdinsFjord.AddTeleports(4266, 408, 4267, 410, 147, 410, true, false, false, false);
            Main.OdinsFjord.AddTeleports(143, 410, 143, 412, 4262, 408, false, false, true, false);
            // 152–153 × 410–412 and 249–250 × 259–261 form one pair, and 182–183 × 410–412 and
            // 155–156 × 259–261 form another.
            Main.OdinsFjord.AddTeleports(152, 410, 153, 412, 249, 259, true, false, false, false);
            Main.OdinsFjord.AddTeleports(249, 259, 250, 261, 153, 410, true, false, false, false);
            Main.OdinsFjord.AddTeleports(182, 410, 183, 412, 156, 259, true, false, false, false);
            Main.OdinsFjord.AddTeleports(155, 259, 156, 261, 182, 410, true, false, false, false);

            // These are tall forced areas. 3284–3286 × 345–371 drops the player at 3295,394, and
            // 4312–4314 × 370–389 drops them at 4301,409, each with an always-true condition.
            temp = new Area(3284, 345, 3286, 371, "");
            temp.forceTP = true;
            Main.OdinsFjord.AddTeleports(temp, 3295, 394, true, false, false, false, new TriggerConditions(() =>
            {
                return true;
            }));
            temp = new Area(4312, 370, 4314, 389, "");
            temp.forceTP = true;
            Main.OdinsFjord.AddTeleports(temp, 4301, 409, true, false, false, false, new TriggerConditions(() =>
            {
                return true;
            }));
            //Send Balloon
            temp = new Area(564, 370, 565, 478, "");
            // These narrow columns span many rows: x 564–565 over rows 370 to 478 lands at
            // 615,455, and x 3713–3714 over rows 420 to 485 lands at 3734,461.
            temp.forceTP = true;
            Main.OdinsFjord.AddTeleports(temp, 615, 455, true, false, false, false, new TriggerConditions(() =>
            {
                return true;
            }));
            temp = new Area(3713, 420, 3714, 485, "");
            temp.forceTP = true;
            Main.OdinsFjord.AddTeleports(temp, 3734, 461, true, false, false, false, new TriggerConditions(() =>
            {
                return true;
            }));
            //POW
            Area tempArea = new Area(3607, 393, 3613, 397, "\\OdinsFjordPOW");
            // Area 3607–3613 × 393–397 is registered as a WorldType.PlayerHouse instance area with
            // the string "\\OdinsFjordPOW". It contains the object that placeCustomTiles puts at
            // 3610,393.
            Main.OdinsFjord.AddInstanceAreas(tempArea, WorldType.PlayerHouse);
        }

        /// <summary>
        /// Add any breakable areas to the world.
        /// </summary>
        public static void addBreakableAreas()
        {
            // This is one breakable area over 696–700 × 1028–1035 (five columns, eight rows), with
            // spawnCount 0, tileType 161 and destoryTiles false. updateLostCavern builds the same
            // rectangle anew with spawnCount 3 instead of reading this entry.
            Area temp = new Area(696, 1028, 700, 1035, "");
            temp.spawnCount = 0;
            temp.tileType = 161;
            temp.destoryTiles = false;
            breakableAreas.Add(temp);
        }

        /// <summary>
        /// Handles replacing blocks in breakableAreas.
        /// </summary>
        public static void handleBreakableArea(Area breakable)
        {
            // The painted rectangle is fixed at 418–422 × 955–962, forty tiles, and only type-161
            // tiles in it are painted 29. The same rectangle overlaps the gated teleport source at
            // 419–422 × 948–962.
            Area temp1 = new Area(418, 955, 422, 962, "");
            for (int x = temp1.min.x; x <= temp1.max.x; x++)
            {
                for (int y = temp1.min.y; y <= temp1.max.y; y++)
                {
                    if (Main.tile[x, y].type == 161)
                    {
                        WorldGen.paintTile(x, y, 29, false);
                    }
                }
            }

            // Slot 7 moves only from 0 to 1, and any other value is kept. Once it is 1, the
            // hidden-entrance and Food-room teleports open and updateLostCavern starts calling
            // hurtBreakableArea.
            if (Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.FrozenMirror][7] == 0)
            {
                Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.FrozenMirror][7] = 1;
            }
        }

        /// <summary>
        /// Add any zones to the world.
        /// </summary>
        public static void addZoneAreas()
        {
            // One zone, 826–897 × 998–1038, is tagged ALREDORZoneID.IceImpRoom. It contains the
            // door anchors at 858,1033 and 865,1033.
            Main.OdinsFjord.addZoneArea(826, 998, 897, 1038, ALREDORZoneID.IceImpRoom);
        }

        /// <summary>
        /// Add any chests to the world.
        /// </summary>
        public static void placeChests()
        {
        }
        /// <summary>
        /// Update the Lost Caverns to respawn the invaders after the player has reached a point.
        /// </summary>
        public static void updateLostCavern()
        {
            // This does nothing until slot 7 is 1. After that, each call builds a new Area
            // matching the breakable rectangle with spawnCount 3 and passes it to
            // hurtBreakableArea.
            if (Main.player[Main.myPlayer].questDataMap[ALREDORQuestID.FrozenMirror][7] == 1)
            {
                ALREDORMap.hurtBreakableArea(new Area(696, 1028, 700, 1035, "") { spawnCount = 3, tileType = 161, destoryTiles = false });
            }
        }
        /// <summary>
        /// Reset the Lost Cavern when the caverns "go back to normal" for the Frozen Mirror quest.
        /// </summary>
        public static void resetLostCaverns()
        {
            // This undoes handleBreakableArea's painting: type-161 tiles in 418–422 × 955–962 go
            // back to paint 0. Slot 7 is not reset here, so the teleports it gates stay open.
            Area temp1 = new Area(418, 955, 422, 962, "");
            for (int x = temp1.min.x; x <= temp1.max.x; x++)
            {
                for (int y = temp1.min.y; y <= temp1.max.y; y++)
                {
                    if (Main.tile[x, y].type == 161)
                    {
                        WorldGen.paintTile(x, y, 0, false);
                    }
                }
            }

            // In the breakable rectangle 696–700 × 1028–1035, each type-161 tile goes through
            // Wiring.ReActive before its paint is set to 0.
            temp1 = new Area(696, 1028, 700, 1035, "");
            for (int x = temp1.min.x; x <= temp1.max.x; x++)
            {
                for (int y = temp1.min.y; y <= temp1.max.y; y++)
                {
                    if (Main.tile[x, y].type == 161)
                    {
                        Wiring.ReActive(x, y);
                        WorldGen.paintTile(x, y, 0, false);
                    }
                }
            }

            //Send Spyda Chasers Back
            Point point1 = new Point(443, 1031);
            // Each of the three points is the top-left anchor of a 3-wide, 2-tall block whose
            // frames get shifted.
            Point point2 = new Point(777, 886);
            Point point3 = new Point(367, 817);
            List<Point> vengeSpydaChasers = new List<Point>() { point1, point2, point3 };
            foreach (Point point in vengeSpydaChasers)
            {
                int x1 = point.X;
                int y1 = point.Y;
                // The shift runs only when the anchor's frameX is not 0, so a block whose anchor
                // already reads 0 is skipped. Only the anchor is tested, not the other five tiles.
                if (Main.tile[x1, y1].frameX != 0)
                {
                    for (int c = x1; c < (x1 + 3); c++)
                    {
                        for (int s = y1; s < (y1 + 2); s++)
                        {
                            // 162 is subtracted from frameX for all six tiles (c from x1 to x1+2,
                            // s from y1 to y1+1). Example: an anchor at 162 becomes 0, and a
                            // neighbour at 198 becomes 36.
                            Main.tile[c, s].frameX = (short)(Main.tile[c, s].frameX - 162);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks for significant moments in the different instances of the Lost Caverns,
        /// relaying information to those currently in the caverns and teleporting them
        /// around if in certain sections of the cavern. 
        /// 
        /// This only works if you have started the "Frozen Mirror" quest.
        /// </summary>
        public static void REWRITECheckCaverns(ALREDORPlayer myPlayer)
        {
            // Dividing the pixel position by 16 gives the tile under the player's top-left corner,
            // and the cast truncates. Example: an X of 8479.9 gives tile 529.
            int tileX = (int)(myPlayer.position.X / 16);
            int tileY = (int)(myPlayer.position.Y / 16);

            // Every branch below, and the later 416,903 trigger, replaces these starting values
            // before they are used.
            int triggerX = 213;
            int triggerY = 278;

            // The five checks form a chain: each runs only while teleToEntrance is still false, so
            // the first cavern that returns true stops the rest on this call. If teleToEntrance
            // was already true on entry, every check is skipped and the player goes straight to
            // the entrance.
            if (!myPlayer.teleToEntrance)
            {
                //Quest told us to go to Ice Caverns
                triggerX = 671;
                triggerY = 625;
                // Cavern 0's strip is x 671 to 677 on row 625, since REWRITECheckCavern builds a
                // 7-by-1 rectangle from these values.
                myPlayer.teleToEntrance = REWRITECheckCavern(tileX, tileY, triggerX, triggerY, 0);
            }

            if (!myPlayer.teleToEntrance)
            {
                //Quest told us to go to Clown Caverns
                triggerX = 333;
                triggerY = 523;
                // Cavern 1's strip is x 333 to 339 on row 523.
                myPlayer.teleToEntrance = REWRITECheckCavern(tileX, tileY, triggerX, triggerY, 1);
            }

            if (!myPlayer.teleToEntrance)
            {
                //Quest told us to go to Haunted Caverns
                triggerX = 529;
                triggerY = 716;
                // Cavern 2's strip is x 529 to 535 on row 716.
                myPlayer.teleToEntrance = REWRITECheckCavern(tileX, tileY, triggerX, triggerY, 2);
            }

            if (!myPlayer.teleToEntrance)
            {
                //Quest told us to go to Apocalypse Caverns
                triggerX = 699;
                triggerY = 444;
                // Cavern 3's strip is x 699 to 705 on row 444.
                myPlayer.teleToEntrance = REWRITECheckCavern(tileX, tileY, triggerX, triggerY, 3);
            }

            if (!myPlayer.teleToEntrance)
            {
                //Quest told us to go to Lava Caverns
                triggerX = 423;
                triggerY = 813;
                // Cavern 4's strip is x 423 to 429 on row 813. Index 4 is also the one that raises
                // quest status to 6.
                myPlayer.teleToEntrance = REWRITECheckCavern(tileX, tileY, triggerX, triggerY, 4);
            }

            if (myPlayer.teleToEntrance)
            {
                //Send back to Entrance
                //Reset for next time
                myPlayer.teleToEntrance = false;
                // Clearing teleToEntrance and curCavern makes the next visit start again from
                // cavern 0. If the flag stayed true, every later call would skip the checks and
                // send the player back here.
                myPlayer.curCavern = 0;
                // 8464 and 5904 pixels are tile 529, 369, each divided by 16.
                myPlayer.position.X = 8464;
                myPlayer.position.Y = 5904;
                // The fade, render and camera updates run only for the local player. The position
                // change above applies to whichever player was passed in.
                if (myPlayer.whoAmI == Main.myPlayer)
                {
                    Main.BlackFadeIn = 255;
                    Main.renderNow = true;
                    // netMode 1 is a multiplayer client, and there Netplay.newRecent is called
                    // before the camera jump.
                    if (Main.netMode == 1)
                    {
                        Netplay.newRecent();
                    }
                    // This centres the camera: the screen position is the player's centre minus
                    // half the screen size. Example: X 8464, width 20 and screenWidth 1920 give
                    // 8464 + 10 − 960 = 7514.
                    Main.screenPosition.X = myPlayer.position.X + (float)(myPlayer.width / 2) - (float)(Main.screenWidth / 2);
                    Main.screenPosition.Y = myPlayer.position.Y + (float)(myPlayer.height / 2) - (float)(Main.screenHeight / 2);
                }
            }

            triggerX = 416;
            triggerY = 903;
            // Rectangle(416, 903, 1, 5) contains tiles with x exactly 416 and y from 903 to 907,
            // because Contains excludes the right and bottom edges.
            Rectangle targetRect = new Rectangle(triggerX, triggerY, 1, 5);

            if (targetRect.Contains(new Point(tileX, tileY)))
            {
                short frozenMirrorStatus;

                // With no FrozenMirror entry, nothing happens. With a status below 9, the player
                // is pushed to 6784,14480, which is tile 424,905 and outside the one-column strip.
                if (myPlayer.questStatusMap.TryGetValue(ALREDORQuestID.FrozenMirror, out frozenMirrorStatus))
                {
                    if (frozenMirrorStatus < 9)
                    {
                        Main.NewText("A chilling gust pushes you back.", 255, 255, 255);
                        myPlayer.position.X = 6784;
                        myPlayer.position.Y = 14480;

                        if (myPlayer.whoAmI == Main.myPlayer)
                        {
                            Main.BlackFadeIn = 255;
                            Main.renderNow = true;

                            if (Main.netMode == 1)
                            {
                                Netplay.newRecent();
                            }

                            Main.screenPosition.X = myPlayer.position.X + (float)(myPlayer.width / 2) - (float)(Main.screenWidth / 2);
                            Main.screenPosition.Y = myPlayer.position.Y + (float)(myPlayer.height / 2) - (float)(Main.screenHeight / 2);
                        }
                    }
                }
            }

            //Target rect bounds covers whole entey.
            triggerX = 381;
            triggerY = 884;
            // A height of 36 covers rows 884 to 919, at column 381 only.
            targetRect = new Rectangle(triggerX, triggerY, 1, 36);

            if (targetRect.Contains(new Point(tileX, tileY)))
            {

                short frozenMirrorStatus;

                if (myPlayer.questStatusMap.TryGetValue(ALREDORQuestID.FrozenMirror, out frozenMirrorStatus))
                {

                    // Statuses 9, 10 and 11 all lead to spawns. Any other value, or a missing
                    // entry, leaves this block with no effect.
                    if (frozenMirrorStatus == 9
                        || frozenMirrorStatus == 10
                        || frozenMirrorStatus == 11)
                    {

                        bool spawnCorvis = true;
                        int counter = 0;
                        int maxToSpawn = 2;

                        if (frozenMirrorStatus == 9)
                        {
                            // Status 9 is advanced to 10 on first entry and saved through
                            // updateQuestData on the local player. The local copy also holds 10,
                            // so the cap below stays 2.
                            frozenMirrorStatus++;
                            Main.player[Main.myPlayer].updateQuestData(ALREDORQuestID.FrozenMirror, frozenMirrorStatus);
                        }

                        // At status 11 the cap drops to 1. Statuses 9 and 10 keep it at 2.
                        if (frozenMirrorStatus == 11)
                        {
                            maxToSpawn = 1;
                        }

                        //Do not spawn in more NPCs if these NPCs already exist in the game.
                        for (int n = 0; n < Main.npc.Length; n++)
                        {
                            // counter ends as the number of active type-550 NPCs, and spawnCorvis
                            // turns false once that number reaches the cap. Example: a cap of 2
                            // with one already present gives counter 1, so one more is spawned.
                            if (Main.npc[n].active && Main.npc[n].type == 550)
                            {
                                counter++;
                                if (counter >= maxToSpawn)
                                {
                                    spawnCorvis = false;
                                }
                            }
                        }

                        //Spawn in NPCs
                        if (spawnCorvis)
                        {
                            // Spawning starts from the number already alive and stops when counter
                            // reaches the cap. With cap 1 and none alive, exactly one is spawned.
                            while (counter < maxToSpawn)
                            {
                                //Spawn X Corvis
                                STWNPC tempNPC = ALREDORUtils.GetNPCById(550);
                                // The type and name come from the STWNPC that
                                // ALREDORUtils.GetNPCById returns for 550. The spawn goes through
                                // the local player, not through myPlayer.
                                Main.player[Main.myPlayer].SpawnNPC(tempNPC.type, tempNPC.name, 1, 25, 25);
                                counter++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs any checks relating to a single Lost Cavern instance, called from checkCaverns.
        /// Returns true if the player should be teleported out of the Lost Caverns.
        /// </summary>
        public static Boolean REWRITECheckCavern(Int32 x, Int32 y, Int32 startX, Int32 startY, Int32 cavernNum)
        {
            // Quest status and curCavern are read from the local player, whichever player
            // REWRITECheckCaverns was called for.
            ALREDORPlayer myPlayer = Main.player[Main.myPlayer];
            Boolean teleOut = false;

            //Displays messages if you cant go forward
            Rectangle cavernHints1 = new Rectangle(startX, startY, 7, 1);

            // The strip runs from startX to startX+6 on row startY. Outside it, the method returns
            // false with no side effects.
            if (cavernHints1.Contains(new Point(x, y)))
            {
                Int16 cavernStatus = 0;
                // When there is no FrozenMirror entry, the lookup fails and cavernStatus is 0. The
                // early exit below is skipped, so the curCavern sequence still runs for a player
                // without the quest.
                if (myPlayer.questStatusMap.TryGetValue(ALREDORQuestID.FrozenMirror, out cavernStatus))
                {
                    // Status 0 or 1 always sends the player out: status 0 hints at the Viking and
                    // status 1 at a nearby clue. The method returns true before curCavern is
                    // touched.
                    if (cavernStatus < 2)
                    {

                        teleOut = true;
                        if (cavernStatus < 1)
                        {
                            Main.NewText("You feel very lost and confused. Perhaps a local Viking has more information.", 255, 255, 255);
                        }
                        else
                        {
                            Main.NewText("You feel very lost and confused. Perhaps a clue is nearby.", 255, 255, 255);
                        }
                        return teleOut;
                    }
                }

                //Ends the quest and takes you to the final room.
                if (myPlayer.curCavern == cavernNum)
                {
                    // The shortcut runs only when cavern 0 is the expected next cavern (curCavern
                    // 0) and status is at least 9. curCavern is left at 0 and false is returned,
                    // so no reset to the entrance follows.
                    if (cavernNum == 0 && cavernStatus >= 9)
                    {
                        // 6816 and 13904 pixels are tile 426, 869.
                        myPlayer.position.X = 6816;
                        myPlayer.position.Y = 13904;

                        if (myPlayer.whoAmI == Main.myPlayer)
                        {
                            Main.BlackFadeIn = 255;
                            Main.renderNow = true;

                            if (Main.netMode == 1)
                            {
                                Netplay.newRecent();
                            }

                            Main.screenPosition.X = myPlayer.position.X + (float)(myPlayer.width / 2) - (float)(Main.screenWidth / 2);
                            Main.screenPosition.Y = myPlayer.position.Y + (float)(myPlayer.height / 2) - (float)(Main.screenHeight / 2);
                        }
                        Main.NewText("You quickly traverse to the end of the caverns.", 255, 255, 255);
                        return teleOut;
                    }

                    //Ensures that you are using the correct entrance to the current cavern
                    //since there are multiple entrances.
                    myPlayer.curCavern++;
                    // After curCavern advances, the player is moved one row off the strip, away
                    // from the side they came from. A prevY below startY puts them at startY+1, a
                    // prevY above puts them at startY-1, and an equal value leaves them in place.
                    // Example: startY 625 and prevY 624 give Y = 626 × 16 = 10016. Leaving the
                    // one-row strip stops the next call from counting the same entrance again.
                    if (myPlayer.getPrevY() < startY)
                    {
                        myPlayer.position.Y = (startY + 1) * 16;
                    }
                    else if (myPlayer.getPrevY() > startY)
                    {
                        myPlayer.position.Y = (startY - 1) * 16;
                    }
                }
                else
                {
                    // Entering any cavern other than the expected curCavern index marks the player
                    // for return. REWRITECheckCaverns then resets curCavern to 0 and moves them to
                    // the entrance.
                    teleOut = true;
                }

                if (teleOut)
                {
                    Main.NewText("You feel very lost and confused.", 255, 255, 255);
                }
                else
                {
                    Main.NewText("You hear a faint chilling voice from below. The whisper only says \"Correct\".", 255, 255, 255);

                    //Ensures that Amp Point starts correctly.
                    if (cavernNum == 4)
                    {

                        // Only for cavern 4, a status from 2 to 5 is raised to 6 and saved. A
                        // status of 6 or above is left alone.
                        if (cavernStatus > 1 && cavernStatus < 6)
                        {

                            cavernStatus = 6;
                            Main.player[Main.myPlayer].updateQuestData(ALREDORQuestID.FrozenMirror, cavernStatus);
                        }
                    }
                }
            }
            // The method reaches this point with false when the player is off the strip or stepped
            // correctly, and with true after a wrong step.
            return teleOut;
        }
        #endregion
    }
}
