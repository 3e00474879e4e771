using System;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.Audio;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Menu
{
    /// <summary>
    /// The row makers of the classic panel's pages: a toggle, a button, a value that steps through
    /// choices, and a slider. Each row ticks when hovered and shows its page's tooltip.
    /// </summary>
    public static class MenuControls
    {
        /// <summary>An on/off row: the switch shows what <paramref name="get"/> says, a left click runs <paramref name="click"/>.</summary>
        public static UIElement MakeToggle(string cheat, Color color, Func<bool> get, Action<UIMouseEvent> click)
        {
            MenuToggle toggle = new MenuToggle(() => cheat, get, color);
            return Wire(toggle, cheat, (e, _) => click(e), null);
        }

        /// <summary>
        /// Flips a setting from its row and plays the open or close sound of the new state.
        /// <paramref name="restore"/>: the setting is one of the client's saved ones, so the change is
        /// written at once and comes back on the next start (false for the game's own switches).
        /// </summary>
        public static void OnToggleClicked(UIMouseEvent evt, string cheat, ref bool field, bool restore = true)
        {
            field = !field;
            SoundEngine.PlaySound(field ? SoundID.MenuOpen : SoundID.MenuClose);
            if (restore)
                ClientSettings.Save();
        }

        /// <summary>A button row whose label is read every draw; the right click runs <paramref name="right"/> when there is one.</summary>
        public static UIElement MakeButton(string cheat, Color color, Func<string> text, Action left, Action right = null)
        {
            MenuSimpleItem item = new MenuSimpleItem(text, color);
            return Wire(item, cheat, (e, _) => left(), right == null ? null : (UIElement.MouseEvent)((e, _) => right()));
        }

        /// <summary>A row that shows its current value (<see cref="MenuListItem"/>): left click steps forward, right click back.</summary>
        public static UIElement MakeCycle(string cheat, Color color, Action<bool> step, Func<bool> disabled = null)
        {
            MenuListItem item = new MenuListItem(cheat, color, disabled);
            return Wire(item, cheat, (e, _) => { if (!item.DisableCondition()) { step(false); SoundEngine.PlaySound(SoundID.MenuTick); } },
                (e, _) => { if (!item.DisableCondition()) { step(true); SoundEngine.PlaySound(SoundID.MenuTick); } });
        }

        /// <summary>
        /// One step from <paramref name="value"/> within min..max, wrapping at both ends: forward from
        /// max gives min, back from min gives max. A value outside the range starts over at min.
        /// </summary>
        public static int Cycle(int value, int min, int max, bool back)
        {
            if (value < min || value > max)
                return min;
            if (back)
                return value <= min ? max : value - 1;
            return value >= max ? min : value + 1;
        }

        /// <summary>A slider row (0 to 1); <paramref name="sliderId"/> tells it from the other sliders of the panel.</summary>
        public static UIElement MakeSlider(string cheat, Color color, Func<string> text, Func<float> get, Action<float> set, int sliderId)
        {
            MenuSlider slider = new MenuSlider(text, get, set, null, sliderId, color);
            return Wire(slider, cheat, null, null);
        }

        /// <summary>While the row is hovered, its page's tooltip for <paramref name="cheat"/> shows.</summary>
        public static void ShowTooltip(UIElement element, string cheat)
        {
            if (!element.IsMouseHovering)
                return;
            string tooltip = CheatPanel.Tooltip(cheat);
            if (!string.IsNullOrEmpty(tooltip))
                Main.instance.MouseText(L10n.T(tooltip));
        }

        private static UIElement Wire(UIElement element, string cheat, UIElement.MouseEvent left, UIElement.MouseEvent right)
        {
            element.Width.Set(0f, 1f);
            element.Height.Set(CheatPanel.RowHeight, 0f);
            element.OnMouseOver += (a, b) => SoundEngine.PlaySound(SoundID.MenuTick);
            element.OnUpdate += e => ShowTooltip(e, cheat);
            if (left != null)
                element.OnLeftClick += left;
            if (right != null)
                element.OnRightClick += right;
            return element;
        }
    }

    /// <summary>Slider ids of the panel's rows that are built outside <see cref="MenuControls"/>.</summary>
    public static class ControlButton
    {
        /// <summary>The Music page's volume slider.</summary>
        public const int Panel = 6930;
    }
}
