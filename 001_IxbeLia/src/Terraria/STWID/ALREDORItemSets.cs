/*
 * Holds fixed item and tile id groups for the ALREDOR code. Two dictionaries link ore tiles to
 * shard items and shard items to ore items. For example, tile 7 yields shard 4123, which converts
 * to item 12. Id 4142 is in instanceOres but has a key in neither map, so indexing either map with
 * it throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Terraria.STWID {
    /// <summary>
    /// Only static members, so callers use the class name and never need an instance.
    /// </summary>
    public class ALREDORItemSets {
        /// <summary>
        /// readonly fixes only the array reference; callers can still overwrite its elements.
        /// </summary>
        public static readonly int[] herbs = new int[]
        {
            313,
            314,
            315,
            316,
            317,
            318,
            2358
        };

        public static readonly int[] edibleFish = new int[]
        {
            2299,
            2290,
            2300,
            2301,
            2298,
            2297
        };

        /// <summary>
        /// Listed order is kept as written and is not sorted; membership checks need a scan.
        /// </summary>
        public static readonly int[] tier1Fish = new int[]
        {
            3852,
            4030,
            3855,
            3864,
            3861,
            3858,
            4034,
            3867,
        };

        /// <summary>
        /// Two item ids grouped under instanceOnlyItems.
        /// </summary>
        public static readonly int[] instanceOnlyItems = new int[]
        {
            560, 43
        };

        // Mini ore ids
        public static readonly short[] instanceOres = new short[] {
            4123, 4124, 4125, 4126, 4127, 4128, 4129, 4130, 4131,
            4132, 4133, 4134, 4135, 4136, 4137, 4138, 4139, 4140,
            4141, 4142, 4143
        };

        // What ores do the shards convert into
        public static Dictionary<short, short> shardToOreMap = new Dictionary<short, short>()
        {
            { 4123, 12 },
            { 4124, 699 },
            { 4125, 11 },
            { 4126, 700 },
            { 4127, 14 },
            { 4128, 701 },
            { 4129, 13 },
            { 4130, 702 },
            { 4131, 56 },
            { 4132, 880 },
            { 4133, 116 },
            { 4134, 173 },
            { 4135, 174 },
            { 4136, 364 },
            { 4137, 1104 },
            { 4138, 365 },
            { 4139, 1105 },
            { 4140, 366 },
            { 4141, 1106 },
            { 4143, 947  },
        };

        // What shards do the ores convert into
        public static Dictionary<ushort, short> tileToShardMap = new Dictionary<ushort, short>()
        {
            { 7, 4123 },
            { 166, 4124 },
            { 6, 4125 },
            { 167, 4126 },
            { 9, 4127 },
            { 168, 4128 },
            { 8, 4129 },
            { 169, 4130 },
            { 22, 4131 },
            { 204, 4132 },
            { 37, 4133 },
            { 56, 4134 },
            { 58, 4135 },
            { 107, 4136 },
            { 221, 4137 },
            { 108, 4138 },
            { 222, 4139 },
            { 111, 4140 },
            { 223, 4141 },
            { 211,  4143 },
        };

        /// <summary>
        /// Stored as short, unlike the int item arrays above, so comparisons with int item types
        /// widen implicitly.
        /// </summary>
        public static readonly short[] wrenches = new short[]
        {
            509,
            850,
            851,
            3612,
            3625,
            510
        };

        /// <summary>
        /// Item ids grouped as building materials, also stored as short.
        /// </summary>
        public static readonly short[] buildingMaterials = new short[]
        {
            9,
            94,
            93,
            1447,
            2503,
            2566,
            2505,
            2507,
            3,
            26,
            2119,
            2433,
            129,
            130
        };
    }
}
