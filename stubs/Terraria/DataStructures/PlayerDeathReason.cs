// Stand-in for the game's PlayerDeathReason: what hurt or killed a player.
namespace Terraria.DataStructures
{
	public class PlayerDeathReason
	{
		public int SourceNPCIndex = -1;
	}
}
