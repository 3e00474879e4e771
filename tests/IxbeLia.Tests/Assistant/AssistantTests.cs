/*
 * Drives the client's chat features end to end in a headless world. Most tests type a line through
 * Services.Say or HeadlessRun.Chat, let Services run game frames until the chat shows an expected
 * text, and then check the chat, static client state or files. The constructor points every web
 * address at the local server in Services and makes player slot 1 an active player named Friend.
 * Several tests change static settings, such as the AI switch, the translation service, the chat
 * colour and the link hooks, and set them back at the end. This lets later tests start from the
 * same state.
 */
using System.IO;
using System.Linq;
using IxbeLia.Assistant;
using IxbeLia.ChatImages;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Plugins;
using IxbeLia.Tests.Core;
using Terraria;
using Xunit;

namespace IxbeLia.Tests.Assistant
{
    /// <summary>The assistant, plug-in, chat and picture jobs, in the stand-in's blank world, against the web services stand-in.</summary>
    public class AssistantTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs before each one.
        /// </summary>
        public AssistantTests()
        {
            Services.Start();
            HeadlessRun.InWorld();
            // Slot 1 becomes an active player named Friend, so commands that take a player name,
            // such as .hug Friend, have someone to address.
            Main.player[1].active = true;
            Main.player[1].name = "Friend";
        }

        [Fact]
        public void AskAnswersInTheChatWithItsSources()
        {
            // Say returns the typed line's output plus all chat written while waiting, so the
            // echoed question, the assistant's name and the answer are all checked in one string.
            string chat = Services.Say(".ask how much damage does the zenith deal", "Sources:");
            Assert.Contains("> how much damage does the zenith deal", chat);
            Assert.Contains(AskAssistant.DisplayName + ": ", chat);
            // 190 is the damage stated on the Zenith page that the local server hosts, so the
            // answer has to come from that page.
            Assert.Contains("190", chat);
            Assert.Contains("Sources:", chat);
        }

        [Fact]
        public void AfkTogglesAndItsTestReplyAnswersTheMessage()
        {
            // Forced off first so that .afk, which toggles, is known to turn it on.
            AiAssistant.Enabled = false;
            Assert.Contains("AFK AI Enabled", Services.Say(".afk", "AFK AI"));
            Assert.True(AiAssistant.Enabled);
            // .ai test makes the assistant reply to this message; the reply must carry the [AI]
            // tag and mention the topic.
            string chat = Services.Say(".ai test are you coming to the dungeon", "[AI]");
            Assert.Contains("[AI] ", chat);
            Assert.Contains("dungeon", chat);
            // Turned off again so the assistant does not answer chat in later tests.
            Services.Say(".ai off", "AFK AI");
        }

        /// <summary>The plug-in's source, as the README and the Plugin Maker's stand-in take it.</summary>
        const string HelloPlugin = "using IxbeLia.Plugins;\npublic class HelloPlugin : ClientPlugin\n{\n    public override string Name => \"Hello Plugin\";\n    public override void Load() { Chat(\"Hello from a plugin\"); }\n}\n";

        /// <summary>
        /// Find gives null for an unknown key, which the null-conditional turns into false instead
        /// of an exception.
        /// </summary>
        static bool Loaded(string key) => PluginLoader.Find(key)?.Loaded == true;

        [Fact]
        public void ThePluginMakerWritesBuildsAndLoadsAPlugin()
        {
            // The source is renamed to MadePlugin so its folder and class differ from the
            // HelloPlugin that another test writes; up to 240 seconds are allowed for writing,
            // building and loading.
            string chat = Services.Say(".pai make this plugin:\n```csharp\n" + HelloPlugin.Replace("HelloPlugin", "MadePlugin").Replace("Hello Plugin", "Made Plugin") + "```", "Plugin Maker: ", 240);
            Assert.True(File.Exists(Path.Combine(PluginLoader.SourcesFolder, "MadePlugin", "MadePlugin.cs")));
            // The chat is the failure message, so a failed build shows what the Plugin Maker said.
            Assert.True(Loaded("MadePlugin"), chat);
        }

