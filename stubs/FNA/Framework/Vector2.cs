// Stand-in for FNA's Microsoft.Xna.Framework.Vector2: real arithmetic.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public static Vector2 Zero => new Vector2(0f, 0f);
		public static Vector2 One => new Vector2(1f, 1f);
		public static Vector2 UnitX => new Vector2(1f, 0f);
		public static Vector2 UnitY => new Vector2(0f, 1f);

		public Vector2(float x, float y) { X = x; Y = y; }
		public Vector2(float value) { X = value; Y = value; }

		public float Length() => (float)Math.Sqrt(X * X + Y * Y);
		public float LengthSquared() => X * X + Y * Y;
		/// <summary>
		/// A zero vector stays zero here, whereas FNA divides by its zero length and gives NaN
		/// components; the static Normalize below inherits this.
		/// </summary>
		public void Normalize() { float l = Length(); if (l > 0f) { X /= l; Y /= l; } }

		public static Vector2 Normalize(Vector2 value) { value.Normalize(); return value; }
		public static float Distance(Vector2 a, Vector2 b) => (a - b).Length();
		public static float DistanceSquared(Vector2 a, Vector2 b) => (a - b).LengthSquared();
		public static float Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;
		public static Vector2 Lerp(Vector2 a, Vector2 b, float amount) => new Vector2(MathHelper.Lerp(a.X, b.X, amount), MathHelper.Lerp(a.Y, b.Y, amount));
		public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
		public static Vector2 Clamp(Vector2 v, Vector2 min, Vector2 max) => new Vector2(MathHelper.Clamp(v.X, min.X, max.X), MathHelper.Clamp(v.Y, min.Y, max.Y));
		public static Vector2 Transform(Vector2 p, Matrix m) => new Vector2(p.X * m.M11 + p.Y * m.M21 + m.M41, p.X * m.M12 + p.Y * m.M22 + m.M42);
		public static Vector2 TransformNormal(Vector2 n, Matrix m) => new Vector2(n.X * m.M11 + n.Y * m.M21, n.X * m.M12 + n.Y * m.M22);

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
		public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
		public static Vector2 operator *(float s, Vector2 a) => new Vector2(a.X * s, a.Y * s);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
		public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
		public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

		public bool Equals(Vector2 other) => this == other;
		public override bool Equals(object obj) => obj is Vector2 v && this == v;
		public override int GetHashCode() => X.GetHashCode() * 31 + Y.GetHashCode();
		public override string ToString() => "{X:" + X + " Y:" + Y + "}";
	}
}
