using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Hub
{
    /// <summary>
    /// Country flags drawn in code from their two-letter code (one colour band a letter; "xx" and an
    /// empty code are unknown and grey), and the 128 px disc and ring textures the round badges use.
    /// </summary>
    public static class CountryFlags
    {
        private static Texture2D _disc, _ring;

        public static Texture2D Disc => _disc ?? (_disc = Circle(0f));
        public static Texture2D Ring => _ring ?? (_ring = Circle(56f));

        public static void Draw(SpriteBatch sb, string code, Rectangle r, float alpha = 1f)
        {
            code = (code ?? "").Trim().ToLowerInvariant();
            if (code.Length != 2 || code == "xx")
            {
                HubKit.Fill(sb, r, new Color(110, 110, 120) * alpha);
                return;
            }
            int half = r.Height / 2;
            HubKit.Fill(sb, new Rectangle(r.X, r.Y, r.Width, half), Band(code[0]) * alpha);
            HubKit.Fill(sb, new Rectangle(r.X, r.Y + half, r.Width, r.Height - half), Band(code[1]) * alpha);
        }

        // A letter's band colour: the letters spread round the colour wheel.
        private static Color Band(char letter)
        {
            float hue = ((letter - 'a') * 7 % 26) / 26f;
            return Main.hslToRgb(hue, 0.65f, 0.5f);
        }

        // A white disc (inner 0) or ring (the pixels between inner and the edge), soft at its edges.
        private static Texture2D Circle(float inner)
        {
            const int size = 128;
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(64f, 64f));
                    float a = MathHelper.Clamp(64f - d, 0f, 1f) * (inner > 0f ? MathHelper.Clamp(d - inner, 0f, 1f) : 1f);
                    pixels[y * size + x] = Color.White * a;
                }
            var texture = new Texture2D(Main.instance.GraphicsDevice, size, size);
            texture.SetData(pixels);
            return texture;
        }
    }
}
