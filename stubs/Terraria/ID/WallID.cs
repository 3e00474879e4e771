// Stand-in for the game's WallID: the wall ids the client uses, with the game's numbers.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class WallID
	{
		public partial class Sets
		{
			public static SetFactory Factory = new SetFactory(Count);
			public static bool[] Transparent = Factory.CreateBoolSet();
		}

		public const ushort SnowWallUnsafe = 40;
		public const ushort HardenedSand = 216;
		public const ushort DesertFossil = 223;
		public static readonly ushort Count = 347; // the last count known here (1.4.4.9); 1.4.6.2 adds walls past it

		public static readonly IdDictionary Search = IdDictionary.Create<WallID, ushort>();
	}
}
