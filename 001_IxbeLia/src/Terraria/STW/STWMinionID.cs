/*
 * Three minion values, where None is 0, BabySlime is 1 and Golem is 2.
 */
namespace Terraria.STW
{
	public enum STWMinionID
	{
		None,
		BabySlime,
		Golem
	}
}
