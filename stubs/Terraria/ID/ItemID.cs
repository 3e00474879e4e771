// Stand-in for the game's ItemID: the item ids the client uses, with the game's numbers.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class ItemID
	{
		public partial class Sets
		{
			public static SetFactory Factory = new SetFactory(Count);
			/// <summary>
			/// No item is marked here, while the game's Deprecated set lists a number of items, so
			/// code that skips deprecated items skips none in this stub.
			/// </summary>
			public static bool[] Deprecated = Factory.CreateBoolSet();
			public static bool[] BossBag = Factory.CreateBoolSet(3318, 3319, 3320, 3321, 3322, 3323, 3324, 3325, 3326, 3327, 3328, 3329, 3330, 3331, 3332, 3860, 3861, 3862, 4782, 4957, 5111);
		}

		public const short None = 0;
		public const short IronPickaxe = 1;
		public const short Torch = 8;
		public const short StoneWall = 26;
		public const short Acorn = 27;
		public const short LifeCrystal = 29;
		public const short Bottle = 31;
		public const short Lens = 38;
		public const short WoodenArrow = 40;
		public const short Chest = 48;
		public const short WoodenChest = 48; // the client's name for the wooden Chest item
		public const short BandofRegeneration = 49;
		public const short MagicMirror = 50;
		public const short HermesBoots = 54;
		public const short Heart = 58;
		public const short CopperCoin = 71;
		public const short GoldCoin = 73;
		public const short PlatinumCoin = 74;
		public const short FallenStar = 75;
		public const short ManaCrystal = 109;
		public const short SilverBrick = 143;
		public const short Book = 149;
		public const short Sign = 171;
		public const short HellstoneBrick = 214;
		public const short PlumbersHat = 244;
		public const short PlumbersShirt = 245;
		public const short PlumbersPants = 246;
		public const short Tombstone = 321;
		public const short GoldenKey = 327;
		public const short Safe = 346;
		public const short GPS = 395;
		public const short TinkerersWorkshop = 398;
		public const short Ruler = 486;
		public const short CrystalBall = 487;
		public const short Harp = 494;
		public const short RainbowRod = 495;
		public const short Mannequin = 498;
		public const short Wrench = 509;
		public const short WireCutter = 510;
		public const short Wire = 530;
		public const short SlimeCrown = 560;
		public const short MusicBox = 576;
		public const short TrueExcalibur = 674;
		public const short TrueNightsEdge = 675;
		public const short TerraBlade = 757;
		public const short Megaphone = 890;
		public const short RedDye = 1007;
		public const short OrangeDye = 1008;
		public const short YellowDye = 1009;
		public const short LimeDye = 1010;
		public const short GreenDye = 1011;
		public const short TealDye = 1012;
		public const short CyanDye = 1013;
		public const short SkyBlueDye = 1014;
		public const short BlueDye = 1015;
		public const short PurpleDye = 1016;
		public const short VioletDye = 1017;
		public const short PinkDye = 1018;
		public const short Paintbrush = 1071;
		public const short PaintScraper = 1100;
		public const short RainbowGun = 1260;
		public const short Binoculars = 1299;
		public const short Sickle = 1786;
		public const short SapphireGemsparkBlock = 1972;
		public const short RubyGemsparkBlock = 1974;
		public const short DiamondGemsparkBlock = 1975;
		public const short CopperShortsword = 3507;
		// The game's items end at 6195; the client's build of the game adds its five items 6196-6200.
		public static readonly short Count = 6201;

		public static readonly IdDictionary Search = IdDictionary.Create<ItemID, short>();
	}
}
