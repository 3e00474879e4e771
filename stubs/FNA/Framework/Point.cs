// Stand-in for FNA's Microsoft.Xna.Framework.Point.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Point : IEquatable<Point>
	{
		public int X;
		public int Y;

		public static Point Zero => new Point(0, 0);

		public Point(int x, int y) { X = x; Y = y; }

		public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Point a, Point b) => !(a == b);
		public bool Equals(Point other) => this == other;
		public override bool Equals(object obj) => obj is Point p && this == p;
		public override int GetHashCode() => X * 397 ^ Y;
		public override string ToString() => "{X:" + X + " Y:" + Y + "}";
	}
}
