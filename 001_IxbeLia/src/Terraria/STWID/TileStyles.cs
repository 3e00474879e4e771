/*
 * Groups style numbers by tile kind in nested internal classes, each a set of int constants
 * counting up from 0 with no gaps. A style number means something only together with the tile it
 * is used for, so the same number recurs across classes. VikingCrate is 0 in three stackable
 * classes, and BorealWood is 0 for chandeliers, candelabras, lamps and lanterns but 1 for candles.
 * Classes prefixed STW have their own numbering beside the unprefixed ones. Being internal, they
 * are visible only inside this assembly.
 */
namespace Terraria.STWID
{
    public class TileStyles
    {
        /// <summary>
        /// Chest styles run from 0 through 53, which is 54 values, and each name's number is its
        /// position in the list; for example, Ebonwood is 7.
        /// </summary>
        internal class ChestStyles
        {
            public const int Normal = 0;
            /// <summary>
            /// Golden and Shadow each have their locked variant directly after them: Golden is 1
            /// and GoldenLocked is 2, Shadow is 3 and ShadowLocked is 4.
            /// </summary>
            public const int Golden = 1;
            public const int GoldenLocked = 2;
            public const int Shadow = 3;
            public const int ShadowLocked = 4;
            public const int Barrel = 5;
            public const int Trashcan = 6;
            public const int Ebonwood = 7;
            public const int Mahogany = 8;
            public const int Pearlwood = 9;
            public const int Bamboo = 10;
            public const int Ice = 11;
            public const int LivingWood = 12;
            public const int Skyware = 13;
            public const int Shadewood = 14;
            public const int WebCovered = 15;
            public const int Lihzahrd = 16;
            public const int Water = 17;
            public const int DungeonJungle = 18;
            public const int DungeonCorrupt = 19;
            public const int DungeonCrimson = 20;
            public const int DungeonHallowed = 21;
            public const int DungeonFrozen = 22;
            /// <summary>
            /// Each locked dungeon variant from 23 to 27 sits five above its unlocked counterpart
            /// from 18 to 22. For example, DungeonFrozen is 22 and DungeonFrozenLocked is 27, so
            /// the pairing here is plus 5, not plus 1.
            /// </summary>
            public const int DungeonJungleLocked = 23;
            public const int DungeonCorruptLocked = 24;
            public const int DungeonCrimsonLocked = 25;
            public const int DungeonHallowedLocked = 26;
            public const int DungeonFrozenLocked = 27;
            public const int Dynasty = 28;
            public const int Honey = 29;
            public const int Steampunk = 30;
            public const int Palmwood = 31;
            public const int Mushroom = 32;
            public const int BorealWood = 33;
            public const int Slime = 34;
            /// <summary>
            /// From 35 on, the green, pink and blue dungeon chests go back to placing each locked
            /// style directly after its unlocked one. For example, DungeonPink is 37 and
            /// DungeonPinkLocked is 38.
            /// </summary>
            public const int DungeonGreen = 35;
            public const int DungeonGreenLocked = 36;
            public const int DungeonPink = 37;
            public const int DungeonPinkLocked = 38;
            public const int DungeonBlue = 39;
            public const int DungeonBlueLocked = 40;
            public const int Bone = 41;
            public const int Cactus = 42;
            public const int Flesh = 43;
            public const int Obsidian = 44;
            public const int Pumpkin = 45;
            public const int Spooky = 46;
            public const int Glass = 47;
            public const int Martian = 48;
            public const int Meteorite = 49;
            public const int Granite = 50;
            public const int Marble = 51;
            public const int Crystal = 52;
            /// <summary>
            /// Golden2 at 53 is a different value from Golden at 1.
            /// </summary>
            public const int Golden2 = 53;
        }

        internal class STWChestStyles
        {

        }

        /// <summary>
        /// Chandelier styles run 0 through 36, with the six metals first, from Copper at 0 to
        /// Platinum at 5.
        /// </summary>
        internal class ChandelierStyles
        {
            public const int Copper = 0;
            public const int Silver = 1;
            public const int Gold = 2;
            public const int Tin = 3;
            public const int Tungsten = 4;
            public const int Platinum = 5;
            public const int Jackelier = 6;
            public const int Cactus = 7;
            public const int Ebonwood = 8;
            public const int Flesh = 9;
            public const int Honey = 10;
            public const int Frozen = 11;
            public const int Mahogany = 12;
            public const int Pearlwood = 13;
            public const int Lihzahrd = 14;
            public const int Skyware = 15;
            public const int Spooky = 16;
            public const int Glass = 17;
            public const int LivingWood = 18;
            public const int Shadewood = 19;
            public const int Golden = 20;
            public const int Bone = 21;
            public const int Dynasty = 22;
            public const int Palmwood = 23;
            public const int Mushroom = 24;
            public const int BorealWood = 25;
            public const int Slime = 26;
            public const int DungeonBlue = 27;
            public const int DungeonGreen = 28;
            public const int DungeonPink = 29;
            public const int Steampunk = 30;
            public const int Pumpkin = 31;
            public const int Obsidian = 32;
            public const int Martian = 33;
            public const int Meteorite = 34;
            public const int Granite = 35;
            public const int Marble = 36;
        }

