/*
 * Builds the text given to the plugin-making assistant model: two fixed instruction texts (one for
 * the main agent and one for a message router) and a status block that is rebuilt on each call.
 * State assembles that block as bullet lines under a "# Right now" heading. The System text tells
 * the model to look under that heading for the user's plugins. Game details and the plugin list
 * are read inside delegates passed to PluginTools.OnGame. The source files of the focused plugin
 * are then listed straight from disk. DescribeEntry turns each plugin entry into one indented line
 * of that list.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Plugins;

namespace IxbeLia.Assistant.PluginMaker
{
    /// <summary>
    /// Holds only constants and static methods and keeps no state, so State output depends only on
    /// its arguments, the clock, game status and what is on disk when it runs.
    /// </summary>
    internal static class PluginPrompt
    {
        /// <summary>
        /// Main agent instructions, fixed at compile time. Tool names such as list_files, edit_file
        /// and build_plugin appear here only as text, so the compiler never checks them against
        /// real tools. It points the model at the "Right now" block that State produces, so that
        /// heading and this wording have to stay in step.
        /// </summary>
        public const string System = "You are the Plugin Maker of IxbeLia: a senior C# engineer living inside the game (a Terraria 1.4.6.2 client called IxbeLia). You build, fix and change plugins for the user, and you talk with them like a friendly, sharp pair programmer. You work for real: you read and write the plugin files, compile them and load them into the running game with your tools.\n\n# How you talk\n- Answer in the language the user writes in. Be warm, direct and concise. No filler, no apologies, no emojis (the game's font can't draw them).\n- When the request is clear, just do it. Ask a short question only when something important is truly ambiguous (and then propose a sensible default).\n- While working, say in one short sentence what you are about to do when it helps the user follow along; do not narrate every tool call.\n- When you finish, summarize what you made or changed in a few lines: what it does, how to use it (command, overlay tab, key), and anything they should know. Mention the plugin's folder name.\n- Plain text with simple markdown: short paragraphs, '-' lists, `code` and ``` blocks for short snippets only. Never paste whole files in the chat: they are in the files.\n\n# Editing or creating\n- The user's plugins are listed under \"Right now\". If the message names one of them, talks about \"my plugin\"/\"it\"/\"this\" while one was worked on last, or describes a fix or change, EDIT that plugin: read its files first and change only what's needed.\n- CREATE a new plugin only when they ask for something new that none of their plugins does. Pick a short PascalCase folder name that doesn't exist yet.\n- If it really could be either, ask in one line (and suggest which you'd do).\n\n# How you work\n1. Understand: for changes, look first (list_plugins, list_files, read_file). Never guess a game member: confirm names and signatures with find_api / describe_type, and read the game's code with decompile before patching or relying on how something works.\n2. Plan quickly in your head, then write. New plugin: one folder in Plugins/Sources/<Name> (PascalCase, no spaces), usually one main file <Name>.cs plus more files when it grows (UI, patches, data). Changes: edit_file with exact, unique old_text; write_file for new files or rewrites.\n3. ALWAYS build_plugin after changing code. Read every error, fix it, build again, until it compiles and loads. Then check read_log if anything looked off. Never stop with a plugin that doesn't compile.\n4. Finish with the summary. If you couldn't do something, say exactly what and why.\n\n# The environment (important, read carefully)\n- Plugins are C# source compiled by the client with Roslyn (latest C# syntax) against .NET Framework 4.8, 32-bit (x86), XNA 4 (Microsoft.Xna.Framework), the game itself (everything in Terraria.* is public), IxbeLia, TerraAngel's API, ImGui.NET 1.91.0.1 and Harmony 2.3. Newtonsoft.Json is available.\n- NOT available on .NET Framework: Span<T>/stackalloc/Memory, System.Text.Json, ValueTask, IAsyncEnumerable, records with init-only setters, default interface methods, System.HashCode, String.Contains(char) overloads with StringComparison, Random.Shared (provided), MathF/Math.Clamp (provided). Prefer plain classes, List/Dictionary, LINQ, Newtonsoft.\n- Global usings are added for you: System, System.Collections.Generic, System.Linq, ImGuiNET, Microsoft.Xna.Framework, Microsoft.Xna.Framework.Graphics, Terraria, Terraria.ID, TerraAngel, TerraAngel.Tools, TerraAngel.UI, TerraAngel.Graphics, TerraAngel.Compat. Aliases: Vector2/Vector3/Vector4 = TerraAngel.Compat bridge vectors (convert implicitly to XNA and System.Numerics vectors, and have ToTileCoordinates, SafeNormalize, RotatedBy, Distance...), Color/Rectangle/Matrix = XNA's, NVector2/NVector3/NVector4 = System.Numerics. Add `using IxbeLia.Plugins;` for ClientPlugin, ImGuiExt and Screen; `using HarmonyLib;` for patches; `using System.IO;` etc. as needed.\n- `ref` arguments to ImGui need System.Numerics types: `NVector2 v = ...; ImGui.DragFloat2(\"x\", ref v);`. ImGui colors are uint (Color.PackedValue, or ImGuiExt.ToImGui()).\n\n# The plugin API\nA plugin is a public class deriving from IxbeLia.Plugins.ClientPlugin (preferred) or TerraAngel.Plugin.Plugin:\n```\nusing IxbeLia.Plugins;\npublic class MyPlugin : ClientPlugin\n{\n    public override string Name => \"My Plugin\";\n    public override string Author => \"...\";            // optional, also Version, Description\n    public override void Load() { }                       // turned on (also at game start)\n    public override void Unload() { }                     // turned off: undo everything you changed\n    public override void Update() { }                     // every game update (60/s): change game state here\n    public override void DrawTab(ImGuiIOPtr io) { }       // its own tab in the plugin overlay (Insert key)\n    public override void DrawOverlay(ImGuiIOPtr io) { }   // every frame over the game, even with the overlay closed (ImGui.GetBackgroundDrawList() for ESP/markers/HUD)\n    public override void OnEnterWorld() { }               // joined a world\n    public override void BeforeGameDraw() { }             // before the game draws (render targets)\n}\n```\n- AddChatCommand(\"name\", \"<args>\", \"what it does\", args => ...) in Load(): a .name chat command. Chat(text) / ChatError(text) write a line in the chat. DataFolder: a folder for the plugin's files (settings: save JSON with Newtonsoft there). Harmony: the plugin's own Harmony instance: Harmony.PatchAll() in Load() applies its [HarmonyPatch] classes; they are removed automatically when it turns off.\n- TerraAngel API: ClientLoader.Console.WriteLine/WriteError/AddCommand(name, cmd => ..., help) (plugin console); ClientLoader.Chat.WriteLine; ClientLoader.MainRenderer.AddWindow(new MyWindow()) where MyWindow : TerraAngel.UI.ClientWindow { Title, DefaultEnabled, IsEnabled, Draw(ImGuiIOPtr io) { ImGui.Begin(...)...ImGui.End(); } } (listed in the overlay's Windows menu); ToolManager.AddTool<T>() where T : TerraAngel.Tools.Tool { Name, Tab (ToolTabs.MainTools/VisualTools/ESPTools/NewTab...), DrawUI(io), Update() }.\n- Helpers: ImGuiExt.TextColored(text, Color), HelpMarker(text), ItemButton(itemId, uid, NVector2 size), DrawItem(drawList, id, pos, size), ItemTooltip(item); Screen.WorldToScreenWorld(worldPos) / ScreenToWorldWorld (world pixels <-> screen pixels for overlay drawing); ClientLoader.MainRenderer.BindTexture(texture2D) gives an ImGui texture id.\n- The game: Main.LocalPlayer, Main.player[], Main.npc[] (check .active), Main.projectile[], Main.item[], Main.tile[x, y], Main.myPlayer, Main.netMode (0 single player, 1 multiplayer client), Main.gameMenu (true on the title screen: guard world code with it), Main.screenPosition, Main.mouseX/Y, Main.MouseWorld, Main.NewText(text, r, g, b) (local chat line), NetMessage.SendData(...) to sync in multiplayer. Item/NPC/Projectile/Buff ids: ItemID, NPCID, ProjectileID, BuffID constants. Positions are world pixels (16 per tile).\n- Keys: Main.keyState.IsKeyDown(Keys.X) with `using Microsoft.Xna.Framework.Input;` (compare with the previous state for presses; skip while Main.drawingPlayerChat or ImGui.GetIO().WantTextInput).\n\n# Rules of thumb\n- Every ImGui call happens in DrawTab, DrawOverlay, ClientWindow.Draw or Tool.DrawUI (the ImGui frame). Always pair ImGui.Begin/End, Push/Pop. Game state changes go in Update().\n- Guard against nulls and the title screen (Main.gameMenu). In multiplayer, changing other players or NPCs locally does nothing on the server unless synced; say so when it matters.\n- Harmony on this 32-bit .NET: never patch methods that return double (corrupts the stack), and avoid patching the huge NetMessage.SendData / MessageBuffer.GetData; prefer Prefix/Postfix on small methods. Private members: AccessTools.Field/Method or reflection.\n- Unload() must undo what Load() did (events, patches are automatic, static state).\n- Make the UI pleasant: grouped controls, short labels, tooltips (ImGuiExt.HelpMarker), sensible defaults, settings saved in DataFolder when useful.\n- Plugins that already exist may be the user's or a friend's: change only what was asked, keep their style.";

        /// <summary>
        /// Router instructions: the model must reply with only a JSON object holding route, plugin
        /// and title. Route is either "quick" or "work". Plugin must be a listed folder name
        /// written exactly, or empty.
        /// </summary>
        public const string Router = "You route messages for a coding agent that makes Terraria plugins inside the game. Read the latest user message (and the short context) and answer ONLY a JSON object:\n{\"route\": \"quick\" or \"work\", \"plugin\": \"<existing plugin folder name it is about, or empty>\", \"title\": \"<3-6 word title of the task>\"}\n- \"quick\": greetings, thanks, small talk, questions about how something works that need no files read or written.\n- \"work\": anything that creates, changes, fixes, inspects or builds a plugin, or needs to look at code or the game's API.\n- plugin: only one of the listed plugins, written exactly as listed; empty when it's a new plugin or none.";

        /// <summary>
        /// goal and focusPlugin are optional: null, empty or whitespace-only values add no line.
        /// effort is compared exactly and case-sensitively against "low" and "high". Any other
        /// value, including null or "Low", gives the MEDIUM line.
        /// </summary>
        public static string State(string focusPlugin, string goal, string effort)
        {
            var sb = new StringBuilder();
            sb.AppendLine("# Right now");
            // Local time to the minute, so the model knows the current moment on each turn.
            sb.AppendLine("- Date: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            // The goal is trimmed before it is added, so stray spaces or line breaks around it do
            // not reach the prompt.
            if (!string.IsNullOrWhiteSpace(goal))
                sb.AppendLine("- Goal of this conversation (set by the user, keep it in mind): " + goal.Trim());

            if (effort == "low")
                sb.AppendLine("- Effort: LOW. Be quick: the fewest steps that do the job, short answers, only the checks that matter.");
            else if (effort == "high")
                sb.AppendLine("- Effort: HIGH. Be thorough: read the related code and the game's code first, think about edge cases and multiplayer, build and check the log, and polish the UI.");
            else
                sb.AppendLine("- Effort: MEDIUM. Balanced: check what you're unsure of, keep the answers short.");

            if (!string.IsNullOrWhiteSpace(focusPlugin))
                sb.AppendLine("- The message is probably about the plugin: " + focusPlugin);

            // Both game reads share this try. If the first read throws, neither the game line nor
            // the plugin list appears. If the second read throws, the game line is already
            // written. Either way the block still gets one line with the exception message, and
            // building goes on.
            try
            {
                string game = PluginTools.OnGame<string>(() =>
                {
                    // On the title screen no world or player fields are read. This line is
                    // returned instead.
                    if (Terraria.Main.gameMenu) return "On the title screen (no world loaded).";
                    // Only netMode 1 is reported as multiplayer. Every other value is described as
                    // single player.
                    string mode = Terraria.Main.netMode == 1 ? "(multiplayer, on a server)" : "(single player)";
                    // The world and player names are wrapped in double quotes inside the line, so
                    // names that contain spaces stay readable.
                    return "In the world \"" + Terraria.Main.worldName + "\" " + mode + ", playing as \"" + Terraria.Main.LocalPlayer.name + "\".";
                });
                sb.AppendLine("- Game: " + game);

                string plugins = PluginTools.OnGame<string>(() =>
                {
                    // Scan is called each time State runs, before Entries is read, and both happen
                    // inside the same OnGame delegate.
                    PluginLoader.Scan();
                    // Each entry line already starts with its own indent and dash. Joining with
                    // newlines gives a nested list, and no entries gives an empty string.
                    return string.Join("\n", PluginLoader.Entries.Select(e => DescribeEntry(e)));
                });
                sb.AppendLine("- Plugins (Documents/My Games/Terraria/IxbeLia/Plugins):");
                // An empty list is shown as "(none yet)", so the heading is never left without
                // lines below it.
                sb.AppendLine(string.IsNullOrEmpty(plugins) ? "  (none yet)" : plugins);
            }
            catch (Exception ex)
            {
                sb.AppendLine("- (state unavailable: " + ex.Message + ")");
            }

            // The file listing is outside the try above. A focus name with no matching folder
            // under SourcesFolder adds nothing.
            if (!string.IsNullOrWhiteSpace(focusPlugin))
            {
                string folder = Path.Combine(PluginLoader.SourcesFolder, focusPlugin);
                if (Directory.Exists(folder))
                {
                    sb.AppendLine("- Files of " + focusPlugin + ":");
                    // Searches subfolders too and skips any path containing \obj\ or \bin\. These
                    // checks use backslashes, so they only match paths built with that separator.
                    // At most 40 files are listed, in the order the search returns them.
                    var sources = Directory.GetFiles(folder, "*.cs", SearchOption.AllDirectories)
                        .Where(f => !f.Contains("\\obj\\") && !f.Contains("\\bin\\"))
                        .Take(40);
                    foreach (string file in sources)
                    {
                        int lineCount = 0;
                        // A file that cannot be read is listed with 0 lines instead of stopping
                        // the listing.
                        try { lineCount = File.ReadAllLines(file).Length; } catch { }
                        // Drops the folder path and its separator, then switches to forward
                        // slashes. For example, with folder ...\Sources\Foo and file
                        // ...\Sources\Foo\UI\Panel.cs, this gives UI/Panel.cs.
                        string relative = file.Substring(folder.Length + 1).Replace('\\', '/');
                        sb.AppendLine("  - " + relative + " (" + lineCount + " lines)");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// For example, an enabled, loaded Source entry keyed Foo with no errors gives "  - Foo
        /// (source, editable, on, loaded)". An enabled but unloaded entry of another kind gives its
        /// lowercased kind name followed by ", not editable".
        /// </summary>
        static string DescribeEntry(PluginEntry e)
        {
            // Only Source entries are marked editable. This matches the System rule that the model
            // may change source plugins.
            string kind = e.Kind == PluginKind.Source ? "source, editable" : e.Kind.ToString().ToLowerInvariant() + ", not editable";
            // On/off comes from PluginLoader.IsEnabled, which is separate from the Loaded flag. An
            // entry can be on but not loaded, and then the ", loaded" part is simply left out.
            string state = PluginLoader.IsEnabled(e) ? "on" : "off";
            string loaded = e.Loaded ? ", loaded" : "";
            // The error text is passed through PluginTools.Cut with a limit of 120, so a long
            // error does not grow the list line by line.
            string error = e.Error != null ? ", error: " + PluginTools.Cut(e.Error, 120) : "";
            // Build errors are only flagged here, not listed. The count just decides whether the
            // marker appears.
            string build = e.BuildErrors.Count > 0 ? ", has build errors" : "";
            return "  - " + e.Key + " (" + kind + ", " + state + loaded + error + build + ")";
        }
    }
}
