/*
 * Four chest error values, numbered 0 to 3 in the order they are declared.
 */
namespace Terraria.STW
{
	public enum STWChestError
	{
		CANNOT_PLACE,
		IN_INVENTORY,
		IN_TRASH,
		EQUIPPED
	}
}
