// Stand-in for the game's FontAssets: the fonts as loaded assets. Each is a fixed-advance
// DynamicSpriteFont of the font's line height, so text measures and its drawing reaches the
// draw trace.
using ReLogic.Content;
using ReLogic.Graphics;

namespace Terraria.GameContent
{
	public static partial class FontAssets
	{
		public static Asset<DynamicSpriteFont> ItemStack = Font("Fonts/Item_Stack", 0f, 16);
		public static Asset<DynamicSpriteFont> MouseText = Font("Fonts/Mouse_Text", 0f, 22);
		public static Asset<DynamicSpriteFont> DeathText = Font("Fonts/Death_Text", 0f, 44);
		public static Asset<DynamicSpriteFont>[] CombatText = { Font("Fonts/Combat_Text", 0f, 24), Font("Fonts/Combat_Crit", 0f, 24) };

		private static Asset<DynamicSpriteFont> Font(string name, float spacing, int lineSpacing) =>
			new Asset<DynamicSpriteFont>(name, new DynamicSpriteFont(spacing, lineSpacing, '*'));
	}
}
