using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using IxbeLia.Assistant;
using IxbeLia.Assistant.PluginMaker;
using IxbeLia.ChatImages;
using IxbeLia.Community;
using IxbeLia.Plugins.DevTools;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework;
using Terraria;

namespace IxbeLia.Tests.Assistant
{
    /// <summary>
    /// The web services stand-in for the assistant, translation, picture and GIF tests, on a free
    /// port with a data folder of its own (a page about the Zenith, the glossary, two GIFs made by
    /// the client's own encoder), and every address and key of those jobs pointed at it; plus the
    /// game frames the tests drive while the client works in the background.
    /// </summary>
    static class Services
    {
        public static readonly WebServices.Server Server;

        static Services()
        {
            HeadlessRun.Output.ToString();
            string data = Path.Combine(HeadlessRun.Root, "web");
            Directory.CreateDirectory(Path.Combine(data, "pages"));
            Directory.CreateDirectory(Path.Combine(data, "gifs"));
            File.WriteAllText(Path.Combine(data, "pages", "Zenith.html"), "<html><head><title>Zenith</title></head><body><p>The Zenith is a sword crafted at the Tinkerer's Workshop.</p><p>The Zenith deals 190 melee damage.</p></body></html>");
            File.WriteAllText(Path.Combine(data, "glossary.txt"), "es en hola hello\nes en amigo friend\n");
            byte[] gif = GifEncoder.Encode(new System.Collections.Generic.List<byte[]> { new byte[4 * 4 * 3], new byte[4 * 4 * 3] }, 4, 4, new System.Collections.Generic.List<int> { 10, 10 }, null, null);
            File.WriteAllBytes(Path.Combine(data, "gifs", "hug-cat.gif"), gif);
            File.WriteAllBytes(Path.Combine(data, "gifs", "pat-dog.gif"), gif);
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            int free = ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            Server = new WebServices.Server(free, data);
        }

        /// <summary>Starts the stand-in once; every address is pointed at it again each time, as another test may have
        /// pointed one at a host of its own or read the settings files again.</summary>
        public static void Start()
        {
            string url = Server.Url;
            AiAssistant.ApiKey = "test-key";
            AiAssistant.Endpoint = url + "ai/v1/chat/completions";
            AiProvider.NvidiaEndpoint = url + "ai/v1/chat/completions";
            AiProvider.MistralEndpoint = url + "ai/v1/chat/completions";
            PluginAiSettings.EnsureLoaded();
            PluginAiSettings.NvidiaKey = "test-key";
            WebSearch.DuckDuckGoUrl = url + "search/html/";
            WebSearch.WikiApiUrl = url + "wiki/api.php";
            MyMemoryTranslator.Endpoint = url + "translate/mymemory/get";
            GoogleTranslator.Endpoint = url + "translate/google/single";
            ImgurClient.ApiUrl = url + "imgur/3/image";
            GifSources.KlipyUrl = url + "klipy/key";
            GifSources.NekosUrl = url + "nekos";
            DevToolsInstaller.Feed = url + "nuget/";
        }

        /// <summary>One frame of the game, as its loop runs it: the queued work, the update (the client's included) and the draw (the plug-in overlay after it).</summary>
        public static void Frame()
        {
            var time = new GameTime();
            typeof(Main).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Main.instance, new object[] { time });
            typeof(Main).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Main.instance, new object[] { time });
        }

        /// <summary>Runs frames until the condition holds for what the chat showed meanwhile (a minute at most), and returns that.</summary>
        public static string Until(Func<string, bool> condition, int seconds = 60)
        {
            TextWriter output = Console.Out;
            var chat = new StringWriter();
            Console.SetOut(chat);
            try
            {
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                while (DateTime.UtcNow < end && !condition(chat.ToString()))
                {
                    Frame();
                    System.Threading.Thread.Sleep(15);
                }
            }
            finally { Console.SetOut(output); }
            return chat.ToString();
        }

        /// <summary>The text the chat shows for its newest line.</summary>
        public static string Newest => (Main.chatMonitor as Terraria.GameContent.UI.Chat.RemadeChatMonitor)?.Newest?.ShownText ?? "";

        /// <summary>Types a line as the player does (a line the client leaves goes out as the game sends it) and runs frames until the chat shows the text.</summary>
        public static string Say(string line, string expect, int seconds = 60)
        {
            string said = HeadlessRun.Chat(line, out bool taken);
            if (!taken)
                Main.SendChatFromClient(line);
            return said + Until(chat => (said + chat).Contains(expect) || Newest.Contains(expect), seconds);
        }
    }
}
