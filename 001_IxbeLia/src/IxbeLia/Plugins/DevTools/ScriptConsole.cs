/*
 * Runs console C# lines as a Roslyn script session whose variables carry over from line to line.
 * Run blocks overlap and calls Start, which compiles on a worker task. The script then runs inside
 * Finish and its ScriptState is kept for the next line. Reset, or a change in loaded plugins,
 * discards the options, state and loader together, and _generation tells a finishing run that a
 * reset happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.Scripting.Hosting;
using Microsoft.Xna.Framework;
using IxbeLia.Languages;
using Terraria;
using Console = TerraAngel.ClientLoader.Console;

namespace IxbeLia.Plugins.DevTools
{
    public static class ScriptConsole
    {
        static readonly string[] Imports = { "System", "System.Collections.Generic", "System.Linq", "System.Text",
            "Microsoft.Xna.Framework", "Terraria", "Terraria.ID", "Terraria.DataStructures", "ImGuiNET",
            "TerraAngel", "TerraAngel.Tools", "IxbeLia.Plugins", "IxbeLia.Core" };

        static ScriptState<object> _state;
        static ScriptOptions _options;
        static IDisposable _loader;
        static bool _busy;
        /// <summary>
        /// Bumped by Reset; each run compares it with the value it captured.
        /// </summary>
        static int _generation;
        static string _plugins;
        internal static bool EchoNextToChat;

        public static void Run(string code)
        {
            // _busy stays set from Start until Finish clears it, so only one line is in progress
            // at a time.
            if (_busy) { Console.WriteError("The previous line is still running."); return; }

            // The echo flag is one-shot: it is read and cleared here.
            bool echo = EchoNextToChat;
            EchoNextToChat = false;
            DevToolsInstaller.Ensure("the C# console", () => Start(code, echo));
        }

        static void Write(string text, Microsoft.Xna.Framework.Color color, bool echo)
        {
            Console.WriteLine(text, color);
            if (echo) Terraria.Main.NewText(L10n.T(text), color.R, color.G, color.B);
        }

        static void WriteError(string text, bool echo) => Write(text, new Microsoft.Xna.Framework.Color(255, 110, 110), echo);

        /// <summary>
        /// The identity hash makes a reloaded assembly with the same full name give a different
        /// signature.
        /// </summary>
        static string LoadedPlugins() => string.Join("|", PluginLoader.Entries.Where(e =>
            e.Loaded && e.Assembly != null)
            .Select(e => e.Assembly.FullName + "#" + RuntimeHelpers.GetHashCode(e.Assembly)));

        /// <summary>Forgets the variables defined so far.</summary>
        public static void Reset()
        {
            DropLoader();
            _state = null;
            _options = null;
            _generation++;
            Console.WriteLine("C# console variables cleared.");
        }

        static void Start(string code, bool echo)
        {
            string loaded = LoadedPlugins();
            // A changed plugin set invalidates the cached references and loader. The notice shows
            // only if variables were lost.
            if (_options != null && loaded != _plugins)
            {
                bool hadState = _state != null;
                DropLoader();
                _state = null;
                _options = null;
                if (hadState) Write("Plugins changed: the C# console variables were cleared.", new Microsoft.Xna.Framework.Color(255, 220, 120), echo);
            }
            _plugins = loaded;

            _busy = true;
            // Captured before the task starts, so the worker never reads these fields.
            var state = _state;
            int generation = _generation;
            var options = _options ?? (_options = MakeOptions());
            Task.Run(() =>
            {
                Script<object> script;
                try
                {
                    // The first line gets a fresh script and a new loader. Later lines continue
                    // the previous script, so earlier variables stay visible.
                    script = state == null
                        ? CSharpScript.Create(code, options, null, MakeLoader())
                        : state.Script.ContinueWith(code, options);

                    var errors = script.Compile().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
                    if (errors.Count > 0)
                    {
                        // Compile errors end the line, and at most five messages are shown.
                        Finish(() => errors.Take(5).ToList().ForEach(e => WriteError(e.GetMessage(), echo)));
                        return;
                    }
                }
                catch (Exception e)
                {
                    Finish(() => WriteError(e.Message, echo));
                    return;
                }

                // The script runs inside Finish, not on the worker task, and blocks until it
                // completes.
                Finish(() =>
                {
                    try
                    {
                        ScriptState<object> result = (state == null
                            ? script.RunAsync()
                            : script.RunFromAsync(state)).GetAwaiter().GetResult();
                        // If Reset ran in the meantime, the result is not kept and the current
                        // loader is disposed.
                        if (generation == _generation) _state = result;
                        else DropLoader();
                        if (result.ReturnValue != null) Write(Describe(result.ReturnValue), new Microsoft.Xna.Framework.Color(140, 220, 255), echo);
                    }
                    catch (Exception e)
                    {
                        // The inner exception's type and message are shown when one exists.
                        WriteError((e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message, echo);
                    }
                });
            });
        }

        /// <summary>Moves the console output onto the game thread.</summary>
        static void Finish(System.Action action) =>
            PluginHost.BeforeNextFrame(() => { _busy = false; action(); });

        static string Describe(object value)
        {
            if (value is string s) return "\"" + s + "\"";
            if (value is System.Collections.IEnumerable e)
            {
                var items = e.Cast<object>().Take(20).Select(o => o?.ToString() ?? "null").ToList();
                // The ", ..." marker is added whenever 20 items were taken, including a sequence
                // of exactly 20.
                return "[" + string.Join(", ", items) + (items.Count == 20 ? ", ..." : "") + "]";
            }
            return value.ToString();
        }

        static void DropLoader()
        {
            try { _loader?.Dispose(); } catch { }
            _loader = null;
        }

        static InteractiveAssemblyLoader MakeLoader()
        {
            DropLoader();
            var loader = new InteractiveAssemblyLoader();
            _loader = loader;

            // Registers loaded plugins, already loaded assemblies named in the embedded library
            // list, and Terraria's assembly, each once. A failed registration is skipped.
            var needed = new HashSet<string>(CodeCompiler.EmbeddedLibraryNames, StringComparer.OrdinalIgnoreCase);
            var pluginAssemblies = PluginLoader.Entries
                .Where(e => e.Loaded && e.Assembly != null).Select(e => e.Assembly);
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => needed.Contains(a.GetName().Name));

            foreach (var assembly in pluginAssemblies.Concat(loaded).Concat(new[] { typeof(Main).Assembly }).Distinct())
            {
                try { loader.RegisterDependency(assembly); } catch { }
            }
            return loader;
        }

        static ScriptOptions MakeOptions()
        {
            // References come from each loaded plugin's load path; entries without one are
            // skipped.
            var paths = PluginLoader.Entries
                .Where(e => e.Loaded).Select(e => e.LoadedFrom).Where(f => f != null)!;

            return ScriptOptions.Default
                .WithReferences(CodeCompiler.References(paths))
                .WithImports(Imports)
                .WithAllowUnsafe(true)
                .WithLanguageVersion(Microsoft.CodeAnalysis.CSharp.LanguageVersion.Latest);
        }
    }
}
