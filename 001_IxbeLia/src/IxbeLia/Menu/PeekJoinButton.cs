/*
 * A button drawn on the game's standard button backing and anchored to the bottom of its parent at
 * a given left offset, with a pixel-art eye drawn over the backing. Each string in Eye is one row
 * of pixels, and each character picks a color through Palette; any other character, such as '.',
 * is transparent. The eye is centered in the button, and its colors are multiplied by one of two
 * opacity values depending on whether the mouse is over it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria;
using Terraria.GameContent.UI.Elements;
using Terraria.UI;

namespace IxbeLia.Menu
{
	/// <summary>Button with a pixel-art eye that fades with hover.</summary>
	public class PeekJoinButton : UIImageButton
	{
		public PeekJoinButton(float left) : base(Main.Assets.Request<Texture2D>("Images/UI/ButtonBacking", AssetRequestMode.ImmediateLoad))
		{
			VAlign = 1f;
			Left.Set(left, 0f);
		}

		protected override void DrawSelf(SpriteBatch spriteBatch)
		{
			// The backing is drawn first, so the eye appears on top of it.
			base.DrawSelf(spriteBatch);

			CalculatedStyle dims = GetDimensions();
			// The width comes from the first row, so every row must have the same length; each row
			// here has 15 characters, and there are 9 rows.
			int spriteWidth = Eye[0].Length;
			int spriteHeight = Eye.Length;
			// Centers the eye and truncates to whole pixels: in a 44-pixel-wide button the left
			// edge is X + (44 - 15) / 2 = X + 14.5, which becomes 14.
			var area = new Rectangle(
				(int)(dims.X + (dims.Width - spriteWidth) / 2f),
				(int)(dims.Y + (dims.Height - spriteHeight) / 2f),
				spriteWidth,
				spriteHeight);

			float opacity = IsMouseHovering ? _visibilityActive : _visibilityInactive;

			// The opacity is applied to each pixel's color, so transparent pixels stay invisible
			// at any opacity.
			IxbeLia.Gba.PixelArt.Draw(spriteBatch, Eye, area, c => Palette(c) * opacity);
		}

		private static Color Palette(char c) => c switch
		{
			'k' => new Color(24, 24, 40),
			'w' => new Color(238, 240, 250),
			'b' => new Color(72, 156, 224),
			'h' => Color.White,
			_ => Color.Transparent
		};

		private static readonly string[] Eye =
		{
			"....k..k..k....",
			"...kkkkkkkkk...",
			".kkwwwwwwwwwkk.",
			"kwwwwbbbbbwwwwk",
			"kwwwbbhkkbbwwwk",
			"kwwwbbkkkbbwwwk",
			"kwwwwbbbbbwwwwk",
			".kkwwwwwwwwwkk.",
			"...kkkkkkkkk..."
		};
	}
}
