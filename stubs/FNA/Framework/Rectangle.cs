// Stand-in for FNA's Microsoft.Xna.Framework.Rectangle: real geometry.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Rectangle : IEquatable<Rectangle>
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public static Rectangle Empty => new Rectangle();

		public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

		public int Left => X;
		public int Right => X + Width;
		public int Top => Y;
		public int Bottom => Y + Height;
		public Point Location { get => new Point(X, Y); set { X = value.X; Y = value.Y; } }
		public Point Center => new Point(X + Width / 2, Y + Height / 2);
		public bool IsEmpty => Width == 0 && Height == 0 && X == 0 && Y == 0;

		public bool Contains(int x, int y) => X <= x && x < X + Width && Y <= y && y < Y + Height;
		public bool Contains(Point p) => Contains(p.X, p.Y);
		public bool Contains(Vector2 v) => X <= v.X && v.X < X + Width && Y <= v.Y && v.Y < Y + Height;
		public bool Contains(Rectangle r) => X <= r.X && r.X + r.Width <= X + Width && Y <= r.Y && r.Y + r.Height <= Y + Height;
		public bool Intersects(Rectangle r) => r.Left < Right && Left < r.Right && r.Top < Bottom && Top < r.Bottom;
		public void Offset(int x, int y) { X += x; Y += y; }
		public void Offset(Point p) { X += p.X; Y += p.Y; }
		public void Inflate(int h, int v) { X -= h; Y -= v; Width += h * 2; Height += v * 2; }

		public static Rectangle Intersect(Rectangle a, Rectangle b)
		{
			if (!a.Intersects(b)) return Empty;
			int x = Math.Max(a.X, b.X), y = Math.Max(a.Y, b.Y);
			return new Rectangle(x, y, Math.Min(a.Right, b.Right) - x, Math.Min(a.Bottom, b.Bottom) - y);
		}
		public static Rectangle Union(Rectangle a, Rectangle b)
		{
			int x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
			return new Rectangle(x, y, Math.Max(a.Right, b.Right) - x, Math.Max(a.Bottom, b.Bottom) - y);
		}

		public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
		public bool Equals(Rectangle other) => this == other;
		public override bool Equals(object obj) => obj is Rectangle r && this == r;
		public override int GetHashCode() => ((X * 397 ^ Y) * 397 ^ Width) * 397 ^ Height;
		public override string ToString() => "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}";
	}
}
