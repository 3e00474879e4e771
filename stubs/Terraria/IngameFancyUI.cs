// Stand-in for the game's IngameFancyUI: the full-screen pages shown over a world. Closing one
// leaves the fancy UI; a page opened is shown through Main.InGameUI.
namespace Terraria
{
	public static partial class IngameFancyUI
	{
		public static void Close(bool playSound = true)
		{
			Main.inFancyUI = false;
			Main.InGameUI.SetState(null);
		}

		/// <summary>Shows a page over the world.</summary>
		public static void OpenUIState(UI.UIState uiState)
		{
			Main.inFancyUI = true;
			Main.InGameUI.SetState(uiState);
		}
	}
}
