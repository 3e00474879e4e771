/*
 * Defines fifteen consecutive head armor IDs from 203 to 217. Count is derived as GoldTierHelm -
 * HellstoneRangedHelm + 1, which gives 15, so an ID added after GoldTierHelm is only counted if
 * the Count expression is changed to end at it.
 */
namespace Terraria.STWID
{
    public class STWHeadID
    {
        public const short HellstoneRangedHelm = 203;
        public const short HellstoneMagicHelm = 204;
        public const short CrimsonRangedHelm = 205;
        public const short CrimsonMagicHelm = 206;
        public const short ShadowRangedHelm = 207;
        public const short ShadowMagicHelm = 208;
        public const short MeteorMeleeHelm = 209;
        public const short MeteorRangedHelm = 210;
        public const short ObsidianMeleeHelm = 211;
        public const short ObsidianRangedHelm = 212;
        public const short ObsidianMagicHelm = 213;
        public const short FerrousanguisMeleeHelm = 214;
        public const short BronzeTierHelm = 215;
        public const short SilverTierHelm = 216;
        public const short GoldTierHelm = 217;
        public const short Count = GoldTierHelm - HellstoneRangedHelm + 1;
    }
}
