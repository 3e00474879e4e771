/*
 * Records where each player chat line is drawn during a frame. At the end of the frame it finds
 * the message under the mouse, highlights all of that message's lines, and handles right-clicks. A
 * plain right-click copies the message's original text, and Ctrl+right-click toggles its
 * translation. The calls must come in the order BeginFrame, then TrackLine for each drawn line,
 * then EndFrame, because _lines holds only the current frame's hit boxes. A short note is drawn
 * near the cursor for one second after a copy or toggle.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ReLogic.Graphics;
using ReLogic.OS;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.ID;
using Terraria.UI.Chat;

namespace IxbeLia.Community
{
    /// <summary>
    /// Lets you copy a chat message to the clipboard by right-clicking it.
    /// </summary>
    public static class ChatCopy
    {
        [Setting("RightClickCopiesChat")]
        public static bool Enabled = true;

        /// <summary>
        /// There is one entry per drawn line, so a wrapped message has several entries sharing the
        /// same container.
        /// </summary>
        private static readonly List<(ChatMessageContainer Message, Rectangle Bounds)> _lines
            = new List<(ChatMessageContainer, Rectangle)>();

        private static string _note = "";
        private static DateTime _noteUntil;
        private static Vector2 _noteAt;

        /// <summary>Call this once at the start of a frame, before the chat is drawn.</summary>
        public static void BeginFrame()
            => _lines.Clear();

        /// <summary>Called for every chat line as it is drawn, to remember where each message is.</summary>
        public static void TrackLine(ChatMessageContainer message, TextSnippet[] line,
            Vector2 position, bool drawingPlayerChat)
        {
            // Lines are tracked whenever any of the three hover features is on, and only while the
            // chat is open.
            if ((!Enabled && !IncomingTranslation.CtrlRightClick && !IncomingTranslation.OriginalOnHover)
                || !drawingPlayerChat || message == null || line == null)
                return;

            Vector2 size = ChatManager.GetStringSize(FontAssets.MouseText.Value, line, Vector2.One);
            // The box is padded 4 px on each side and 1 px up, is 22 px tall, and is at least 12
            // px of text wide. For example, a 100 px line at (50,200) gives
            // Rectangle(46,199,108,22).
            _lines.Add((message, new Rectangle((int)position.X - 4, (int)position.Y - 1,
                (int)Math.Max(size.X, 12f) + 8, 22)));
        }

        public static void EndFrame()
        {
            // The note is drawn first, so it still shows when nothing is tracked or hovered.
            DrawNote();

            if (_lines.Count == 0 || PlayerInput.IgnoreMouseInterface)
                return;

            Point mouse = new Point(Main.mouseX, Main.mouseY);
            ChatMessageContainer hovered = null;
            // The first line containing the mouse decides the hovered message.
            foreach ((ChatMessageContainer message, Rectangle bounds) in _lines)
            {
                if (bounds.Contains(mouse))
                {
                    hovered = message;
                    break;
                }
            }

            if (hovered == null)
                return;

            // A message continues onto the next line or two, so it brightens as one block.
            foreach ((ChatMessageContainer message, Rectangle bounds) in _lines)
            {
                if (ReferenceEquals(message, hovered))
                    Main.spriteBatch.Draw(TextureAssets.MagicPixel.Value, bounds, Color.White * 0.07f);
            }

            // This marks the mouse as used by the interface so the game itself does not act on the
            // click.
            Main.LocalPlayer.mouseInterface = true;

            if (hovered.ShowsTranslation && IncomingTranslation.OriginalOnHover)
                DrawOriginal(hovered.OriginalText);

            // The right-click fires once per press; clearing mouseRightRelease below stops other
            // handlers from reacting to the same press.
            if (Main.mouseRight && Main.mouseRightRelease)
            {
                bool ctrl = Main.keyState.IsKeyDown(Keys.LeftControl) || Main.keyState.IsKeyDown(Keys.RightControl);

                // Ctrl takes precedence. If Ctrl is held but CtrlRightClick is off, the click
                // falls through to copying when Enabled is set.
                if (ctrl && IncomingTranslation.CtrlRightClick)
                {
                    Main.mouseRightRelease = false;
                    SoundEngine.PlaySound(SoundID.MenuTick);
                    Note(IncomingTranslation.Toggle(hovered));
                }
                else if (Enabled)
                {
                    Main.mouseRightRelease = false;
                    Copy(hovered.OriginalText);
                }
            }
        }

        /// <summary>Shows the untranslated text of a message beside the mouse.</summary>
        private static void DrawOriginal(string text)
        {
            DynamicSpriteFont font = FontAssets.MouseText.Value;
            float scale = 0.85f;
            // The text is wrapped at 460 pixels and limited to 6 lines; null text is drawn as
            // empty.
            List<List<TextSnippet>> lines = Utils.WordwrapStringSmart(text ?? "", Color.White, font, 460f, 6);

            float width = HeaderWidth(font, scale);
            foreach (List<TextSnippet> line in lines)
                width = Math.Max(width, ChatManager.GetStringSize(font, line.ToArray(), Vector2.One).X * scale);

            // There is one row for each wrapped line plus the header, each 20 px times the scale,
            // plus 12 px of padding. For example, 3 lines at 0.85 give 4*17+12 = 80.
            float height = (lines.Count + 1) * 20f * scale + 12f;
            // The box starts above and to the right of the cursor, then is clamped so it stays
            // inside the right edge and at least 4 px from the top.
            Vector2 pos = new Vector2(Main.mouseX + 18, Main.mouseY - height - 10f);
            pos.X = Math.Min(pos.X, Main.screenWidth - width - 24f);
            pos.Y = Math.Max(4f, pos.Y);

            Utils.DrawInvBG(Main.spriteBatch, new Rectangle((int)pos.X - 8, (int)pos.Y - 6, (int)width + 16, (int)height),
                new Color(23, 25, 81, 255) * 0.925f);
            Utils.DrawBorderString(Main.spriteBatch, "Original:", pos, ClientChat.AccentColor, scale);
            for (int i = 0; i < lines.Count; i++)
            {
                ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, font, lines[i].ToArray(),
                    pos + new Vector2(0f, (i + 1) * 20f * scale), 0f, Vector2.Zero, new Vector2(scale), out _, maxWidth: -1f);
            }
        }

        private static float HeaderWidth(DynamicSpriteFont font, float scale)
            => font.MeasureString("Original:").X * scale;

        private static void Copy(string text)
        {
            try
            {
                // Clipboard failures are reported in chat instead of being thrown.
                Platform.Get<IClipboard>().Value = text ?? "";
                SoundEngine.PlaySound(SoundID.MenuTick);
                Note("Copied!");
            }
            catch (Exception ex)
            {
                ClientChat.Error("Could not copy the message: " + ex.Message);
            }
        }

        public static void Note(string text)
        {
            _note = text ?? "";
            // The note's position is fixed when it is created, so it does not follow the mouse.
            _noteUntil = DateTime.UtcNow.AddSeconds(1.0);
            _noteAt = new Vector2(Main.mouseX + 14, Main.mouseY - 18);
        }

        private static void DrawNote()
        {
            double left = (_noteUntil - DateTime.UtcNow).TotalSeconds;
            if (left <= 0)
                return;

            // The note is fully opaque until its last 0.33 s, then fades linearly; for example,
            // 0.165 s left gives half opacity.
            float fade = (float)Math.Min(1.0, left / 0.33);
            Utils.DrawBorderString(Main.spriteBatch, _note, _noteAt, ClientChat.AccentColor * fade, 0.8f);
        }
    }
}
