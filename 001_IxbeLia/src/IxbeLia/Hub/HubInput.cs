using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;

namespace IxbeLia.Hub
{
    /// <summary>Mouse handling and a few widgets the stock UI does not offer. The hub draws in
    /// its own coordinate space (scaled by the user's slider), so every place that measures the
    /// mouse goes through here first.</summary>
    internal static class HubInput
    {
        /// <summary>
        /// Recomputed at every Begin from the user's scale and the fit scale.
        /// </summary>
        public static float Scale = 1f;
        public static Matrix Matrix = Matrix.Identity;

        public static Point Mouse;
        public static bool Clicked;
        public static bool RightClicked;
        public static bool Down;
        public static int Wheel;

        /// <summary>The id of whatever the mouse is over this frame, in draw order (the last
        /// thing drawn wins, which is what the popup relies on).</summary>
        public static string Hovered;
        private static string _lastHovered;
        public static string Tooltip;

        /// <summary>A single line of text being typed into a box in the hub. The stock field
        /// handler borrows the whole window for the game's own controls (buffs, the chest), so
        /// we route the keyboard ourselves and leave it alone.</summary>
        public static string Focus;
        private static bool _focusSetNow;

        /// <summary>Everything is drawn inside a scroll region and overflow is hidden (the way a
        /// web page clips), so anything scrolled out of view neither shows nor is clickable.</summary>
        public static bool Clipping;
        public static Rectangle InnerScroll;
        public static Rectangle Clip;

        /// <summary>The expanded style picker floats over whatever is beneath it; while it is
        /// open, the list underneath must not react to the mouse.</summary>
        public static bool PopupOpen;
        private static bool _consumed;

        /// <summary>After the menu comes back (from the QoL button or closing the settings
        /// panel) the press that dismissed it must not also press a button drawn in the same
        /// place. Held until the mouse is let go.</summary>
        public static bool IgnoreUntilRelease;

        private static readonly Dictionary<string, float> _anim = new Dictionary<string, float>();
        private static readonly RasterizerState ScissorRasterizer = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };
        private static bool _drawingPopup;

        public static void Begin(bool mouseAllowed = true)
        {
            Scale = HubPrefs.Scale * ClientHub.FitScale();
            Matrix = Matrix.CreateScale(Scale) * Main.UIScaleMatrix;

            if (mouseAllowed)
            {
                // Screen mouse position is divided by Scale into hub coordinates, so it can be
                // compared with hub rectangles directly.
                Mouse = new Point((int)(Main.mouseX / Scale), (int)(Main.mouseY / Scale));
                // True only on the frame the button goes down.
                Clicked = Main.mouseLeft && Main.mouseLeftRelease;
                RightClicked = Main.mouseRight && Main.mouseRightRelease;
                Down = Main.mouseLeft;
                // While the dismissing press is held, clicks are suppressed. The flag clears on
                // the first frame the left button is up.
                if (IgnoreUntilRelease)
                {
                    if (Main.mouseLeft) Clicked = Down = false;
                    else IgnoreUntilRelease = false;
                }
            }
            else
            {
                // A point no rectangle contains, so nothing hovers or clicks.
                Mouse = new Point(-100000, -100000);
                Down = RightClicked = Clicked = false;
                Wheel = 0;
            }
            // Per-frame state. Widgets drawn later this frame overwrite these.
            Hovered = null;
            Tooltip = null;
            _focusSetNow = false;
            _consumed = false;
        }

        public static void End(SpriteBatch sb)
        {
            // A click that lands off any field drops focus. The exception is the click that set
            // focus this frame, which would otherwise close the box it just opened.
            if (Clicked && Focus != null && !_focusSetNow)
            {
                // a click that was not on the box that was being typed into: stop typing
                if (Hovered == null || !Hovered.StartsWith("field:"))
                    Focus = null;
            }
            // Plays once when the hover target changes. Fields and cards stay silent.
            if (Hovered != null && Hovered != _lastHovered && !Hovered.StartsWith("field:") &&
                !Hovered.StartsWith("card:"))
                Sound(12);
            _lastHovered = Hovered;
            // Clearing the release flags makes the game see no fresh press this frame, so a click
            // the hub used does not also reach the world.
            if (_consumed)
            {
                Main.mouseLeftRelease = false;
                Main.mouseRightRelease = false;
            }
            Wheel = 0;
        }

        public static void Consume() => _consumed = true;

        /// <summary>A point is ours when it is over the hub and over no popup above it.</summary>
        public static bool In(Rectangle r)
        {
            if (!r.Contains(Mouse)) return false;
            // Mouse and Clip are both in hub coordinates.
            if (Clipping && !Clip.Contains(Mouse)) return false;  // scrolled out of its box
            // The popup area blocks everything beneath it, except while the popup itself is
            // drawing.
            if (PopupOpen && !_drawingPopup && Popup.Contains(Mouse)) return false;
            return true;
        }

        public static void DrawingPopup(bool value) => _drawingPopup = value;

        /// <summary>Nothing that is hidden may be hovered, clicked, or have its tooltip shown.</summary>
        public static bool Visible(Rectangle r) => !Clipping || (r.Bottom > Clip.Top && r.Top < Clip.Bottom);

