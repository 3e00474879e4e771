using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IxbeLia.Plugins.DevTools
{
    public static class SourceBuilder
    {
        /// <summary>Compiles a plugin's source tree and writes its errors into the compiled folder.</summary>
        public static CompileResult Build(PluginEntry entry, IEnumerable<string> references)
        {
            var refs = references.ToList();

            // The "Sources" entry reads only its top folder. Other entries search subfolders too,
            // skipping files under obj and bin.
            var searchOption = entry.Key == "Sources" ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
            var sources = new List<KeyValuePair<string, string>>(Directory.GetFiles(entry.File, "*.cs", searchOption)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar) && !f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar))
                .Select(f => new KeyValuePair<string, string>(f, CodeCompiler.FixVectorGenerics(File.ReadAllText(f)))));

            // Only plugins whose load path, or file when there is none, is among the references
            // feed the global usings.
            var loadedAssemblies = PluginLoader.Entries.Where(e => e.Assembly != null &&
                refs.Contains(e.LoadedFrom ?? e.File)).Select(e => e.Assembly!).ToList();

            sources.Add(new KeyValuePair<string, string>("GlobalUsings.g.cs", CodeCompiler.TerraAngelUsings(loadedAssemblies)));
            sources.Add(new KeyValuePair<string, string>("Polyfills.g.cs", PluginConverter.Polyfills()));

            var result = CodeCompiler.Compile(entry.Key + ".Source.TAPlugin", sources, refs);

            Directory.CreateDirectory(PluginLoader.CompiledFolder);
            // Rewritten on every build, and emptied on success, so old errors do not linger.
            File.WriteAllText(Path.Combine(PluginLoader.CompiledFolder, entry.Key + ".errors.txt"), result.Success ? "" : string.Join("\r\n", result.Errors));
            return result;
        }
    }
}
