// Stand-in for the game's NPCID: the NPC ids the client uses, with the game's numbers.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class NPCID
	{
		public partial class Sets
		{
			public static SetFactory Factory = new SetFactory(Count);
			public static bool[] ShouldBeCountedAsBossForBestiary = Factory.CreateBoolSet();
		}

		public const short Pixie = 75;
		public const short WallofFlesh = 113;
		public const short MoonLordHead = 396;
		public const short MoonLordHand = 397;
		public const short MoonLordCore = 398;
		public const short TargetDummy = 488;
		public static readonly short Count = 688; // the last count known here (1.4.4.9); 1.4.6.2 adds NPCs past it

		public static readonly IdDictionary Search = IdDictionary.Create<NPCID, short>();
	}
}
