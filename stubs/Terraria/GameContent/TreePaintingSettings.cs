// Stand-in for the game's paint shader settings of tiles and walls: nothing is drawn here, so the
// shader is left as it is.
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.GameContent
{
	public partial class TreePaintingSettings
	{
		public void ApplyShader(int paintColor, Effect shader) { }
	}

	public static partial class TreePaintSystemData
	{
		private static readonly TreePaintingSettings DefaultSettings = new TreePaintingSettings();

		public static TreePaintingSettings GetTileSettings(int tileType) => DefaultSettings;

		public static TreePaintingSettings GetWallSettings(int wallType) => DefaultSettings;
	}
}