        public static void SetFocus(string id)
        {
            // _focusSetNow protects this frame's click from the unfocus check in End.
            Focus = id;
            _focusSetNow = true;
            // swallow the key that was used to open the box, and start it empty
            Terraria.Main.clrInput();
        }

        public static bool Hover(string id, string tooltip = null)
        {
            // The last caller this frame wins.
            Hovered = id;
            if (tooltip != null) Tooltip = Languages.L10n.T(tooltip);
            if (Main.LocalPlayer != null) Main.LocalPlayer.mouseInterface = true;  // keep the mouse away from the world
            // A click seen while hovering is consumed here, so it ends the frame without reaching
            // the game.
            if (Clicked)
            {
                Consume();
                return true;
            }
            return false;
        }

        /// <summary>A value drifting toward a target, so rows and switches move instead of snapping.</summary>
        public static float Anim(string id, bool on, float speed = 0.2f)
        {
            // With animations off, the value snaps to its target.
            float target = on ? 1f : 0f;
            if (!HubPrefs.Animations)
            {
                _anim[id] = target;
                return target;
            }
            // A new id starts at its target, so a widget does not animate on first appearance.
            if (!_anim.TryGetValue(id, out var current))
                current = target;
            // Moves 20% of the remaining gap per call, for example 0, 0.2, 0.36, 0.488. It snaps
            // once within 0.01.
            current += (target - current) * speed;
            if (System.Math.Abs(target - current) < 0.01f) current = target;
            _anim[id] = current;
            return current;
        }

        public static void Sound(int type = 12)
        {
            if (HubPrefs.Sounds)
                Terraria.Audio.SoundEngine.PlaySound(type, -1, -1, 1, 1f, 0f);
        }

        /// <summary>Converts a rectangle in hub coordinates to screen pixels.</summary>
        public static Rectangle ToScreen(Rectangle hub)
        {
            // Both corners go through the same matrix the batch draws with.
            var topLeft = Vector2.Transform(new Vector2(hub.X, hub.Y), Matrix);
            var bottomRight = Vector2.Transform(new Vector2(hub.Right, hub.Bottom), Matrix);
            return new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(bottomRight.X - topLeft.X),
                (int)(bottomRight.Y - topLeft.Y));
        }

        /// <summary>The SpriteBatch must leave and re-enter the scaled space (scissor rect or a
        /// GPU effect). Passing the scale back in keeps it from snapping on a scaled screen.</summary>
        public static void Restart(SpriteBatch sb, bool scissor = false)
        {
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor,
                DepthStencilState.None,
                scissor
                    ? ScissorRasterizer
                    : RasterizerState.CullCounterClockwise,
                null, Matrix);
        }

        /// <summary>Confines drawing to a region (so a sliding list can be cut off where it
        /// meets the panel frame) until <see cref="EndClip"/>. Overflow is hidden, the way a web
        /// page clips what it scrolls past.</summary>
        public static void BeginClip(SpriteBatch sb, Rectangle area)
        {
            // The scissor is limited to the viewport. An empty intersection becomes a 1x1 box so
            // almost nothing is shown rather than passing an empty rectangle.
            var box = Rectangle.Intersect(ToScreen(area), sb.GraphicsDevice.Viewport.Bounds);
            if (box.Width <= 0 || box.Height <= 0) box = new Rectangle(0, 0, 1, 1);
            sb.End();
            sb.GraphicsDevice.ScissorRectangle = box;
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor,
                DepthStencilState.None, ScissorRasterizer,
                null, Matrix);
            // Clip stays in hub coordinates for In and Visible. Only the scissor uses screen
            // pixels.
            Clip = area;
            Clipping = true;
        }

        public static void EndClip(SpriteBatch sb)
        {
            sb.End();
            // The scissor is reset to the whole viewport before drawing resumes unclipped.
            sb.GraphicsDevice.ScissorRectangle = sb.GraphicsDevice.Viewport.Bounds;
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Matrix);
            Clipping = false;
        }

        /// <summary>Types into a single line box the way the game's search boxes do: the keyboard
        /// goes to <see cref="TextMarker"/> (not to chat or the world), shift work and the
        /// composition string are handled by the game. The box loses focus on Escape.</summary>
        public static string TypeInto(string value, int maxLength)
        {
            Terraria.GameInput.PlayerInput.WritingText = true;
            // TextMarker claims the game's text input for the hub box.
            Main.CurrentInputTextTakerOverride = TextMarker;
            Main.chatRelease = false;
            Main.instance.HandleIME();
            string text = Main.GetInputText(value ?? "");
            // Longer input is cut to maxLength, including pasted text.
            if (text.Length > maxLength) text = text.Substring(0, maxLength);
            if (Main.inputTextEscape)
            {
                // Escape is cleared once handled, and it ends typing.
                Main.inputTextEscape = false;
                Focus = null;
            }
            return text;
        }

        /// <summary>
        /// Identity only. Its value is never read.
        /// </summary>
        internal static readonly object TextMarker = new object();
        public static Rectangle Popup = Rectangle.Empty; // the open style picker, so nothing underneath it reacts to the mouse
    }
}
