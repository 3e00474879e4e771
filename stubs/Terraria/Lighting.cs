// Stand-in for the game's Lighting: no light is computed, so every tile is fully lit. The partial
// method is where the shipped game was patched to call the client.
using Microsoft.Xna.Framework;

namespace Terraria
{
	public static partial class Lighting
	{
		/// <summary>The light of a tile as the game computed it, before it is used.</summary>
		static partial void OnGetColor(int x, int y, ref Color color);

		public static Color GetColor(int x, int y)
		{
			Color color = Color.White;
			OnGetColor(x, y, ref color);
			return color;
		}
	}
}
