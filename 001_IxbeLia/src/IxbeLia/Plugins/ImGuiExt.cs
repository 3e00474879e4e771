using ImGuiNET;
using Microsoft.Xna.Framework;

namespace IxbeLia.Plugins
{
    /// <summary>Small ImGui helpers for the overlay and for plugins.</summary>
    public static class ImGuiExt
    {
        /// <summary>An XNA color as ImGui's packed color.</summary>
        public static uint ToImGui(this Color color) => color.PackedValue;

        public static void TextColored(string text, Color color)
        {
            ImGui.PushStyleColor(ImGuiCol.Text, color.PackedValue);
            ImGui.TextUnformatted(text ?? "");
            ImGui.PopStyleColor();
        }

        /// <summary>A grey (?) that shows the text in a tooltip while hovered.</summary>
        public static void HelpMarker(string text)
        {
            ImGui.SameLine();
            ImGui.TextDisabled("(?)");
            if (!ImGui.IsItemHovered())
                return;
            ImGui.BeginTooltip();
            ImGui.PushTextWrapPos(ImGui.GetFontSize() * 35f);
            ImGui.TextUnformatted(text ?? "");
            ImGui.PopTextWrapPos();
            ImGui.EndTooltip();
        }
    }
}
