// Stand-in for the game's SpriteViewMatrix: the world view's zoom about the middle of the screen.
using Microsoft.Xna.Framework;

namespace Terraria.Graphics
{
	public partial class SpriteViewMatrix
	{
		public Vector2 Zoom = Vector2.One;

		public Matrix ZoomMatrix
		{
			get
			{
				Vector2 middle = new Vector2(Main.screenWidth, Main.screenHeight) / 2f;
				return Matrix.CreateTranslation(-middle.X, -middle.Y, 0f) * Matrix.CreateScale(Zoom.X, Zoom.Y, 1f) * Matrix.CreateTranslation(middle.X, middle.Y, 0f);
			}
		}
	}
}
