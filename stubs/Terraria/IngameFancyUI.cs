// Stand-in for the game's IngameFancyUI: the full-screen pages shown over a world. Closing one
// leaves the fancy UI.
namespace Terraria
{
	public static partial class IngameFancyUI
	{
		public static void Close(bool playSound = true) => Main.inFancyUI = false;
	}
}
