/*
 * Holds static, per-world tile data for the adventure-map worlds and advances the animation of
 * custom tile types by one step per call. InitializeTileData fills three coordinate sets of tiles
 * that are forced solid or forced non-solid. It also writes property flags for tile types 463
 * through 526 into Main's per-type arrays. NeverSolid and AlwaysSolid look a position up in the
 * set chosen by Main.worldID, and only while Main.adventureMod is set. UpdateTileFrames advances
 * the shared per-type frame counters, then UpdateUniqueFrames steps per-position frame
 * dictionaries owned by Sivania or Ferrousanguis; all this state is static and shared by every
 * caller.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Terraria.ObjectData;
using Terraria.STW.Map;

namespace Terraria.STW {
    /// <summary>
    /// Every member is static, so the class serves as a shared table and helper set rather than per
    /// instance; nothing here reads or writes the fields inherited from Terraria.Tile.
    /// </summary>
    public class STWTile : Terraria.Tile {
        #region Tiles
        /// <summary>
        /// Coordinate sets keyed by tile position (x, y). Only key presence matters: lookups use
        /// ContainsKey, and every stored value is true. Sivania has only an always-solid set, while
        /// Odin's Fjord has both kinds.
        /// </summary>
        public static Dictionary<Point, bool> sivaniaAlwaysSolidTiles = new Dictionary<Point, bool>();
        public static Dictionary<Point, bool> odinsFjordAlwaysSolidTiles = new Dictionary<Point, bool>();
        public static Dictionary<Point, bool> odinsFjordNeverSolidTiles = new Dictionary<Point, bool>();
        /// <summary>
        /// Maps a tile type to an int. InitializeTileData registers only type 479 here, with 40,
        /// and Add throws if the same type is registered a second time.
        /// </summary>
        public static Dictionary<ushort, int> hurtTiles = new Dictionary<ushort, int>();
        #endregion

        #region Animation Variables
        public static bool spawnerFramesSet = false;
        #endregion

        /// <summary>
        /// Fills the Odin's Fjord never-solid set with 28 waterfall positions spanning x 3606 to
        /// 3614 and y 393 to 399. The shape is mirrored around x 3610: 3607 pairs with 3613, 3606
        /// with 3614 and 3608 with 3612, so keeping the mirror means editing both twins.
        /// Dictionary.Add throws ArgumentException on a repeated point, so this must run once per
        /// process and the list must stay free of duplicates.
        /// </summary>
        public static void IntializeNeverSolidTiles() {
            // Odin's Fjord
            Point point;

            // Waterfall
            point = new Point(3607, 393);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3613, 393);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3606, 394);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3607, 394);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3608, 394);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3612, 394);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3613, 394);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3614, 394);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3606, 395);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3607, 395);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3613, 395);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3614, 395);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3606, 396);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3607, 396);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3613, 396);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3614, 396);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3606, 397);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3607, 397);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3608, 397);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3612, 397);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3613, 397);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3614, 397);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3607, 398);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3608, 398);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3612, 398);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3613, 398);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3607, 399);
            odinsFjordNeverSolidTiles.Add(point, true);

            point = new Point(3613, 399);
            odinsFjordNeverSolidTiles.Add(point, true);

        }

        /// <summary>
        /// Fills both always-solid sets: 22 Sivania sprinkler tiles, then 88 Odin's Fjord tiles
        /// from a trapdoor, a tower column and two dungeon undersides. As in the never-solid list,
        /// each Add throws on a repeated point. The method must therefore run once, and the
        /// hand-written points and loop ranges must not overlap.
        /// </summary>
        public static void InitalizeAlwaysSolidTiles() {
            // Sivania
            Point point;

            // Sprinkler
            point = new Point(3348, 634);
            // The first eleven points form a stepped shape from (3348, 634) to (3354, 636),
            // spanning rows 634 to 636.
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3349, 634);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3349, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3350, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3351, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3351, 636);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3352, 636);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3353, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3353, 636);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3354, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3354, 636);
            sivaniaAlwaysSolidTiles.Add(point, true);

            // The next eleven points mirror the first half around x 3343.5, so (3348, 634) pairs
            // with (3339, 634) and (3354, 636) pairs with (3333, 636).
            point = new Point(3339, 634);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3338, 634);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3338, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3337, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3336, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3336, 636);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3335, 636);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3334, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3334, 636);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3333, 635);
            sivaniaAlwaysSolidTiles.Add(point, true);

            point = new Point(3333, 636);
            sivaniaAlwaysSolidTiles.Add(point, true);

            // Drakthar's Keep
            // Trapdoor
            point = new Point(570, 456);
            // The trapdoor reuses the eleven-tile shape of the first sprinkler half, shifted so
            // that (3348, 634) lands on (570, 456).
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(571, 456);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(571, 457);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(572, 457);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(573, 457);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(573, 458);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(574, 458);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(575, 457);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(575, 458);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(576, 457);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(576, 458);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            // Tower
            for (int i = 565; i <= 566; i++) {
                // Two columns, x 565 and 566, over rows 430 to 445 inclusive, give 2 × 16 = 32
                // points. None of them overlap the trapdoor, which starts at x 570.
                for (int j = 430; j <= 445; j++) {
                    point = new Point(i, j);
                    odinsFjordAlwaysSolidTiles.Add(point, true);
                }
            }

            // Dungeon underside
            // Small Dungeon
            point = new Point(3719, 461);
            // This is the trapdoor shape again, offset by (3149, 5): (570, 456) becomes (3719,
            // 461) and (576, 458) becomes (3725, 463).
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3720, 461);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3720, 462);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3721, 462);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3722, 462);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3722, 463);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3723, 463);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3724, 462);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3724, 463);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3725, 462);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            point = new Point(3725, 463);
            odinsFjordAlwaysSolidTiles.Add(point, true);

            // Large Dungeon
            for (int i = 3714; i <= 3715; i++) {
                // Columns 3714 and 3715 over rows 435 to 451 inclusive give 2 × 17 = 34 points.
                // They lie left of the small dungeon at x 3719, so no key repeats.
                for (int j = 435; j <= 451; j++) {
                    point = new Point(i, j);
                    odinsFjordAlwaysSolidTiles.Add(point, true);
                }
            }
        }

        /// <summary>
        /// Entry point that builds the coordinate sets and then writes per-type flags into Main's
        /// static arrays. The never-solid helper runs first and throws ArgumentException on a
        /// repeated call, so a second call fails before any flag is rewritten. Main's per-type
        /// arrays must already be longer than index 526, or the first write past their length
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static void InitializeTileData() {
            IntializeNeverSolidTiles();
            InitalizeAlwaysSolidTiles();

            // Used to list which tiles change on frame.
            Main.tileFrameImportant[463] = true; //Lapis Table
            // Each tile type is set up by a run of independent array writes, so their order does
            // not matter. Any array not written for a type keeps whatever value it already held.
            Main.tileTable[463] = true;
            Main.tileNoAttach[463] = true;
            Main.tileSolidTop[463] = true;
            Main.tileLavaDeath[463] = true;
            Main.tileFrameImportant[464] = true; //Statue Sign
            Main.tileLavaDeath[464] = true;
            Main.tileSign[464] = true;
            Main.tileShine2[465] = true;  //Violin Locket Chest

            // Types 465, 466, 507 and 508 each get tileShine2 plus the same tileShine value of
            // 1200.
            Main.tileShine[465] = 1200;
            Main.tileFrameImportant[465] = true;
            Main.tileNoAttach[465] = true;
            Main.tileContainer[465] = true;
            Main.tileShine2[466] = true;  //Fablewood Vault
            Main.tileShine[466] = 1200;

            Main.tileFrameImportant[466] = true;

            Main.tileNoAttach[466] = true;
            Main.tileLavaDeath[466] = true;
            Main.tileFrameImportant[467] = true; //Metal Cage

            Main.tileNoAttach[467] = true;
            Main.tileLavaDeath[467] = true;
            Main.tileFrameImportant[468] = true;     //Black Marble Table

            Main.tileTable[468] = true;
            Main.tileNoAttach[468] = true;
            Main.tileSolidTop[468] = true;
            Main.tileLavaDeath[468] = true;
            Main.tileFrameImportant[469] = true; //Lit Statue Sign - Moon Heart
            Main.tileLighted[469] = true;

            Main.tileFrameImportant[470] = true; //Unlit Statue Sign
            Main.tileLavaDeath[470] = true;
            Main.tileSign[470] = true;
            Main.tileFrameImportant[471] = true; //Small Statue
            Main.tileSolid[471] = true;
            Main.tileBlockLight[471] = true;
            Main.tileNoAttach[471] = true;
            Main.tileLavaDeath[471] = true;
            Main.tileFrameImportant[472] = true; //Blue Cosmic Atom
            // 472 is the only type given an explicit false for tileSolid; the other tileSolid
            // writes, for 471, 518 and 519, set true.
            Main.tileSolid[472] = false;
            Main.tileLavaDeath[472] = true;
            Main.tileNoSunLight[472] = true;
            Main.tileLighted[473] = true;        //Blue Light
            Main.tileFrameImportant[473] = true;
            Main.tileWaterDeath[473] = true;
            Main.tileLavaDeath[473] = true;
            Main.tileNoAttach[473] = true;
            Main.tileNoFail[473] = true;
            Main.tileFrameImportant[474] = true; //Red Cosmic Atom
            Main.tileLavaDeath[474] = true;
            Main.tileFrameImportant[475] = true;
            Main.tileSolidTop[475] = true;   //Cobblestone Table
            Main.tileNoAttach[475] = true;
            Main.tileTable[475] = true;
            Main.tileLavaDeath[475] = true;
            Main.tileFrameImportant[476] = true;
            Main.tileNoAttach[476] = true;   //Portal Candle
            Main.tileLavaDeath[476] = true;
            Main.tileFlame[477] = true;         //Golden Flame
            Main.tileLighted[477] = true;
            Main.tileFrameImportant[477] = true;
            Main.tileLavaDeath[477] = true;
            Main.tileFrameImportant[478] = true;  //Torch Statue
            Main.tileLavaDeath[478] = true;
            Main.tileBlockLight[479] = true;

            Main.tileFrameImportant[479] = true; //Molten Flame
            // 479 is the only type registered in hurtTiles, and UpdateTileFrames also cycles its
            // frames.
            hurtTiles.Add(479, 40);
            Main.tileFrameImportant[480] = true; //Marble Sarcophagus
            Main.tileLavaDeath[480] = true;

            Main.tileSign[480] = true;
            Main.tileFrameImportant[481] = true; //Marble Table
            Main.tileNoAttach[481] = true;
            Main.tileLavaDeath[481] = true;
            Main.tileFrameImportant[482] = true; //Marble Loveseat
            Main.tileFrameImportant[483] = true;
            Main.tileNoAttach[483] = true; //Marble Antique Desk
            Main.tileLavaDeath[483] = true;
            Main.tileFrameImportant[484] = true; //Candle Tree

            Main.tileFrameImportant[485] = true; //Marble Store
            Main.tileFrameImportant[486] = true; //Marble Jewelry Box
            Main.tileFrameImportant[487] = true; //Marble Potion Caulderon

            Main.tileFrameImportant[488] = true; //Marble Flowerpot
            Main.tileFrameImportant[489] = true; //Mesa Vase
            Main.tileFrameImportant[490] = true; //Metal Vase
            Main.tileLighted[491] = true;        //Mosaic Table Lamp

            Main.tileFrameImportant[491] = true;
            Main.tileNoAttach[491] = true;
            Main.tileLavaDeath[491] = true;
            Main.tileFrameImportant[492] = true; //Metal Display Case
            Main.tileLavaDeath[492] = true;

            Main.tileFrameImportant[493] = true; //Painting
            Main.tileLavaDeath[493] = true;
            Main.tileLighted[494] = true;        //Eye Lamp
            Main.tileFrameImportant[494] = true;
            Main.tileNoAttach[494] = true;
            Main.tileLavaDeath[494] = true;
            Main.tileFrameImportant[495] = true; //Small Marble Globe
            Main.tileNoAttach[495] = true;

            Main.tileFrameImportant[496] = true; //Lantern
            Main.tileLighted[496] = true;
            Main.tileNoAttach[496] = true;
            Main.tileLavaDeath[496] = true;
            Main.tileFrameImportant[497] = true; //Lade Grandfather Clock
            Main.tileLavaDeath[497] = true;
            Main.tileFrameImportant[498] = true; //Marble Dresser
            Main.tileSolidTop[498] = true;
            Main.tileNoAttach[498] = true;
            Main.tileLavaDeath[498] = true;
            Main.tileFrameImportant[499] = true; //Mosaic Bed
            Main.tileNoAttach[499] = true;

            Main.tileLavaDeath[499] = true;
            Main.tileFrameImportant[500] = true; //Large Bear Statue
            Main.tileNoAttach[500] = true;
            Main.tileLavaDeath[500] = true;
            Main.tileFrameImportant[501] = true; //Small BearStatue
            Main.tileNoAttach[501] = true;

            Main.tileFrameImportant[502] = true; //Candelabra
            Main.tileLighted[502] = true;
            Main.tileFlame[503] = true;         //Molten Lamp
            Main.tileLighted[503] = true;
            Main.tileFrameImportant[503] = true;
            Main.tileLavaDeath[503] = true;
            Main.tileFlame[504] = true;         //Lunar Lamp
            Main.tileLighted[504] = true;

            Main.tileFrameImportant[504] = true;
            Main.tileLavaDeath[504] = true;
            Main.tileFlame[505] = true;         //Glow Table Lamp
            Main.tileLighted[505] = true;
            Main.tileFrameImportant[505] = true;
            Main.tileNoAttach[505] = true;
            Main.tileWaterDeath[505] = true;
            Main.tileLavaDeath[505] = true;
            Main.tileFlame[506] = true;         //Glow Table Lamp
            Main.tileLighted[506] = true;
            Main.tileFrameImportant[506] = true;
            Main.tileLavaDeath[506] = true;
            Main.tileFrameImportant[507] = true;
            Main.tileLavaDeath[507] = true;
            Main.tileShine2[507] = true;         //Violin Locket Storage Chest

            Main.tileShine[507] = 1200;
            Main.tileFrameImportant[508] = true;
            Main.tileLavaDeath[508] = true;
            Main.tileSign[508] = true;
            Main.tileShine2[508] = true;         //Obsolete Power Plant

            Main.tileShine[508] = 1200;
            Main.tileFrameImportant[509] = true;


            // 525 is set ahead of 510 to 524. The order has no effect, since each write targets
            // its own index.
            Main.tileFrameImportant[525] = true; //Putrid Flame Boiler
            Main.tileFrameImportant[510] = true; //Ornate Pine Table
            Main.tileSolidTop[510] = true;

            Main.tileTable[510] = true;
            Main.tileFrameImportant[511] = true; //Ornate Walnut Table
            Main.tileSolidTop[511] = true;
            Main.tileTable[511] = true;
            Main.tileFrameImportant[512] = true; //Cursed Candle
            Main.tileFrameImportant[513] = true; //Luminous Lamp

            Main.tileFrameImportant[514] = true; //Labrata Painting
            Main.tileFrameImportant[515] = true; //Illusion Table
            Main.tileFrameImportant[516] = true; //Holographic Projector
            Main.tileFrameImportant[523] = true; //Glowing Mushroom Lantern

            Main.tileFrameImportant[517] = true; //Special Gate
            // 518 and 519 set tileLargeFrames to 1 together with tileSolid and tileBlockLight.
            // Unlike their neighbours, they get no tileFrameImportant write here.
            Main.tileLargeFrames[518] = 1;       //Iron Security Gate
            Main.tileSolid[518] = true;
            Main.tileBlockLight[518] = true;
            Main.tileLargeFrames[519] = 1;       //Obsolete bookcase

            Main.tileSolid[519] = true;
            Main.tileBlockLight[519] = true;
            Main.tileFrameImportant[520] = true; //Lunar Globe
            Main.tileNoAttach[520] = true;

            Main.tileLavaDeath[520] = true;
            Main.tileFrameImportant[521] = true; //Lunar Chandelier
            Main.tileLavaDeath[521] = true;

            Main.tileFrameImportant[522] = true; //Large Ball
            Main.tileNoAttach[522] = true;
            Main.tileLavaDeath[522] = true;

            Main.tileFrameImportant[524] = true; //Ancient Table
            Main.tileSolidTop[524] = true;
            Main.tileTable[524] = true;

            Main.tileFrameImportant[526] = true; //Sivanian Prison Door
        }

        /// <summary>
        /// Moves the shared animation of five tile types on by one step per call, then runs the
        /// world-specific animations. Each type keeps a counter in Main.tileFrameCounter and a
        /// frame in Main.tileFrame. When the counter passes its threshold it resets and the frame
        /// advances, wrapping to 0 at the frame count. The thresholds differ in form: a test of
        /// &gt;= 4 advances every 4 calls, while &gt; 4 advances every 5 calls.
        /// </summary>
        public static void UpdateTileFrames() {
            Main.tileFrameCounter[473]++; //Blue Cosmic Atom
            // Advances every 4 calls through 8 frames, so a full cycle of 473 takes 32 calls.
            if (Main.tileFrameCounter[473] >= 4) {
                Main.tileFrameCounter[473] = 0;
                Main.tileFrame[473]++;

                if (Main.tileFrame[473] >= 8) {
                    Main.tileFrame[473] = 0;
                }
            }

            Main.tileFrameCounter[479]++; //Molten Flame
            // The > 4 test advances every 5 calls; with 4 frames, 479 completes a cycle in 20
            // calls.
            if (Main.tileFrameCounter[479] > 4) {
                Main.tileFrameCounter[479] = 0;
                Main.tileFrame[479]++;

                if (Main.tileFrame[479] >= 4) {
                    Main.tileFrame[479] = 0;
                }
            }

            Main.tileFrameCounter[491]++; //Map Lamp
            // The > 5 test advances every 6 calls over 5 frames, giving a 30-call cycle.
            if (Main.tileFrameCounter[491] > 5) {
                Main.tileFrameCounter[491] = 0;
                Main.tileFrame[491]++;

                if (Main.tileFrame[491] >= 5) {
                    Main.tileFrame[491] = 0;
                }
            }

            Main.tileFrameCounter[494]++; //Cosmic Eye Lamp
            // Advances every 5 calls over 3 frames, a 15-call cycle.
            if (Main.tileFrameCounter[494] > 4) {
                Main.tileFrameCounter[494] = 0;
                Main.tileFrame[494]++;

                if (Main.tileFrame[494] >= 3) {
                    Main.tileFrame[494] = 0;
                }
            }

            Main.tileFrameCounter[502]++; //Candelabra
            // Advances every 5 calls over 9 frames, a 45-call cycle, with frame 8 wrapping to 0.
            if (Main.tileFrameCounter[502] > 4) {
                Main.tileFrameCounter[502] = 0;
                Main.tileFrame[502]++;

                if (Main.tileFrame[502] >= 9) {
                    Main.tileFrame[502] = 0;
                }
            }

            Main.tileFrameCounter[516]++; //Holographic Projector
            // For 516 only the counter cycles, from 0 to 11; this method does not change its
            // tileFrame entry.
            if (Main.tileFrameCounter[516] >= 12) {
                Main.tileFrameCounter[516] = 0;
            }

            // Runs after the shared counters on every call; the world check happens inside
            // UpdateUniqueFrames.
            UpdateUniqueFrames();
        }

        /// <summary>
        /// Steps per-position animations stored in static dictionaries on Sivania or Ferrousanguis,
        /// chosen by Main.worldID; any other world does nothing. Each position has a frame and a
        /// separate counter, keyed by the same point. Every key in a frame dictionary must also
        /// exist in its counter dictionary, or the indexer throws KeyNotFoundException.
        /// </summary>
        public static void UpdateUniqueFrames() {
            // Sivania
            if (Main.worldID == 1180627441) {
                // The keys are copied to a list first, so the loop does not enumerate the
                // dictionary whose values it writes through the indexer.
                List<Point> keys = new List<Point>(Sivania.sarcophagusFrame.Keys);
                foreach (Point point in keys) {
                    // Only frames 1 to 12 count up. Frame 0 stays still until something else sets
                    // it nonzero, and 13 is the end state.
                    if (Sivania.sarcophagusFrame[point] > 0 && Sivania.sarcophagusFrame[point] < 13) {
                        Sivania.sarcophagusFrameCounter[point]++;
                    }

                    // The > 7 test gives one frame step per 8 counted calls. From frame 1, twelve
                    // steps reach 13, so a started sarcophagus takes 96 calls to finish.
                    if (Sivania.sarcophagusFrameCounter[point] > 7) {
                        Sivania.sarcophagusFrameCounter[point] = 0;
                        Sivania.sarcophagusFrame[point]++;

                        // Reaching 13 spawns the NPC with id 78 once, offset by (1, 4) from the
                        // stored point. After that the counter is no longer incremented, so the
                        // frame stays at 13 and the spawn does not repeat.
                        if (Sivania.sarcophagusFrame[point] == 13) {
                            STWNPC fahrul = STWUtils.GetNPCById(78);
                            STWNPC.SpawnNPC(fahrul.type, fahrul.name, 1, point.X + 1, point.Y + 4, 0, 0);
                        }
                    }
                }
            }

            // Ferrousanguis
            else if (Main.worldID == 97299846) {
                List<Point> keys = new List<Point>(Ferrousanguis.deadSoldierFrame.Keys);
                foreach (Point point in keys) {
                    // Frames 1 to 19 count up; frame 0 stays idle, as with the sarcophagus.
                    if (Ferrousanguis.deadSoldierFrame[point] > 0 && Ferrousanguis.deadSoldierFrame[point] < 20) {
                        Ferrousanguis.deadSoldierFrameCounter[point]++;
                    }

                    if (Ferrousanguis.deadSoldierFrameCounter[point] > 7) {
                        Ferrousanguis.deadSoldierFrameCounter[point] = 0;
                        Ferrousanguis.deadSoldierFrame[point]++;

                        // Instead of wrapping, the frame is clamped to 19. Because 19 is still
                        // below 20, the counter keeps running: every 8 calls the frame steps to 20
                        // and is pulled back to 19, so it holds on the last frame.
                        if (Ferrousanguis.deadSoldierFrame[point] >= 20) {
                            Ferrousanguis.deadSoldierFrame[point] = 19;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when adventure mode is on, the world is Odin's Fjord and (x, y) is in
        /// its never-solid set. The Sivania branch assigns nothing, so the dictionary stays null
        /// and every Sivania position returns false, as does every position in an unlisted world.
        /// For example, (3606, 395) returns true, while (3610, 395), between the mirrored columns,
        /// returns false.
        /// </summary>
        public static bool NeverSolid(int x, int y) {
            if (Main.adventureMod) {
                Dictionary<Point, bool> dict = null;

                // Sivania
                if (Main.worldID == 1180627441) {
                }
                // Odin's Fjord
                else if (Main.worldID == 1307983451) {
                    dict = odinsFjordNeverSolidTiles;
                }

                Point point = new Point(x, y);
                // The null check covers worlds without a table. The stored bool is ignored; only
                // key presence counts.
                if (dict != null && dict.ContainsKey(point)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same lookup as NeverSolid, except that Sivania maps to its own set here. For
        /// Odin's Fjord, (565, 437) falls in the tower loop range and returns true; with
        /// Main.adventureMod false, every position returns false.
        /// </summary>
        public static bool AlwaysSolid(int x, int y) {
            if (Main.adventureMod) {
                Dictionary<Point, bool> dict = null;
                if (Main.worldID == 1180627441) {
                    dict = sivaniaAlwaysSolidTiles;
                }

                else if (Main.worldID == 1307983451) {
                    dict = odinsFjordAlwaysSolidTiles;
                }

                Point point = new Point(x, y);
                if (dict != null && dict.ContainsKey(point)) {
                    return true;
                }
            }

            return false;
        }
    }
}
