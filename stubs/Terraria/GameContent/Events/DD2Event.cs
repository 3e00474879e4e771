// Stand-in for the game's Old One's Army event: no event runs.
namespace Terraria.GameContent.Events
{
	public static partial class DD2Event
	{
		public static void SummonCrystalDirect(int x, int y, int whoAsks) { }
	}
}
