// Stand-in for the game's WorldGen: leaving a world returns to the menu.
using System;

namespace Terraria
{
	public partial class WorldGen
	{
		public static void SaveAndQuit(Action callback = null)
		{
			OnLeaveWorld();
			Main.gameMenu = true;
			Main.menuMode = 0;
			Main.netMode = 0;
			Main.tile = null;
			callback?.Invoke();
		}
	}
}
