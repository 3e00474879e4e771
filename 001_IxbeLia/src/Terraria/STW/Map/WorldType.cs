/*
 * Six world kinds numbered 0 to 5, with Count equal to 6, one past the last.
 */
namespace Terraria.STW.Map
{
	public enum WorldType
	{
		Default,
		PlayerHouse,
		Forest,
		Desert,
		Crimson,
		Tundra,
		Count
	}
}
