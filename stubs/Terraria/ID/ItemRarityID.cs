// Stand-in for the game's ItemRarityID: the rarities the client gives items.
namespace Terraria.ID
{
	public partial class ItemRarityID
	{
		public const int Master = -13;
		public const int Yellow = 8;
	}
}
