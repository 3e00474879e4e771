/*
 * Fourteen tip kinds numbered 0 to 13, with None set to -1 below them.
 */
namespace Terraria.STWID
{
	public enum STWGameTipID
	{
		None = -1,
		Lighting,
		TilePlacing,
		DestroyingTiles,
		Health,
		QuestItems,
		GeneralInfo,
		Melee,
		Ranged,
		Magic,
		Mining,
		Crafting,
		Chemistry,
		Fishing,
		Summoning
	}
}
