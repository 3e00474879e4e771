/*
 * Fourteen weapon kinds numbered 1 to 14, with None taking 0.
 */
namespace Terraria.STWID
{
	public enum WeaponType
	{
		None,
		Shortsword,
		Broadsword,
		Greatsword,
		Spear,
		Boomerang,
		Bow,
		Rifle,
		Pistol,
		Wand,
		Staff,
		Spellbook,
		Arrow,
		Bullet,
		Focus,
	}
}