        /// <summary>
        /// STWChandelierStyles restarts at 0. BorealWood here and Copper in ChandelierStyles
        /// therefore share the number 0, and only the class chosen tells them apart.
        /// </summary>
        internal class STWChandelierStyles
        {
            public const int BorealWood = 0;
        }

        internal class CandelabraStyles
        {

        }

        internal class STWCandelabraStyles
        {
            public const int BorealWood = 0;
        }

        internal class CandleStyles
        {

        }

        /// <summary>
        /// Melted takes 0 here, which pushes BorealWood to 1, while the other STW light classes put
        /// BorealWood at 0. Code picking a boreal style across several light kinds cannot use one
        /// shared number.
        /// </summary>
        internal class STWCandleStyles
        {
            public const int Melted = 0;
            public const int BorealWood = 1;
        }

        internal class LampStyles
        {

        }

        internal class STWLampStyles
        {
            public const int BorealWood = 0;
            /// <summary>
            /// VikingTorch at 1 is the only lamp style after BorealWood.
            /// </summary>
            public const int VikingTorch = 1;
        }

        internal class LanternStyles
        {

        }

        internal class STWLanternStyles
        {
            public const int BorealWood = 0;
        }

        internal class STWLargeDoorStyles
        {
            /// <summary>
            /// Door styles run 0 through 4, from Sandstone to WoodenViking.
            /// </summary>
            public const int Sandstone = 0;
            public const int Ferrousanguis = 1;
            public const int JailDoor = 2;
            public const int Frozen = 3;
            public const int WoodenViking = 4;
        }


        /// <summary>
        /// Styles 6 to 15 form an unbroken run of ten stone emblems. An emblem's number is 6 plus
        /// its offset in that run; for example, StoneEmblemMace at 10 is offset 4.
        /// </summary>
        internal class STWWallDeco3x3Styles
        {
            public const int FerrousanguisShieldAndSwords = 0;
            public const int KitchenRack = 1;
            /// <summary>
            /// The four viking shield-and-spear colours fill 2 to 5 in the order red, blue-yellow,
            /// gray, green. The shield-only styles in STWWallDeco2x2Styles and
            /// STWVikingShieldStyles use the same colour order.
            /// </summary>
            public const int RedVikingShieldAndSpear = 2;
            public const int BlueYellowVikingShieldAndSpear = 3;
            public const int GrayVikingShieldAndSpear = 4;
            public const int GreenVikingShieldAndSpear = 5;
            public const int StoneEmblemBattleAxe = 6;
            public const int StoneEmblemBow = 7;
            public const int StoneEmblemCrossbow = 8;
            public const int StoneEmblemFlail = 9;
            public const int StoneEmblemMace = 10;
            public const int StoneEmblemMorningStar = 11;
            public const int StoneEmblemSpear = 12;
            public const int StoneEmblemSword = 13;
            public const int StoneEmblemWarAxe = 14;
            public const int StoneEmblemWarhammer = 15;
            public const int BuckHeadPlaque = 16;
        }

        internal class STWWallDeco2x2Styles
        {
            /// <summary>
            /// Blood1 to Blood4 take 0 to 3, ahead of the shields.
            /// </summary>
            public const int Blood1 = 0;
            public const int Blood2 = 1;
            public const int Blood3 = 2;
            public const int Blood4 = 3;
            /// <summary>
            /// The viking shields here are numbered 4 to 7, while STWVikingShieldStyles gives the
            /// same four names 0 to 3. A value from one class matches the other only after
            /// subtracting or adding 4; for example, GrayVikingShield is 6 here and 2 there.
            /// </summary>
            public const int RedVikingShield = 4;
            public const int BlueYellowVikingShield = 5;
            public const int GrayVikingShield = 6;
            public const int GreenVikingShield = 7;
        }

        internal class STWWallDeco2x4Styles
        {
            public const int FrozenMirror = 0;
        }

        internal class STWObeliskStyles
        {
            public const int Ice = 0;
        }

        internal class STWPoWPortalStyles
        {
            public const int Ayeswell = 0;
            public const int Kriki = 1;
        }

