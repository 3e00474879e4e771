// Stand-in for the game's small UI types: how an interface layer is scaled, the page that takes
// the back button, and an element that brings its own place in a list.
namespace Terraria.UI
{
	public enum InterfaceScaleType { Game, UI, None }

	public interface IHaveBackButtonCommand
	{
		void HandleBackButtonUsage();
	}

	public interface IManuallyOrderedUIElement
	{
		int OrderInUIList { get; set; }
	}
}
