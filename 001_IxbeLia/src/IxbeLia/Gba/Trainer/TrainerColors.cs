using System;

namespace IxbeLia.Gba.Trainer
{
    /// <summary>Which part of the trainer's body a pixel belongs to. Zero is none.</summary>
    public enum BodyRole : byte { None, Skin, Shirt, Undershirt, Pants, Shoes }

    /// <summary>
    /// The character's colours as the console draws them: three tones of each (light, middle,
    /// shadow), in the steps of 8 the console can show.
    /// </summary>
    public sealed class TrainerColors
    {
        /// <summary>The dark line around every sprite.</summary>
        public static readonly Rgb Outline = new Rgb(40, 40, 40);

        public readonly Rgb[] Skin, Hair, Shirt, Undershirt, Pants, Shoes;
        public readonly Rgb Eye;
        public readonly Rgb EyeWhite = new Rgb(248, 248, 248);

        public TrainerColors(TrainerLook look)
        {
            Skin = Ramp(look.SkinColor);
            Hair = Ramp(look.HairColor);
            Shirt = Ramp(look.ShirtColor);
            Undershirt = Ramp(look.UndershirtColor);
            Pants = Ramp(look.PantsColor);
            Shoes = Ramp(look.ShoeColor);
            Eye = look.EyeColor.Snap8;
        }

        /// <summary>The colour of a body part in a tone (0 light, 1 middle, 2 shadow).</summary>
        public Rgb Role(BodyRole role, int tone)
        {
            Rgb[] ramp;
            switch (role)
            {
                case BodyRole.Skin: ramp = Skin; break;
                case BodyRole.Shirt: ramp = Shirt; break;
                case BodyRole.Undershirt: ramp = Undershirt; break;
                case BodyRole.Pants: ramp = Pants; break;
                case BodyRole.Shoes: ramp = Shoes; break;
                default: return Outline;
            }
            return ramp[Math.Max(0, Math.Min(2, tone))];
        }

        /// <summary>A third of the way to white, the colour itself, and two thirds of it.</summary>
        private static Rgb[] Ramp(Rgb c)
        {
            Rgb Mix(double k, int toward) => new Rgb(
                (int)(c.R + (toward - c.R) * k), (int)(c.G + (toward - c.G) * k), (int)(c.B + (toward - c.B) * k));
            return new[] { Mix(0.33, 255).Snap8, c.Snap8, Mix(0.36, 0).Snap8 };
        }
    }
}
