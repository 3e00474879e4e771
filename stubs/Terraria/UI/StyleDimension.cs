// Stand-in for the game's UI layout values: a dimension is pixels plus a share of the parent's
// size, and a calculated style is the box an element ends up in.
using Microsoft.Xna.Framework;

namespace Terraria.UI
{
	public struct StyleDimension
	{
		public static StyleDimension Fill = new StyleDimension(0f, 1f);
		public static StyleDimension Empty = new StyleDimension(0f, 0f);
		public float Pixels;
		public float Precent;

		public StyleDimension(float pixels, float precent)
		{
			Pixels = pixels;
			Precent = precent;
		}

		public void Set(float pixels, float precent)
		{
			Pixels = pixels;
			Precent = precent;
		}

		public float GetValue(float containerSize) => Pixels + Precent * containerSize;
		public static StyleDimension FromPixels(float pixels) => new StyleDimension(pixels, 0f);
		public static StyleDimension FromPercent(float percent) => new StyleDimension(0f, percent);
		public static StyleDimension FromPixelsAndPercent(float pixels, float percent) => new StyleDimension(pixels, percent);
	}

	public struct CalculatedStyle
	{
		public float X;
		public float Y;
		public float Width;
		public float Height;

		public CalculatedStyle(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public Rectangle ToRectangle() => new Rectangle((int)X, (int)Y, (int)Width, (int)Height);
		public Vector2 Position() => new Vector2(X, Y);
		public Vector2 Center() => new Vector2(X + Width * 0.5f, Y + Height * 0.5f);
		public bool Contains(Vector2 point) => point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;
	}
}
