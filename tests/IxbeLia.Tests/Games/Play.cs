using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IxbeLia.Core;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;
using Xunit;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace IxbeLia.Tests.Games
{
    /// <summary>
    /// Plays the client after the shared headless start, frame by frame as the game runs it:
    /// the client's update and in-game draw, with the screen read back through the stand-in's
    /// draw trace, clicks and keys put where the game reads them, and the chat kept.
    /// </summary>
    static class Play
    {
        /// <summary>Each frame's drawn strings, as the stand-in writes them.</summary>
        static readonly string TracePath = Path.Combine(Path.GetTempPath(), "IxbeLia.Tests-trace-" + Guid.NewGuid().ToString("N") + ".txt");

        /// <summary>Set before anything draws, since the stand-in reads it once.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void TraceTheScreen()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE")))
                Environment.SetEnvironmentVariable("IXBELIA_DRAW_TRACE", TracePath);
        }

        static readonly StringWriter chat = new StringWriter();

        /// <summary>In the stand-in's blank world with the panel closed, the screen on the player and the mouse in its middle.</summary>
        public static void InWorld()
        {
            HeadlessRun.InWorld();
            Main.screenPosition = Main.LocalPlayer.Center - new Vector2(Main.screenWidth, Main.screenHeight) / 2f;
            Mouse(Main.screenWidth / 2, Main.screenHeight / 2, false);
            Main.keyState = new KeyboardState();
        }

        /// <summary>Back to the menu as the player leaves a world, with one frame there for the games to let go of it.</summary>
        public static void Leave()
        {
            if (Main.gameMenu) return;
            WorldGen.SaveAndQuit();
            Frame();
        }

        /// <summary>A chat line typed and sent; what the chat showed.</summary>
        public static string Chat(string line) => HeadlessRun.Chat(line);

        /// <summary>One frame: the client's update, then the in-game draw, then the trace.</summary>
        public static void Frame()
        {
            TextWriter output = Console.Out;
            Console.SetOut(chat);
            try
            {
                ClientLifecycle.Update();
                Main.timeForVisualEffects += 1;
                Main.GameUpdateCount++;
                Main.spriteBatch.Begin();
                if (Main.gameMenu) ClientLifecycle.DrawMenu();
                else ClientLifecycle.DrawInGame();
                Main.spriteBatch.End();
                DrawTrace.EndFrame();
            }
            finally { Console.SetOut(output); }
        }

        /// <summary>Frames until the condition holds or the time runs out; what the chat showed meanwhile.</summary>
        public static string Until(Func<bool> done, double seconds = 30)
        {
            chat.GetStringBuilder().Clear();
            TextWriter output = Console.Out;
            Console.SetOut(chat);
            try
            {
                var clock = Stopwatch.StartNew();
                while (!done() && clock.Elapsed.TotalSeconds < seconds)
                {
                    Frame();
                    Thread.Sleep(4);
                }
            }
            finally { Console.SetOut(output); }
            return chat.ToString();
        }

        /// <summary>Frames for a while.</summary>
        public static void For(double seconds) => Until(() => false, seconds);

        /// <summary>The strings drawn in the last frame, each with where it was drawn.</summary>
        static (int X, int Y, string Text)[] Screen => File.Exists(TracePath)
            ? File.ReadAllLines(TracePath).Select(l => l.Split(new[] { ' ' }, 3)).Where(p => p.Length == 3)
                .Select(p => (int.Parse(p[0]), int.Parse(p[1]), p[2])).ToArray()
            : new (int, int, string)[0];

        /// <summary>Something on the screen reads this.</summary>
        public static bool Shows(string text) => Screen.Any(s => s.Text.Contains(text));

        /// <summary>Clicks on the label drawn with exactly this text.</summary>
        public static void Click(string label)
        {
            Frame();
            var at = Screen.Where(s => s.Text == label).ToArray();
            Assert.True(at.Length > 0, "Nothing on the screen reads " + label);
            Mouse(at[0].X + 4, at[0].Y + 6, false);
            Frame();
            Mouse(at[0].X + 4, at[0].Y + 6, true);
            Frame();
            Mouse(at[0].X + 4, at[0].Y + 6, false);
            Frame();
        }

        /// <summary>Presses keys for a frame and lets them go the next.</summary>
        public static void Key(params Keys[] keys)
        {
            Main.keyState = new KeyboardState(keys);
            Frame();
            Main.keyState = new KeyboardState();
            Frame();
        }

        static void Mouse(int x, int y, bool down)
        {
            Main.mouseX = PlayerInput.MouseX = x;
            Main.mouseY = PlayerInput.MouseY = y;
            Main.mouseLeftRelease = !Main.mouseLeft;
            Main.mouseLeft = down;
        }

        /// <summary>The world's blocks of the given kinds within a distance of the mouse.</summary>
        public static int Blocks(Func<ushort, bool> kind, int reach = 40)
        {
            Point at = Main.MouseWorld.ToTileCoordinates();
            int count = 0;
            for (int x = at.X - reach; x <= at.X + reach; x++)
                for (int y = at.Y - reach; y <= at.Y + reach; y++)
                    if (WorldGen.InWorld(x, y) && Main.tile[x, y].active() && kind(Main.tile[x, y].type)) count++;
            return count;
        }
    }
}
