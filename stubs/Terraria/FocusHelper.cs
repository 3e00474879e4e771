// Stand-in for the game's focus rules: what may go on while the game window is out of focus.
namespace Terraria
{
	public static class FocusHelper
	{
		public static bool AllowMusic => Main.hasFocus;

		public static bool AllowInputProcessing => Main.hasFocus;
	}
}
