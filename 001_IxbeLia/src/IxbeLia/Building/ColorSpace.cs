using System;
using Microsoft.Xna.Framework;

namespace IxbeLia.Building
{
    /// <summary>Converting the game's colors between color spaces.</summary>
    internal static class ColorSpace
    {
        /// <summary><see cref="Linear"/> tabulated for each of the 256 byte values a color has.</summary>
        private static readonly float[] _linear = BuildLinear();

        private static float[] BuildLinear()
        {
            var table = new float[256];
            // sRGB (IEC 61966-2-1): the byte value scaled to 0-1, then uncompanded to linear light
            for (int i = 0; i < 256; i++)
            {
                double c = i / 255.0;
                table[i] = (float)(c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4));
            }
            return table;
        }

        /// <summary>A 0-255 sRGB channel in linear light, interpolated between the table's entries.</summary>
        private static float Linear(float c)
        {
            int i = (int)c;
            // Values outside 0-255 are clamped, which also keeps i + 1 inside the 256-entry table.
            if (i <= 0)
                return 0f;
            if (i >= 255)
                return 1f;
            // For example, 127.5 lies halfway between the entries for 127 and 128.
            return _linear[i] + (_linear[i + 1] - _linear[i]) * (c - i);
        }

        /// <summary>
        /// An sRGB color in OkLab, each component scaled by 100.
        /// </summary>
        public static Vector3 OkLab(Vector3 rgb)
        {
            // The LMS sums are never negative here, since the linear values are in 0-1 and all the
            // weights are positive, so the cube roots stay real.
            float r = Linear(rgb.X), g = Linear(rgb.Y), b = Linear(rgb.Z);
            // linear RGB to an LMS cone response, compressed before the mixing
            double l = Math.Pow(0.4122214708 * r + 0.5363325363 * g + 0.0514459929 * b, 1.0 / 3.0);
            double m = Math.Pow(0.2119034982 * r + 0.6806995451 * g + 0.1073969566 * b, 1.0 / 3.0);
            double s = Math.Pow(0.0883024619 * r + 0.2817188376 * g + 0.6299787005 * b, 1.0 / 3.0);
            // Scaling by 100 puts lightness in about 0-100.
            return new Vector3(
                (float)(0.2104542553 * l + 0.7936177850 * m - 0.0040720468 * s) * 100,
                (float)(1.9779984951 * l - 2.4285922050 * m + 0.4505937099 * s) * 100,
                (float)(0.0259040371 * l + 0.7827717662 * m - 0.8086757660 * s) * 100);
        }

        /// <summary>An sRGB color in a color space: 1 redmean, 2 scaled RGB, anything else OkLab.</summary>
        public static Vector3 For(int space, Vector3 rgb)
        {
            switch (space)
            {
                case 1:
                {
                    // redmean: red weighs more the redder the color, blue the less red it is, green is doubled
                    float r = (float)Math.Sqrt(2d + rgb.X / 256d), b = (float)Math.Sqrt(2d + (255d - rgb.X) / 256d);
                    // Times 0.12, a full red channel comes to about 255 * 1.73 * 0.12 ≈ 53.
                    return new Vector3(rgb.X * r, rgb.Y * 2, rgb.Z * b) * 0.12f;
                }
                case 2:
                    // 255 * 0.2 = 51, about the range of the redmean space.
                    return rgb * 0.2f;
                default:
                    return OkLab(rgb);
            }
        }
    }
}
