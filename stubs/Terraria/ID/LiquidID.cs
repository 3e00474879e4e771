// Stand-in for the game's LiquidID: every liquid, as the tile overlay names a tile's liquid.
using ReLogic.Reflection;

namespace Terraria.ID
{
	public partial class LiquidID
	{
		public const short Water = 0;
		public const short Lava = 1;
		public const short Honey = 2;
		public const short Shimmer = 3;

		public static readonly IdDictionary Search = IdDictionary.Create<LiquidID, short>();
	}
}
