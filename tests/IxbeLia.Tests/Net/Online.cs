using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.UI;
using Xunit;

namespace IxbeLia.Tests.Net
{
    /// <summary>
    /// The client after the shared headless start, run frame by frame as the game runs it (the game's
    /// update and draw, with its connection), against the game server stand-in; a second client runs
    /// as a process of its own where a job needs two.
    /// </summary>
    static class Online
    {
        static readonly MethodInfo update = typeof(Main).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo draw = typeof(Main).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo children = typeof(UIElement).GetField("Elements", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly StringWriter chat = new StringWriter();

        /// <summary>A server stand-in on a free port of this machine.</summary>
        public static GameServer.Server Server(Action<GameServer.Server> options = null)
        {
            var server = new GameServer.Server(0);
            options?.Invoke(server);
            return server.Start();
        }

        /// <summary>One game frame: update, then draw; what the chat showed goes to <see cref="Until"/>.</summary>
        public static void Frame()
        {
            HeadlessRun.Output.ToString();
            TextWriter output = Console.Out;
            Console.SetOut(chat);
            try
            {
                var time = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(166667));
                update.Invoke(Main.instance, new object[] { time });
                draw.Invoke(Main.instance, new object[] { time });
                DrawTrace.EndFrame();
            }
            finally { Console.SetOut(output); }
        }

        /// <summary>Frames until the condition holds or the time runs out; what the chat showed meanwhile.</summary>
        public static string Until(Func<bool> done, double seconds = 15)
        {
            chat.GetStringBuilder().Clear();
            var clock = Stopwatch.StartNew();
            // About the game's 60 frames a second: the connection's timeout counts frames.
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                Frame();
                Thread.Sleep(15);
            }
            return chat.ToString();
        }

        /// <summary>A line typed in the chat and sent, then frames until the condition holds.</summary>
        public static string Say(string line, Func<bool> done = null, double seconds = 3)
        {
            string said = HeadlessRun.Chat(line);
            return said + Until(done ?? (() => false), seconds);
        }

        /// <summary>Back on the title screen, out of any world.</summary>
        public static void AtMenu()
        {
            HeadlessRun.Output.ToString();
            if (!Main.gameMenu)
                WorldGen.SaveAndQuit();
            Netplay.Disconnect = true;
            Until(() => !Netplay.Connection.IsActive, 5);
            Main.netMode = 0;
            Main.menuMode = 0;
            Main.MenuUI.SetState(null);
        }

        /// <summary>Joins the server as the lobby's row does (with its eye button when peeking), with what an earlier test left open let go.</summary>
        public static void Join(GameServer.Server server, bool peek = false)
        {
            AtMenu();
            Main.getIP = "127.0.0.1";
            Netplay.ListenPort = server.Port;
            Netplay.ServerPassword = server.Password;
            IxbeLia.Networking.PeekJoin.Request(peek, Main.getIP, Netplay.ListenPort);
            Netplay.SetRemoteIPAsync(Main.getIP);
            Until(() => !Main.gameMenu && Main.netMode == 1);
            Assert.False(Main.gameMenu, "The client did not get into the server's world: " + Main.statusText);
            HeadlessRun.InWorld();
        }

        /// <summary>Every element under a page.</summary>
        public static UIElement[] All(UIElement root) =>
            new[] { root }.Concat(((System.Collections.Generic.List<UIElement>)children.GetValue(root)).SelectMany(All)).ToArray();

        /// <summary>Clicks in the middle of an element, as the mouse would.</summary>
        public static void Click(UIElement element)
        {
            // A frame first: a page lays itself out again as it fills (a scroll bar moves its rows).
            Frame();
            Vector2 at = element.GetDimensions().Center() * Main.UIScale;
            Click((int)at.X, (int)at.Y);
        }

        public static void Click(int x, int y)
        {
            Mouse.Feed(new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            Frame();
            Mouse.Feed(new MouseState(x, y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            Frame();
            Mouse.Feed(new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            Frame();
        }

        /// <summary>Presses on one element, moves with the button down onto another, and lets go there.</summary>
        public static void Drag(UIElement from, Vector2 to)
        {
            Frame();
            Vector2 at = from.GetDimensions().Center() * Main.UIScale;
            foreach (var (x, y, down) in new[] { (at.X, at.Y, false), (at.X, at.Y, true), ((at.X + to.X) / 2, (at.Y + to.Y) / 2, true), (to.X, to.Y, true), (to.X, to.Y, false) })
            {
                Mouse.Feed(new MouseState((int)x, (int)y, 0, down ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                Frame();
            }
        }

        /// <summary>Clicks on the text drawn last frame that reads exactly this.</summary>
        public static void Click(string label)
        {
            Frame();
            string line = File.ReadAllLines(Environment.GetEnvironmentVariable("IXBELIA_DRAW_TRACE"))
                .FirstOrDefault(l => l.Split(new[] { ' ' }, 3).Length == 3 && l.Split(new[] { ' ' }, 3)[2] == label);
            Assert.True(line != null, "Nothing on the screen reads " + label);
            string[] parts = line.Split(' ');
            Click(int.Parse(parts[0]) + 4, int.Parse(parts[1]) + 6);
        }

        /// <summary>Enters text on the page's keyboard and submits it, as a typed line does.</summary>
        public static void Type(string text)
        {
            var keyboard = Assert.IsType<Terraria.GameContent.UI.Elements.UIVirtualKeyboard>(Main.MenuUI.CurrentState);
            keyboard.Text = text;
            Click("Submit");
        }

        /// <summary>
        /// A second client of its own (the client's exe, headless, in a save folder of its own) that joins the
        /// server at its start and types the script; what its chat shows goes into <paramref name="chat"/>.
        /// </summary>
        public static Process Second(GameServer.Server server, string script, System.Text.StringBuilder chat)
        {
            string save = Path.Combine(HeadlessRun.Root, "Second-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(save);
            // The exe beside the tests (the test host may run a shadow copy of it).
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxbeLia.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" -savedirectory \"" + save + "\" -connect 127.0.0.1 -port " + server.Port)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            start.EnvironmentVariables.Remove("IXBELIA_DRAW_TRACE");
            Process second = Process.Start(start);
            second.OutputDataReceived += (s, e) => { lock (chat) chat.AppendLine(e.Data); };
            second.ErrorDataReceived += (s, e) => { lock (chat) chat.AppendLine(e.Data); };
            second.BeginOutputReadLine();
            second.BeginErrorReadLine();
            second.StandardInput.Write(script);
            second.StandardInput.Close();
            return second;
        }
    }
}
