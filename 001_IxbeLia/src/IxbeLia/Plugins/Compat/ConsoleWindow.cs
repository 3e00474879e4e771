/*
 * Keeps a set of named console commands and a colored log of at most 1000 lines, and draws both as
 * one ImGui window. A typed line is echoed to the log and split at its first space into a name and
 * the rest. If the name matches a command, ignoring case, that command runs; otherwise the whole
 * line goes to the script console. The log list is locked around every add, clear and draw loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImGuiNET;
using IxbeLia.Plugins.DevTools;
using Microsoft.Xna.Framework;

namespace TerraAngel.UI.ClientWindows.Console
{
    /// <summary>What a console command gets: the words after its name.</summary>
    public sealed class ConsoleCommandArgs
    {
        /// <summary>
        /// The text after the first space, trimmed; it is empty when the line holds only the
        /// command name.
        /// </summary>
        public string FullArgs;
        /// <summary>
        /// FullArgs split on spaces with empty pieces dropped, so "tp  10 20" gives ["10", "20"].
        /// Quotes are not honored, so "say "a b"" gives two pieces.
        /// </summary>
        public List<string> Args;
    }

    public sealed class ConsoleCommand
    {
        public string Name;
        public string Description;
        public Action<ConsoleCommandArgs> CommandAction;
    }

    public sealed class ConsoleItem
    {
        public string Text;
        public Color TextColor;
    }

    /// <summary>
    /// The plugin console: a log, and commands by name. A line that names no command is run as C#
    /// by the script console, which keeps its variables between lines.
    /// </summary>
    public sealed class ConsoleWindow : ClientWindow
    {
        /// <summary>
        /// Case-insensitive keys mean "HELP" and "help" find the same command.
        /// </summary>
        public readonly Dictionary<string, ConsoleCommand> ConsoleCommands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);
        public readonly List<ConsoleItem> ConsoleItems = new List<ConsoleItem>();
        /// <summary>
        /// The text bound to the input field; it is emptied on each Enter.
        /// </summary>
        private string _input = "";

        public override string Title => "Console";

        public ConsoleWindow()
        {
            AddCommand("help", a =>
            {
                // Commands are listed sorted by name, followed by the C# hint line.
                foreach (ConsoleCommand c in ConsoleCommands.Values.OrderBy(c => c.Name))
                    WriteLine(c.Name + " - " + c.Description, Color.White);
                WriteLine("Anything else is run as C# (reset clears its variables).", Color.White);
            }, "Lists the commands");
            // Takes the same lock as WriteLine and Draw.
            AddCommand("clear", a => { lock (ConsoleItems) ConsoleItems.Clear(); }, "Empties the console");
            AddCommand("reset", a => ScriptConsole.Reset(), "Forgets the C# variables defined so far");
        }

        /// <summary>
        /// The indexer replaces any command already under that name, the built-in help, clear and
        /// reset included.
        /// </summary>
        public void AddCommand(string name, Action<ConsoleCommandArgs> action, string help) =>
            ConsoleCommands[name] = new ConsoleCommand { Name = name, Description = help, CommandAction = action };

        public void RemoveCommand(string name) => ConsoleCommands.Remove(name);

        public void WriteLine(string text, Color color)
        {
            lock (ConsoleItems)
            {
                // A null text is stored as an empty line.
                ConsoleItems.Add(new ConsoleItem { Text = text ?? "", TextColor = color });
                // The cap is 1000 entries: adding the 1001st line drops the oldest.
                if (ConsoleItems.Count > 1000)
                    ConsoleItems.RemoveAt(0);
            }
        }

        public void ExecuteCommand(string line)
        {
            line = (line ?? "").Trim();
            // Blank or null input is neither echoed nor run.
            if (line.Length == 0)
                return;
            WriteLine("> " + line, new Color(150, 160, 185));
            // Only the first space separates the name: "give 5 wood" gives the name "give" and the
            // rest "5 wood".
            int space = line.IndexOf(' ');
            string name = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (!ConsoleCommands.TryGetValue(name, out ConsoleCommand command))
            {
                // The whole line, name included, is handed to the C# console, outside the try
                // below.
                ScriptConsole.Run(line);
                return;
            }
            try
            {
                command.CommandAction(new ConsoleCommandArgs { FullArgs = rest, Args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList() });
            }
            catch (Exception e)
            {
                // A failing command leaves its message in red, prefixed by its name, and the
                // console carries on.
                WriteLine(name + ": " + e.Message, new Color(255, 110, 110));
            }
        }

        public override void Draw(ImGuiIOPtr io)
        {
            bool open = true;
            ImGui.SetNextWindowSize(new System.Numerics.Vector2(560, 320), ImGuiCond.FirstUseEver);
            if (ImGui.Begin(Title, ref open))
            {
                // A height of -30 leaves room under the log for the input line.
                ImGui.BeginChild("##log", new System.Numerics.Vector2(0, -30));
                lock (ConsoleItems)
                    foreach (ConsoleItem item in ConsoleItems)
                    {
                        // An XNA PackedValue stores red in the low byte, the same layout ImGui's
                        // 32-bit colors use, so it is passed as is.
                        ImGui.PushStyleColor(ImGuiCol.Text, item.TextColor.PackedValue);
                        ImGui.TextWrapped(item.Text);
                        ImGui.PopStyleColor();
                    }
                ImGui.EndChild();
                if (ImGui.InputText("##input", ref _input, 1000, ImGuiInputTextFlags.EnterReturnsTrue))
                {
                    string line = _input;
                    // The field is cleared before the line runs, so it is empty even if running
                    // the line throws.
                    _input = "";
                    ExecuteCommand(line);
                }
            }
            // End must match every Begin, including when Begin returned false.
            ImGui.End();
            // Closing the window with its title-bar button turns it off.
            if (!open)
                IsEnabled = false;
        }
    }
}
