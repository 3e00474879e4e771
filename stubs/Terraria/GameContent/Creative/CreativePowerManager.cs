// Stand-in for the game's Journey powers manager: the stand-in keeps no powers, so a new player
// has nothing to reset.
namespace Terraria.GameContent.Creative
{
	public partial class CreativePowerManager
	{
		public static readonly CreativePowerManager Instance = new CreativePowerManager();

		public void ResetDataForNewPlayer(Player player) { }
	}
}
