/*
 * Eight tiers numbered 0 to 7, with None at -1 below them and Count equal to 8.
 */
namespace Terraria.STW
{
	public enum PatronTier
	{
		None = -1,
		Patron = 0,
		Triple = 1,
		Bronze = 2,
		Silver = 3,
		Gold = 4,
		Amethyst = 5,
		Ruby = 6,
		Diamond = 7,
		Count = 8
	}
}
