/*
 * Shows a modal HSL picker for one HubFeature at a time. Open records the feature, its color as
 * the one Cancel restores, and that color's HSL. Draw, called each frame while open, centres a
 * 380×250 box, marks it as the input popup and draws three sliders. Moving a slider rebuilds RGB
 * from the stored HSL and pushes it live through SetColor. Close runs ColorDone to keep the color
 * or restores the first one, then clears the popup state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The color picker of a color feature: hue, saturation and lightness sliders over the panel. The
    /// color changes live; Done keeps it (and saves through the feature), Cancel puts the first one back.
    /// </summary>
    internal static class HubColorPicker
    {
        private static HubFeature _feature;
        private static Color _start;
        /// <summary>
        /// HSL is kept on its own rather than read back from the color each frame, so a slider
        /// doesn't jump when the RGB round trip loses a channel, as hue is lost at zero saturation.
        /// </summary>
        private static Vector3 _hsl;

        private static HubTheme Theme => HubTheme.Current;

        public static bool IsOpen => _feature != null;

        public static void Open(HubFeature feature)
        {
            _feature = feature;
            // A feature without GetColor starts from white.
            _start = feature.GetColor?.Invoke() ?? Color.White;
            _hsl = Main.rgbToHsl(_start);
        }

        public static void Close(bool keep)
        {
            // Closing when nothing is open does nothing.
            if (_feature == null) return;
            if (keep) _feature.ColorDone?.Invoke();
            else _feature.SetColor?.Invoke(_start);
            _feature = null;
            HubInput.PopupOpen = false;
            HubInput.Popup = Rectangle.Empty;
            HubInput.Sound(SoundID.MenuClose);
        }

        private static void Set(Color color)
        {
            _feature.SetColor?.Invoke(color);
            // Every live change also calls HubPrefs.Changed, not only Done.
            HubPrefs.Changed();
        }

        public static void Draw(SpriteBatch sb)
        {
            if (_feature == null) return;
            Viewport view = Main.instance.GraphicsDevice.Viewport;
            // The screen size is taken in panel units: pixels divided by the game's UI scale and
            // the panel scale. For example, 1920 wide at both scales 1 puts the box at x = (1920 -
            // 380) / 2 = 770.
            float screenW = view.Width / Main.UIScale / HubInput.Scale, screenH = view.Height / Main.UIScale / HubInput.Scale;
            Rectangle box = new Rectangle((int)(screenW - 380) / 2, (int)(screenH - 250) / 2, 380, 250);
            HubInput.PopupOpen = true;
            HubInput.Popup = box;
            // The finally below always pairs this with DrawingPopup(false), even if drawing
            // throws.
            HubInput.DrawingPopup(true);
            try
            {
                HubKit.Panel(sb, box, Theme.Window, Color.Black);
                if (HubInput.In(box)) HubInput.Hover("picker:box");
                HubKit.Text(sb, _feature.Title, box.X + 16, box.Y + 14, Theme.Accent, 0.86f, 250);
                Color now = _feature.GetColor?.Invoke() ?? Color.White;
                HubKit.Box(sb, new Rectangle(box.Right - 76, box.Y + 10, 60, 30), now);
                string[] names = { "Hue", "Saturation", "Lightness" };
                for (int i = 0; i < 3; i++)
                {
                    int y = box.Y + 54 + i * 44;
                    HubKit.Text(sb, names[i], box.X + 16, y, Theme.Muted, 0.7f);
                    // The loop variable is copied, so each slider's lambda keeps its own channel.
                    int channel = i;
                    // The last argument maps a track position to the color it would give, with the
                    // other two channels held at their current values.
                    float? moved = HubKit.Slider(sb, "picker:" + i, new Rectangle(box.X + 16, y + 18, box.Width - 32, 16), _hsl.Get(channel), true, ref ClientHub.SliderDrag,
                        at => Main.hslToRgb(channel == 0 ? at : _hsl.X, channel == 1 ? at : _hsl.Y, channel == 2 ? at : _hsl.Z));
                    if (moved.HasValue)
                    {
                        _hsl = _hsl.With(channel, moved.Value);
                        Set(Main.hslToRgb(_hsl.X, _hsl.Y, _hsl.Z));
                    }
                }
                // Three equal buttons fill the box with 16 margins and 8 gaps: (380 - 48) / 3 =
                // 110.
                int by = box.Bottom - 46, bw = (box.Width - 48) / 3;
                if (HubKit.Button(sb, "picker:default", new Rectangle(box.X + 16, by, bw, 30), "Default", Theme.Card))
                {
                    Set(_feature.DefaultColor);
                    // HSL is synced to the default so the sliders show it on the next frame.
                    _hsl = Main.rgbToHsl(_feature.DefaultColor);
                }
                // Because of the else, at most one of Cancel or Done acts per frame; after Cancel
                // the feature is null anyway.
                if (HubKit.Button(sb, "picker:cancel", new Rectangle(box.X + 24 + bw, by, bw, 30), "Cancel", Theme.Card))
                    Close(false);
                else if (HubKit.Button(sb, "picker:done", new Rectangle(box.X + 32 + bw * 2, by, bw, 30), "Done", Theme.Slot))
                    Close(true);
            }
            finally
            {
                HubInput.DrawingPopup(false);
            }
        }

        /// <summary>
        /// Channel 0 is X, 1 is Y and anything else reads Z. With returns the vector unchanged for
        /// an index outside 0 to 2.
        /// </summary>
        private static float Get(this Vector3 v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

        private static Vector3 With(this Vector3 v, int i, float value) => new Vector3(i == 0 ? value : v.X, i == 1 ? value : v.Y, i == 2 ? value : v.Z);
    }
}
