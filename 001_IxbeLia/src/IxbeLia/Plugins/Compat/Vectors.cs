/*
 * Gives plugins 2-, 3- and 4-component float vectors that convert implicitly both ways to XNA and
 * System.Numerics vectors, so one value can go to game calls or ImGui calls. Each conversion
 * builds a new vector from the components. Vector2 carries the arithmetic, length, normalizing,
 * rotation and point helpers; Vector3 and Vector4 keep only their conversions and a few operators.
 */
using System;
using XVector2 = Microsoft.Xna.Framework.Vector2;
using XVector3 = Microsoft.Xna.Framework.Vector3;
using XVector4 = Microsoft.Xna.Framework.Vector4;
using NVector2 = System.Numerics.Vector2;
using NVector3 = System.Numerics.Vector3;
using NVector4 = System.Numerics.Vector4;

namespace TerraAngel.Compat
{
    /// <summary>
    /// The vector plugins write as Vector2: one type for the game's (XNA) vectors and ImGui's
    /// (System.Numerics) ones, converting to and from both by itself.
    /// </summary>
    public struct Vector2
    {
        /// <summary>
        /// Public mutable fields; as a struct, each assignment copies both.
        /// </summary>
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public Vector2(float value) : this(value, value) { }

        /// <summary>
        /// default is (0, 0).
        /// </summary>
        public static Vector2 Zero => default;
        public static Vector2 One => new Vector2(1f);
        public static Vector2 UnitX => new Vector2(1f, 0f);
        public static Vector2 UnitY => new Vector2(0f, 1f);

        /// <summary>
        /// Both target types convert implicitly, so a call that has overloads for the XNA type and
        /// the Numerics type needs an explicit cast to choose one.
        /// </summary>
        public static implicit operator XVector2(Vector2 v) => new XVector2(v.X, v.Y);
        public static implicit operator Vector2(XVector2 v) => new Vector2(v.X, v.Y);
        public static implicit operator NVector2(Vector2 v) => new NVector2(v.X, v.Y);
        public static implicit operator Vector2(NVector2 v) => new Vector2(v.X, v.Y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        /// <summary>
        /// Multiplies component by component, not a dot product: (2,3)*(4,5) = (8,15).
        /// </summary>
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator *(float s, Vector2 a) => a * s;
        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
        /// <summary>
        /// Nothing checks for zero, so dividing by zero gives infinities or NaN as float arithmetic
        /// does.
        /// </summary>
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
        /// <summary>
        /// Exact float comparison: a vector holding NaN is not equal even to itself, and Equals
        /// follows the same rule.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector2 v && v == this;
        /// <summary>
        /// The X hash is multiplied by 397 before the XOR, because * binds tighter than ^.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();
        /// <summary>
        /// The numbers are formatted in the current culture.
        /// </summary>
        public override string ToString() => "{X:" + X + " Y:" + Y + "}";

        /// <summary>
        /// Computed in double through Math.Sqrt, then narrowed to float.
        /// </summary>
        public float Length() => (float)Math.Sqrt(X * X + Y * Y);
        public float LengthSquared() => X * X + Y * Y;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).Length();
        public float Distance(Vector2 other) => (this - other).Length();
        public static float Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;
        /// <summary>
        /// t is not clamped: t = 2 goes past b by the length of b - a.
        /// </summary>
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * t;

        /// <summary>
        /// Overwrites this vector in place; the static form below returns a new one.
        /// </summary>
        public void Normalize() => this = Normalize(this);
        /// <summary>
        /// A zero vector comes back unchanged; a NaN length is not zero, so NaN carries through.
        /// </summary>
        public static Vector2 Normalize(Vector2 v) { float l = v.Length(); return l == 0f ? v : v / l; }

        /// <summary>The vector scaled to length 1; a zero or broken vector gives <paramref name="fallback"/>.</summary>
        public Vector2 SafeNormalize(Vector2 fallback)
        {
            float l = Length();
            // (3,4) has length 5 and gives (0.6, 0.8); a zero length or a NaN or infinite one
            // returns fallback instead.
            return l == 0f || float.IsNaN(l) || float.IsInfinity(l) ? fallback : this / l;
        }

        /// <summary>Turned by <paramref name="radians"/> around <paramref name="center"/>.</summary>
        public Vector2 RotatedBy(double radians, Vector2 center = default)
        {
            // Rotates the offset from center with the standard rotation matrix: (1,0) turned by
            // pi/2 about the origin gives about (0,1). With Y pointing down, as on screen, a
            // positive angle turns clockwise.
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            Vector2 d = this - center;
            return center + new Vector2(d.X * cos - d.Y * sin, d.X * sin + d.Y * cos);
        }

        /// <summary>World pixels as tile coordinates (16 pixels a tile).</summary>
        public Microsoft.Xna.Framework.Point ToTileCoordinates() => new Microsoft.Xna.Framework.Point((int)X >> 4, (int)Y >> 4);

        /// <summary>
        /// The casts truncate toward zero, so (-1.5, 2.9) gives (-1, 2).
        /// </summary>
        public Microsoft.Xna.Framework.Point ToPoint() => new Microsoft.Xna.Framework.Point((int)X, (int)Y);
    }

    /// <summary>
    /// Only conversions, add, subtract, scale and length are provided.
    /// </summary>
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static implicit operator XVector3(Vector3 v) => new XVector3(v.X, v.Y, v.Z);
        public static implicit operator Vector3(XVector3 v) => new Vector3(v.X, v.Y, v.Z);
        public static implicit operator NVector3(Vector3 v) => new NVector3(v.X, v.Y, v.Z);
        public static implicit operator Vector3(NVector3 v) => new Vector3(v.X, v.Y, v.Z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    /// <summary>
    /// Only conversions, add and scale are provided.
    /// </summary>
    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static implicit operator XVector4(Vector4 v) => new XVector4(v.X, v.Y, v.Z, v.W);
        public static implicit operator Vector4(XVector4 v) => new Vector4(v.X, v.Y, v.Z, v.W);
        public static implicit operator NVector4(Vector4 v) => new NVector4(v.X, v.Y, v.Z, v.W);
        public static implicit operator Vector4(NVector4 v) => new Vector4(v.X, v.Y, v.Z, v.W);

        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static Vector4 operator *(Vector4 a, float s) => new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s);
    }
}
