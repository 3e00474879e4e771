/*
 * Draws item or arbitrary textures scaled so their larger side fits a square of Size pixels,
 * centred on a given point, and reports whether the mouse is over them. DrawItem loads the item
 * texture, picks the current animation frame when the item has one, builds the on-screen box with
 * TextureBox and hit-tests it with Contains before drawing. The hover test therefore uses the
 * unenlarged box, while the drawn sprite grows by HoverScale. Drawing and hit-testing share
 * FitScale, so they agree on the same fitted size.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.Menu
{
    public static class MenuIcon
    {
        public const float Size = 20f;
        /// <summary>
        /// Enlargement applied while hovered, e.g. a 20 px icon is drawn at 22.4 px.
        /// </summary>
        private const float HoverScale = 1.12f;

        public static bool DrawItem(SpriteBatch spriteBatch, int itemId, Vector2 center, Point mouse, Color color)
        {
            // Loads the item asset before its texture is read, so TextureAssets.Item holds a
            // usable value.
            Main.instance.LoadItem(itemId);
            Texture2D texture = TextureAssets.Item[itemId].Value;
            Rectangle frame = Main.itemAnimations[itemId] != null
                ? Main.itemAnimations[itemId].GetFrame(texture)
                : texture.Frame();

            bool hover = Contains(TextureBox(texture, frame, center), new Vector2(mouse.X, mouse.Y));
            DrawTexture(spriteBatch, texture, frame, center, color, hover);
            return hover;
        }

        public static void DrawTexture(
            SpriteBatch spriteBatch,
            Texture2D texture,
            Rectangle? frame,
            Vector2 center,
            Color color,
            bool hover,
            float size = Size)
        {
            Rectangle sourceRect = frame ?? texture.Frame();
            // A 40x20 frame at size 20 gives scale 0.5 (20 / 40), which becomes 0.56 when hovered.
            float scale = FitScale(sourceRect, size) * (hover ? HoverScale : 1f);
            // The origin is the frame centre, so the sprite stays centred on center at any scale.
            spriteBatch.Draw(
                texture,
                center,
                sourceRect,
                color,
                0f,
                sourceRect.Size() / 2f,
                scale,
                SpriteEffects.None,
                0f);
        }

        public static Rectangle TextureBox(Texture2D texture, Rectangle? frame, Vector2 center, float fitSize = Size)
        {
            Rectangle sourceRect = frame ?? texture.Frame();
            // A 40x20 frame centred at (100,100) scales to 20x10 and yields the box (90,95,20,10);
            // Ceiling rounds fractional sizes up.
            Vector2 scaled = sourceRect.Size() * FitScale(sourceRect, fitSize);
            return new Rectangle(
                (int)(center.X - scaled.X / 2f),
                (int)(center.Y - scaled.Y / 2f),
                (int)Math.Ceiling(scaled.X),
                (int)Math.Ceiling(scaled.Y));
        }

        public static bool Contains(Rectangle box, Vector2 point)
        {
            // The rectangle is a struct passed by value, so inflating it by 2 px on each side only
            // affects this test.
            box.Inflate(2, 2);
            return box.Contains((int)point.X, (int)point.Y);
        }

        private static float FitScale(Rectangle source, float size = Size)
        {
            // Uses the larger side so the whole frame fits inside size x size.
            return size / Math.Max(source.Width, source.Height);
        }
    }
}
