/*
 * Draws and handles a dropdown that lists PlatformMode.Choices as rows, each with a generated icon
 * and a name, and calls PlatformMode.Choose for the clicked row. It is shown only on the main menu
 * while PlatformMode.CanChange holds. Toggle sets the open flag and the anchor point. Draw, called
 * each frame, clamps the box to the screen and fades it in. It also stores the drawn rectangle in
 * _box for Blocks, and closes the list on a pick, an outside click or Escape. Icons are painted
 * pixel by pixel from each choice's colours and look, then cached per platform id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ReLogic.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using Terraria.UI.Chat;
using IxbeLia.Languages;
using IxbeLia.Networking;

namespace IxbeLia.Menu
{
    /// <summary>
    /// The menu dropdown that picks the platform this client presents itself as. Drawn in-house,
    /// with a small pixel icon per platform; choosing one applies it right away.
    /// </summary>
    public static class PlatformPicker
    {
        /// <summary>
        /// Icons are square; Paint and Box index a flat row-major array of IconPixels * IconPixels
        /// colours, so pixel (x, y) sits at y * 16 + x.
        /// </summary>
        const int IconPixels = 16;
        const int RowHeight = 30;
        const int Width = 236;
        const int Padding = 6;

        /// <summary>
        /// Filled lazily by Icon; an entry that is missing, null or disposed is replaced by a
        /// freshly painted texture.
        /// </summary>
        static readonly Dictionary<PlatformUser.Platform, Texture2D> Icons = new Dictionary<PlatformUser.Platform, Texture2D>();

        static bool _open;
        static Vector2 _anchor;
        /// <summary>
        /// Rises by 0.15 per Draw call and is clamped to 1, so it reaches full after 7 frames (0.15
        /// * 7 = 1.05). It scales every colour's alpha and the box's slide offset.
        /// </summary>
        static float _fade;
        /// <summary>
        /// Rectangle from the most recent Draw, so Blocks tests the mouse against where the box was
        /// last drawn rather than against the anchor.
        /// </summary>
        static Rectangle _box;

        /// <summary>
        /// All three conditions must hold; Draw clears _open when the menu or CanChange test fails,
        /// so the list does not reappear open later.
        /// </summary>
        public static bool IsOpen { get { return _open && Main.gameMenu && PlatformMode.CanChange; } }

        /// <summary>
        /// True only when the list is open and the mouse is inside the last drawn box.
        /// </summary>
        public static bool Blocks(Point mouse) { return IsOpen && _box.Contains(mouse); }

        public static void Toggle(Vector2 anchor)
        {
            _open = !_open;
            _anchor = anchor;
            // Resetting the fade makes each opening start transparent and slide in again.
            _fade = 0f;
            Terraria.Audio.SoundEngine.PlaySound(_open ? SoundID.MenuOpen : SoundID.MenuClose);
        }

        public static void Close() { _open = false; }

        public static Texture2D Icon(PlatformChoice choice)
        {
            Texture2D texture;
            // A disposed texture cannot be drawn, so it is treated the same as a missing entry and
            // repainted.
            if (!Icons.TryGetValue(choice.Id, out texture) || texture == null || texture.IsDisposed)
            {
                // Needs the game's graphics device, so Icon should only be called once that device
                // exists.
                texture = new Texture2D(Main.instance.GraphicsDevice, IconPixels, IconPixels);
                texture.SetData(Paint(choice));
                Icons[choice.Id] = texture;
            }
            return texture;
        }

        public static void DrawIcon(SpriteBatch sb, PlatformChoice choice, Vector2 center, int scale, Color tint)
        {
            Texture2D texture = Icon(choice);
            // The origin is half the icon size, so center is the icon's middle; at scale 2 the
            // icon covers 32 by 32 pixels.
            sb.Draw(texture, center, null, tint, 0f, new Vector2(IconPixels / 2f), scale, SpriteEffects.None, 0f);
        }

        public static void Draw(SpriteBatch sb, Point mouse)
        {
            // Clearing the flag here means that leaving the menu, or CanChange turning false,
            // closes the list for good and does not merely hide it.
            if (!IsOpen) { _open = false; return; }
            _fade = Math.Min(1f, _fade + 0.15f);

            DynamicSpriteFont font = FontAssets.MouseText.Value;
            // The 32 pixels cover the title and paddings, and each choice adds one RowHeight:
            // three choices give 32 + 90 = 122.
            int height = 32 + PlatformMode.Choices.Length * RowHeight;

            int x = (int)_anchor.X, y = (int)_anchor.Y;
            // Keeps the box at least 4 pixels inside the screen. On an 800-wide screen an anchor
            // at x 700 becomes min(700, 800 - 236 - 4) = 560; on a screen narrower than the box,
            // Max wins and x is 4.
            x = Math.Max(4, Math.Min(x, Main.screenWidth - Width - 4));
            y = Math.Max(4, Math.Min(y, Main.screenHeight - height - 4));
            // While fading in, the box sits up to 8 pixels lower and rises to its clamped place as
            // _fade reaches 1.
            y += (int)((1f - _fade) * 8f);
            _box = new Rectangle(x, y, Width, height);

            Utils.DrawInvBG(sb, _box, new Color(24, 28, 48) * (0.94f * _fade));
            Text(sb, font, "Play as", new Vector2(x + Padding + 4, y + Padding), new Color(255, 231, 69) * _fade, 0.8f);

            PlatformUser.Platform current = PlatformMode.Current;
            PlatformChoice hover = null;
            int rowY = y + Padding + 20;
            foreach (PlatformChoice choice in PlatformMode.Choices)
            {
                // Each row is 2 pixels shorter than RowHeight, which leaves a gap between
                // highlighted rows.
                Rectangle row = new Rectangle(x + Padding, rowY, Width - Padding * 2, RowHeight - 2);
                bool over = row.Contains(mouse);
                bool selected = choice.Id == current;
                if (selected || over)
                {
                    // Only the selected or hovered row gets a background; the selected colour
                    // wins, and hovering raises its opacity from 0.75 to 0.95.
                    Utils.DrawInvBG(sb, row, (selected ? new Color(73, 94, 171) : new Color(52, 60, 98)) * ((over ? 0.95f : 0.75f) * _fade));
                }
                DrawIcon(sb, choice, new Vector2(row.X + 18, row.Center.Y), 2, Color.White * _fade);
                Color name = selected ? Color.White : (over ? new Color(255, 240, 200) : new Color(205, 210, 225));
                // Text starts after the 32-pixel icon plus a 6-pixel gap.
                Text(sb, font, choice.Name, new Vector2(row.X + IconPixels * 2 + 6, row.Y + 6), name * _fade, 0.85f);
                if (over) hover = choice;
                rowY += RowHeight;
            }

            // Setting mouseInterface marks the mouse as taken by UI for the player while it is
            // over the box.
            if (_box.Contains(mouse)) Main.LocalPlayer.mouseInterface = true;
            if (hover != null)
            {
                Main.instance.MouseText(L10n.T(PlatformMode.Tooltip(hover)));
            }

            if (Main.mouseLeft && Main.mouseLeftRelease)
            {
                // The click is consumed here, so later code in the same frame does not see it as a
                // fresh release.
                Main.mouseLeftRelease = false;
                if (hover != null)
                {
                    PlatformMode.Choose(hover.Id);
                    _open = false;
                }
                else if (!_box.Contains(mouse)) _open = false;
            }
            // Compares with the previous key state, so only the frame on which Escape goes down
            // closes the list.
            if (Main.keyState.IsKeyDown(Keys.Escape) && !Main.oldKeyState.IsKeyDown(Keys.Escape)) _open = false;
        }

        static void Text(SpriteBatch sb, DynamicSpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            // The string goes through L10n.T and is drawn by ChatManager, so chat colour tags in
            // it are honoured.
            ChatManager.DrawColorCodedStringWithShadow(sb, font, L10n.T(text), position, color, 0f, Vector2.Zero, new Vector2(scale), -1f, 1.5f);
        }

        /// <summary>
        /// Pixel art from the choice's own body and accent colours, in one of three shapes:
        /// a monitor, a phone, or a handheld console.
        /// </summary>
        static Color[] Paint(PlatformChoice choice)
        {
            // Pixels start as default Color, all zero and so transparent; later boxes overwrite
            // earlier ones, so each shape paints outline first and details last.
            Color[] pixels = new Color[IconPixels * IconPixels];
            Color outline = new Color(20, 22, 32);
            Color body = Rgb(choice.Body);
            Color accent = Rgb(choice.Accent);
            // Shade is the body mixed 35% toward white and deep is the body mixed 30% toward
            // black.
            Color shade = Color.Lerp(body, Color.White, 0.35f);
            Color deep = Color.Lerp(body, Color.Black, 0.3f);
            // Any look other than Monitor or Phone gets the handheld shape.
            switch (choice.Look)
            {
                case PlatformLook.Monitor:
                    Box(pixels, 1, 1, 14, 10, outline);
                    Box(pixels, 2, 2, 12, 8, body);
                    Box(pixels, 3, 3, 10, 6, accent);
                    Box(pixels, 4, 4, 3, 1, Color.Lerp(accent, Color.White, 0.6f));
                    Box(pixels, 4, 5, 1, 1, Color.Lerp(accent, Color.White, 0.6f));
                    Box(pixels, 2, 9, 12, 1, deep);
                    Box(pixels, 6, 11, 4, 2, outline);
                    Box(pixels, 7, 11, 2, 2, deep);
                    Box(pixels, 4, 13, 8, 2, outline);
                    Box(pixels, 5, 13, 6, 1, body);
                    break;
                case PlatformLook.Phone:
                    // Full-height outline strip 8 pixels wide (columns 4 to 11); the body and
                    // screen are painted inside it.
                    Box(pixels, 4, 0, 8, IconPixels, outline);
                    Box(pixels, 5, 1, 6, 14, body);
                    Box(pixels, 5, 2, 6, 10, accent);
                    Box(pixels, 6, 3, 2, 1, Color.Lerp(accent, Color.White, 0.6f));
                    Box(pixels, 6, 4, 1, 1, Color.Lerp(accent, Color.White, 0.6f));
                    Box(pixels, 7, 13, 2, 1, shade);
                    Box(pixels, 7, 1, 2, 1, deep);
                    break;
                default:
                    // Two overlapping outline boxes, columns 1 to 14 over rows 4 to 10 and the
                    // full width over rows 6 to 11, give the outline a stepped edge; the body
                    // boxes fill inside them.
                    Box(pixels, 1, 4, 14, 7, outline);
                    Box(pixels, 0, 6, IconPixels, 6, outline);
                    Box(pixels, 2, 5, 12, 6, body);
                    Box(pixels, 1, 7, 14, 4, body);
                    Box(pixels, 1, 11, 4, 2, outline);
                    Box(pixels, 11, 11, 4, 2, outline);
                    Box(pixels, 2, 11, 2, 1, body);
                    Box(pixels, 12, 11, 2, 1, body);
                    Box(pixels, 2, 5, 12, 1, shade);
                    // The deep pixels form a plus centred on (4, 8), and the four accent pixels
                    // form a diamond around (11, 8).
                    Box(pixels, 3, 8, 3, 1, deep);
                    Box(pixels, 4, 7, 1, 3, deep);
                    Box(pixels, 11, 7, 1, 1, accent);
                    Box(pixels, 10, 8, 1, 1, accent);
                    Box(pixels, 12, 8, 1, 1, accent);
                    Box(pixels, 11, 9, 1, 1, accent);
                    Box(pixels, 7, 7, 2, 1, deep);
                    break;
            }
            return pixels;
        }

        static void Box(Color[] pixels, int x, int y, int w, int h, Color color)
        {
            // Clips to the icon: the loops stop at IconPixels and negative coordinates are
            // skipped, so a box partly outside writes only its inside part, and a width or height
            // of zero or less writes nothing.
            for (int yy = y; yy < y + h && yy < IconPixels; yy++)
            {
                for (int xx = x; xx < x + w && xx < IconPixels; xx++)
                {
                    if (xx < 0 || yy < 0) continue;
                    pixels[yy * IconPixels + xx] = color;
                }
            }
        }

        static Color Rgb(uint rgb)
        {
            // Reads a packed 0xRRGGBB value into an opaque colour: 0x3366CC gives red 51, green
            // 102 and blue 204, and bits above 24 are ignored.
            return new Color((int)((rgb >> 16) & 0xff), (int)((rgb >> 8) & 0xff), (int)(rgb & 0xff));
        }
    }
}
