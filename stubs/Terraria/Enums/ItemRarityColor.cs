// Stand-in for the game's ItemRarityColor (the values are the rarity numbers).
namespace Terraria.Enums
{
	public enum ItemRarityColor
	{
		StrongRed10 = 10
	}
}
