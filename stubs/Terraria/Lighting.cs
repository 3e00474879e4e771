// Stand-in for the game's Lighting: no light is computed, so every tile is fully lit.
using Microsoft.Xna.Framework;

namespace Terraria
{
	public static partial class Lighting
	{
		public static Color GetColor(int x, int y) => Color.White;
	}
}
