// Stand-in for the game's GameModeID: a world's difficulty mode.
namespace Terraria.ID
{
	public partial class GameModeID
	{
		public const int Expert = 1;
		public const int Master = 2;
		public const int Creative = 3;
	}
}
