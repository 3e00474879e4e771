/*
 * Holds the weighted loot tables that chest generation draws from. InitTables builds every table
 * from fixed item IDs, weights and stack ranges, then sets the flag that isInitialized reports. It
 * must run before any table is rolled, since the fields stay null until then. Each ChestTable
 * keeps its entries and the running sum of their weights, and rollItem picks an entry with
 * probability weight divided by that sum. The entry's stack range is rolled separately afterwards,
 * and tables keep no per-chest state.
 */
using System;
using System.Collections.Generic;

namespace Terraria.ALREDOR.Map
{

    /// <summary>
    /// Static registry of every loot table; the fields are shared process-wide and rebuilt from
    /// scratch whenever InitTables runs.
    /// </summary>
    internal class ChestTables
    {

        /// <summary>
        /// Wood tables, one per tier; each field is null until InitTables assigns it.
        /// </summary>
        public static ChestTable BasicWood;
        public static ChestTable BasicWoodALT;
        public static ChestTable CommonWood;
        public static ChestTable UncommonWood;
        public static ChestTable RareWood;
        public static ChestTable SuperRareWood;

        /// <summary>
        /// Boreal tables; ChestGen's boreal roller draws from the basic, uncommon and rare ones.
        /// </summary>
        public static ChestTable BasicBoreal;
        public static ChestTable CommonBoreal;
        public static ChestTable UncommonBoreal;
        public static ChestTable RareBoreal;
        public static ChestTable SuperRareBoreal;

        /// <summary>
        /// Shadewood tables, which ChestGen rolls for Crimson-world chests.
        /// </summary>
        public static ChestTable BasicShadewood;
        public static ChestTable CommonShadewood;
        public static ChestTable UncommonShadewood;
        public static ChestTable RareShadewood;
        public static ChestTable SuperRareShadewood;

        /// <summary>
        /// Crimson tables, drawn from in ChestGen only for chests placed with style 20.
        /// </summary>
        public static ChestTable CrimsonChests;
        public static ChestTable RareCrimsonChests;

        /// <summary>
        /// Set at the end of InitTables and never reset, so after one call isInitialized stays
        /// true.
        /// </summary>
        static bool initialized = false;

