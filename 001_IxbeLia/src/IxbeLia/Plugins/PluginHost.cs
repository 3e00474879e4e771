/*
 * Runs client plugins inside the game's frame. AfterInput starts the ImGui layer once the game's
 * async load completes, then reads overlay and window hotkeys and strips mouse and text input from
 * the game while the UI wants them. UpdateInFrame loads enabled plugins on its first run, then
 * updates plugins, tools and client windows. Plugin callbacks go through ForEachClientPlugin,
 * which logs each failure and repairs a SpriteBatch or render target left behind. Actions queued
 * from any thread wait under a lock until RunQueued drains them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using IxbeLia.Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;
using TerraAngel;
using TerraAngel.Tools;
using TerraAngel.UI;

namespace IxbeLia.Plugins
{
    public static partial class PluginHost
    {
        /// <summary>
        /// Saved as PluginsOff; while true, AfterInput returns at once, so nothing starts or takes
        /// input.
        /// </summary>
        [Setting("PluginsOff")]
        public static bool SystemOff;

        public static bool Started { get; private set; }
        public static string StartError { get; private set; }

        public static bool OverlayVisible = false;
        [Setting("PluginOverlayKey")]
        public static string OverlayKey = "Insert";

        public static bool CaptureGameMouse = false;

        private static readonly Queue<Action> _beforeFrame = new Queue<Action>();

        internal static ImGuiRenderer Renderer { get; private set; }
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static double _lastFrame;
        private static int _frameErrors;
        /// <summary>
        /// Cleared when the system is switched off after starting, so switching it back on loads
        /// enabled plugins again.
        /// </summary>
        private static bool _pluginsLoaded;

        /// <summary>
        /// Limits Start to one attempt; SetSystemOn clears it only while unstarted, so switching
        /// off and on retries a failed start.
        /// </summary>
        private static bool _tried;
        public static void SetSystemOn(bool on)
        {
            // Requesting the current state returns without saving.
            if (on == !SystemOff) return;

            SystemOff = !on;
            if (!on)
            {
                OverlayVisible = false;
                WantsMouse = false;
                WantsText = false;
                CaptureGameMouse = false;
                // Only plugins are unloaded; Started stays true, so the renderer and Draw hook
                // stay in place.
                if (Started)
                {
                    PluginLoader.UnloadAll();
                    _pluginsLoaded = false;
                }
            }
            else if (!Started)
            {
                _tried = false;
            }

            ClientSettings.Save();
        }

        public static bool WantsMouse { get; private set; }
        public static bool WantsText { get; private set; }

        public static void BeforeNextFrame(Action action)
        {
            lock (_beforeFrame) _beforeFrame.Enqueue(action);
        }

        public static void AfterInput()
        {
            if (Main.dedServ || SystemOff) return;

            if (!Started)
            {
                // After a failed Start, _tried stays set, so later frames return here and
                // StartError keeps the reason.
                if (_tried || !Main._isAsyncLoadComplete) return;
                Start();
                if (!Started) return;
            }

            HandleKeys();
            BlockGameInput();
        }

        private static void UpdateInFrame()
        {
            if (!_pluginsLoaded)
            {
                // Set before LoadEnabled, so a load that throws is not repeated every frame.
                _pluginsLoaded = true;
                PluginLoader.LoadEnabled();
            }

            PluginLoader.Update();
            ToolManager.Update(ToolUpdatedHere);

            // ToArray snapshots the list, so an Update that adds or removes windows cannot break
            // the loop; one window's exception does not stop the others.
            foreach (ClientWindow window in ClientLoader.MainRenderer.ClientWindows.ToArray())
            {
                try { window.Update(); }
                catch (Exception ex) { PluginLog.ErrorOnce(window.Title + " (update): " + ex.Message, ex); }
            }
        }

        private static bool ToolUpdatedHere(Tool tool)
        {
            // Returns false when a loaded plugin with HasOwnToolWindow comes from the tool's own
            // assembly, e.g. a tool defined in that plugin's DLL; tools from any other assembly
            // return true.
            Assembly home = tool.GetType().Assembly;
            foreach (ClientPlugin plugin in PluginLoader.LoadedClientPlugins())
            {
                if (plugin.HasOwnToolWindow && plugin.GetType().Assembly == home) return false;
            }
            return true;
        }

        private static void Start()
        {
            // Set first, so a failed native load or a throwing step still uses up the one attempt.
            _tried = true;
            if (!ImGuiNativeLoader.EnsureLoaded())
            {
                StartError = "ImGui could not start: " + ImGuiNativeLoader.Error;
                return;
            }

            try
            {
                PluginHost.Renderer = new ImGuiRenderer(Main.instance.GraphicsDevice, System.IO.Path.Combine(ClientSettings.IxbeLiaFolder, "imgui.ini"));

                ImGuiInput.Listen();
                ClientLoader.MainRenderer.AddWindow(ClientLoader.ConsoleWindow);
                PluginConsoleCommands.Register();
                Main.OnPostDraw += Draw;
                Main.instance.Exiting += (s, ev) => PluginLoader.UnloadAll();
                // Set last, so any exception above leaves the host unstarted with StartError
                // filled.
                Started = true;
            }
            catch (Exception ex)
            {
                StartError = "ImGui could not start: " + ex.Message;
                ClientLog.LogException(ex);
                Started = false;
            }
        }

        private static KeyboardState _oldKeys;

        private static void HandleKeys()
        {
            KeyboardState now = Keyboard.GetState();
            // The stored state is replaced before any early return, so a key held while typing is
            // not taken as a fresh press when typing ends.
            KeyboardState old = _oldKeys;
            _oldKeys = now;

            if (!Main.hasFocus || WantsText || Main.drawingPlayerChat || Main.editSign || Main.editChest || PlayerInput.WritingText || Main.CurrentInputTextTakerOverride != null) return;

            // Any held Ctrl, Shift or left Alt suppresses every hotkey; right Alt is not checked.
            if (now.IsKeyDown(Keys.LeftControl) || now.IsKeyDown(Keys.RightControl) || now.IsKeyDown(Keys.LeftShift) || now.IsKeyDown(Keys.RightShift) || now.IsKeyDown(Keys.LeftAlt)) return;

            // Acts on the press edge only: with OverlayKey "Insert", holding Insert toggles once,
            // not every frame.
            if (Enum.TryParse(OverlayKey, true, out Keys key) && key != Keys.None && now.IsKeyDown(key) && !old.IsKeyDown(key))
            {
                ToggleOverlay();
            }

            foreach (ClientWindow window in ClientLoader.MainRenderer.ClientWindows.ToArray())
            {
                if (window.ToggleKey != Keys.None && now.IsKeyDown(window.ToggleKey) && !old.IsKeyDown(window.ToggleKey))
                {
                    // ToArray guards the loop against OnShow or OnHide changing the window list.
                    SetWindowShown(window, !window.IsEnabled);
                }
            }
        }

        public static void ToggleOverlay()
        {
            OverlayVisible = !OverlayVisible;
        }

        public static void SetWindowShown(ClientWindow window, bool shown)
        {
            // Callbacks fire only on a real change; IsEnabled is set first and stays set even if
            // the callback throws.
            if (window.IsEnabled == shown) return;
            window.IsEnabled = shown;
            try
            {
                if (shown) window.OnShow(); else window.OnHide();
            }
            catch (Exception ex)
            {
                PluginLog.ErrorOnce(window.Title + ": " + ex.Message, ex);
            }
        }

        private static void BlockGameInput()
        {
            // Clearing buttons, release flags, triggers and scroll deltas keeps clicks and
            // scrolling on the UI from reaching the game.
            if (WantsMouse)
            {
                Main.mouseLeft = false;
                Main.mouseRight = false;
                Main.mouseLeftRelease = false;
                Main.mouseRightRelease = false;
                PlayerInput.Triggers.Current.MouseLeft = false;
                PlayerInput.Triggers.Current.MouseRight = false;
                PlayerInput.Triggers.JustPressed.MouseLeft = false;
                PlayerInput.Triggers.JustPressed.MouseRight = false;
                PlayerInput.ScrollWheelDelta = 0;
                PlayerInput.ScrollWheelDeltaForUI = 0;
                if (Main.LocalPlayer != null) Main.LocalPlayer.mouseInterface = true;
            }

            if (WantsText)
            {
                PlayerInput.WritingText = true;
                Main.chatRelease = false;
            }
        }

        /// <summary>
        /// Graphics are restored after every plugin, even one that threw, so one plugin's leftover
        /// drawing state does not reach the next.
        /// </summary>
        private static void ForEachClientPlugin(string what, Action<ClientPlugin> action)
        {
            foreach (ClientPlugin plugin in PluginLoader.LoadedClientPlugins())
            {
                try
                {
                    action(plugin);
                }
                catch (Exception ex)
                {
                    PluginLog.ErrorOnce(plugin.Name + " (" + what + "): " + ex.Message, ex);
                }
                RestoreGraphics(plugin.Name + " (" + what + ")");
            }
        }

        /// <summary>
        /// Private Begin/End flag of SpriteBatch under either of two field names; if neither exists
        /// the field is null and the open-batch check is skipped.
        /// </summary>
        private static readonly FieldInfo _spriteBatchBegun = typeof(SpriteBatch).GetField("inBeginEndPair", BindingFlags.Instance | BindingFlags.NonPublic)
            ?? typeof(SpriteBatch).GetField("beginCalled", BindingFlags.Instance | BindingFlags.NonPublic);

        private static void RestoreGraphics(string who)
        {
            try
            {
                if (_spriteBatchBegun != null && (bool)_spriteBatchBegun.GetValue(Main.spriteBatch))
                {
                    Main.spriteBatch.End();
                    PluginLog.ErrorOnce(who + " left the SpriteBatch open: it was closed.", null);
                }

                GraphicsDevice device = Main.instance.GraphicsDevice;
                // A bound render target is cleared so later drawing goes to the back buffer.
                if (device.GetRenderTargets().Length != 0)
                {
                    device.SetRenderTarget(null);
                }
            }
            catch (Exception ex)
            {
                PluginLog.ErrorOnce("Restoring the graphics state after " + who + ": " + ex.Message, ex);
            }
        }

        private static bool HudWindowShown()
        {
            foreach (ClientWindow window in ClientLoader.MainRenderer.ClientWindows)
                if (window.IsEnabled && !window.IsGlobalToggle) return true;
            return false;
        }

        private static void RunQueued()
        {
            // Each action is dequeued under the lock but run outside it, so it may call
            // BeforeNextFrame; such an action runs in this same drain because the loop checks the
            // queue again.
            while (true)
            {
                Action action;
                lock (_beforeFrame)
                {
                    if (_beforeFrame.Count == 0) break;
                    action = _beforeFrame.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    PluginLog.Error("Queued plugin action: " + ex.Message, ex);
                }
            }
        }

        public static void BeforeGameDraw()
        {
            // Skipped until the host has started and a plugin is loaded.
            if (!Started || !PluginLoader.AnyLoaded) return;
            ForEachClientPlugin("before game draw", plugin => plugin.BeforeGameDraw());
        }

        public static void OnEnterWorld()
        {
            if (!Started) return;
            // Unlike ForEachClientPlugin, this loop does not restore graphics and reports failures
            // through PluginLog.Error instead of ErrorOnce.
            foreach (ClientPlugin plugin in PluginLoader.LoadedClientPlugins())
            {
                try
                {
                    plugin.OnEnterWorld();
                }
                catch (Exception ex)
                {
                    PluginLog.Error(plugin.Name + " (enter world): " + ex.Message, ex);
                }
            }
        }
    }
}
