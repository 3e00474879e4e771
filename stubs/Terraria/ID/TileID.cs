// Stand-in for the game's TileID: the tile ids the client uses, with the game's numbers.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class TileID
	{
		public partial class Sets
		{
			public static class Conversion
			{
				public static bool[] Grass = Factory.CreateBoolSet();
				public static bool[] Moss = Factory.CreateBoolSet();
			}

			public static SetFactory Factory = new SetFactory(Count);
			public static bool[] Platforms = Factory.CreateBoolSet();
			public static bool[] Falling = Factory.CreateBoolSet();
			public static bool[] GrassSpecial = Factory.CreateBoolSet();
			public static bool[] CrackedBricks = Factory.CreateBoolSet();
			public static bool[] Leaves = Factory.CreateBoolSet();
			public static bool[] BlocksStairs = Factory.CreateBoolSet();
			public static bool[] NonSolidSaveSlopes = Factory.CreateBoolSet();
			// The logic sensor and the food platter keep tile-entity data, so a saved run never spans them.
			public static bool[] AllowsSaveCompressionBatching = Factory.CreateBoolSet(true, 423, 520);
		}

		public const ushort Stone = 1;
		public const ushort OpenDoor = 11;
		public const ushort DemonAltar = 26;
		public const ushort ShadowOrbs = 31;
		public const ushort SilverBrick = 46;
		public const ushort Sand = 53;
		public const ushort HellstoneBrick = 75;
		public const ushort SnowBlock = 147;
		public const ushort Slush = 224;
		public const ushort LihzahrdBrick = 226;
		public const ushort SapphireGemspark = 257;
		public const ushort RubyGemspark = 259;
		public const ushort DiamondGemspark = 260;
		public const ushort MinecartTrack = 314;
		public const ushort MartianConduitPlating = 350;
		public const ushort HardenedSand = 396;
		public const ushort DesertFossil = 404;
		public static readonly ushort Count = 693; // the last count known here (1.4.4.9); 1.4.6.2 adds tiles past it

		public static readonly IdDictionary Search = IdDictionary.Create<TileID, ushort>();
	}
}
