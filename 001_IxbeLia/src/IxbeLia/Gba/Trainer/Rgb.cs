using System;

namespace IxbeLia.Gba.Trainer
{
    /// <summary>A colour, 0..255 a channel, compared by value.</summary>
    public readonly struct Rgb : IEquatable<Rgb>
    {
        public readonly int R, G, B;

        public Rgb(int r, int g, int b) { R = r; G = g; B = b; }

        /// <summary>Each channel down to a step of 8, as the Game Boy Advance's five bits a channel keep it.</summary>
        public Rgb Snap8 => new Rgb(R / 8 * 8, G / 8 * 8, B / 8 * 8);

        public bool Equals(Rgb other) => R == other.R && G == other.G && B == other.B;
        public override bool Equals(object obj) => obj is Rgb other && Equals(other);
        public override int GetHashCode() => (R << 16) | (G << 8) | B;
        public override string ToString() => "(" + R + ", " + G + ", " + B + ")";
    }

    /// <summary>A pixel of a picture being made: a colour, or nothing (A false).</summary>
    public readonly struct Rgba
    {
        /// <summary>Whether the pixel is there at all.</summary>
        public readonly bool A;
        public readonly Rgb C;

        public Rgba(Rgb c) { C = c; A = true; }
    }
}
