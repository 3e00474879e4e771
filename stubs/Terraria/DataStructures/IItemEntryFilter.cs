// Stand-in for the game's item filter of the Journey item browser.
using Terraria.UI;

namespace Terraria.DataStructures
{
	public interface IItemEntryFilter
	{
		bool FitsFilter(Item entry);
		string GetDisplayNameKey();
		UIElement GetImage();
	}
}
