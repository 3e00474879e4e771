using System;
using ImGuiNET;
using Microsoft.Xna.Framework;
using TerraAngel;
using TerraAngel.UI;

namespace IxbeLia.Plugins
{
    public static partial class PluginHost
    {
        /// <summary>
        /// After the game's draw, every frame: queued plugin work and the plugins' updates, then one
        /// ImGui frame with the overlay (while shown), the client windows and each plugin's own
        /// drawing over the game; what ImGui wants of the mouse and keyboard is kept for the next
        /// update.
        /// </summary>
        internal static void Draw(GameTime gameTime)
        {
            if (!Started || SystemOff)
                return;
            RunQueued();
            UpdateInFrame();

            double now = _clock.Elapsed.TotalSeconds;
            ImGuiIOPtr io = ImGui.GetIO();
            io.DeltaTime = (float)Math.Max(1.0 / 1000.0, now - _lastFrame);
            _lastFrame = now;
            Renderer.BeginFrame(io);
            try
            {
                ImGuiTheme.Refresh();
                if (OverlayVisible)
                    PluginOverlay.Draw(io);
                foreach (ClientWindow window in ClientLoader.MainRenderer.ClientWindows.ToArray())
                {
                    // Windows that follow the overlay show with it; the others are the HUD's and stay.
                    if (!window.IsEnabled || (window.IsGlobalToggle && !OverlayVisible))
                        continue;
                    try { window.Draw(io); }
                    catch (Exception ex) { PluginLog.ErrorOnce(window.Title + " (draw): " + ex.Message, ex); }
                }
                if (PluginLoader.AnyLoaded)
                    ForEachClientPlugin("overlay", plugin => plugin.DrawOverlay(io));
                _frameErrors = 0;
            }
            catch (Exception ex)
            {
                // A frame that breaks is logged; after a run of them the overlay is closed.
                PluginLog.ErrorOnce("Plugin overlay: " + ex.Message, ex);
                if (++_frameErrors >= 30)
                    OverlayVisible = false;
            }
            Renderer.EndFrame();

            bool shown = OverlayVisible || HudWindowShown();
            WantsMouse = shown && (io.WantCaptureMouse || CaptureGameMouse);
            WantsText = shown && io.WantTextInput;
        }
    }
}
