using System;
using System.IO;
using System.Threading;
using IxbeLia.Core;
using Terraria;
using Xunit;

// The client keeps its state in statics (the game's Main, the settings, the command table), so its
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxbeLia.Tests.Core
{
    /// <summary>
    /// One start of the game stand-in with the client in it, in a save folder of its own, driven by a
    /// script on standard input as a player would type; what the chat showed is kept. The stand-in's
    /// loop runs once per process, so every test that needs the started client goes through here.
    /// </summary>
    static class HeadlessRun
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "IxbeLia.Tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Typed at the menu: the client text color (as the saved settings have it), a new one (which
        /// saves), the help, a command that doesn't exist; then the game quits.
        /// </summary>
        const string Script = ".textcolor\n.textcolor 1 2 3\n.help\n.nosuchcommand\n@quit\n";

        /// <summary>
        /// The settings file the run starts with: a text color, the lobby's section order that LobbySections keeps there, and
        /// an update server on this machine that refuses at once, so the start's own check has ended before a test checks.
        /// </summary>
        const string Saved = "{ \"TextColor\": \"10,20,30\", \"LobbySectionOrder\": [ \"friends\", \"local\", \"servers\" ], \"UpdateServer\": \"http://127.0.0.1:1\" }";

        /// <summary>What the chat showed during the run.</summary>
        public static readonly string Output;

        /// <summary>Whether the run was on the menu when the game quit, and the settings file it left.</summary>
        public static readonly bool EndedOnMenu;
        public static readonly string SavedAtEnd;

        static HeadlessRun()
        {
            Main.SavePath = Root;
            Directory.CreateDirectory(Path.Combine(Main.SavePath, "IxbeLia"));
            File.WriteAllText(Path.Combine(Main.SavePath, "IxbeLia", "QuameNex.json"), Saved);
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            var chat = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(Script));
                Console.SetOut(chat);
                Program.LaunchGame(new[] { "-savedirectory", Root });
                EndedOnMenu = Main.gameMenu;
                SavedAtEnd = File.ReadAllText(SettingsFile);
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            Output = chat.ToString();
        }

        /// <summary>
        /// In the stand-in's world, as a player who has closed the chat and whatever took the keys and
        /// clicks: the tests share one game, so what one test left open is let go as the player would.
        /// </summary>
        public static void InWorld()
        {
            Output.ToString();
            if (Main.gameMenu) Main.EnterBlankWorld();
            Main.drawingPlayerChat = false;
            Main.hasFocus = true;
            Terraria.GameInput.PlayerInput.WritingText = false;
            Main.LocalPlayer.mouseInterface = false;
            IxbeLia.Menu.InputState.TildeTerminal = false;
            IxbeLia.Building.Selection.SelectionMode = IxbeLia.Building.Selection.PasteMode = false;
            IxbeLia.Building.BrushState.DisableBrushes();
        }

        public static string SettingsFile => Path.Combine(ClientSettings.IxbeLiaFolder, "QuameNex.json");

        /// <summary>Submits a chat line as the player does and returns what the chat showed; taken says whether the client kept it from the game.</summary>
        public static string Chat(string line, out bool taken)
        {
            TextWriter output = Console.Out;
            var chat = new StringWriter();
            Console.SetOut(chat);
            try { taken = ClientLifecycle.SubmitChat(line); }
            finally { Console.SetOut(output); }
            return chat.ToString();
        }

        public static string Chat(string line) => Chat(line, out _);

        /// <summary>Waits up to ten seconds for something the client does in the background.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds >= 10)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