        /// <summary>
        /// Each Add gives item ID, weight, minimum stack and maximum stack; a weight only matters
        /// relative to the other weights in the same table.
        /// </summary>
        public static void InitTables()
        {
            BasicWood = new ChestTable();
            // Three equal weights total 99, so each entry comes up one time in three; this one
            // stacks 10 to 31 because the maximum is inclusive.
            BasicWood.Add(94, 33, 10, 31);
            BasicWood.Add(93, 33, 40, 76);
            BasicWood.Add(1447, 33, 20, 41);

            BasicWoodALT = new ChestTable();
            BasicWoodALT.Add(479, 10, 20, 41);
            BasicWoodALT.Add(480, 10, 10, 21);

            CommonWood = new ChestTable();
            // CommonWood weights total 82, so this first entry is chosen 14 times in 82 on
            // average.
            CommonWood.Add(25, 14, 1, 1);
            CommonWood.Add(34, 12, 2, 3);
            CommonWood.Add(32, 12, 1, 1);
            CommonWood.Add(171, 10, 1, 2);
            CommonWood.Add(2699, 5, 1, 1);
            CommonWood.Add(3270, 5, 1, 1);
            CommonWood.Add(1706, 8, 2, 2);
            CommonWood.Add(1714, 8, 1, 1);
            CommonWood.Add(335, 8, 1, 1);

            UncommonWood = new ChestTable();
            UncommonWood.Add(334, 14, 1, 1);
            UncommonWood.Add(2397, 11, 1, 1);
            UncommonWood.Add(966, 15, 1, 1);
            UncommonWood.Add(3364, 16, 1, 1);
            UncommonWood.Add(343, 11, 1, 1);
            UncommonWood.Add(352, 16, 1, 1);
            UncommonWood.Add(332, 7, 1, 1);
            UncommonWood.Add(1715, 10, 1, 1);

            RareWood = new ChestTable();
            RareWood.Add(2827, 15, 1, 1);
            RareWood.Add(3278, 5, 1, 1);
            RareWood.Add(354, 10, 1, 1);
            RareWood.Add(359, 10, 1, 1);
            RareWood.Add(333, 10, 1, 1);
            RareWood.Add(498, 5, 1, 1);
            RareWood.Add(1989, 5, 1, 1);
            RareWood.Add(42, 6, 10, 21);
            RareWood.Add(279, 6, 10, 16);

            SuperRareWood = new ChestTable();
            // Weights here total 60: the four weight-10 entries each win 1 in 6, the five weight-2
            // entries 1 in 30 each.
            SuperRareWood.Add(224, 10, 1, 1);
            SuperRareWood.Add(3239, 10, 1, 1);
            SuperRareWood.Add(3202, 10, 1, 1);
            SuperRareWood.Add(2114, 2, 1, 1);
            SuperRareWood.Add(2115, 2, 1, 1);
            SuperRareWood.Add(2116, 2, 1, 1);
            SuperRareWood.Add(2117, 2, 1, 1);
            SuperRareWood.Add(2118, 2, 1, 1);
            SuperRareWood.Add(3240, 10, 1, 1);
            SuperRareWood.Add(49, 5, 1, 1);
            SuperRareWood.Add(55, 5, 1, 1);

            BasicBoreal = new ChestTable();
            BasicBoreal.Add(2505, 33, 40, 76);
            BasicBoreal.Add(2566, 33, 10, 31);
            BasicBoreal.Add(2507, 33, 20, 41);

            CommonBoreal = new ChestTable();
            CommonBoreal.Add(2556, 7, 1, 1);
            CommonBoreal.Add(4161, 7, 1, 1);
            CommonBoreal.Add(2557, 16, 1, 2);
            CommonBoreal.Add(2563, 7, 1, 1);
            CommonBoreal.Add(4163, 7, 1, 1);
            CommonBoreal.Add(2564, 5, 1, 1);
            CommonBoreal.Add(4164, 5, 1, 1);
            CommonBoreal.Add(677, 12, 1, 1);

            UncommonBoreal = new ChestTable();
            UncommonBoreal.Add(2555, 8, 1, 1);
            UncommonBoreal.Add(4160, 8, 1, 1);
            UncommonBoreal.Add(2552, 16, 1, 1);
            UncommonBoreal.Add(2562, 14, 1, 1);
            UncommonBoreal.Add(858, 11, 1, 1);
            UncommonBoreal.Add(4162, 14, 1, 1);

            RareBoreal = new ChestTable();
            RareBoreal.Add(2852, 20, 1, 1);
            RareBoreal.Add(2553, 10, 1, 1);
            RareBoreal.Add(2554, 30, 1, 1);
            RareBoreal.Add(2560, 20, 1, 1);
            RareBoreal.Add(2565, 20, 1, 1);
            RareBoreal.Add(4073, 10, 1, 1);

            SuperRareBoreal = new ChestTable();
            // Twenty-one entries of equal weight, so each is chosen one time in 21.
            SuperRareBoreal.Add(4157, 10, 1, 1);
            SuperRareBoreal.Add(4158, 10, 1, 1);
            SuperRareBoreal.Add(4159, 10, 1, 1);
            SuperRareBoreal.Add(4074, 10, 1, 1);
            SuperRareBoreal.Add(4152, 10, 1, 1);
            SuperRareBoreal.Add(4077, 10, 1, 1);
            SuperRareBoreal.Add(4155, 10, 1, 1);
            SuperRareBoreal.Add(4075, 10, 1, 1);
            SuperRareBoreal.Add(4153, 10, 1, 1);
            SuperRareBoreal.Add(4076, 10, 1, 1);
            SuperRareBoreal.Add(4154, 10, 1, 1);
            SuperRareBoreal.Add(4166, 10, 1, 1);
            SuperRareBoreal.Add(4167, 10, 1, 1);
            SuperRareBoreal.Add(4168, 10, 1, 1);
            SuperRareBoreal.Add(4169, 10, 1, 1);
            SuperRareBoreal.Add(4170, 10, 1, 1);
            SuperRareBoreal.Add(4171, 10, 1, 1);
            SuperRareBoreal.Add(4172, 10, 1, 1);
            SuperRareBoreal.Add(4173, 10, 1, 1);
            SuperRareBoreal.Add(4174, 10, 1, 1);
            SuperRareBoreal.Add(4175, 10, 1, 1);

            BasicShadewood = new ChestTable();
            BasicShadewood.Add(927, 10, 40, 76);
            BasicShadewood.Add(913, 10, 10, 31);
            BasicShadewood.Add(2213, 10, 20, 41);

            CommonShadewood = new ChestTable();
            CommonShadewood.Add(2154, 14, 1, 1);
            CommonShadewood.Add(915, 16, 1, 2);
            CommonShadewood.Add(2132, 14, 1, 1);
            CommonShadewood.Add(2146, 10, 1, 1);
            CommonShadewood.Add(917, 12, 1, 1);

            UncommonShadewood = new ChestTable();
            UncommonShadewood.Add(2150, 16, 1, 1);
            UncommonShadewood.Add(2127, 16, 1, 1);
            UncommonShadewood.Add(918, 14, 1, 1);
            UncommonShadewood.Add(2401, 11, 1, 1);

            RareShadewood = new ChestTable();
            RareShadewood.Add(2835, 20, 1, 1);
            RareShadewood.Add(920, 10, 1, 1);
            RareShadewood.Add(2136, 30, 1, 1);
            RareShadewood.Add(2604, 20, 1, 1);
            RareShadewood.Add(919, 20, 1, 1);
            RareShadewood.Add(4103, 10, 1, 1);
            RareShadewood.Add(4104, 10, 1, 1);
            RareShadewood.Add(4109, 10, 1, 1);


            SuperRareShadewood = new ChestTable();
            SuperRareShadewood.Add(4087, 10, 1, 1);
            SuperRareShadewood.Add(4088, 10, 1, 1);
            SuperRareShadewood.Add(4089, 10, 1, 1);
            SuperRareShadewood.Add(4090, 10, 1, 1);
            SuperRareShadewood.Add(4091, 10, 1, 1);
            SuperRareShadewood.Add(4108, 10, 1, 1);

            CrimsonChests = new ChestTable();
            CrimsonChests.Add(800, 10, 1, 1);
            CrimsonChests.Add(802, 10, 1, 1);
            CrimsonChests.Add(2421, 5, 1, 1);
            // This table totals 50, so this entry wins half of all rolls and comes with 2 to 8
            // items.
            CrimsonChests.Add(73, 25, 2, 8);


            RareCrimsonChests = new ChestTable();
            RareCrimsonChests.Add(3062, 5, 1, 1);
            RareCrimsonChests.Add(1256, 5, 1, 1);
            RareCrimsonChests.Add(1290, 5, 1, 1);
            // The same ID as in CrimsonChests is accepted because duplicate checks are per table;
            // here it weighs 35 of 50 and stacks 7 to 21.
            RareCrimsonChests.Add(73, 35, 7, 21);

            // Raised only after every table exists, so a caller seeing true can roll any field.
            initialized = true;
        }

