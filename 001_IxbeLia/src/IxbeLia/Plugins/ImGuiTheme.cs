/*
 * Key is "TerraAngel" when the setting is on and otherwise the current hub theme's name; Refresh
 * calls Apply whenever Key differs from _applied, and V turns an XNA color into ImGui's 0 to 1
 * floats with its own alpha.
 */
using ImGuiNET;
using IxbeLia.Core;
using IxbeLia.Hub;
using Microsoft.Xna.Framework;
using System.Numerics;
using Vector4 = System.Numerics.Vector4;

namespace IxbeLia.Plugins
{
    public static partial class ImGuiTheme
    {
        static string _applied;

        [Setting("ImGuiTerraAngelTheme")]
        public static bool TerraAngelTheme = false;

        // reapplies when the theme changes
        public static void Refresh()
        {
            if (_applied != Key) Apply();
        }

        static string Key => TerraAngelTheme ? "TerraAngel" : HubTheme.Current.Name;

        static Vector4 V(Color color, float alpha = 1f)
            => new Vector4(color.R / 255f, color.G / 255f, color.B / 255f, alpha);
    }
}
