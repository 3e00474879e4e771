// Stand-in for FNA's Microsoft.Xna.Framework.Vector3 and Vector4: real arithmetic.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public static Vector3 Zero => new Vector3(0f, 0f, 0f);
		public static Vector3 One => new Vector3(1f, 1f, 1f);

		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
		public Vector3(float value) : this(value, value, value) { }
		public Vector3(Vector2 v, float z) : this(v.X, v.Y, z) { }

		public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();
		public static Vector3 Clamp(Vector3 v, Vector3 min, Vector3 max) => new Vector3(MathHelper.Clamp(v.X, min.X, max.X), MathHelper.Clamp(v.Y, min.Y, max.Y), MathHelper.Clamp(v.Z, min.Z, max.Z));
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(MathHelper.Lerp(a.X, b.X, t), MathHelper.Lerp(a.Y, b.Y, t), MathHelper.Lerp(a.Z, b.Z, t));

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
		public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		public static Vector3 operator /(Vector3 a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);
		public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public bool Equals(Vector3 other) => this == other;
		public override bool Equals(object obj) => obj is Vector3 v && this == v;
		public override int GetHashCode() => (X.GetHashCode() * 31 + Y.GetHashCode()) * 31 + Z.GetHashCode();
	}

	[Serializable]
	public struct Vector4 : IEquatable<Vector4>
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static Vector4 Zero => new Vector4(0f, 0f, 0f, 0f);
		public static Vector4 One => new Vector4(1f, 1f, 1f, 1f);

		public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
		public Vector4(Vector3 v, float w) : this(v.X, v.Y, v.Z, w) { }

		public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		public static Vector4 operator *(Vector4 a, float s) => new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s);
		public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
		public bool Equals(Vector4 other) => this == other;
		public override bool Equals(object obj) => obj is Vector4 v && this == v;
		public override int GetHashCode() => ((X.GetHashCode() * 31 + Y.GetHashCode()) * 31 + Z.GetHashCode()) * 31 + W.GetHashCode();
	}
}
