/*
 * Three lore values numbered 0 to 2, with None at -1 and Count equal to 3.
 */
namespace Terraria.STWID
{
	public enum STWLoreID
	{
		None = -1,
		Corruption,
		TheIceQueen,
		Ra,
		Count
	}
}