        internal class STWBearSkinVerticalStyles
        {
            /// <summary>
            /// BrownUp and BrownDown are the two vertical bear skin styles, 0 and 1. The horizontal
            /// class has only BrownRight, at 0.
            /// </summary>
            public const int BrownUp = 0;
            public const int BrownDown = 1;
        }

        internal class STWBearSkinHorizontalStyles
        {
            public const int BrownRight = 0;
        }

        internal class STWGroundDeco2x2Styles
        {
            /// <summary>
            /// Left and right variants sit next to each other. FoldedVikingClothesLeft and Right
            /// are 4 and 5, and PotatoSackLeft and Right are 9 and 10.
            /// </summary>
            public const int LeaningSkeleton = 0;
            public const int VikingCrate = 1;
            public const int VikingBarrel = 2;
            public const int Lockbox = 3;
            public const int FoldedVikingClothesLeft = 4;
            public const int FoldedVikingClothesRight = 5;
            public const int TurnipStand = 6;
            public const int LeekStand = 7;
            public const int CarrotStand = 8;
            public const int PotatoSackLeft = 9;
            public const int PotatoSackRight = 10;
        }

        internal class STWStackableDeco2x2Styles
        {
            /// <summary>
            /// VikingCrate is 0 in each of the 2x2, 2x4 and 4x2 stackable classes, so only the
            /// class chosen tells which size is meant.
            /// </summary>
            public const int VikingCrate = 0;
        }

        internal class STWGroundDeco2x3Styles
        {
            public const int BarrelOfSwords = 0;
        }

        internal class STWStackableDeco2x4Styles
        {
            public const int VikingCrate = 0;
        }

        internal class STWGroundDeco3x3Styles
        {
            /// <summary>
            /// The two Ferrousanguis statues take 0 and 1, ahead of the rack and cannonball styles.
            /// </summary>
            public const int FerrousanguisIronStatue = 0;
            public const int FerrousanguisStoneStatue = 1;
            public const int CannonBalls = 2;
            public const int SpearRack = 3;
            public const int SwordRack = 4;
        }

        internal class STWStackableDeco4x2Styles
        {
            public const int VikingCrate = 0;
        }

        internal class STWWindow2x2Styles
        {
            /// <summary>
            /// Each of the four window classes holds only Viking, at 0, one class per window size.
            /// </summary>
            public const int Viking = 0;
        }

        internal class STWWindow2x3Styles
        {
            public const int Viking = 0;
        }

        internal class STWWindow3x2Styles
        {
            public const int Viking = 0;
        }

        internal class STWWindow3x3Styles
        {
            public const int Viking = 0;
        }

        internal class STWChimneys
        {
            /// <summary>
            /// Mudstone is 0 and GrayBrick is 1.
            /// </summary>
            public const int Mudstone = 0;
            public const int GrayBrick = 1;
        }

        internal class STWTableDeco2x1Styles
        {
            /// <summary>
            /// The two cooking items come first at 0 and 1, and the two raw meats at 2 and 3.
            /// </summary>
            public const int HamRoast = 0;
            public const int FryingPan = 1;
            public const int RawBeef = 2;
            public const int RawChicken = 3;
        }

        internal class STWHangingClothesStyles
        {
            public const int Viking = 0;

        }

        internal class STWTableDeco3x2Styles
        {
            public const int SwordStand = 0;
        }

        internal class STWGroundDeco3x4Styles
        {
            public const int HalberdRack = 0;
            public const int VikingHelmetRack = 1;
        }

        internal class STWBannerStyles
        {
            /// <summary>
            /// FerrousanguisBanner takes 0, so each VikingBannerN has the value N; for example,
            /// VikingBanner2 is 2.
            /// </summary>
            public const int FerrousanguisBanner = 0;
            public const int VikingBanner1 = 1;
            public const int VikingBanner2 = 2;
            public const int VikingBanner3 = 3;
        }

        internal class STWHangingFishStyles
        {
            /// <summary>
            /// Fish styles run 0 to 2, from FrostMinnow to Bass.
            /// </summary>
            public const int FrostMinnow = 0;
            public const int AtlanticCod = 1;
            public const int Bass = 2;
        }

        internal class STWVikingShieldStyles
        {
            /// <summary>
            /// These shield styles start at 0, unlike the same four names in STWWallDeco2x2Styles,
            /// which start at 4.
            /// </summary>
            public const int RedVikingShield = 0;
            public const int BlueYellowVikingShield = 1;
            public const int GrayVikingShield = 2;
            public const int GreenVikingShield = 3;
        }

        internal class STWStoveStyles
        {
            public const int IronStove = 0;
        }

        internal class SummoningPillarStyles
        {
            /// <summary>
            /// Iron is the only summoning pillar style, at 0.
            /// </summary>
            public const int Iron = 0;
        }
    }
}
