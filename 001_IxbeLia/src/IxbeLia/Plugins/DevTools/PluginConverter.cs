using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.PortableExecutable;
using ICSharpCode.Decompiler;
using ICSharpCode.Decompiler.CSharp;
using ICSharpCode.Decompiler.Metadata;
using ICSharpCode.Decompiler.TypeSystem;

namespace IxbeLia.Plugins.DevTools
{
    /// <summary>
    /// Converts a TerraAngel DLL (built as a plugin) into a plugin: decompiles it back to C#,
    /// backfills what .NET Framework lacks, points its vectors at TerraAngel's Compat ones, then recompiles it.
    /// </summary>
    public static class PluginConverter
    {
        /// <summary>Where converted source is kept (one folder per plugin), under Plugins: input, not output.</summary>
        public static string Folder => Path.Combine(PluginLoader.PluginsFolder, "Converted");

        public static string Polyfills()
        {
            // Read again from this assembly's embedded resource on every call.
            using (System.IO.Stream stream = typeof(PluginConverter).Assembly.GetManifestResourceStream("IxbeLia.Plugins.DevTools.NetPolyfills.cs"))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Converts one .dll file, recompiles it, and keeps the generated source in
        /// <see cref="Folder"/> (for reference, and for editing). Errors are also kept next to it.
        /// </summary>
        public static CompileResult Convert(string file, IEnumerable<string> pluginFiles)
        {
            string name = Path.GetFileNameWithoutExtension(file);

            var settings = new DecompilerSettings(LanguageVersion.CSharp12_0) { ThrowOnAssemblyResolveErrors = false };
            var decompiler = new CSharpDecompiler(file, new Resolver(pluginFiles), settings);

            string code = Clean(decompiler.DecompileWholeModuleAsString());

            string folder = Path.Combine(Folder, name);
            Directory.CreateDirectory(folder);
            // Written before compiling, so the source is kept even when compilation fails.
            File.WriteAllText(Path.Combine(folder, name + ".cs"), code);

            // plugins are plain C#: no implicit usings, so the Compat vectors and the usual
            // namespaces are written out once here instead of in every file
            const string usings =
                "global using TerraAngel.Compat;\n" +
                "global using Vector2 = TerraAngel.Compat.Vector2;\n" +
                "global using Vector3 = TerraAngel.Compat.Vector3;\n" +
                "global using Vector4 = TerraAngel.Compat.Vector4;\n";

            CompileResult result = CodeCompiler.Compile(name, new[]
            {
                new KeyValuePair<string, string>("Usings.cs", usings),
                new KeyValuePair<string, string>(name + ".cs", code),
                new KeyValuePair<string, string>("Polyfills.cs", Polyfills()),
            }, pluginFiles);

            // Always rewritten, and empty on success, so old errors don't remain.
            File.WriteAllText(Path.Combine(folder, "errors.txt"),
                result.Success ? "" : string.Join(Environment.NewLine, result.Errors));

            return result;
        }

        private static string Clean(string code)
        {
            // assembly and module attributes are left out of the recompiled plugin
            IEnumerable<string> keepLines = code.Replace("\r\n", "\n").Split('\n')
                .Where(l => !l.TrimStart().StartsWith("[assembly:", StringComparison.Ordinal)
                         && !l.TrimStart().StartsWith("[module:", StringComparison.Ordinal))
            // ...and explicit base/this constructor calls, which C# refuses
                .Where(l => !System.Text.RegularExpressions.Regex.IsMatch(l, @"^\s*(base|\(\([\w.]+\)this\))\.\.ctor\(\);\s*$"));
            // Lines are rejoined with \n. A line of only "base..ctor();" or "((A.B)this)..ctor();"
            // is gone, while a call with arguments stays.
            code = string.Join("\n", keepLines);

            // System.Numerics vectors become the Compat ones
            code = code.Replace("System.Numerics.Vector2", "TerraAngel.Compat.Vector2")
                       .Replace("System.Numerics.Vector3", "TerraAngel.Compat.Vector3")
                       .Replace("System.Numerics.Vector4", "TerraAngel.Compat.Vector4");
            // Runs on the text after the names are replaced.
            return CodeCompiler.FixVectorGenerics(code);
        }

        /// <summary>Gives the decompiler the pieces it needs to read the plugin: the game, TerraAngel (as plugins), and FNA.</summary>
        private sealed class Resolver : IAssemblyResolver
        {
            private readonly List<string> _plugins;

            public Resolver(IEnumerable<string> plugins)
            {
                // Copied once, so the sequence is enumerated only here.
                _plugins = plugins.ToList();
            }

            /// <summary>
            /// Tried in order: the running game, a plugin file of the same name, an embedded
            /// assembly, a framework facade, then a loaded or partially named one. Anything that throws or isn't found
            /// gives null.
            /// </summary>
            public MetadataFile Resolve(IAssemblyReference reference)
            {
                try
                {
                    if (reference.Name == "Terraria")
                        return new PEFile(typeof(Terraria.Main).Assembly.Location, PEStreamOptions.Default);

                    string plugin = _plugins.FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p), reference.Name, StringComparison.OrdinalIgnoreCase));
                    if (plugin != null)
                        return new PEFile(plugin, PEStreamOptions.PrefetchEntireImage);

                    // XNA names are served from the embedded FNA.
                    byte[] embedded = CodeCompiler.Embedded(IxbeLia.Core.XnaRetarget.IsXnaName(reference.Name) ? "FNA" : reference.Name);
                    if (embedded != null)
                        return new PEFile(reference.Name + ".dll", new MemoryStream(embedded), PEStreamOptions.Default);

                    // The framework's facades (a .NET 10 build's System.Runtime, where RuntimeHelpers is,
                    // so array initializers decompile): Mono keeps them beside mscorlib, out of the GAC.
                    string facade = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "Facades", reference.Name + ".dll");
                    if (File.Exists(facade))
                        return new PEFile(facade, PEStreamOptions.Default);

                    Assembly loaded = Assembly.LoadWithPartialName(reference.Name);
                    if (loaded != null && !string.IsNullOrEmpty(loaded.Location))
                        return new PEFile(loaded.Location, PEStreamOptions.PrefetchEntireImage);
                }
                catch { }
                return null;
            }

            /// <summary>
            /// Other modules of a multi-module assembly are never resolved.
            /// </summary>
            public MetadataFile ResolveModule(MetadataFile mainModule, string moduleName) => null;
            public System.Threading.Tasks.Task<MetadataFile> ResolveAsync(IAssemblyReference reference) => System.Threading.Tasks.Task.FromResult(Resolve(reference));
            public System.Threading.Tasks.Task<MetadataFile> ResolveModuleAsync(MetadataFile mainModule, string moduleName) => System.Threading.Tasks.Task.FromResult<MetadataFile>(null);
            public IDisposable BeginSnapshot() => null;
        }
    }
}
