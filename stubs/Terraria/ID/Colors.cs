// Stand-in for the game's Colors: the UI colours the client uses.
using Microsoft.Xna.Framework;

namespace Terraria.ID
{
	public static partial class Colors
	{
		public static readonly Color FancyUIFatButtonMouseOver = new Color(255, 231, 69);
	}
}
