using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using IxbeLia.Core;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;

namespace IxbeLia.Tests.Building
{
    /// <summary>
    /// The client in the stand-in's blank world after the shared headless start, run frame by frame as
    /// the game's loop runs it (the work queued for the game's thread, the client's update and draw),
    /// with clicks on world tiles and keys put where the game reads them; the chat is kept.
    /// </summary>
    static class Build
    {
        static readonly ConcurrentQueue<Action> Queued = (ConcurrentQueue<Action>)typeof(Main)
            .GetField("mainThreadActions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        static readonly StringWriter chat = new StringWriter();

        public static void InWorld()
        {
            HeadlessRun.InWorld();
            Main.screenPosition = Vector2.Zero;
            Main.keyState = Main.oldKeyState = new KeyboardState();
            Main.mouseLeft = false;
            Main.mouseLeftRelease = true;
        }

        /// <summary>Empties an area of the world.</summary>
        public static void Clear(int x, int y, int w, int h)
        {
            for (int i = x; i < x + w; i++)
                for (int j = y; j < y + h; j++)
                    Main.tile[i, j] = new Tile();
        }

        public static string Chat(string line) => HeadlessRun.Chat(line);

        public static void Frame()
        {
            TextWriter output = Console.Out;
            Console.SetOut(chat);
            try
            {
                while (Queued.TryDequeue(out Action action))
                    action();
                Main.LocalPlayer.mouseInterface = false;
                ClientLifecycle.Update();
                Main.GameUpdateCount++;
                Main.spriteBatch.Begin();
                ClientLifecycle.DrawInGame();
                Main.spriteBatch.End();
                Main.oldKeyState = Main.keyState;
                Main.mouseLeftRelease = !Main.mouseLeft;
            }
            finally { Console.SetOut(output); }
        }

        /// <summary>Frames until the condition holds (at most 30 s); what the chat showed meanwhile.</summary>
        public static string Until(Func<bool> done)
        {
            chat.GetStringBuilder().Clear();
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 30)
            {
                Frame();
                Thread.Sleep(5);
            }
            return chat.ToString();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>A left click on a world tile.</summary>
        public static void ClickTile(int x, int y)
        {
            Main.mouseX = (int)(x * 16 + 8 - Main.screenPosition.X);
            Main.mouseY = (int)(y * 16 + 8 - Main.screenPosition.Y);
            Main.mouseLeft = true;
            Frame();
            Main.mouseLeft = false;
            Frame();
        }

        /// <summary>A free port on this machine for a stand-in server.</summary>
        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Another client: the client's exe, headless, in a save folder of its own with these settings (JSON),
        /// started with these arguments; its output is read and dropped. Lines typed on its input are its script.
        /// </summary>
        public static Process Client(string save, string settings, string arguments, string trace = null)
        {
            Directory.CreateDirectory(Path.Combine(save, "IxbeLia"));
            File.WriteAllText(Path.Combine(save, "IxbeLia", "QuameNex.json"), settings);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxbeLia.exe") + "\" -savedirectory \"" + save + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            if (trace != null) start.EnvironmentVariables["IXBELIA_DRAW_TRACE"] = trace;
            else start.EnvironmentVariables.Remove("IXBELIA_DRAW_TRACE");
            Process client = Process.Start(start);
            client.OutputDataReceived += (s, e) => { };
            client.ErrorDataReceived += (s, e) => { };
            client.BeginOutputReadLine();
            client.BeginErrorReadLine();
            return client;
        }

        /// <summary>Ends another client: it quits, or is stopped.</summary>
        public static void Quit(Process client)
        {
            try
            {
                client.StandardInput.WriteLine("@quit");
                client.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            if (!client.WaitForExit(10000)) client.Kill();
            client.Dispose();
        }

        public static void Key(params Keys[] keys)
        {
            Main.keyState = new KeyboardState(keys);
            Frame();
            Main.keyState = new KeyboardState();
            Frame();
        }
    }
}