        [Fact]
        public void PluginsAreListedTurnedOnAndOff()
        {
            // A folder named after the plug-in, with its .cs file inside, is enough for the list
            // to show it, switched off.
            string folder = Path.Combine(PluginLoader.SourcesFolder, "HelloPlugin");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "HelloPlugin.cs"), HelloPlugin);
            // Waits up to 10 seconds for the plug-in host before any .plugins command runs.
            Services.Until(_ => PluginHost.Started, 10);
            Assert.Contains("HelloPlugin: off", Services.Say(".plugins list", "HelloPlugin"));
            Services.Say(".plugins on HelloPlugin", "HelloPlugin");
            // Load calls Chat with the greeting, so its arrival proves the plug-in loaded; up to
            // 180 seconds are allowed.
            Assert.Contains("Hello from a plugin", Services.Until(chat => chat.Contains("Hello from a plugin"), 180));
            Assert.True(Loaded("HelloPlugin"));
            // Waiting for the exact text "HelloPlugin: off" makes sure the unload has been
            // reported before Loaded is checked.
            Assert.Contains("off", Services.Say(".plugins off HelloPlugin", "HelloPlugin: off"));
            Assert.False(Loaded("HelloPlugin"));
        }

        [Fact]
        public void TheScriptConsoleRunsCSharpAndKeepsItsVariables()
        {
            Services.Until(_ => PluginHost.Started, 10);
            // The first input has the longer wait; the value of the last expression, 6 * 7 = 42,
            // is echoed.
            Assert.Contains("42", Services.Say(".pc var answer = 6 * 7; answer", "42", 180));
            // answer was declared in the previous input, so 43 shows the console keeps its
            // variables between inputs.
            Assert.Contains("43", Services.Say(".pc answer + 1", "43", 120));
        }

        [Fact]
        public void ThePluginOverlayOpensAndClosesWithItsCommand()
        {
            Services.Until(_ => PluginHost.Started, 10);
            // StartError is shown as the message if the host did not start.
            Assert.True(PluginHost.Started, PluginHost.StartError);
            PluginHost.OverlayVisible = false;
            // Each .plugins with no argument flips the overlay; one frame runs before each check
            // so the toggle is in place when the flag is read.
            HeadlessRun.Chat(".plugins");
            Services.Frame();
            Assert.True(PluginHost.OverlayVisible);
            HeadlessRun.Chat(".plugins");
            Services.Frame();
            Assert.False(PluginHost.OverlayVisible);
        }

        [Fact]
        public void TranslationTranslatesWhatYouSendAndWhatYouGet()
        {
            // Outgoing translation from es to en goes through the MyMemory path; the glossary on
            // the local server maps hola to hello and amigo to friend.
            Translator.Service = TranslationService.MyMemory;
            HeadlessRun.Chat(".translate es en");
            Assert.Contains("hello friend", Services.Say("hola amigo", "hello friend"));
            HeadlessRun.Chat(".translate off");
            // The incoming direction is tried with the other service: a received English line is
            // shown in Spanish.
            Translator.Service = TranslationService.Google;
            HeadlessRun.Chat(".translate in es");
            Main.NewText("<Friend> hello friend");
            // Newest is appended because the translated text may be visible only as the newest
            // line's shown text, not in the console output.
            Assert.Contains("hola amigo", Services.Until(_ => Services.Newest.Contains("hola amigo"), 20) + Services.Newest);
            HeadlessRun.Chat(".translate in off");
        }

        [Fact]
        public void ChatColorWrapsWhatYouSend()
        {
            // The colour is six hex digits; the sent line must be wrapped in the game's
            // [c/RRGGBB:text] tag, compared ignoring case.
            HeadlessRun.Chat(".chatcolor ff0000");
            Services.Say("colored words", "colored words");
            Assert.StartsWith("<" + Main.LocalPlayer.name + "> [c/FF0000:colored words]", Services.Newest, System.StringComparison.OrdinalIgnoreCase);
            // Reset so later tests send plain text.
            HeadlessRun.Chat(".chatcolor off");
        }

        [Fact]
        public void SecretChatGoesOutEncodedAndIsShownDecoded()
        {
            // The newest chat line keeps what went out in OriginalText and what is displayed in
            // ShownText, which lets both sides be checked.
            Services.Say(".secret meet me at the dungeon", "meet me at the dungeon");
            var line = ((Terraria.GameContent.UI.Chat.RemadeChatMonitor)Main.chatMonitor).Newest;
            // The sent form must not contain the plain words, while the displayed form must be
            // decoded.
            Assert.DoesNotContain("dungeon", line.OriginalText);
            Assert.Contains("meet me at the dungeon", line.ShownText);
        }

        [Fact]
        public void ALongSecretMessageGoesOutInLinesTheChatTakes()
        {
            // Four copies of the 22-character phrase joined by single spaces give 4 × 22 + 3 = 91
            // characters of plain text before encoding.
            string text = string.Join(" ", Enumerable.Repeat("meet me at the dungeon", 4));
            Services.Say(".secret " + text, "dungeon");
            var line = ((Terraria.GameContent.UI.Chat.RemadeChatMonitor)Main.chatMonitor).Newest;
            // Each line sent may be at most 120 characters after the "<name> " prefix; for a
            // six-letter name the prefix is 9 characters, so 129 in all.
            Assert.True(line.OriginalText.Length <= 120 + ("<" + Main.LocalPlayer.name + "> ").Length, line.OriginalText);
            // Only the end of the message is checked, since the newest shown line need only hold
            // its final part.
            Assert.Contains("the dungeon", line.ShownText);
        }

        [Fact]
        public void TypedLinesComeBackFromTheHistory()
        {
            HeadlessRun.Chat("a line to remember");
            // The box is cleared so the check shows that stepping back restored the line.
            Main.chatText = "";
            // Step(-1) moves one entry back in the history and must report success.
            Assert.True(TypedHistory.Step(-1));
            Assert.Equal("a line to remember", Main.chatText);
            TypedHistory.Reset();
        }

        [Fact]
        public void TabCompletesAClientCommand()
        {
            // The chat box is marked open, as it is while the player types.
            Main.drawingPlayerChat = true;
            Main.chatText = ".transla";
            // Tab(false) must complete the prefix to the full command followed by a space, and
            // report that it did.
            Assert.True(CommandAutocomplete.Tab(false));
            Assert.Equal(".translate ", Main.chatText);
            Main.drawingPlayerChat = false;
            Main.chatText = "";
        }

        /// <summary>The chat drawn once as the game draws it, open, with the mouse on its newest line and this button down.</summary>
        static void DrawOpenChat(bool left, bool right)
        {
            Main.drawingPlayerChat = true;
            Main.mouseX = 100;
            // 50 pixels above the bottom edge is where the newest line is drawn, so the press
            // lands on it.
            Main.mouseY = Main.screenHeight - 50;
            Main.mouseLeft = left;
            Main.mouseRight = right;
            // Both release flags are true so a held button counts as a fresh click during this one
            // draw.
            Main.mouseLeftRelease = Main.mouseRightRelease = true;
            try
            {
                // DrawChat runs inside Begin/End; the finally closes the chat and lifts both
                // buttons even if drawing throws.
                Main.spriteBatch.Begin();
                ((Terraria.GameContent.UI.Chat.RemadeChatMonitor)Main.chatMonitor).DrawChat(true);
                Main.spriteBatch.End();
            }
            finally { Main.drawingPlayerChat = Main.mouseLeft = Main.mouseRight = false; }
        }

        [Fact]
        public void AnAddressInTheChatIsALinkThatOpensOnAClick()
        {
            string opened = null;
            // The hooks are saved so the finally can restore them; in between, every link counts
            // as a video and playing one only records its address.
            System.Predicate<string> isVideo = ChatLinks.IsVideoLink;
            System.Action<string> play = ChatLinks.PlayVideo;
            ChatLinks.IsVideoLink = url => true;
            ChatLinks.PlayVideo = url => opened = url;
            try
            {
                // A click on this line must hand its address to PlayVideo, which stores it in
                // opened.
                Main.NewText("https://example.org/clip");
                DrawOpenChat(true, false);
                Assert.Equal("https://example.org/clip", opened);
            }
            finally
            {
                ChatLinks.IsVideoLink = isVideo;
                ChatLinks.PlayVideo = play;
            }
        }

        [Fact]
        public void ARightClickCopiesAChatLine()
        {
            // A right click on the newest line copies its text to the clipboard, read back through
            // ReLogic's platform layer.
            Main.NewText("copy me please");
            DrawOpenChat(false, true);
            Assert.Equal("copy me please", ReLogic.OS.Platform.Get<ReLogic.OS.IClipboard>().Value);
        }

        [Fact]
        public void EmojiCodesBecomeItemIcons()
        {
            // The first code in the table is used, so the test follows the table's contents;
            // ":code:" becomes an [i:id] tag and the text around it stays.
            string code = ChatEmojis.Items.Keys.First();
            Assert.Equal("fire [i:" + ChatEmojis.Items[code] + "]", ChatEmojis.Replace("fire :" + code + ":"));
        }

        [Fact]
        public void AReactionIsSaidWithItsGif()
        {
            // Newest is appended since the GIF's link may be visible only in the shown line.
            string chat = Services.Say(".hug Friend", "hug-cat.gif") + Services.Newest;
            Assert.Contains("Friend", chat);
            // The link points at the GIF that the local server holds under klipy/files.
            Assert.Contains("/klipy/files/hug-cat.gif", chat);
        }

        [Fact]
        public void SendpicUploadsThePictureAndItArrivesInTheChat()
        {
            // An 8 by 6 PNG made by the client's own Pixels encoder.
            string file = Path.Combine(HeadlessRun.Root, "sent.png");
            File.WriteAllBytes(file, new Pixels(8, 6).ToPng());
            HeadlessRun.Chat(".sendpic " + file);
            // The upload runs in the background; the wait ends once an attachment is ready to go
            // out with the next line.
            Services.Until(_ => ChatAttachments.ReadyCount > 0, 20);
            Services.Say("look at this", "/imgur/i/");
            // The link is the word of the shown line that contains the upload path.
            string link = Services.Newest.Split(' ').First(w => w.Contains("/imgur/i/"));
            Assert.NotNull(ChatImages.ChatImages.FindSent(link));
            // Another client, without the sender's copy, loads it from the link.
            var received = new ChatPicture(link);
            // The cache file is deleted so the picture has to come from the link.
            File.Delete(received.CacheFile);
            received.Request();
            // Any state after Loading counts as finished; Ready is then required, with Error shown
            // otherwise.
            Services.Until(_ => received.State > PictureState.Loading, 20);
            Assert.True(received.State == PictureState.Ready, received.Error);
        }

        [Fact]
        public void AReceivedPictureShowsItsThumbnailAndAClickOpensTheViewer()
        {
            // A GIF that the local server holds, addressed from the server's base URL.
            string link = Services.Server.Url + "klipy/files/pat-dog.gif";
            ChatPicture picture = ChatPictures.Get(link);
            // LastDrawn is read before the line is shown; it grows once the chat draws the
            // thumbnail.
            double drawn = picture.LastDrawn;
            Main.NewText(link);
            // A new draw means the thumbnail is on screen, so the click below has something to
            // hit.
            Services.Until(_ => picture.LastDrawn > drawn, 20);
            Assert.Equal(PictureState.Ready, picture.State);
            DrawOpenChat(true, false);
            Assert.True(ImageViewer.Shows(picture));
            // The served GIF has two frames, so the picture is animated.
            Assert.True(picture.Animated);
            ImageViewer.Close();
            // The test waits until IsOpen is false so the viewer is closed when the next test
            // starts.
            Services.Until(_ => !ImageViewer.IsOpen, 5);
        }

        /// <summary>The trace's text, or nothing while the client writes it.</summary>
        static string Read(string trace)
        {
            // An IOException counts as no text yet, so the polling loop tries again.
            try { return File.ReadAllText(trace); }
            catch (IOException) { return ""; }
        }

        [Fact]
        public void ADotNet10PluginBuildWithAnArrayInitializerIsConvertedAndLoaded()
        {
            string project = Path.Combine(HeadlessRun.Root, "ArrayPlugin");
            Directory.CreateDirectory(project);
            string client = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "IxbeLia.exe");
            // The project targets net10.0 and references the client exe with Private false, so the
            // exe is not copied; the assembly name ends in .TAPlugin.
            File.WriteAllText(Path.Combine(project, "ArrayPlugin.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net10.0</TargetFramework><AssemblyName>ArrayPlugin.TAPlugin</AssemblyName></PropertyGroup>"
                + "<ItemGroup><Reference Include=\"IxbeLia\" HintPath=\"" + client + "\" Private=\"false\" /></ItemGroup></Project>");
            // Load builds an array with an initializer and prints its third element, so "Steps 20"
            // shows the converted code ran.
            File.WriteAllText(Path.Combine(project, "ArrayPlugin.cs"), "public class ArrayPlugin : TerraAngel.Plugin.Plugin\n{\n    public override string Name => \"ArrayPlugin\";\n"
                + "    public override void Load() { int[] steps = new[] { 5, 10, 20 }; IxbeLia.Core.ClientChat.Info(\"Steps \" + steps[2]); }\n}\n");
            var build = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", "build -c Release -o out")
                { WorkingDirectory = project, UseShellExecute = false, RedirectStandardOutput = true });
            // The output is read to the end before WaitForExit, so a full pipe cannot block the
            // build.
            string log = build.StandardOutput.ReadToEnd();
            build.WaitForExit();
            Assert.True(build.ExitCode == 0, log);
            // In a client of its own: the test host has framework assemblies loaded that a player's game has not.
            string save = Path.Combine(HeadlessRun.Root, "Converting"), trace = Path.Combine(save, "trace.txt");
            // The built DLL is put in the Plugins folder under the new client's own save folder.
            Directory.CreateDirectory(Path.Combine(save, "IxbeLia", "Plugins"));
            File.Copy(Path.Combine(project, "out", "ArrayPlugin.TAPlugin.dll"), Path.Combine(save, "IxbeLia", "Plugins", "ArrayPlugin.TAPlugin.dll"), true);
            // The settings point the dev tools feed at the local server's nuget path; the trace
            // file receives what the client shows.
            var converting = Building.Build.Client(save, "{ \"DevToolsFeed\": \"" + Services.Server.Url + "nuget/\" }", "", trace);
            try
            {
                // These lines are the client's script; Flush sends them now.
                converting.StandardInput.WriteLine("@world");
                converting.StandardInput.WriteLine(".plugins on ArrayPlugin");
                converting.StandardInput.Flush();
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // Polls every 200 ms for up to 180 seconds, stopping early once the trace shows
                // Steps 20 or the client has exited.
                while (clock.Elapsed.TotalSeconds < 180 && !Read(trace).Contains("Steps 20") && !converting.HasExited)
                    System.Threading.Thread.Sleep(200);
                Assert.True(Read(trace).Contains("Steps 20"), Read(trace));
            }
            finally { Building.Build.Quit(converting); }
        }

        [Fact]
        public void GifSearchAttachesThePickedGif()
        {
            HeadlessRun.Chat(".gif cat");
            // The search for cat on the local server must give exactly one result, titled hug cat.
            Services.Until(_ => GifPicker.Results.Count > 0, 20);
            Assert.Equal("hug cat", GifPicker.Results.Single().Title);
            int before = ChatAttachments.ReadyCount;
            // Picking adds one ready attachment at once and closes the picker.
            Assert.True(GifPicker.Pick(GifPicker.Results[0]));
            Assert.Equal(before + 1, ChatAttachments.ReadyCount);
            Assert.False(GifPicker.IsOpen);
            // The attachment is taken off again after the checks.
            ChatAttachments.TakeReady();
        }
    }
}
