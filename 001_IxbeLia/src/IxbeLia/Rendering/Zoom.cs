/*
 * Lets the game view zoom out below normal size down to a set minimum, and sets the zoom from a
 * chat command.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;
using Terraria.GameContent;
using Terraria.IO;
using IxbeLia.Core;

namespace IxbeLia.Rendering
{
    public static class Zoom
    {
        public const float LowestZoom = 0.1f;

        [Setting("ExtendedZoomOut")]
        public static bool Enabled = false;

        [Setting("ExtendedZoomMin", Min = LowestZoom, Max = 1.0)]
        public static float MinZoom = 0.35f;

        /// <summary>
        /// When off, the minimum is 1, normal size.
        /// </summary>
        public static float Min => Enabled ? MathHelper.Clamp(MinZoom, LowestZoom, 1f) : 1f;

        public static bool ZoomedOut => !Main.gameMenu && Main.GameViewMatrix.Zoom.X < 0.999f;

        public static void SetEnabled(bool on)
        {
            Enabled = on;
            // Turning off only pulls a zoomed-out target back to 1; a zoom-in above 1 is kept.
            if (on)
                Main.GameZoomTarget = Min;
            else if (Main.GameZoomTarget < 1f)
                Main.GameZoomTarget = 1f;
            ClientSettings.Save();
        }

        // Reads a percentage (100 = normal size), from 10 to 200.
        internal static void ZoomCommand(CommandContext command)
        {
            var all = command.Parts;
            // Accepts "50", "50%" or "37,5" (read as 37.5).
            if (all.Length < 2 || !float.TryParse(all[1].TrimEnd('%').Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out float steps))
            {
                ClientChat.Notice("Zoom: " + Math.Round(Main.GameZoomTarget * 100f) + "%  (minimum " + Math.Round(Min * 100f)
                    + "%). Usage: .zoom <" + Math.Round(10.0) + "-200>");
                return;
            }
            // Clamped to 0.1 to 2, e.g. 300 becomes 2.
            float level = MathHelper.Clamp(steps / 100f, 0.1f, 2f);
            if (level < 1f)
            {
                Enabled = true;
                // Zooming below the minimum lowers it, e.g. 20 sets MinZoom from 0.35 to 0.2.
                if (level < MinZoom)
                    MinZoom = level;
                ClientSettings.Save();
            }
            Main.GameZoomTarget = level;
            ClientChat.Notice("Zoom: " + Math.Round(level * 100f) + "%");
        }
    }
}
