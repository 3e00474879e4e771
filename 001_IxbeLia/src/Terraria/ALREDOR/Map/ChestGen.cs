/*
 * Places a chest and fills it from the ChestTables loot tables while an instanced world is
 * generated. AddChests reads the current world type, picks a chest style and hands off to
 * AddInstanceChest. That method drops down a column to the first solid tile, places the chest
 * above it, derives a rarity tier from depth and calls the roller for the world type. The rollers
 * write items into consecutive slots through AddItemToChest, passing the next slot index along and
 * sometimes recursing to add another tier's loot. A static budget set by SetMaxBossItems caps how
 * many special fixed items all chests together receive, and ChestTables.InitTables must have run
 * first.
 */
using System;

namespace Terraria.ALREDOR.Map
{
    internal class ChestGen
    {
        /// <summary>
        /// Remaining budget of special fixed items shared by all chests; each roller decrements it
        /// before placing one, and only SetMaxBossItems refills it.
        /// </summary>
        static int bossItems = 0;
        public static void SetMaxBossItems(int max = 1)
        {
            bossItems = max;
        }
        /// <summary>
        /// The type argument is overwritten by the current instance world type; Forest, Tundra and
        /// Crimson map to chest styles 0, 33 and 14, and any other type places nothing and returns
        /// false.
        /// </summary>
        public static bool AddChests(int i, int j, int contain = 0, bool notNearOtherChests = false, int Style = -1, WorldType type = WorldType.Default)
        {
            type = InstanceWorld.getCurrentWorldType();

            if (type == WorldType.Forest)
            {
                return AddInstanceChest(i, j, contain, notNearOtherChests, 0, type);
            }
            else if (type == WorldType.Tundra)
            {
                return AddInstanceChest(i, j, contain, notNearOtherChests, 33, type);
            }
            else if (type == WorldType.Crimson)
            {
                return AddInstanceChest(i, j, contain, notNearOtherChests, 14, type);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a chest was placed and filled.
        /// </summary>
        public static bool AddInstanceChest(int i, int j, int contain = 0, bool notNearOtherChests = false, int Style = -1, WorldType type = WorldType.Default)
        {
            // Seeds the generator from the clock when world generation has not created one,
            // because roll draws from it.
            if (WorldGen.genRand == null)
            {
                WorldGen.genRand = new Random((int)DateTime.Now.Ticks);
            }
            // Scans downward from row j; only the first solid tile found is tried, so a failed
            // placement there returns false instead of searching further.
            for (int y = j; y < Main.maxTilesY; y++)
            {
                if (WorldGen.SolidTile(i, y))
                {
                    int chestStyle = 0;

                    if (Style >= 0)
                    {
                        chestStyle = Style;
                    }
                    // The chest goes one column left, on the row above the solid tile; a negative
                    // index means placement failed.
                    int chestIndex = WorldGen.PlaceChest(i - 1, y - 1, 21, notNearOtherChests, chestStyle);
                    if (chestIndex >= 0)
                    {

                        // Tier by depth: the top half is 0, down to five sixths is 1, the rest 2;
                        // with maxTilesY 1200, y 599 gives 0, y 999 gives 1 and y 1000 gives 2.
                        int rarity = 0;
                        if (y < Main.maxTilesY / 2)
                        {
                            rarity = 0;
                        }
                        else if (y < Main.maxTilesY * 5 / 6)
                        {
                            rarity = 1;
                        }
                        else
                        {
                            rarity = 2;
                        }

                        if (type == WorldType.Forest)
                            RollBasicChest(chestIndex, 0, rarity);
                        if (type == WorldType.Tundra)
                            RollBorealChest(chestIndex, 0, rarity);
                        // The crimson roller runs only for style 20; AddChests passes 14, so
                        // chests it places get the shadewood roller.
                        if (type == WorldType.Crimson)
                            if (Style == 20)
                                RollCrimsonChest(chestIndex, 0, rarity);
                            else
                                RollShadewoodChest(chestIndex, 0, rarity);
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills a wood chest from slot pickupIndex on. A recursive call appends another tier's
        /// items after the current ones but does not return its final index, so code that continues
        /// afterwards uses NextFreeSlot to skip the slots it filled.
        /// </summary>
        public static void RollBasicChest(int chestID, int pickupIndex = 0, int rarity = 0)
        {
            int index = pickupIndex;
            ChestItem item;

            // Tiers 1 and 2 take the alternate base table one time in four; tier 0 always uses
            // BasicWood.
            if (rarity >= 1)
            {
                if (roll(4) != 0)
                {
                    item = ChestTables.BasicWood.rollItem();
                    index = AddItemToChest(chestID, index, item);
                }
                else
                {
                    item = ChestTables.BasicWoodALT.rollItem();
                    index = AddItemToChest(chestID, index, item);
                }
            }
            else
            {
                item = ChestTables.BasicWood.rollItem();
                index = AddItemToChest(chestID, index, item);
            }


            // Tier 0 adds one common item either way; one time in ten it then repeats the whole
            // tier-0 roll, which can chain several times.
            if (rarity == 0)
            {
                if (roll(10) == 0)
                {
                    item = ChestTables.CommonWood.rollItem();
                    index = AddItemToChest(chestID, index, item);
                    RollBasicChest(chestID, index, 0);
                    return;
                }
                else
                {
                    item = ChestTables.CommonWood.rollItem();
                    index = AddItemToChest(chestID, index, item);
                }
                return;
            }
            if (rarity == 1)
            {
                item = ChestTables.CommonWood.rollItem();
                index = AddItemToChest(chestID, index, item);

                // One time in ten a full tier-1 roll follows; otherwise one time in five a tier-0
                // roll, so 9 in 50 overall.
                if (roll(10) == 0)
                {
                    RollBasicChest(chestID, index, 1);
                }
                else if (roll(5) == 0)
                {
                    RollBasicChest(chestID, index, 0);
                }
                // Skips past any slots the recursive roll filled so the next item does not
                // overwrite them.
                index = NextFreeSlot(chestID, index);

                // A 1 in 50 chance, and only while the budget lasts.
                if (roll(50) == 0 && bossItems > 0)
                {
                    bossItems--;
                    item = new ChestItem(560, 1, 1, 1);
                    index = AddItemToChest(chestID, index, item);
                }
                return;
            }

            if(rarity == 2)
            {
                // One time in ten the super-rare table is used, and if budget remains a fixed item
                // follows: ID 43 one time in three, ID 560 otherwise.
                if(roll(10) == 0)
                {
                    item = ChestTables.SuperRareWood.rollItem();
                    index = AddItemToChest(chestID, index, item);

                    if (bossItems > 0)
                    {
                        bossItems--;
                        if (roll(3) == 0)
                        {
                            item = new ChestItem(43, 1, 1, 1);
                        }
                        else
                        {
                            item = new ChestItem(560, 1, 1, 1);
                        }
                        index = AddItemToChest(chestID, index, item);
                    }
                }
                else
                {
                    item = ChestTables.RareWood.rollItem();
                    index = AddItemToChest(chestID, index, item);
                }

                // At most one extra roll: tier 2 one time in 20, else tier 1 one time in ten, else
                // tier 0 one time in five.
                if (roll(20) == 0)
                {
                    RollBasicChest(chestID, index, 2);
                }
                else if (roll(10) == 0)
                {
                    RollBasicChest(chestID, index, 1);
                }
                else if (roll(5) == 0)
                {
                    RollBasicChest(chestID, index, 0);
                }
                index = NextFreeSlot(chestID, index);

                if (roll(5) == 0 && bossItems > 0)
                {
                    bossItems--;
                    item = new ChestItem(560, 1, 1, 1);
                    index = AddItemToChest(chestID, index, item);
                }

            }

        }

        /// <summary>
        /// Boreal chests get one item from the basic, uncommon or rare boreal table by tier; any
        /// other rarity adds nothing.
        /// </summary>
        public static void RollBorealChest(int chestID, int pickupIndex = 0, int rarity = 0)
        {
            int index = pickupIndex;
            ChestItem item;

            if (rarity == 0)
            {
                item = ChestTables.BasicBoreal.rollItem();
                index = AddItemToChest(chestID, index, item);
            }
            else if (rarity == 1)
            {
                item = ChestTables.UncommonBoreal.rollItem();
                index = AddItemToChest(chestID, index, item);

                // The else-if keeps the recursive roll and the budget item apart, so the index
                // left stale by recursion is never written to.
                if (roll(20) == 0)
                {
                    RollBorealChest(chestID, index, 0);
                }
                else if (roll(50) == 0 && bossItems > 0)
                {
                    bossItems--;
                    item = new ChestItem(43, 1, 1, 1);
                    index = AddItemToChest(chestID, index, item);
                }

            }
            else if (rarity == 2)
            {
                item = ChestTables.RareBoreal.rollItem();
                index = AddItemToChest(chestID, index, item);

                // One time in ten a tier-1 roll follows; otherwise there is a 1 in 5 chance of a
                // budget item.
                if (roll(10) == 0)
                {
                    RollBorealChest(chestID, index, 1);
                }
                else if (roll(5) == 0 && bossItems > 0)
                {
                    bossItems--;
                    item = new ChestItem(43, 1, 1, 1);
                    index = AddItemToChest(chestID, index, item);
                }
            }
        }

        /// <summary>
        /// Same structure and odds as RollBorealChest, drawing from the shadewood tables.
        /// </summary>
        public static void RollShadewoodChest(int chestID, int pickupIndex = 0, int rarity = 0)
        {
            int index = pickupIndex;
            ChestItem item;

            if (rarity == 0)
            {
                item = ChestTables.BasicShadewood.rollItem();
                index = AddItemToChest(chestID, index, item);
            }
            else if (rarity == 1)
            {
                item = ChestTables.UncommonShadewood.rollItem();
                index = AddItemToChest(chestID, index, item);

                if (roll(20) == 0)
                {
                    RollShadewoodChest(chestID, index, 0);
                }
                else if (roll(50) == 0 && bossItems > 0)
                {
                    bossItems--;
                    item = new ChestItem(43, 1, 1, 1);
                    index = AddItemToChest(chestID, index, item);
                }

            }
            else if (rarity == 2)
            {
                item = ChestTables.RareShadewood.rollItem();
                index = AddItemToChest(chestID, index, item);

                if (roll(10) == 0)
                {
                    RollShadewoodChest(chestID, index, 1);
                }
                else if (roll(5) == 0 && bossItems > 0)
                {
                    bossItems--;
                    item = new ChestItem(43, 1, 1, 1);
                    index = AddItemToChest(chestID, index, item);
                }
            }
        }
        /// <summary>
        /// While budget lasts, tier 2 always gets item 1331 first and tier 1 gets it one time in
        /// ten, with the random draw made only when budget remains. Then tier 0 delegates to the
        /// shadewood roller at tier 2, tier 1 rolls CrimsonChests and any other value
        /// RareCrimsonChests.
        /// </summary>
        public static void RollCrimsonChest(int chestID, int pickupIndex = 0, int rarity = 0)
        {
            ChestItem item;
            int index = pickupIndex;
            if (rarity == 2 && bossItems > 0)
            {
                bossItems--;
                item = new ChestItem(1331, 1, 1, 1);
                index = AddItemToChest(chestID, index, item);
            }
            else if (rarity == 1 && bossItems > 0 && roll(10) == 0)
            {
                bossItems--;
                item = new ChestItem(1331, 1, 1, 1);
                index = AddItemToChest(chestID, index, item);
            }

            if (rarity == 0)
            {
                RollShadewoodChest(chestID, index, 2);
            }
            else if (rarity == 1)
            {
                item = ChestTables.CrimsonChests.rollItem();
                index = AddItemToChest(chestID, index, item);
            }
            else
            {
                item = ChestTables.RareCrimsonChests.rollItem();
                index = AddItemToChest(chestID, index, item);
            }


        }

        /// <summary>
        /// Writes one item into the given slot and returns the next slot index; an entry with item
        /// ID 0 writes nothing and leaves the index unchanged.
        /// </summary>
        static int AddItemToChest(int chestID, int itemIndex, ChestItem item)
        {
            if (item.ItemID == 0)
            {
                return itemIndex;
            }
            Main.chest[chestID].item[itemIndex].SetDefaults(item.ItemID, false);
            // The stack is drawn inclusively from the entry's range, e.g. 2 to 8 for entry 73 in
            // CrimsonChests.
            Main.chest[chestID].item[itemIndex].stack = item.getStack();

            return ++itemIndex;
        }

        /// <summary>
        /// Returns the first slot at or after itemIndex whose type is 0, or the slot array length
        /// when every later slot is taken.
        /// </summary>
        private static int NextFreeSlot(int chestID, int itemIndex)
        {
            while (itemIndex < Main.chest[chestID].item.Length && Main.chest[chestID].item[itemIndex].type != 0)
            {
                itemIndex++;
            }
            return itemIndex;
        }

        /// <summary>
        /// Uniform draw from 0 to x-1 on the world-generation generator, so roll(x) == 0 happens
        /// one time in x.
        /// </summary>
        static int roll(int x)
        {
            int result = WorldGen.genRand.Next(x);
            return result;
        }

    }
}
