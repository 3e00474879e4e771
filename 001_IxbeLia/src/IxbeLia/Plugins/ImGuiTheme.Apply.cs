/*
 * Rebuilds ImGui's style on every call from the dark preset with rounded windows and frames. For
 * the TerraAngel look it stops there; otherwise it overwrites a set of colors with ones taken from
 * the current panel theme. Key is recorded in _applied before anything else.
 */
using ImGuiNET;
using IxbeLia.Hub;
using Microsoft.Xna.Framework;

namespace IxbeLia.Plugins
{
    public static partial class ImGuiTheme
    {
        /// <summary>The overlay's colors: the panel theme's, or ImGui's own dark style for the TerraAngel look.</summary>
        public static void Apply()
        {
            _applied = Key;
            ImGuiStylePtr style = ImGui.GetStyle();
            // Resetting to the dark preset first means colors from an earlier theme don't linger,
            // and every color not set below keeps the preset's value.
            ImGui.StyleColorsDark();
            // The rounding is set before the return, so it applies to both looks.
            style.WindowRounding = 6f;
            style.FrameRounding = 4f;
            if (TerraAngelTheme)
                return;
            HubTheme theme = HubTheme.Current;
            // Colors is indexed by ImGuiCol, and writing through it changes the live style.
            var colors = style.Colors;
            colors[(int)ImGuiCol.WindowBg] = V(theme.Window, 0.96f);
            colors[(int)ImGuiCol.ChildBg] = V(theme.Card, 0.6f);
            colors[(int)ImGuiCol.PopupBg] = V(theme.Window, 0.98f);
            colors[(int)ImGuiCol.MenuBarBg] = V(theme.Sidebar);
            colors[(int)ImGuiCol.TitleBg] = V(theme.Sidebar);
            colors[(int)ImGuiCol.TitleBgActive] = V(theme.Accent, 0.85f);
            colors[(int)ImGuiCol.FrameBg] = V(theme.Slot);
            colors[(int)ImGuiCol.FrameBgHovered] = V(theme.CardHover);
            colors[(int)ImGuiCol.Button] = V(theme.Slot);
            colors[(int)ImGuiCol.ButtonHovered] = V(theme.CardHover);
            colors[(int)ImGuiCol.ButtonActive] = V(theme.Accent);
            colors[(int)ImGuiCol.Header] = V(theme.Card);
            colors[(int)ImGuiCol.HeaderHovered] = V(theme.CardHover);
            colors[(int)ImGuiCol.Tab] = V(theme.Card);
            colors[(int)ImGuiCol.TabHovered] = V(theme.CardHover);
            colors[(int)ImGuiCol.TabSelected] = V(theme.Accent, 0.8f);
            colors[(int)ImGuiCol.CheckMark] = V(theme.Accent);
            colors[(int)ImGuiCol.SliderGrab] = V(theme.Accent);
            colors[(int)ImGuiCol.Text] = V(theme.Text);
            colors[(int)ImGuiCol.TextDisabled] = V(theme.Muted);
        }
    }
}
