using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace IxbeLia.Plugins.DevTools
{
    /// <summary>
    /// Builds a plugin fork into IxbeLia itself, and IxbeLia is the whole pack:
    ///  - the changes (the fork's copy of each TerraAngel file is kept if it was edited, and it is added when IxbeLia did not have it)
    ///  - the pack itself (the whole TerraAngel folder, plus what used to be compiled into the DLL:
    ///    Polyfills.cs, CompileMenu, Launcher, the WelcomeWindow that calls Plugin.Initialize)
    /// so the fork compiles in the same way, and keeps IxbeLia's new code either way. New tools are entries in the pack, so a fork's
    /// tools and windows are what is built, and its new ClientWindows are shown, by IxbeLia itself.
    /// Changes to the game's own files (Terraria/...) are not used: the game is compiled before the plugins run.
    /// The .fork.txt report says what happened.
    /// </summary>
    public static class ForkBuilder
    {
        /// <summary>
        /// The fork is compiled under the pack's own assembly name, the name of the
        /// TerraAngel.MideNor.dll asked for below.
        /// </summary>
        public const string AssemblyName = "TerraAngel.MideNor";

        /// <summary>The text with one kind of line ending and no trailing spaces, so copies with different line endings match.</summary>
        public static string Normalize(string text)
            => string.Join("\n", text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').Select(l => l.TrimEnd())).TrimEnd('\n');

        /// <summary>
        /// Lowercase hex SHA-1 of the normalized UTF-8 text, always 40 characters, compared as a
        /// string with the pack index. "a \r\nb\r\n" and "a\nb" normalize to "a\nb", so they give
        /// the same fingerprint.
        /// </summary>
        public static string Fingerprint(string text)
        {
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Normalize(text))).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The TerraAngel folder in the fork: the folder itself, or the nearest folder named TerraAngel
        /// holding Tools and UI - so a TerraAngel repository's src folder, a TerraAngel folder or a fork
        /// all work.
        /// </summary>
        public static string FindTerraAngelFolder(string root)
        {
            // The root is tested first, so a folder holding Tools and UI is taken whatever it is
            // called.
            if (IsTerraAngelFolder(root))
                return root;

            // breadth-first, not deep: a repository's own Terraria folder also holds a folder called TerraAngel (the compiled one)
            var queue = new Queue<string>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                string folder = queue.Dequeue();
                string[] subs;
                // An unreadable folder is skipped; it does not end the search.
                try { subs = Directory.GetDirectories(folder); }
                catch { continue; }

                foreach (string sub in subs)
                {
                    string name = Path.GetFileName(sub);
                    if (Skipped(name))
                        continue;
                    // The name alone is not enough; a TerraAngel folder without Tools and UI is
                    // searched further, like any other folder.
                    if (name.Equals("TerraAngel", StringComparison.OrdinalIgnoreCase) && IsTerraAngelFolder(sub))
                        return sub;
                    queue.Enqueue(sub);
                }
            }
            // Build turns a null into an error message.
            return null;
        }

        private static bool IsTerraAngelFolder(string folder)
            => Directory.Exists(Path.Combine(folder, "Tools")) && Directory.Exists(Path.Combine(folder, "UI"));

        /// <summary>
        /// Both walks leave out bin, obj and every folder whose name starts with a dot.
        /// </summary>
        private static bool Skipped(string folderName)
            => folderName.Equals("obj", StringComparison.OrdinalIgnoreCase)
            || folderName.Equals("bin", StringComparison.OrdinalIgnoreCase)
            || folderName.StartsWith(".", StringComparison.Ordinal);

        /// <summary>Every .cs file under the folder, except the folder named except.</summary>
        private static IEnumerable<string> SourceFiles(string folder, string except)
        {
            // Depth-first with an explicit stack. Files come out in file-system and stack order,
            // not sorted.
            var stack = new Stack<string>();
            stack.Push(folder);
            while (stack.Count > 0)
            {
                string current = stack.Pop();
                // The excluded folder goes with all its subfolders, since they are never pushed.
                if (except != null && SamePath(current, except))
                    continue;

                string[] files, subs;
                try
                {
                    // Only this folder's own files; subfolders go through the stack, so skipped
                    // names are filtered at every level.
                    files = Directory.GetFiles(current, "*.cs");
                    subs = Directory.GetDirectories(current);
                }
                catch { continue; }

                foreach (string file in files)
                    yield return file;
                foreach (string sub in subs)
                    if (!Skipped(Path.GetFileName(sub)))
                        stack.Push(sub);
            }
        }

        /// <summary>The text, without the BOM a Windows editor may have left (the compiler objects to it).</summary>
        private static string ReadText(string file)
        {
            // long forks have deep paths; the \\?\ prefix makes .NET read past .NET's 260-character limit
            if (file.Length >= 240)
            {
                // The \\?\ prefix turns off path normalization, so it needs the full path. A UNC
                // path \\server\share becomes \\?\UNC\server\share.
                string full = Path.GetFullPath(file);
                file = full.StartsWith(@"\\", StringComparison.Ordinal)
                    ? @"\\?\UNC\" + full.Substring(2)
                    : @"\\?\" + full;
            }
            // GetString keeps a leading BOM, so it is removed by hand on the next line.
            string text = new UTF8Encoding(false).GetString(File.ReadAllBytes(file));
            return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        private static bool SamePath(string a, string b)
        {
            try
            {
                // Full paths without trailing separators, ignoring case, so C:\A\ and c:\a are the
                // same.
                return string.Equals(Path.GetFullPath(a).TrimEnd('\\', '/'), Path.GetFullPath(b).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // GetFullPath throws on a malformed path; then the raw strings are compared.
                return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// File must start with root. Root C:\F and file C:\F\Tools\X.cs give Tools/X.cs, the form
        /// the pack index uses.
        /// </summary>
        private static string Relative(string root, string file)
            => file.Substring(root.Length).TrimStart('\\', '/').Replace('\\', '/');

        /// <summary>
        /// Reads the pack plugin's resources without running its code: the PackSource and ForkSupport text, by name.
        /// <paramref name="binary"/> gets the rest.
        /// </summary>
        private static Dictionary<string, string> PackResources(string packFile, out List<KeyValuePair<string, byte[]>> binary)
        {
            // Loaded from bytes for reflection only: none of the pack's code runs, and the file is
            // not held open.
            Assembly pack = Assembly.ReflectionOnlyLoad(File.ReadAllBytes(packFile));
            var text = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            binary = new List<KeyValuePair<string, byte[]>>();
            foreach (string name in pack.GetManifestResourceNames())
            using (System.IO.Stream stream = pack.GetManifestResourceStream(name))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                // Text keys always use '/', while binary resources keep their original name.
                string logical = name.Replace('\\', '/');
                // Only PackSource/ and ForkSupport/ are read as text. Everything else is passed on
                // to the compiler unchanged.
                if (logical.StartsWith("PackSource/", StringComparison.Ordinal)
                 || logical.StartsWith("ForkSupport/", StringComparison.Ordinal))
                    text[logical] = Encoding.UTF8.GetString(copy.ToArray());
                else
                    binary.Add(new KeyValuePair<string, byte[]>(name, copy.ToArray()));
            }
            return text;
        }

        /// <summary>
        /// Builds the fork on top of the pack's sources. The result is also written, in the compiled plugins folder, as a readable .fork.txt.
        /// </summary>
        public static CompileResult Build(string key, string folder, string packFile, IEnumerable<string> references, out Report report)
        {
            report = new Report();
            var result = new CompileResult();

            // Without the pack there are no base sources, no index and no originals to merge
            // against.
            if (packFile == null || !File.Exists(packFile))
            {
                result.Errors.Add("A fork is built on the TerraAngel pack: put TerraAngel.MideNor.dll in the Plugins folder.");
                return result;
            }

            string terraAngel = FindTerraAngelFolder(folder);
            if (terraAngel == null)
            {
                result.Errors.Add("No TerraAngel folder (with Tools and UI in it) in " + folder + ".");
                return result;
            }
            report.TerraAngelFolder = terraAngel;

            // IxbeLia's copy of the pack: the pack's source and its tools, plus what used to be compiled into
            // the pack's DLL (the compile window, the launcher and the Initialize caller). A fork's changes,
            // additions and own windows are built on top of it.
            Dictionary<string, string> pack = PackResources(packFile, out var binary);
            // Only a pack that carries ForkSupport/index.txt can build forks; without it nothing
            // is compiled.
            if (!pack.TryGetValue("ForkSupport/index.txt", out var packIndex))
            {
                result.Errors.Add("This TerraAngel pack is too old to build forks: update IxbeLia's TerraAngel.MideNor.dll.");
                return result;
            }

            var fingerprints = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Lines are path<TAB>fingerprint. Lines starting with #, and lines with no tab or a
            // leading tab, are ignored. A later line for the same path wins. Trim drops a trailing
            // \r.
            foreach (string line in packIndex.Split('\n'))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0 && !line.StartsWith("#", StringComparison.Ordinal))
                    fingerprints[line.Substring(0, tab)] = line.Substring(tab + 1).Trim();
            }

            var sources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in pack)
            {
                // PackSource/Source/X becomes TerraAngel/X, so it lines up with the fork's logical
                // paths. The index and the originals/ are never compiled.
                if (entry.Key.StartsWith("PackSource/Source/", StringComparison.Ordinal))
                    sources["TerraAngel/" + entry.Key.Substring("PackSource/Source/".Length)] = entry.Value;
                else if (entry.Key.StartsWith("PackSource/", StringComparison.Ordinal) || entry.Key.StartsWith("ForkSupport/polyfills/", StringComparison.Ordinal))
                    sources[entry.Key] = entry.Value;
            }

            foreach (string file in SourceFiles(terraAngel, null))
            {
                // For example, TerraAngel/Tools/X.cs.
                string logical = "TerraAngel/" + Relative(terraAngel, file);
                string text = ReadText(file);
                string fingerprint = Fingerprint(text);
                text = text.TrimStart('\uFEFF');

                // Same fingerprint as the pack's copy: the fork did not change it, and IxbeLia's
                // version stays.
                if (fingerprints.TryGetValue(logical, out string packFingerprint) && packFingerprint == fingerprint)
                    continue;

                // This test must come before the next one; both need the source to be missing, and
                // only the index tells them apart.
                if (fingerprints.ContainsKey(logical) && !sources.ContainsKey(logical))
                {
                    // a file IxbeLia's pack compiled into the DLL itself (the compile window, the launcher, the Initialize caller) - not built again
                    report.NotUsed.Add(logical + "  (IxbeLia has its own version of this file)");
                }
                else if (!fingerprints.ContainsKey(logical) && !sources.ContainsKey(logical))
                {
                    // a file the pack does not have: added
                    sources[logical] = text;
                    report.Added.Add(logical);
                }
                else if (pack.TryGetValue("ForkSupport/originals/" + logical, out string original))
                {
                    // the fork edited a file whose IxbeLia version was edited too: merge the two edits, like git would
                    string merged = TextMerge.Merge(original, sources[logical], text);
                    if (merged != null)
                    {
                        sources[logical] = merged;
                        report.Merged.Add(logical);
                    }
                    else
                    {
                        sources[logical] = text;     // overlapping edits: the fork's own file (may not compile, the error is logged)
                        report.Conflicts.Add(logical);
                    }
                }
                else
                {
                    // No original is stored, so the fork's file replaces the pack's outright.
                    sources[logical] = text;         // IxbeLia did not edit it: the fork's file is used
                    report.Taken.Add(logical);
                }
            }

            // the Terraria folder of a whole repository: changed game files can't be used, new ones are compiled unless they add to a game class
            string above = Directory.GetParent(terraAngel)?.FullName;
            // Only when the TerraAngel folder sits directly inside a folder named Terraria, as in
            // a whole repository.
            if (above != null && string.Equals(Path.GetFileName(above), "Terraria", StringComparison.OrdinalIgnoreCase))
            {
                // The TerraAngel folder is excluded, because its files were handled above.
                foreach (string file in SourceFiles(above, terraAngel))
                {
                    // The path is relative to the Terraria folder (Player.cs) and is looked up in
                    // the same index.
                    string logical = Relative(above, file);
                    string text = ReadText(file);
                    string fingerprint = Fingerprint(text);
                    text = text.TrimStart('\uFEFF');
                    // A game file the index knows is never compiled. A changed one is only
                    // reported.
                    if (fingerprints.TryGetValue(logical, out string packFingerprint))
                    {
                        if (packFingerprint != fingerprint)
                            report.GameFiles.Add(logical);
                    }
                    else if (text.IndexOf("partial class", StringComparison.Ordinal) < 0 && text.IndexOf("partial struct", StringComparison.Ordinal) < 0)
                    {
                        // Any occurrence of the words, even in a comment or string, keeps a file
                        // out. Files that do compile go under Game/.
                        sources["Game/" + logical] = text;
                        report.GameFilesAdded.Add(logical);
                    }
                    else
                    {
                        // A part of a game type can't be added to the already compiled game, so it
                        // is only reported.
                        report.GameFiles.Add(logical + "  (adds to a game class)");
                    }
                }
            }

            // a fork window is shown by IxbeLia's own window manager, so its class has to be registered when it
            // is created - NewWindows is a list generated into the plugin, the builtin windows create theirs themselves
            var forkWindows = new List<string>();
            // Only added files are searched, and only classes whose first listed base is
            // ClientWindow or X.ClientWindow. "class MyWin : ClientWindow" gives MyWin.
            foreach (string added in report.Added)
                foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(sources[added], @"class\s+(\w+)\s*:\s*(?:[\w.]+\.)?ClientWindow\b"))
                    forkWindows.Add(match.Groups[1].Value);

            // Generated on every build, so it holds only this fork's key and window names.
            sources["ForkBuild.g.cs"] = "namespace TerraAngel\n{\n    internal static class ForkBuild\n    {\n        public const string Name = " + Literal(key) + ";\n\n        public static readonly string[] NewWindows = { " + string.Join(", ", forkWindows.Select(Literal)) + " };\n    }\n}\n";

            // The pack and the fork compile as one assembly, with the pack's binary resources
            // carried over.
            CompileResult compiled = CodeCompiler.Compile(AssemblyName, sources, references, new[] { "SOLNEVEL" }, binary);

            // The report is written even when compiling failed; the compiler errors go into it.
            WriteReport(key, report, compiled);
            return compiled;
        }

        /// <summary>
        /// A C# string literal: My"Fork becomes "My\"Fork".
        /// </summary>
        private static string Literal(string text)
            => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        private static void WriteReport(string key, Report report, CompileResult result)
        {
            // Any failure while writing the report is swallowed; the build result is returned
            // regardless.
            try
            {
                var text = new System.Text.StringBuilder();
                text.AppendLine("TerraAngel fork \"" + key + "\" built " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + (result.Success ? "" : " - it does NOT compile"));
                text.AppendLine("TerraAngel folder: " + report.TerraAngelFolder);
                text.AppendLine();
                Section(text, "Changed files, merged with IxbeLia's version", report.Merged);
                Section(text, "Changed files, taken as they are (IxbeLia did not change them)", report.Taken);
                Section(text, "New files", report.Added);
                Section(text, "Changed files that clash with IxbeLia's changes: your version is used, IxbeLia's adaptations of it are lost (it may not compile)", report.Conflicts);
                Section(text, "New game files, compiled with it", report.GameFilesAdded);
                Section(text, "Not used: IxbeLia has its own loader, renderer and plugin system", report.NotUsed);
                Section(text, "Changed game files: NOT used. The game is already compiled; move these changes into a Harmony patch in one of your TerraAngel files (see Plugins/Forks/README.txt)", report.GameFiles);
                if (!result.Success)
                    Section(text, "Compiler errors", result.Errors);
                Directory.CreateDirectory(PluginLoader.CompiledFolder);
                // Named after the key, so each build replaces the fork's previous report.
                File.WriteAllText(Path.Combine(PluginLoader.CompiledFolder, key + ".fork.txt"), text.ToString());
            }
            catch { }
        }

        private static void Section(System.Text.StringBuilder text, string title, List<string> items)
        {
            // Empty sections are left out.
            if (items.Count == 0)
                return;
            text.AppendLine(title + ":");
            foreach (string item in items)
                text.AppendLine("  " + item);
            text.AppendLine();
        }

        /// <summary>The README in Plugins/Forks, written if it does not exist yet.</summary>
        public static void WriteReadme(string forksFolder)
        {
            string readme = Path.Combine(forksFolder, "README.txt");
            // An existing README is never overwritten, so the user's edits to it stay.
            if (File.Exists(readme))
                return;
            try
            {
                File.WriteAllText(readme, string.Join(Environment.NewLine, new[]
                {
                    "TerraAngel forks",
                    "================",
                    "",
                    "Put your TerraAngel here as you edit it: one folder per fork (the whole repository, its src folder, or just",
                    "the TerraAngel folder with Tools, UI, Graphics... in it). Then turn it on in the plugin overlay (Insert).",
                    "",
                    "IxbeLia builds it into its own TerraAngel, in place of the TerraAngel pack:",
                    "  - TerraAngel files you did not change keep IxbeLia's version;",
                    "  - files you changed get your changes merged into IxbeLia's version (like git);",
                    "  - new files (tools, windows...) are added. Tools and windows are found by themselves.",
                    "",
                    "What can't be used:",
                    "  - changes to game files (Terraria/Player.cs...): the game is already compiled. Move them into a Harmony",
                    "    patch in one of your TerraAngel files; classes marked [HarmonyPatch] are applied by themselves:",
                    "        [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.Update))]",
                    "        static class MyPatch { static void Postfix(Player __instance) { /* your change */ } }",
                    "  - changes to the loader, the renderer and the plugin system (IxbeLia has its own).",
                    "",
                    "After every build, Plugins/Compiled/<name>.fork.txt says what was merged, added, not used, and the errors.",
                    "Change a file and use .plugins reload <name> (or the overlay) to build it again.",
                }));
            }
            catch { }
        }

        /// <summary>What IxbeLia did with the fork: how many of its files changed, how many are new, what clashed with IxbeLia's edits.</summary>
        public sealed class Report
        {
            public string TerraAngelFolder;
            public List<string> Merged = new List<string>();        // changed files: IxbeLia's version and the fork's changes, merged
            public List<string> Taken = new List<string>();       // changed files: IxbeLia did not change them, the fork's file is used
            public List<string> Added = new List<string>();       // files in addition to IxbeLia's pack (tools and windows are found by themselves)
            public List<string> Conflicts = new List<string>();   // changed files: changes that overlap IxbeLia's edits (the fork's file is used, IxbeLia's own edits to it are lost)
            public List<string> NotUsed = new List<string>();     // what IxbeLia has, or has instead of it, under the same path
            public List<string> GameFiles = new List<string>();   // the fork's own Terraria folder files, unused (adds to a game class, or a game file was changed)
            public List<string> GameFilesAdded = new List<string>(); // the fork's new files in the Terraria folder, built with it

            /// <summary>
            /// With Merged 2, Taken 1 and Added 3, this gives "3 TerraAngel files changed (2
            /// merged), 3 new".
            /// </summary>
            public string Summary
            {
                get
                {
                    var parts = new List<string>();
                    // Conflicts are counted apart, not as changed; GameFilesAdded is not counted
                    // at all.
                    int changed = Merged.Count + Taken.Count;
                    parts.Add(changed + " TerraAngel file" + (changed == 1 ? "" : "s") + " changed" + (Merged.Count > 0 ? " (" + Merged.Count + " merged)" : ""));
                    if (Added.Count > 0)
                        parts.Add(Added.Count + " new");
                    if (Conflicts.Count > 0)
                        parts.Add(Conflicts.Count + " taken as they are (they clash with IxbeLia's changes)");
                    if (NotUsed.Count + GameFiles.Count > 0)
                        parts.Add((NotUsed.Count + GameFiles.Count) + " can't be used (see the report)");
                    return string.Join(", ", parts);
                }
            }
        }
    }
}
