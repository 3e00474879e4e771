/*
 * Feeds the game's keyboard, typed characters and mouse into ImGui's input queue on each Feed
 * call, but only after Listen has been called. Each call sends the current up or down state of
 * every key in a fixed table, the modifier flags, the pointer position, three buttons and the
 * wheel movement since the last call. Typed characters are sent only while ImGui has a text field
 * focused.
 */
using System.Collections.Generic;
using ImGuiNET;
using Microsoft.Xna.Framework.Input;
using Terraria;

namespace IxbeLia.Plugins
{
    /// <summary>The game's keyboard, typed text and mouse, fed into ImGui once a frame before it starts.</summary>
    internal static class ImGuiInput
    {
        /// <summary>
        /// Stays false until Listen runs; until then Feed does nothing.
        /// </summary>
        private static bool _listening;
        /// <summary>
        /// The cumulative wheel value read last time, so only the change is sent.
        /// </summary>
        private static int _lastWheel;
        /// <summary>
        /// Only these keys reach ImGui as keys. The letters are the ones behind ImGui's select-all,
        /// copy, paste, cut, undo and redo shortcuts; other keys reach it only as typed text.
        /// </summary>
        private static readonly Dictionary<Keys, ImGuiKey> _keys = new Dictionary<Keys, ImGuiKey>
        {
            { Keys.Tab, ImGuiKey.Tab }, { Keys.Left, ImGuiKey.LeftArrow }, { Keys.Right, ImGuiKey.RightArrow },
            { Keys.Up, ImGuiKey.UpArrow }, { Keys.Down, ImGuiKey.DownArrow }, { Keys.PageUp, ImGuiKey.PageUp },
            { Keys.PageDown, ImGuiKey.PageDown }, { Keys.Home, ImGuiKey.Home }, { Keys.End, ImGuiKey.End },
            { Keys.Delete, ImGuiKey.Delete }, { Keys.Back, ImGuiKey.Backspace }, { Keys.Enter, ImGuiKey.Enter },
            { Keys.Escape, ImGuiKey.Escape }, { Keys.Space, ImGuiKey.Space }, { Keys.A, ImGuiKey.A },
            { Keys.C, ImGuiKey.C }, { Keys.V, ImGuiKey.V }, { Keys.X, ImGuiKey.X }, { Keys.Y, ImGuiKey.Y }, { Keys.Z, ImGuiKey.Z },
            { Keys.LeftControl, ImGuiKey.LeftCtrl }, { Keys.RightControl, ImGuiKey.RightCtrl },
            { Keys.LeftShift, ImGuiKey.LeftShift }, { Keys.RightShift, ImGuiKey.RightShift },
            { Keys.LeftAlt, ImGuiKey.LeftAlt }, { Keys.RightAlt, ImGuiKey.RightAlt },
        };

        /// <summary>From now on each frame's input goes to ImGui.</summary>
        public static void Listen()
        {
            _listening = true;
            // Takes the current wheel value as the baseline, so the first frame fed shows no jump
            // for scrolling done earlier.
            _lastWheel = Mouse.GetState().ScrollWheelValue;
        }

        /// <summary>This frame's input, handed to ImGui.</summary>
        public static void Feed(ImGuiIOPtr io)
        {
            if (!_listening)
                return;
            KeyboardState keys = Keyboard.GetState();
            foreach (KeyValuePair<Keys, ImGuiKey> key in _keys)
                io.AddKeyEvent(key.Value, keys.IsKeyDown(key.Key));
            // Either the left or the right key sets a modifier.
            io.AddKeyEvent(ImGuiKey.ModCtrl, keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl));
            io.AddKeyEvent(ImGuiKey.ModShift, keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift));
            io.AddKeyEvent(ImGuiKey.ModAlt, keys.IsKeyDown(Keys.LeftAlt) || keys.IsKeyDown(Keys.RightAlt));

            // Text goes to ImGui only while one of its fields has focus.
            if (io.WantTextInput)
                foreach (char c in Main.GetInputText(""))
                    if (!char.IsControl(c))
                        io.AddInputCharacter(c);

            MouseState mouse = Mouse.GetState();
            io.AddMousePosEvent(mouse.X, mouse.Y);
            // ImGui's buttons 0, 1 and 2 are the left, right and middle buttons.
            io.AddMouseButtonEvent(0, mouse.LeftButton == ButtonState.Pressed);
            io.AddMouseButtonEvent(1, mouse.RightButton == ButtonState.Pressed);
            io.AddMouseButtonEvent(2, mouse.MiddleButton == ButtonState.Pressed);
            // Divides by 120 units per notch, so a change of +240 scrolls two steps up.
            io.AddMouseWheelEvent(0f, (mouse.ScrollWheelValue - _lastWheel) / 120f);
            _lastWheel = mouse.ScrollWheelValue;
        }
    }
}
