/*
 * Numeric ids for two minion kinds, BabySlime and Hornet.
 */
namespace Terraria.STWID
{
	public class STWMinionID
	{
		public const int BabySlime = 1;
		public const int Hornet = 2;
	}
}