        /// <summary>
        /// Lets callers avoid a second InitTables call, which would replace every table with a
        /// fresh copy.
        /// </summary>
        public static bool isInitialized()
        {
            return initialized;
        }

    }

    /// <summary>
    /// A weighted list of possible items; entries stay in insertion order, and that order decides
    /// which entry a roll value lands on.
    /// </summary>
    internal class ChestTable
    {
        List<ChestItem> chestItems;
        /// <summary>
        /// Sum of the weights of all accepted entries; it is the exclusive upper bound for
        /// rollItem's draw.
        /// </summary>
        int totalWeight;

        public ChestTable()
        {
            chestItems = new List<ChestItem>();
        }

        /// <summary>
        /// Adds an entry unless its item ID is already present; a duplicate returns false, keeping
        /// the first weight and stack range and leaving totalWeight unchanged.
        /// </summary>
        public bool Add(int ID, int weight, int min = 1, int max = 1)
        {
            ChestItem item = new ChestItem(ID, weight, min, max);
            if (!Contains(ID))
            {
                chestItems.Add(item);
                totalWeight += item.weight;
                return true;
            }

            return false;

        }

        /// <summary>
        /// Linear scan by item ID, so each Add costs time proportional to the table size.
        /// </summary>
        public bool Contains(int itemID)
        {
            foreach (ChestItem item in chestItems)
            {
                if (item.ItemID == itemID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws a number in [0, totalWeight) and walks the list subtracting weights until the
        /// remainder falls inside an entry. With BasicWood (33, 33, 33), a draw of 50 passes the
        /// first entry leaving 17, which is under 33, so the second entry is returned.
        /// </summary>
        public ChestItem rollItem()
        {
            int roll = Main.rand.Next(0, totalWeight);
            int i = 0;

            while (roll >= chestItems[i].weight)
            {
                roll -= chestItems[i].weight;
                i++;
                // Holds the index at the last entry; because the draw is below the total weight,
                // the walk stops at or before that entry.
                if (i >= chestItems.Count)
                {
                    i = chestItems.Count - 1;
                }
            }
            return chestItems[i];
        }
        /// <summary>
        /// Rolls a stack size between the item's minimum and maximum inclusive, exactly as
        /// ChestItem.getStack does.
        /// </summary>
        public int itemStack(ChestItem item)
        {
            int val = Main.rand.Next(item.minStack, item.maxStack + 1);
            return val;
        }

    }

    /// <summary>
    /// One table entry: item ID, relative weight and inclusive stack range.
    /// </summary>
    internal class ChestItem
    {

        public int ItemID;
        public int weight;
        public int minStack;
        public int maxStack;

        public ChestItem(int ID, int wght, int min, int max)
        {
            ItemID = ID;
            weight = wght;
            minStack = min;
            maxStack = max;
        }

        public int getStack()
        {
            // Next excludes its upper bound, hence the +1: min 2 and max 3 yield 2 or 3.
            return Main.rand.Next(minStack, maxStack + 1);
        }

    }

}
