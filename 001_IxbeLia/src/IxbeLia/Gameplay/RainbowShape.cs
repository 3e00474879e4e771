using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Gameplay
{
    /// <summary>
    /// A single shape: a straight line, an arc or a dot.
    /// </summary>
    public sealed class RainbowShape
    {
        /// <summary>The kind of shape.</summary>
        public enum ShapeKind { Line, Arc, Point }
        /// <summary>
        /// Kind decides which fields count: a line reads A and B, an arc reads A, Radius, Start and
        /// End, and a point keeps its direction in Start. At ignores Kind, so on a line or dot
        /// Radius is left at zero and it returns A. For an arc centered at (10, 0) with radius 5,
        /// At(0) gives (15, 0). Every field is a value type, so Clone gives an independent copy.
        /// </summary>
        public ShapeKind Kind;
        /// <summary>For a line: the first endpoint. For an arc: the center. For a point: its position.</summary>
        public Vector2 A;
        /// <summary>For a line: the second endpoint.</summary>
        public Vector2 B;
        /// <summary>For an arc: its radius.</summary>
        public float Radius;
        /// <summary>For an arc: its start angle in radians.</summary>
        public float Start;
        /// <summary>For an arc: its end angle in radians.</summary>
        public float End;

        /// <summary>A copy of this shape.</summary>
        public RainbowShape Clone() => (RainbowShape)MemberwiseClone();

        /// <summary>A straight line between two points.</summary>
        public static RainbowShape Line(Vector2 a, Vector2 b) => new RainbowShape { Kind = ShapeKind.Line, A = a, B = b };

        /// <summary>An arc around the center from the start angle to the end angle, in radians.</summary>
        public static RainbowShape Arc(Vector2 center, float radius, float start, float end) =>
            new RainbowShape { Kind = ShapeKind.Arc, A = center, Radius = radius, Start = start, End = end };

        /// <summary>A point, carrying a direction.</summary>
        public static RainbowShape Dot(Vector2 at, float direction = 0f) => new RainbowShape { Kind = ShapeKind.Point, A = at, Start = direction };

        /// <summary>The point on an arc at the given angle, in radians.</summary>
        public Vector2 At(float angle) => A + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * Radius;
    }

    /// <summary>One character's shapes plus how far to advance past it.</summary>
    public sealed class RainbowGlyph
    {
        /// <summary>The character these shapes make up.</summary>
        public char Char;
        /// <summary>The shapes this character is drawn from.</summary>
        public List<RainbowShape> Shapes = new List<RainbowShape>();
        /// <summary>How far to advance past the character.</summary>
        public float Advance = 150f;

        /// <summary>A copy of this glyph.</summary>
        public RainbowGlyph Clone() => new RainbowGlyph { Char = Char, Advance = Advance, Shapes = Shapes.Select(s => s.Clone()).ToList() };
    }
}
