// Stand-in for the game's PaintCoatingID: every paint coating.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class PaintCoatingID
	{
		public const byte None = 0;
		public const byte Glow = 1;
		public const byte Echo = 2;
		public const byte Count = 3;

		public static readonly IdDictionary Search = IdDictionary.Create<PaintCoatingID, byte>();
	}
}
