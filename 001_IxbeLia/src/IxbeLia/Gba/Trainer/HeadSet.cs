using System;

namespace IxbeLia.Gba.Trainer
{
    /// <summary>Which way a head looks, in the order the overworld frames use (the index into the painted heads).</summary>
    public enum HeadDir { Down, Up, Left, Right }

    /// <summary>
    /// One head in pixel art: each pixel a part (outline, a tone of skin or hair, an eye), painted in
    /// the character's colours when asked. <see cref="Back"/> marks hair that hangs behind the body.
    /// </summary>
    public sealed class HeadImage
    {
        internal const byte None = 0, Line = 1, SkinLight = 2, SkinMid = 3, SkinDark = 4,
            HairLight = 5, HairMid = 6, HairDark = 7, EyeWhite = 8, EyeColor = 9;

        public readonly int W, H;
        /// <summary>The hair below the chin: behind the body wherever a body pixel is there.</summary>
        public readonly bool[,] Back;
        private readonly byte[,] _parts;

        internal HeadImage(byte[,] parts, bool[,] back)
        {
            _parts = parts;
            Back = back;
            H = parts.GetLength(0);
            W = parts.GetLength(1);
        }

        public Rgba[,] Paint(TrainerColors colors)
        {
            var image = new Rgba[H, W];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    byte p = _parts[y, x];
                    if (p == None) continue;
                    Rgb c = p == Line ? TrainerColors.Outline
                        : p <= SkinDark ? colors.Skin[p - SkinLight]
                        : p <= HairDark ? colors.Hair[p - HairLight]
                        : p == EyeWhite ? colors.EyeWhite : colors.Eye;
                    image[y, x] = new Rgba(c);
                }
            return image;
        }
    }

    /// <summary>
    /// The character's head, drawn for the four walking directions (32×32, the chin's middle at
    /// (16, 30) so that canvas point (16, 26) sits on a frame's head anchor) and for the two battle
    /// pictures (96×96, centred on (48, 48)): seen from behind and from the front.
    /// </summary>
    public sealed class HeadSet
    {
        private readonly HeadImage[] _walking = new HeadImage[4];

        /// <summary>The head in the battle picture, seen from behind.</summary>
        public HeadImage Back { get; }
        /// <summary>The head on the trainer card, seen from the front.</summary>
        public HeadImage Front { get; }

        public HeadImage Of(HeadDir dir) => _walking[(int)dir];

        public HeadSet(TrainerLook look)
        {
            // The hair style number gives a length (short, to the shoulders, long) and how far the
            // fringe comes down.
            int length = look.Hair % 3, fringe = look.Hair / 3 % 3;
            foreach (HeadDir dir in Enum.GetValues(typeof(HeadDir)))
                _walking[(int)dir] = Draw(32, 15.5, 21, 6.5, 8, dir, length, fringe, 1);
            Back = Draw(96, 48, 46, 13, 13, HeadDir.Up, length, fringe, 2);
            Front = Draw(96, 48, 45.5, 9.5, 10, HeadDir.Down, length, fringe, 2);
        }

        private static HeadImage Draw(int size, double cx, double cy, double rx, double ry, HeadDir view, int length, int fringe, int eye)
        {
            var parts = new byte[size, size];
            var back = new bool[size, size];
            // The hairline, as a height on the face from -1 (top) to 1 (chin).
            double hairline = fringe == 0 ? -0.4 : fringe == 1 ? -0.2 : 0.0;
            double hang = length == 0 ? 0 : length == 1 ? 0.55 : 1.1;
            int side = view == HeadDir.Left ? -1 : view == HeadDir.Right ? 1 : 0;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    double dx = (x + 0.5 - cx) / rx, dy = (y + 0.5 - cy) / ry;
                    double face = dx * dx + dy * dy;
                    // The hair is a little bigger than the skull all round.
                    double hx = (x + 0.5 - cx) / (rx + 1), hy = (y + 0.5 - cy) / (ry + 1);
                    bool skull = hx * hx + hy * hy <= 1;
                    bool hair;
                    if (view == HeadDir.Up) hair = skull;
                    else if (side != 0) hair = skull && (dy < hairline || dx * side < -0.15);
                    else hair = skull && (dy < hairline || (Math.Abs(dx) > 0.8 && dy < 0.3 + hang));
                    // Hair below the head: down the back, and down the sides when it is long.
                    bool hanging = hang > 0 && dy >= 0 && dy < 1 + hang && Math.Abs(hx) <= 1
                        && (view == HeadDir.Up || (side == 0 ? Math.Abs(dx) > 0.75 : dx * side < 0.1));
                    if (hair || (hanging && face > 1))
                    {
                        // Light across the top, shadow low down and at the back.
                        parts[y, x] = dy < -0.55 ? HeadImage.HairLight : dy > 0.6 || dx * side < -0.6 ? HeadImage.HairDark : HeadImage.HairMid;
                        back[y, x] = hanging && face > 1 && dy > 0.75 && view != HeadDir.Up;
                    }
                    else if (face <= 1)
                        parts[y, x] = dy > 0.55 || (side == 0 ? dx > 0.6 : dx * side < -0.5) ? HeadImage.SkinDark
                            : dy < -0.3 && dx < -0.2 ? HeadImage.SkinLight : HeadImage.SkinMid;
                }
            if (view != HeadDir.Up)
            {
                // Eyes a little below the middle: two facing forward, one looking sideways.
                int ey = (int)Math.Floor(cy + ry * 0.15);
                foreach (double ex in side == 0 ? new[] { -0.4, 0.4 } : new[] { 0.45 * side })
                {
                    int x0 = (int)Math.Floor(cx + ex * rx);
                    for (int y = ey; y < ey + eye + (eye > 1 ? 1 : 0); y++)
                        for (int x = x0; x < x0 + eye; x++)
                            if (y >= 0 && y < size && x >= 0 && x < size && parts[y, x] >= HeadImage.SkinLight && parts[y, x] <= HeadImage.SkinDark)
                                parts[y, x] = eye > 1 && x == x0 && side == 0 ? HeadImage.EyeWhite : HeadImage.EyeColor;
                }
            }
            // The outline: every empty pixel that touches the head.
            var lined = (byte[,])parts.Clone();
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    if (parts[y, x] != HeadImage.None) continue;
                    bool touches = (y > 0 && parts[y - 1, x] != 0) || (y + 1 < size && parts[y + 1, x] != 0)
                        || (x > 0 && parts[y, x - 1] != 0) || (x + 1 < size && parts[y, x + 1] != 0);
                    if (!touches) continue;
                    lined[y, x] = HeadImage.Line;
                    back[y, x] = (y > 0 && back[y - 1, x]) || (x > 0 && back[y, x - 1]) || (x + 1 < size && back[y, x + 1]);
                }
            return new HeadImage(lined, back);
        }
    }
}
