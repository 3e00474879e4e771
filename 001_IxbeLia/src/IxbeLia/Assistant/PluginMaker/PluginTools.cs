/*
 * Implements the tools a language model calls to draft, edit and build source plugins inside the
 * running game. Schemas describes each tool as a JSON function definition, and Run takes a tool
 * name with its JSON arguments, dispatches to a handler and turns the handler's result or thrown
 * error into the text the model reads back, while filling a Step for the panel. File tools resolve
 * every path through PluginFolder and FileOf, which confine it to one folder under
 * PluginLoader.SourcesFolder and to four extensions, and they call PluginAgent.Checkpoint before
 * changing a file. Work on PluginLoader's entries goes through OnGame, which queues it on the
 * game's main thread and blocks the calling thread until it finishes or a minute passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IxbeLia.Plugins;
using IxbeLia.Plugins.DevTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Terraria;

namespace IxbeLia.Assistant.PluginMaker
{
    /// <summary>A plugin drafted as code: the model writes the files, builds it (compiler errors come back so it can fix
    /// them) and the plugin loads into the running game. Source plugins live in Plugins/Sources/&lt;name&gt;; the other
    /// kinds can't be edited from here.</summary>
    internal static class PluginTools
    {
        /// <summary>
        /// The first character must be a letter or digit, followed by up to 60 letters, digits,
        /// underscores, dots, hyphens or spaces, so 1 to 61 characters in all: "My Plugin" matches,
        /// "_x" and "a/b" do not.
        /// </summary>
        static readonly Regex _pluginName = new Regex(@"^[A-Za-z0-9][A-Za-z0-9_.\- ]{0,60}$");

        /// <summary>
        /// Upper bound on the characters of numbered lines that ReadFile returns in one call;
        /// longer ranges are cut and the reply names the from_line to continue at.
        /// </summary>
        const int MaxRead = 24000;

        #region Schemas

        /// <summary>
        /// Every name given here must match a case label in Run; a name with no case falls to the
        /// "Unknown tool" reply.
        /// </summary>
        public static JArray Schemas()
        {
            return new JArray
            {
                Tool("list_plugins", "Lists every plugin: source plugins you can edit (Plugins/Sources/<name>) and " +
                     "libraries you can't, with whether each is on, loaded or failing.", new JObject()),
                Tool("list_files", "Lists the files of a source plugin with their sizes.",
                     Props(("plugin", "string", "The plugin's folder name."))),
                Tool("read_file", "Reads a file of a source plugin, with line numbers. Long files: ask for a range " +
                     "of lines.", Props(("plugin", "string", "The plugin's folder name."),
                                        ("path", "string", "File path inside the plugin folder, e.g. MyPlugin.cs or UI/Window.cs."),
                                        ("from_line", "integer", "First line (optional)."),
                                        ("to_line", "integer", "Last line (optional).")), "plugin", "path"),
                Tool("write_file", "Creates or replaces a whole file of a source plugin (the folder is created for a " +
                     "new plugin). Use it for new files or full rewrites.",
                     Props(("plugin", "string", "The plugin's folder name (letters, digits, - and _)."),
                           ("path", "string", "File path inside the plugin folder, ending in .cs (or .md/.json/.txt)."),
                           ("content", "string", "The whole file.")), "plugin", "path", "content"),
                Tool("edit_file", "Replaces an exact piece of a file with new text. old_text must appear exactly once " +
                     "(copy it from read_file without the line numbers, with enough lines around to be unique) unless " +
                     "replace_all is true.",
                     Props(("plugin", "string", "The plugin's folder name."), ("path", "string", "File path inside the plugin folder."),
                           ("old_text", "string", "The exact text to replace."), ("new_text", "string", "What goes in its place."),
                           ("replace_all", "boolean", "Replace every occurrence.")), "plugin", "path", "old_text", "new_text"),
                Tool("delete_file", "Deletes a file of a source plugin.",
                     Props(("plugin", "string", "The plugin's folder name."), ("path", "string", "File path inside the plugin folder.")),
                     "plugin", "path"),
                Tool("build_plugin", "Compiles a source plugin and, when it compiles, loads it into the running game " +
                     "(reloading the old copy). Returns the compiler errors, or what happened when it loaded (errors it " +
                     "logged). Always build after changing code and fix every error.",
                     Props(("plugin", "string", "The plugin's folder name.")), "plugin"),
                Tool("set_plugin_enabled", "Turns a plugin on (loads it) or off (unloads it).",
                     Props(("plugin", "string", "The plugin's name."), ("enabled", "boolean", "On or off.")), "plugin", "enabled"),
                Tool("find_api", "Searches the game and the plugin APIs (Terraria, IxbeLia, TerraAngel, ImGui.NET, " +
                     "Harmony, XNA) for types and members whose name contains the words. Use it instead of guessing " +
                     "names.", Props(("query", "string", "Words of a name, e.g. 'statLife', 'Player Hurt', " +
                     "'NPC.StrikeNPC', 'ItemID Zenith', 'ImGui Slider'.")), "query"),
                Tool("describe_type", "Lists the members of a type (fields, properties, methods with their parameters). " +
                     "Non-public ones are marked; reach them with Harmony's AccessTools or reflection.",
                     Props(("type", "string", "Full or short type name, e.g. Terraria.Player, NPC, ImGuiNET.ImGui."),
                           ("filter", "string", "Only members whose name contains this (optional).")), "type"),
                Tool("decompile", "Shows the C# of a game method (or all overloads of it) as the game has it: to " +
                     "understand what it does before patching it or calling it.",
                     Props(("type", "string", "Type, e.g. Terraria.Player."), ("member", "string", "Method/property name, e.g. Hurt.")), "type", "member"),
                Tool("read_log", "The plugin log's latest lines: load messages and the exceptions plugins threw while " +
                     "running.", Props(("lines", "integer", "How many lines (default 40).")))
            };
        }

        /// <summary>
        /// Produces {type:"function", function:{name, description, parameters}}; parameters is an
        /// object schema whose required array lists the names in required, and it is empty when
        /// none are passed.
        /// </summary>
        static JObject Tool(string name, string description, JObject properties, params string[] required)
        {
            return new JObject
            {
                ["type"] = "function",
                ["function"] = new JObject
                {
                    ["name"] = name, ["description"] = description,
                    ["parameters"] = new JObject { ["type"] = "object", ["properties"] = properties, ["required"] = new JArray(required) }
                }
            };
        }

        /// <summary>
        /// Each (name, type, description) tuple becomes one property keyed by name; a repeated name
        /// overwrites the earlier entry because the JObject indexer assigns.
        /// </summary>
        static JObject Props(params (string name, string type, string description)[] props)
        {
            var p = new JObject();
            foreach (var (name, type, description) in props)
                p[name] = new JObject { ["type"] = type, ["description"] = description };
            return p;
        }

        #endregion

        #region Dispatch

        /// <summary>Runs one tool: returns what the model reads back. step describes what it did (for the panel).</summary>
        public static string Run(string name, JObject args, Func<bool> cancelled, out Step step)
        {
            // The title starts as the raw tool name so an unknown or failing tool still shows
            // something; handlers overwrite it once they know what they acted on.
            step = new Step { Title = name };
            // ToolError carries a message written for the model and comes back as "Error: " plus
            // that message; any other exception also adds its type name, as in "Error:
            // IOException: ...". Either way Failed is set and Detail holds the message, so no
            // exception leaves Run.
            try
            {
                // Str yields "" for a missing argument, so an absent plugin or path reaches the
                // handlers as empty text and is rejected there by the name pattern or the
                // empty-path check.
                switch (name)
                {
                    case "list_plugins": step.Title = "Looked at the plugins"; return ListPlugins();
                    case "list_files":   return ListFiles(Str(args, "plugin"), step);
                    case "read_file":    return ReadFile(Str(args, "plugin"), Str(args, "path"), Int(args, "from_line"), Int(args, "to_line"), step);
                    case "write_file":   return WriteFile(Str(args, "plugin"), Str(args, "path"), Str(args, "content"), step);
                    // A missing or null replace_all means false; below, a missing enabled means
                    // true.
                    case "edit_file":    return EditFile(Str(args, "plugin"), Str(args, "path"), Str(args, "old_text"), Str(args, "new_text"),
                                                         (bool?)args["replace_all"] ?? false, step);
                    case "delete_file":  return DeleteFile(Str(args, "plugin"), Str(args, "path"), step);
                    case "build_plugin": return Build(Str(args, "plugin"), cancelled, step);
                    case "set_plugin_enabled": return SetEnabled(Str(args, "plugin"), (bool?)args["enabled"] ?? true, step);
                    case "find_api":     step.Title = "Searched the API: " + Str(args, "query"); return ApiSearch.Find(Str(args, "query"));
                    case "describe_type":step.Title = "Read the members of " + Str(args, "type"); return ApiSearch.Describe(Str(args, "type"), Str(args, "filter"));
                    case "decompile":    step.Title = "Read the game's code of " + Str(args, "type") + "." + Str(args, "member");
                                         return Decompile(Str(args, "type"), Str(args, "member"), cancelled);
                    // A missing or unparsable lines argument defaults to 40; ReadLog then clamps
                    // the count to between 1 and 150.
                    case "read_log":     step.Title = "Read the plugin log"; return ReadLog(Int(args, "lines") ?? 40);
                    default:             step.Failed = true; return "Unknown tool " + name + ".";
                }
            }
            catch (ToolError error) { step.Failed = true; step.Detail = error.Message; return "Error: " + error.Message; }
            catch (Exception error) { step.Failed = true; step.Detail = error.Message; return "Error: " + error.GetType().Name + ": " + error.Message; }
        }

        /// <summary>
        /// A missing key or null args gives "", never null.
        /// </summary>
        static string Str(JObject args, string name) => (string)args?[name] ?? "";

        /// <summary>
        /// Accepts a JSON number or a numeric string, since both print as digits: 12 or "12" give
        /// 12, while "abc" or 12.5 give null and the caller falls back to its default.
        /// </summary>
        static int? Int(JObject args, string name)
        {
            JToken token = args?[name];
            if (token == null || token.Type == JTokenType.Null) return null;
            return int.TryParse(token.ToString(), out int value) ? (int?)value : null;
        }

        #endregion

        #region Paths

        static string PluginFolder(string plugin, bool mustExist)
        {
            // The pattern alone allows dots, so any name containing two dots in a row is also
            // refused.
            plugin = (plugin ?? "").Trim();
            if (!_pluginName.IsMatch(plugin) || plugin.Contains(".."))
                throw new ToolError("'" + plugin + "' is not a valid plugin folder name (letters, digits, - and _).");
            // With mustExist false the path is returned even if the folder is absent, which lets
            // WriteFile create a new plugin.
            string folder = Path.Combine(PluginLoader.SourcesFolder, plugin);
            if (mustExist && !Directory.Exists(folder))
            {
                // The error lists the existing source folders so the model can pick a real name;
                // "none" is reported when the sources folder itself is missing.
                string[] sources = Directory.Exists(PluginLoader.SourcesFolder)
                    ? Directory.GetDirectories(PluginLoader.SourcesFolder).Select(Path.GetFileName).ToArray() : new string[0];
                throw new ToolError("There is no source plugin '" + plugin + "'. Source plugins: " +
                                    (sources.Length > 0 ? string.Join(", ", sources) : "none") + ".");
            }
            return folder;
        }

        static string FileOf(string plugin, string path, bool folderMustExist)
        {
            string folder = PluginFolder(plugin, folderMustExist);
            // Forward slashes become the platform separator and leading separators are dropped, so
            // "/UI/Window.cs" is taken as relative to the plugin folder.
            path = (path ?? "").Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            if (path.Length == 0) throw new ToolError("No file path given.");
            // GetFullPath resolves ".." segments before the check, so "../Other/A.cs" lands
            // outside and is refused; appending the separator also keeps a sibling such as
            // "MyPluginX" from passing for "MyPlugin". Case is ignored in the comparison.
            string full = Path.GetFullPath(Path.Combine(folder, path));
            if (!full.StartsWith(Path.GetFullPath(folder) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new ToolError("The path must stay inside the plugin's folder.");
            // Checked on the resolved path and lowercased, so "Main.CS" is accepted as .cs.
            string extension = Path.GetExtension(full).ToLowerInvariant();
            if (extension != ".cs" && extension != ".md" && extension != ".json" && extension != ".txt")
                throw new ToolError("Only .cs, .md, .json and .txt files.");
            return full;
        }

        /// <summary>
        /// Expects full to begin with the folder path and returns the rest with forward slashes,
        /// e.g. "...\Sources\MyPlugin\UI\Window.cs" becomes "UI/Window.cs".
        /// </summary>
        static string Relative(string plugin, string full)
        {
            return full.Substring(PluginFolder(plugin, false).Length).TrimStart(Path.DirectorySeparatorChar)
                       .Replace(Path.DirectorySeparatorChar, '/');
        }

        #endregion

        #region Files

        /// <summary>
        /// Rescans on the main thread and writes one line per entry: key, kind and whether it is
        /// editable, on or off, then the loaded name, building, load error and build error count
        /// only when they apply, e.g. "- MyPlugin  [source, editable: Plugins/Sources/MyPlugin] on,
        /// loaded as "My Plugin"".
        /// </summary>
        static string ListPlugins()
        {
            return OnGame(() =>
            {
                PluginLoader.Scan();
                var text = new StringBuilder();
                foreach (PluginEntry e in PluginLoader.Entries)
                {
                    text.Append("- ").Append(e.Key);
                    // For source entries File holds the folder; trimming a trailing backslash
                    // makes GetFileName return the folder name instead of an empty string.
                    text.Append(e.Kind == PluginKind.Source ? "  [source, editable: Plugins/Sources/" + Path.GetFileName(e.File.TrimEnd('\\')) + "]" : "  [" + e.Kind.ToString().ToLowerInvariant() + ", not editable]");
                    text.Append(PluginLoader.IsEnabled(e) ? " on" : " off");
                    if (e.Loaded) text.Append(", loaded as \"").Append(e.Name).Append('"');
                    if (e.Building) text.Append(", building");
                    if (e.Error != null) text.Append(", error: ").Append(e.Error);
                    if (e.BuildErrors.Count > 0)
                        text.Append(", ").Append(e.BuildErrors.Count).Append(" build errors");
                    text.AppendLine();
                }
                return text.Length > 0 ? text.ToString() : "No plugins yet.";
            });
        }

        static string ListFiles(string plugin, Step step)
        {
            string folder = PluginFolder(plugin, true);
            step.Title = "Looked at the files of " + plugin;
            step.Plugin = plugin;
            var text = new StringBuilder();
            // Lists every file under the folder recursively, of any extension, skipping paths that
            // contain bin or obj folders, sorted ignoring case.
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                                             .Where(f => !f.Contains("\\bin\\") && !f.Contains("\\obj\\")).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                int lines = 0;
                // A file that cannot be read is listed with 0 lines instead of failing the whole
                // listing.
                try { lines = File.ReadAllLines(file).Length; } catch { }
                text.Append(Relative(plugin, file)).Append("  (").Append(lines).AppendLine(" lines)");
            }
            return text.Length > 0 ? text.ToString() : "The folder is empty.";
        }

        static string ReadFile(string plugin, string path, int? from, int? to, Step step)
        {
            string full = FileOf(plugin, path, true);
            step.Plugin = plugin;
            // The file list in this message shows only the .cs files of the plugin.
            if (!File.Exists(full))
                throw new ToolError(path + " doesn't exist in " + plugin + ". Files: " + string.Join(", ",
                    Directory.GetFiles(PluginFolder(plugin, true), "*.cs", SearchOption.AllDirectories).Select(f => Relative(plugin, f))));
            string[] lines = File.ReadAllLines(full);
            int first = Math.Max(1, from ?? 1);
            int last = Math.Min(lines.Length, to ?? lines.Length);
            step.Title = "Read " + Relative(plugin, full) + (from.HasValue || to.HasValue ? " (lines " + first + "-" + last + ")" : "");
            var text = new StringBuilder();
            for (int i = first; i <= last; i++)
            {
                string line = i.ToString().PadLeft(4) + "  " + lines[i - 1];
                if (text.Length + line.Length > MaxRead)
                {
                    text.AppendLine("... (cut at line " + (i - 1) + " of " + lines.Length + ": ask for from_line " + i + ")");
                    break;
                }
                text.AppendLine(line);
            }
            // An empty file answers "(empty file)" whatever range was asked for.
            return lines.Length > 0 ? text.ToString() : "(empty file)";
        }

        static string WriteFile(string plugin, string path, string content, Step step)
        {
            string full = FileOf(plugin, path, false);
            bool existed = File.Exists(full);
            // The old line count is taken before overwriting and shown in Detail as "before ->
            // after lines".
            int before = existed ? File.ReadAllLines(full).Length : 0;
            // Called before the folder is created and the file written, so for a new file it
            // receives a path that does not exist yet.
            PluginAgent.Checkpoint(full);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            // All line endings become CRLF: CRLF is first folded to LF so existing CRLF pairs do
            // not turn into CR CR LF, then every LF is expanded.
            content = (content ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            // UTF8Encoding(false) writes the file without a byte order mark.
            File.WriteAllText(full, content, new UTF8Encoding(false));
            int after = File.ReadAllLines(full).Length;
            step.Plugin = plugin;
            step.Title = (existed ? "Rewrote " : "Created ") + plugin + "/" + Relative(plugin, full);
            step.Detail = existed ? before + " -> " + after + " lines" : after + " lines";
            return (existed ? "Replaced " : "Created ") + Relative(plugin, full) + " (" + after + " lines).";
        }

        static string EditFile(string plugin, string path, string oldText, string newText, bool all, Step step)
        {
            string full = FileOf(plugin, path, true);
            step.Plugin = plugin;
            if (!File.Exists(full)) throw new ToolError(path + " doesn't exist in " + plugin + ".");
            string content = File.ReadAllText(full);
            // Matching runs on an LF-only copy of the file and of both texts; if the file had any
            // CRLF, every line ending is written back as CRLF.
            bool crlf = content.Contains("\r\n");
            string work = content.Replace("\r\n", "\n");
            string find = (oldText ?? "").Replace("\r\n", "\n");
            string put = (newText ?? "").Replace("\r\n", "\n");
            if (find.Length == 0) throw new ToolError("old_text is empty.");

            // Exact matches are counted first: none falls back to Loose, one is replaced, and more
            // than one needs replace_all.
            int occurrences = Count(work, find);
            if (occurrences == 0)
            {
                int at, length;
                // Loose ignores indentation and blank lines around old_text and swaps the whole
                // matched lines, including their own indentation, for new_text as given; it also
                // returns null when several blocks match, which leads to this same error.
                if (Loose(work, find, out at, out length) == null)
                    throw new ToolError("old_text was not found in " + path + ". Read the file again and copy the text " +
                                        "exactly (without the line numbers).");
                work = work.Substring(0, at) + put + work.Substring(at + length);
                // Set to 1 so the step detail and reply show no multiplier for the
                // indentation-insensitive match.
                occurrences = 1;
            }
            else if (occurrences > 1 && !all)
                throw new ToolError("old_text appears " + occurrences + " times in " + path + ": add more lines around " +
                                    "it so it is unique, or set replace_all.");
            else
                work = all ? work.Replace(find, put) : ReplaceFirst(work, find, put);

            PluginAgent.Checkpoint(full);
            File.WriteAllText(full, crlf ? work.Replace("\n", "\r\n") : work, new UTF8Encoding(false));
            // Counts lines of old_text and new_text, not of the resulting file: "a\nb" counts as
            // 2; with replace_all the counts are per occurrence and the multiplier is appended.
            int removed = find.Split('\n').Length, added = put.Split('\n').Length;
            step.Title = "Edited " + plugin + "/" + Relative(plugin, full);
            step.Detail = "+" + added + " -" + removed + (occurrences > 1 ? " (x" + occurrences + ")" : "");
            return "Edited " + Relative(plugin, full) + (occurrences > 1 ? " (" + occurrences + " places)" : "") + ".";
        }

        /// <summary>
        /// Counts non-overlapping ordinal matches by resuming after each one, so "aa" occurs twice
        /// in "aaaa"; string.Replace also replaces non-overlapping matches left to right, keeping
        /// the count and the replacement in step.
        /// </summary>
        static int Count(string text, string find)
        {
            int count = 0, at = text.IndexOf(find, StringComparison.Ordinal);
            while (at >= 0) { count++; at = text.IndexOf(find, at + find.Length, StringComparison.Ordinal); }
            return count;
        }

        /// <summary>
        /// Expects find to occur; EditFile calls it only after Count found exactly one match.
        /// </summary>
        static string ReplaceFirst(string text, string find, string put)
        {
            int at = text.IndexOf(find, StringComparison.Ordinal);
            return text.Substring(0, at) + put + text.Substring(at + find.Length);
        }

        /// <summary>Like IndexOf but ignoring the indentation of each line. at/length describe the match.</summary>
        static string Loose(string text, string find, out int at, out int length)
        {
            at = length = 0;
            // Every start line is tried and each window compares trimmed lines, so "    if (x)"
            // followed by "        y();" matches old_text "if (x)\n  y();".
            string[] lines = text.Split('\n');
            string[] wanted = find.Trim('\n').Split('\n').Select(l => l.Trim()).ToArray();
            if (wanted.Length == 0) return null;
            int matched = -1;
            for (int i = 0; i + wanted.Length <= lines.Length; i++)
            {
                bool ok = true;
                for (int j = 0; j < wanted.Length && ok; j++) ok = lines[i + j].Trim() == wanted[j];
                if (ok) { if (matched >= 0) return null; matched = i; }  // ambiguous: not unique either
            }
            if (matched < 0) return null;
            // at sums the lengths of the lines before the match plus one per newline; length
            // covers the matched lines and the newlines between them but not the last one. Lines
            // "ab", "  cd", "ef" with a one-line match at "  cd" give at 3 and length 4.
            for (int i = 0; i < matched; i++) at += lines[i].Length + 1;
            for (int i = 0; i < wanted.Length; i++) length += lines[matched + i].Length + (i < wanted.Length - 1 ? 1 : 0);
            return text.Substring(at, length);
        }

        static string DeleteFile(string plugin, string path, Step step)
        {
            string full = FileOf(plugin, path, true);
            step.Plugin = plugin;
            if (!File.Exists(full)) throw new ToolError(path + " doesn't exist.");
            // The checkpoint is taken before the delete, while the file still exists.
            PluginAgent.Checkpoint(full);
            File.Delete(full);
            step.Title = "Deleted " + plugin + "/" + Relative(plugin, full);
            return "Deleted.";
        }

        #endregion

        #region Building on the game

        /// <summary>
        /// Ensures the compiler is installed, notes the log position, then on the main thread
        /// rescans, finds the source entry for this folder and reloads, enables or loads it. It
        /// polls until loading settles, then reports compiler errors from the errors file, or else
        /// the load result plus any error lines logged since.
        /// </summary>
        static string Build(string plugin, Func<bool> cancelled, Step step)
        {
            string folder = PluginFolder(plugin, true);
            step.Plugin = plugin;
            step.Title = "Built " + plugin;
            if (!WaitDevTools(cancelled)) throw new ToolError("The developer tools (C# compiler) could not be installed; see the plugin console.");

            int before = PluginLog.Count;
            PluginEntry entry = OnGame(() =>
            {
                PluginLoader.Scan();
                // The entry is matched by its folder path, with trailing backslashes dropped and
                // case ignored; null means the scan produced no source entry for this folder.
                PluginEntry found = PluginLoader.Entries.FirstOrDefault(x => x.Kind == PluginKind.Source &&
                                        string.Equals(x.File.TrimEnd('\\'), folder.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase));
                if (found == null) return null;
                // An enabled plugin is reloaded; a disabled one is switched on when AutoEnable is
                // set, otherwise loaded without being enabled.
                if (PluginLoader.IsEnabled(found)) PluginLoader.Reload(found);
                else if (PluginAiSettings.AutoEnable) PluginLoader.SetEnabled(found, true);
                else PluginLoader.Load(found);
                return found;
            });
            if (entry == null) throw new ToolError(plugin + " has no .cs files to build.");

            // Wait until the build/load has finished.
            DateTime deadline = DateTime.UtcNow.AddMinutes(3);
            // Polls every 250 ms for up to three minutes or until cancelled, stopping once the
            // entry is not building and is loaded, has a load error or has build errors; a timeout
            // falls through to the same report with whatever state exists then.
            Thread.Sleep(300);
            while (DateTime.UtcNow < deadline && (cancelled == null || !cancelled()))
            {
                if (OnGame(() => !entry.Building && (entry.Loaded || entry.Error != null || entry.BuildErrors.Count > 0))) break;
                Thread.Sleep(250);
            }
            Thread.Sleep(600);

            var text = new StringBuilder();
            // The compiler output sits in CompiledFolder as "<key>.errors.txt"; any non-empty
            // content counts as a failed build whatever the entry state, and at most 30 lines are
            // shown with the rest counted.
            string errors = Path.Combine(PluginLoader.CompiledFolder, entry.Key + ".errors.txt");
            string compilerErrors = File.Exists(errors) ? File.ReadAllText(errors).Trim() : "";
            List<string> log = PluginLog.Since(before);
            if (compilerErrors.Length > 0)
            {
                string[] lines = compilerErrors.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                step.Failed = true;
                step.Detail = lines.Length + " error" + (lines.Length == 1 ? "" : "s");
                text.AppendLine("It does not compile (" + lines.Length + " errors):");
                foreach (string line in lines.Take(30)) text.AppendLine(ShortPath(line));
                if (lines.Length > 30) text.AppendLine("... and " + (lines.Length - 30) + " more.");
                return text.ToString();
            }

            // Each field is read on the main thread through its own OnGame call.
            bool loaded = OnGame(() => entry.Loaded);
            string name = OnGame(() => entry.Name);
            string error = OnGame(() => entry.Error);
            if (error != null)
            {
                step.Failed = true;
                step.Detail = "compiled, failed to load";
                text.AppendLine("It compiled but did not load: " + error);
            }
            else if (loaded)
            {
                step.Detail = "loaded as \"" + name + "\"";
                text.AppendLine("Compiled with no errors and loaded into the game as \"" + name + "\".");
            }
            else
            {
                step.Detail = "compiled";
                text.AppendLine("Compiled with no errors" + (PluginAiSettings.AutoEnable ? " (it did not load yet: is there a class deriving from ClientPlugin or TerraAngel.Plugin.Plugin?)." : " (it is off; turn it on with set_plugin_enabled)."));
            }
            // Log lines since the build count as errors when they contain "ERROR" (case-sensitive)
            // or "exception" (any case); they mark the step failed even if the plugin loaded, and
            // at most 12 are shown, each cut to 600 characters.
            List<string> bad = log.Where(l => l.Contains("ERROR") || l.IndexOf("exception", StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (bad.Count > 0)
            {
                step.Failed = true;
                step.Detail += ", logged errors";
                text.AppendLine("The plugin log has errors since the build:");
                foreach (string line in bad.Take(12)) text.AppendLine(Cut(line, 600));
            }
            return text.ToString();
        }

        static string ShortPath(string line)
        {
            // compiler lines: "<path>(63,34): error CS1061: ..." -> keep the file name within Sources.
            int at = line.IndexOf("Sources" + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            // Only the first occurrence counts, case ignored:
            // "...\Plugins\Sources\MyPlugin\A.cs(63,34): error ..." becomes "MyPlugin\A.cs(63,34):
            // error ...", and lines without it stay whole.
            return at < 0 ? line : line.Substring(at + "Sources".Length + 1);
        }

        /// <summary>
        /// Unlike Build, this looks the plugin up with PluginLoader.Find, so it works on any kind
        /// of entry; after 1.5 s it returns up to 15 new log lines, each cut to 400 characters.
        /// </summary>
        static string SetEnabled(string plugin, bool enabled, Step step)
        {
            step.Plugin = plugin;
            step.Title = (enabled ? "Turned on " : "Turned off ") + plugin;
            int before = PluginLog.Count;
            string problem = OnGame(() =>
            {
                PluginLoader.Scan();
                PluginEntry entry = PluginLoader.Find(plugin);
                if (entry == null) return "There is no plugin '" + plugin + "'.";
                PluginLoader.SetEnabled(entry, enabled);
                return null;
            });
            if (problem != null) throw new ToolError(problem);
            Thread.Sleep(1500);
            List<string> log = PluginLog.Since(before);
            return "Done." + (log.Count > 0 ? "\nLog:\n" + string.Join("\n", log.Take(15).Select(l => Cut(l, 400))) : "");
        }

        static string ReadLog(int lines)
        {
            // The count is clamped to between 1 and 150 and the last lines of the whole log are
            // returned: 0 gives one line, 500 gives 150, each cut to 800 characters.
            List<string> log = PluginLog.Since(0);
            return log.Count > 0 ? string.Join("\n", log.Skip(Math.Max(0, log.Count - Math.Max(1, Math.Min(150, lines)))).Select(l => Cut(l, 800))) : "The log is empty.";
        }

        /// <summary>Makes sure the compiler is there. True when it is (or gets there), false otherwise.</summary>
        static bool WaitDevTools(Func<bool> cancelled)
        {
            // When already installed, the resolver is registered and no waiting happens; otherwise
            // Ensure runs on the main thread and signals ready through its callback.
            if (DevToolsInstaller.Installed) { DevToolsInstaller.AddResolver(); return true; }
            var ready = new ManualResetEventSlim();
            Main.QueueMainThreadAction(() => DevToolsInstaller.Ensure("the Plugin Maker", ready.Set));
            DateTime deadline = DateTime.UtcNow.AddMinutes(5);
            while (!ready.Wait(500))
            {
                // Gives up after five minutes, on cancel, or after the first 30 seconds (deadline
                // minus 4.5 minutes) if nothing is installing and nothing is installed, returning
                // whether the tools are installed at that moment.
                if (DateTime.UtcNow > deadline || (cancelled != null && cancelled()) ||
                    (!DevToolsInstaller.Installing && !DevToolsInstaller.Installed && DateTime.UtcNow > deadline.AddMinutes(-4.5)))
                    return DevToolsInstaller.Installed;
            }
            return true;
        }

        static string Decompile(string type, string member, Func<bool> cancelled)
        {
            if (!WaitDevTools(cancelled)) throw new ToolError("The decompiler isn't installed.");
            return GameDecompiler.Member(type, member);
        }

        #endregion

        #region Threads

        /// <summary>
        /// What one tool call did, for the panel: Title is the summary, Detail a short addition,
        /// Failed marks a failed call and Plugin names the plugin acted on.
        /// </summary>
        public sealed class Step
        {
            public string Title, Detail;
            public bool Failed;
            public string Plugin;
        }

        /// <summary>
        /// A failure whose message is written for the model; Run returns it without the exception
        /// type name.
        /// </summary>
        sealed class ToolError : Exception
        {
            public ToolError(string message) : base(message) { }
        }

        /// <summary>Runs work on the game's main thread and waits (up to a minute) for its result.</summary>
        public static T OnGame<T>(Func<T> work)
        {
            // An exception from work is caught on the main thread and rethrown here on the calling
            // thread after the wait.
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Main.QueueMainThreadAction(() =>
                {
                    try { result = work(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(60000)) throw new ToolError("The game didn't answer (is it paused or loading?).");
                if (error != null) throw error;
            }
            return result;
        }

        /// <summary>
        /// Null passes through; longer text keeps its first max characters plus "...":
        /// Cut("abcdef", 4) gives "abcd...".
        /// </summary>
        public static string Cut(string text, int max) => text != null && text.Length > max ? text.Substring(0, max) + "..." : text;

        #endregion
    }
}
