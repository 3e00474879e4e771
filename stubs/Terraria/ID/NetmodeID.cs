// Stand-in for the game's NetmodeID: the values of Main.netMode.
namespace Terraria.ID
{
	public partial class NetmodeID
	{
		public const int SinglePlayer = 0;
		public const int MultiplayerClient = 1;
	}
}
