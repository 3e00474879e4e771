// Stand-in for FNA's Microsoft.Xna.Framework.Color: packed RGBA with real arithmetic. The named
// colours take their values from System.Drawing's table of known colours (the same web colours).
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		private uint packedValue;

		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int alpha)
		{
			packedValue = (uint)Clamp(r) | (uint)Clamp(g) << 8 | (uint)Clamp(b) << 16 | (uint)Clamp(alpha) << 24;
		}
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public Color(float r, float g, float b, float alpha) : this(Round(r), Round(g), Round(b), Round(alpha)) { }
		public Color(Vector3 v) : this(v.X, v.Y, v.Z) { }
		public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }
		public Color(Color color, int alpha) : this(color.R, color.G, color.B, alpha) { }
		public Color(Color color, float alpha) : this(color.R, color.G, color.B, Round(alpha)) { }

		private static int Clamp(int v) => v < 0 ? 0 : (v > 255 ? 255 : v);
		private static int Round(float v) => (int)Math.Round(MathHelper.Clamp(v, 0f, 1f) * 255f);

		public byte R { get => (byte)packedValue; set => packedValue = packedValue & 0xFFFFFF00u | value; }
		public byte G { get => (byte)(packedValue >> 8); set => packedValue = packedValue & 0xFFFF00FFu | (uint)value << 8; }
		public byte B { get => (byte)(packedValue >> 16); set => packedValue = packedValue & 0xFF00FFFFu | (uint)value << 16; }
		public byte A { get => (byte)(packedValue >> 24); set => packedValue = packedValue & 0x00FFFFFFu | (uint)value << 24; }
		public uint PackedValue { get => packedValue; set => packedValue = value; }

		public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
		public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

		public static Color Lerp(Color a, Color b, float amount)
		{
			amount = MathHelper.Clamp(amount, 0f, 1f);
			return new Color((int)MathHelper.Lerp(a.R, b.R, amount), (int)MathHelper.Lerp(a.G, b.G, amount), (int)MathHelper.Lerp(a.B, b.B, amount), (int)MathHelper.Lerp(a.A, b.A, amount));
		}
		public static Color Multiply(Color c, float scale) => new Color((int)(c.R * scale), (int)(c.G * scale), (int)(c.B * scale), (int)(c.A * scale));
		public static Color FromNonPremultiplied(int r, int g, int b, int a) => new Color(r * a / 255, g * a / 255, b * a / 255, a);
		public static Color FromNonPremultiplied(Vector4 v) => new Color(v.X * v.W, v.Y * v.W, v.Z * v.W, v.W);

		public static Color operator *(Color c, float scale) => Multiply(c, scale);
		public static bool operator ==(Color a, Color b) => a.packedValue == b.packedValue;
		public static bool operator !=(Color a, Color b) => a.packedValue != b.packedValue;
		public bool Equals(Color other) => packedValue == other.packedValue;
		public override bool Equals(object obj) => obj is Color c && Equals(c);
		public override int GetHashCode() => packedValue.GetHashCode();
		public override string ToString() => "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";

		private static Color Known(string name)
		{
			System.Drawing.Color c = System.Drawing.Color.FromName(name);
			return new Color(c.R, c.G, c.B, c.A);
		}

		public static Color Transparent => new Color(0, 0, 0, 0);
		public static Color White => Known("White");
		public static Color Black => Known("Black");
		public static Color Red => Known("Red");
		public static Color Green => Known("Green");
		public static Color Blue => Known("Blue");
		public static Color Yellow => Known("Yellow");
		public static Color Gray => Known("Gray");
		public static Color DarkGray => Known("DarkGray");
		public static Color LightGray => Known("LightGray");
		public static Color Silver => Known("Silver");
		public static Color Orange => Known("Orange");
		public static Color Purple => Known("Purple");
		public static Color Lime => Known("Lime");
		public static Color LimeGreen => Known("LimeGreen");
		public static Color Gold => Known("Gold");
		public static Color LightCyan => Known("LightCyan");
		public static Color Turquoise => Known("Turquoise");
		public static Color DeepPink => Known("DeepPink");
		public static Color Crimson => Known("Crimson");
		public static Color Cyan => Known("Cyan");
	}
}
