// Stand-in for the game's ItemVariant: a variant of an item's defaults (the stand-in knows none).
namespace Terraria.GameContent.Items
{
	public class ItemVariant
	{
	}
}
