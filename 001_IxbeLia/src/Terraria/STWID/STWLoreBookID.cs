/*
 * Four lore book values numbered 0 to 3, with None at -1 and Count equal to 4.
 */
namespace Terraria.STWID
{
	public enum STWLoreBookID
	{
		None = -1,
		CaptainsLog,
		ElysiasNotes,
		MerchantsDiary,
		TheTempleOfRa,
		Count
	}
}
