using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Terraria;

namespace IxbeLia.Plugins
{
    public static class Screen
    {
        private static Vector2 DisplaySize => new Vector2(ImGuiNET.ImGui.GetIO().DisplaySize.X, ImGuiNET.ImGui.GetIO().DisplaySize.Y);

        /// <summary>
        /// Automatically decides to use normal screen or fullscreen map
        /// </summary>
        public static Vector2 WorldToScreenDynamic(Vector2 worldPoint)
        {
            if (!Main.mapFullscreen) 
            {
                return WorldToScreenWorld(worldPoint);
            }
            else
            {
                return WorldToScreenFullscreenMap(worldPoint);
            }
        }
        /// <summary>
        /// Automatically decides to use normal screen or fullscreen map
        /// </summary>
        public static Vector2 ScreenToWorldDynamic(Vector2 screenPoint)
        {
            if (!Main.mapFullscreen)
            {
                return ScreenToWorldWorld(screenPoint);
            }
            else
            {
                return ScreenToWorldFullscreenMap(screenPoint);
            }
        }

        #region Conversion methods

        /// <summary>
        /// Converts world position to screen position
        /// </summary>
        public static Vector2 WorldToScreenWorld(Vector2 worldPosition)
        {
            return Vector2.Transform(worldPosition - Main.screenPosition, Main.GameViewMatrix.ZoomMatrix);
        }

        /// <summary>
        /// Converts screen position to world position
        /// </summary>
        public static Vector2 ScreenToWorldWorld(Vector2 screenPosition)
        {
            return Vector2.Transform(screenPosition, Matrix.Invert(Main.GameViewMatrix.ZoomMatrix)) + Main.screenPosition;
        }

        /// <summary>
        /// Converts world map position to screen position
        /// </summary>
        public static Vector2 WorldToScreenFullscreenMap(Vector2 worldPoint)
        {
            return (worldPoint / 16f - Main.mapFullscreenPos) * Main.mapFullscreenScale + DisplaySize / 2f;
        }
        /// <summary>
        /// Converts screen position to world map position
        /// </summary>
        public static Vector2 ScreenToWorldFullscreenMap(Vector2 screenPoint)
        {
            return ((screenPoint - DisplaySize / 2f) / Main.mapFullscreenScale + Main.mapFullscreenPos) * 16f;
        }
        #endregion
    }
}
