// Stand-in for the game's IngameOptions: the slider state the option rows share. DrawValueBar draws
// nothing; it tells whether the mouse is on the bar that ends at valuePosition and the value there.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria
{
	public static class IngameOptions
	{
		public static int rightHover = -1;
		public static int rightLock = -1;
		public static bool inBar;
		public static Vector2 valuePosition;

		public static float DrawValueBar(SpriteBatch sb, float scale, float perc, int lockState = 0, Func<float, Color> colorMethod = null)
		{
			float width = 170f * scale;
			var bar = new Rectangle((int)(valuePosition.X - width), (int)valuePosition.Y, (int)width, (int)(16f * scale));
			inBar = bar.Contains(Main.mouseX, Main.mouseY);
			return MathHelper.Clamp((Main.mouseX - bar.X) / width, 0f, 1f);
		}
	}
}
