using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using IxbeLia.Gameplay;

namespace IxbeLia.Items
{
    /// <summary>
    /// Wire knots stand in for item tags. The first four are the game's own
    /// wire knots; the rest are a gray knot tinted with the tag's colour.
    /// </summary>
    public static class TagArt
    {
        /// <summary>
        /// Tag numbers index Names and Colors, so these three must stay in the same order.
        /// </summary>
        public const byte Yellow = 0;
        public const byte Red = 1;
        public const byte Blue = 2;
        public const byte Green = 3;
        /// <summary>
        /// Rainbow is the last entry. Its Colors slot is only a placeholder, because ColorOf works
        /// out its colour from the time.
        /// </summary>
        public const byte Rainbow = 10;

        public static readonly string[] Names = { "Yellow", "Red", "Blue", "Green", "Orange", "Pink", "Purple", "Cyan", "White", "Black", "Rainbow" };

        /// <summary>
        /// One colour per tag, in the order of Names.
        /// </summary>
        public static readonly Color[] Colors =
        {
            new Color(255, 220, 60),
            new Color(235, 60, 60),
            new Color(60, 130, 255),
            new Color(60, 220, 90),
            new Color(255, 150, 40),
            new Color(255, 120, 200),
            new Color(170, 90, 255),
            new Color(60, 230, 230),
            new Color(245, 245, 245),
            new Color(40, 40, 46),
            Color.White
        };

        /// <summary>
        /// Where the knot sits on the wire sheets.
        /// </summary>
        static readonly Rectangle Knot = new Rectangle(4, 58, 8, 8);

        static Texture2D _gray;

        public static int Count
        {
            get { return Names.Length; }
        }

        /// <summary>
        /// The tag an item files under: its mark's tag when it has one,
        /// Green for the client's own special items, Yellow for items changed
        /// by item mods, and -1 for anything else.
        /// </summary>
        public static int TagOf(Terraria.Item item)
        {
            // -1 means the item files under no tag.
            if(item == null || item.IsAir)
                return -1;

            // A marked item always uses its mark's tag, even when it would also match the cases
            // below.
            if(item.bellatroMark != null)
                return item.bellatroMark.Tag;

            if(item.type == 6196 || item.type == 6200 || ItemID.Sets.CustomClientItem[item.type])
                return Green;

            if(item.modifiedByItemMods)
                return Yellow;

            return -1;
        }

        public static Color ColorOf(int tag)
        {
            if(tag == Rainbow)
                return Main.hslToRgb(Main.GlobalTimeWrappedHourly * 0.4f % 1f, 0.9f, 0.6f);

            // An unknown tag is drawn as Yellow.
            return tag >= 0 && tag < Colors.Length ? Colors[tag] : Colors[Yellow];
        }

        /// <summary>
        /// Draws the tag's knot centred on the given point. The four wire
        /// colours use the game's sheets; every other tag tints the gray knot.
        /// </summary>
        public static void Draw(SpriteBatch sb, int tag, Vector2 center, float scale, Color light, float rotation = 0f)
        {
            Texture2D texture;
            var color = light;
            switch(tag)
            {
                case Yellow:
                    texture = TextureAssets.Wire4.Value;
                    break;
                case Red:
                    texture = TextureAssets.Wire.Value;
                    break;
                case Blue:
                    texture = TextureAssets.Wire2.Value;
                    break;
                case Green:
                    texture = TextureAssets.Wire3.Value;
                    break;
                default:
                    texture = Gray();
                    color = Utils.MultiplyRGBA(light, ColorOf(tag));
                    break;
            }

            // The gray texture is the knot alone, so its frame is the whole 8 by 8. The wire
            // sheets need the Knot rectangle.
            var frame = texture == null ? Rectangle.Empty : (texture == _gray ? new Rectangle(0, 0, 8, 8) : Knot);
            if(texture != null)
                sb.Draw(texture, center, frame, color, rotation, new Vector2(4f), scale, SpriteEffects.None, 0f);
        }

        static Texture2D Gray()
        {
            // Built once. After a failure _gray stays null and the next call tries again.
            if(_gray != null)
                return _gray;

            try
            {
                var source = TextureAssets.Wire4.Value;
                var pixels = new Color[64];
                source.GetData(0, Knot, pixels, 0, 64);

                // Rescaled before going grey, so the brightest pixel of the
                // knot ends up white.
                float peak = 1f;
                // peak starts at 1, so an all-black knot cannot divide by zero.
                for(var i = 0; i < 64; i++)
                    peak = Math.Max(peak, Math.Max(pixels[i].R, Math.Max(pixels[i].G, pixels[i].B)));
                for(var i = 0; i < 64; i++)
                {
                    var p = pixels[i];
                    // Example: channel max 180 with peak 200 gives 229. Then at alpha 128, 229 *
                    // 128 / 255 gives 114.
                    int g = (int)Math.Min(255f, Math.Max(p.R, Math.Max(p.G, p.B)) * 255f / peak);
                    // Premultiplied by alpha, so see-through pixels stay dark.
                    g = g * p.A / 255;
                    pixels[i] = new Color(g, g, g, p.A);
                }

                _gray = new Texture2D(Main.instance.GraphicsDevice, 8, 8);
                _gray.SetData(pixels);
            }
            catch
            {
                return null;
            }
            return _gray;
        }
    }
}
