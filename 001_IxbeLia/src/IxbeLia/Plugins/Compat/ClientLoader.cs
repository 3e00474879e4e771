using System;
using Microsoft.Xna.Framework;
using TerraAngel.Graphics;
using TerraAngel.UI.ClientWindows.Console;

namespace TerraAngel
{
    /// <summary>
    /// The plugin API's loader (what TerraAngel plugins and packs call): the plugin console, its
    /// window, and the renderer that keeps the client windows. IxbeLia is the loader here.
    /// </summary>
    public static class ClientLoader
    {
        /// <summary>The console window plugins write to and add commands to.</summary>
        public static ConsoleWindow ConsoleWindow { get; } = new ConsoleWindow();

        /// <summary>The windows shown through ImGui, and the textures bound for it.</summary>
        public static ClientRenderer MainRenderer { get; } = new ClientRenderer();

        /// <summary>The plugin console, by static calls.</summary>
        public static class Console
        {
            public static void WriteLine(string text) => ConsoleWindow.WriteLine(text, Color.White);

            public static void WriteLine(string text, Color color) => ConsoleWindow.WriteLine(text, color);

            public static void WriteError(string text) => ConsoleWindow.WriteLine(text, new Color(255, 110, 110));

            public static void AddCommand(string name, Action<ConsoleCommandArgs> action, string help) => ConsoleWindow.AddCommand(name, action, help);
        }
    }
}
