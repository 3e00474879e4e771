using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using IxbeLia.Core;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;

namespace IxbeLia.Tests.Songs
{
    /// <summary>
    /// Runs the client after the shared headless start as the game's loop does: the work queued for
    /// the game's thread first, then the client's update, the game's music, and the draw (menu or
    /// world); the chat of all of it is kept. Test sounds are written here as WAV files.
    /// </summary>
    static class SongsPlay
    {
        static readonly ConcurrentQueue<Action> Queued = (ConcurrentQueue<Action>)typeof(Main)
            .GetField("mainThreadActions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        static readonly StringWriter chat = new StringWriter();

        public static void Frame()
        {
            TextWriter output = Console.Out;
            Console.SetOut(chat);
            try
            {
                while (Queued.TryDequeue(out Action action))
                    action();
                PlayerInput.UpdateInput();
                ClientLifecycle.Update();
                Main.UpdateAudio();
                Main.timeForVisualEffects += 1;
                Main.GameUpdateCount++;
                Main.spriteBatch.Begin();
                if (Main.gameMenu) ClientLifecycle.DrawMenu(); else ClientLifecycle.DrawInGame();
                Main.spriteBatch.End();
                Microsoft.Xna.Framework.Graphics.DrawTrace.EndFrame();
            }
            finally { Console.SetOut(output); }
        }

        /// <summary>Frames until the condition holds or the time runs out; the chat meanwhile.</summary>
        public static string Until(Func<bool> done, double seconds = 60)
        {
            chat.GetStringBuilder().Clear();
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
            {
                Frame();
                Thread.Sleep(10);
            }
            return chat.ToString();
        }

        /// <summary>A chat line typed and sent, then a few frames; all the chat showed.</summary>
        public static string Chat(string line)
        {
            string now = HeadlessRun.Chat(line);
            int frames = 0;
            return now + Until(() => ++frames > 5);
        }

        /// <summary>Presses keys for a frame and lets them go the next.</summary>
        public static void Key(params Keys[] keys)
        {
            Main.keyState = new KeyboardState(keys);
            Keyboard.Feed(keys);
            Frame();
            Main.keyState = new KeyboardState();
            Keyboard.Feed(new Keys[0]);
            Frame();
        }

        /// <summary>A mono 16-bit WAV of these tones (Hz) one after another, each lasting the given seconds.</summary>
        public static string Wav(string path, double seconds, params double[] tones)
        {
            const int rate = 22050;
            int each = (int)(rate * seconds);
            var data = new MemoryStream();
            var w = new BinaryWriter(data);
            foreach (double hz in tones)
                for (int i = 0; i < each; i++)
                    w.Write((short)(12000 * Math.Sin(2 * Math.PI * hz * i / rate)));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(Encoding.ASCII.GetBytes("RIFF")); file.Write(36 + (int)data.Length);
                file.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); file.Write(16); file.Write((short)1); file.Write((short)1);
                file.Write(rate); file.Write(rate * 2); file.Write((short)2); file.Write((short)16);
                file.Write(Encoding.ASCII.GetBytes("data")); file.Write((int)data.Length); file.Write(data.ToArray());
            }
            return path;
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
    }
}
