// Stand-in for the game's BuffID: the buff ids the client uses, with the game's numbers.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class BuffID
	{
		public const int MonsterBanner = 147;
		public static readonly int Count = 355; // the last count known here (1.4.4.9); 1.4.6.2 adds buffs past it

		public static readonly IdDictionary Search = IdDictionary.Create<BuffID, int>();
	}
}
