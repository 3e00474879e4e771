/*
 * Chest identifiers where None takes 0, GoldenArk is 1 and MikisChest is 2.
 */
namespace Terraria.STWID
{
	public enum STWChestID
	{
		None,
		GoldenArk,
		MikisChest
	}
}
