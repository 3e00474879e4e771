using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using IxbeLia.Core;

namespace IxbeLia.Plugins.DevTools;

/// <summary>
/// The one shared compiler path. <see cref="Compile" /> turns C# source files into an in-memory
/// assembly, compiled against the host libraries; the default usings every source file gets and
/// the vector spelling fix sit beside it.
/// </summary>
public static class CodeCompiler
{
    /// <summary>
    /// Host assemblies bundled inside the client as resources. Every compiled assembly gets them
    /// as references.
    /// </summary>
    private static readonly string[] EmbeddedLibraries =
    {
        "ImGui.NET", "System.Numerics.Vectors", "System.Runtime.CompilerServices.Unsafe",
        "System.Buffers", "Newtonsoft.Json", "ReLogic", "0Harmony",
    };

    /// <summary>
    /// Framework assemblies used as references, loaded by name and referenced from where they
    /// were loaded.
    /// </summary>
    private static readonly string[] FrameworkAssemblies =
    {
        "mscorlib", "System", "System.Core", "System.Numerics", "System.Drawing",
        "System.Windows.Forms", "System.Xml", "System.Xml.Linq", "System.Data",
        "System.Net.Http", "System.IO.Compression", "System.IO.Compression.FileSystem",
        "System.Runtime.Serialization", "Microsoft.CSharp",
    };

    /// <summary>
    /// Facade assemblies, so references built against netstandard can resolve the types they
    /// forward.
    /// </summary>
    private static readonly string[] Facades =
    {
        "netstandard", "System.Runtime", "System.Collections", "System.Linq", "System.Threading",
        "System.Threading.Tasks", "System.Runtime.Extensions", "System.Reflection", "System.Text.Encoding",
        "System.IO",
    };

    /// <summary>
    /// Group 1 is the list type and group 2 the vector name. For example, "ImVector&lt;
    /// TerraAngel.Compat.Vector2 &gt;" becomes "ImVector&lt;System.Numerics.Vector2&gt;". Only
    /// Vector2 to Vector4 match, and the word boundary keeps names like "MyImVector&lt;" out.
    /// </summary>
    private static readonly Regex ImGuiVectorGenerics = new Regex("\\b(RangeAccessor|ImVector)<\\s*(?:global::)?(?:TerraAngel\\.Compat\\.|System\\.Numerics\\.)?(Vector[234])\\s*>", RegexOptions.Compiled);

    /// <summary>
    /// Null until the first References call fills it, then never rebuilt. A System.Memory.dll that
    /// arrives in the tools folder after that call is not referenced until restart.
    /// </summary>
    private static List<object> _base;

    internal static IEnumerable<string> EmbeddedLibraryNames => EmbeddedLibraries;

    /// <summary>
    /// ImGui.NET's <c>RangeAccessor</c> and <c>ImVector</c> lists take <c>System.Numerics</c>
    /// vectors. This rewrites the generic argument of those lists - plain <c>VectorN</c>, the
    /// compat one, or an already-qualified one, with or without <c>global::</c> - to
    /// <c>System.Numerics.VectorN</c>.
    /// </summary>
    public static string FixVectorGenerics(string code) => ImGuiVectorGenerics.Replace(code, "$1<System.Numerics.$2>");

    /// <summary>
    /// The usings the wizard adds to every file: the System basics, ImGui, XNA, Terraria, the host
    /// API (TerraAngel, Tools, UI, Graphics and Compat), the TerraAngel namespaces the given
    /// plugins publish, and the vector, color and matrix aliases.
    /// </summary>
    public static string TerraAngelUsings(IEnumerable<Assembly> plugins)
    {
        var usings = new StringBuilder();
        foreach (string ns in new[] { "System", "System.Collections.Generic", "System.Linq", "ImGuiNET", "Microsoft.Xna.Framework", "Microsoft.Xna.Framework.Graphics", "Terraria", "Terraria.ID", "TerraAngel", "TerraAngel.Tools", "TerraAngel.UI", "TerraAngel.Graphics", "TerraAngel.Compat" })
        {
            // Each line is a C# 10 global using, which the parser accepts because it runs at
            // LanguageVersion.Latest.
            usings.Append("global using ").Append(ns).Append(";\n");
        }

        var published = new HashSet<string>();
        foreach (Assembly plugin in plugins)
        {
            try
            {
                // GetTypes throws when a plugin's dependencies cannot load. Such a plugin then
                // contributes no namespaces, and the rest still do.
                foreach (Type type in plugin.GetTypes())
                {
                    // Only public types count. TerraAngel.Compat is skipped because it is already
                    // in the fixed list above. The set keeps a namespace published by several
                    // plugins to one line.
                    if (type.IsPublic && type.Namespace != null && type.Namespace.StartsWith("TerraAngel", StringComparison.Ordinal) && type.Namespace != "TerraAngel.Compat")
                    {
                        published.Add(type.Namespace);
                    }
                }
            }
            catch
            {
            }
        }

        // Sorted, so the text does not depend on plugin order. Anything starting
        // "TerraAngel.Plugin" is left out, which includes "TerraAngel.Plugins".
        foreach (string ns in from n in published.OrderBy((string n) => n) where !n.StartsWith("TerraAngel.Plugin", StringComparison.Ordinal) select n)
        {
            usings.Append("global using ").Append(ns).Append(";\n");
        }

        // Microsoft.Xna.Framework and TerraAngel.Compat are both imported and both could supply
        // Vector2. These aliases make a plain VectorN mean the compat type.
        usings.Append("global using Vector2 = TerraAngel.Compat.Vector2;\nglobal using Vector3 = TerraAngel.Compat.Vector3;\nglobal using Vector4 = TerraAngel.Compat.Vector4;\n");
        usings.Append("global using Color = Microsoft.Xna.Framework.Color;\nglobal using Rectangle = Microsoft.Xna.Framework.Rectangle;\nglobal using Matrix = Microsoft.Xna.Framework.Matrix;\n");
        // The System.Numerics vectors that ImGui takes stay reachable under these names.
        usings.Append("global using NVector2 = System.Numerics.Vector2;\nglobal using NVector3 = System.Numerics.Vector3;\nglobal using NVector4 = System.Numerics.Vector4;\n");
        // The static import is added only if some plugin defines TerraAngel.I18n.
        if (plugins.Any((Assembly p) => p.GetType("TerraAngel.I18n") != null))
        {
            usings.Append("global using static TerraAngel.I18n;\n");
        }

        return usings.ToString();
    }

    /// <summary>
    /// Everything a compiled file may reference: the framework, the running client, the embedded
    /// host libraries, System.Memory from the developer tools' folder, FNA, and the given plugin
    /// files. The base set is cached; it does not change while the game runs.
    /// </summary>
    public static List<MetadataReference> References(IEnumerable<string> pluginFiles)
    {
        if (_base == null)
        {
            var list = new List<MetadataReference>();
            foreach (string name in FrameworkAssemblies)
            {
                AddLoaded(list, name);
            }

            foreach (string facade in Facades)
            {
                AddLoaded(list, facade);
            }

            list.Add(MetadataReference.CreateFromFile(typeof(Terraria.Main).Assembly.Location));
            foreach (string lib in EmbeddedLibraries)
            {
                byte[] data = Embedded(lib);
                if (data != null)
                {
                    list.Add(MetadataReference.CreateFromImage(data));
                }
            }

            // System.Memory: referenced from the developer tools' folder when it is there.
            string systemMemory = Path.Combine(DevToolsInstaller.Folder, "System.Memory.dll");
            if (File.Exists(systemMemory))
            {
                list.Add(MetadataReference.CreateFromFile(systemMemory));
            }

            byte[] fna = Embedded("FNA");
            if (fna != null)
            {
                list.Add(MetadataReference.CreateFromImage(fna));
            }

            // The shared base is filled once.
            _base = list.Cast<object>().ToList();
        }

        // A copy is made per call, so plugin references never end up in the cached base.
        var references = _base.Cast<MetadataReference>().ToList();
        foreach (string file in pluginFiles.Where(File.Exists))
        {
            // The file is read now, so later rebuilds of a plugin need another call.
            references.Add(MetadataReference.CreateFromImage(File.ReadAllBytes(file)));
        }

        return references;
    }

    private static void AddLoaded(List<MetadataReference> list, string name)
    {
        try
        {
            Assembly assembly = Assembly.LoadWithPartialName(name);
            // An assembly loaded from bytes has an empty Location. It cannot become a file
            // reference, so it is skipped.
            if (assembly != null && !string.IsNullOrEmpty(assembly.Location))
            {
                list.Add(MetadataReference.CreateFromFile(assembly.Location));
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The bytes of an assembly bundled inside the client as a resource, or null if there is none.
    /// </summary>
    internal static byte[] Embedded(string name)
    {
        // Matches by suffix, ignoring case, and the first name in Names order wins. The leading
        // dot keeps "Buffers" off "SystemBuffers.dll", but a longer dotted name ending the same
        // way still matches.
        string resource = IxbeLia.Core.Embedded.Names.FirstOrDefault((string r) => r.EndsWith("." + name + ".dll", StringComparison.OrdinalIgnoreCase));
        if (resource == null)
        {
            return null;
        }

        return IxbeLia.Core.Embedded.Bytes(resource);
    }

    /// <summary>
    /// Compile <paramref name="sources" /> (file name to content) into one in-memory assembly.
    /// Unsafe code is allowed.
    /// </summary>
    public static CompileResult Compile(string assemblyName, IEnumerable<KeyValuePair<string, string>> sources, IEnumerable<string> pluginFiles)
    {
        return Compile(assemblyName, sources, pluginFiles, null, null);
    }

    /// <summary>
    /// The full compile. <paramref name="resources" /> are embedded into the assembly as
    /// manifest resources and come back out through <c>Assembly.GetManifestResourceStream</c>.
    /// </summary>
    public static CompileResult Compile(string assemblyName, IEnumerable<KeyValuePair<string, string>> sources, IEnumerable<string> pluginFiles, IEnumerable<string> symbolsDefined, IEnumerable<KeyValuePair<string, byte[]>> resources)
    {
        var parse = new Microsoft.CodeAnalysis.CSharp.CSharpParseOptions(Microsoft.CodeAnalysis.CSharp.LanguageVersion.Latest, DocumentationMode.Parse, SourceCodeKind.Regular, symbolsDefined);
        // The dictionary key becomes the tree's path, which is the file name shown in error
        // messages.
        List<SyntaxTree> trees = sources.Select(s => CSharpSyntaxTree.ParseText(s.Value, parse, s.Key, Encoding.UTF8)).ToList();
        // With MetadataImportOptions.Public only public members of the references are visible to
        // the source. checkOverflow false leaves arithmetic unchecked unless code says otherwise.
        var compilation = CSharpCompilation.Create(assemblyName, trees, References(pluginFiles), new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, reportSuppressedDiagnostics: false, moduleName: null, mainTypeName: null, scriptClassName: null, usings: null, optimizationLevel: OptimizationLevel.Release, checkOverflow: false, allowUnsafe: true, cryptoKeyContainer: null, cryptoKeyFile: null, cryptoPublicKey: default(ImmutableArray<byte>), delaySign: null, platform: Microsoft.CodeAnalysis.Platform.X86, generalDiagnosticOption: ReportDiagnostic.Default, warningLevel: 4, specificDiagnosticOptions: null, concurrentBuild: true, deterministic: false, xmlReferenceResolver: null, sourceReferenceResolver: null, metadataReferenceResolver: null, assemblyIdentityComparer: null, strongNameProvider: null, publicSign: false, metadataImportOptions: Microsoft.CodeAnalysis.MetadataImportOptions.Public, nullableContextOptions: NullableContextOptions.Disable));
        List<ResourceDescription> embed = (resources ?? Enumerable.Empty<KeyValuePair<string, byte[]>>()).Select(r =>
        {
            byte[] data = r.Value;
            // The stream factory runs during Emit, once per resource, each time over the captured
            // array.
            return new ResourceDescription(r.Key, () => new MemoryStream(data), isPublic: true);
        }).ToList();
        using (var output = new MemoryStream())
        using (var pdb = new MemoryStream())
        {
            Microsoft.CodeAnalysis.Emit.EmitResult result = compilation.Emit(output, pdb, null, null, embed, new Microsoft.CodeAnalysis.Emit.EmitOptions(debugInformationFormat: Microsoft.CodeAnalysis.Emit.DebugInformationFormat.PortablePdb));
            var compile = new CompileResult();
            // Only errors are reported; warnings are dropped.
            foreach (Diagnostic diagnostic in result.Diagnostics.Where((Diagnostic d) => d.Severity == DiagnosticSeverity.Error))
            {
                Microsoft.CodeAnalysis.FileLinePositionSpan lineSpan = diagnostic.Location.GetLineSpan();
                // Roslyn lines are zero-based, so a first-line error reads "Main.cs(1): CS0103
                // ...". A diagnostic with no source file gets no prefix.
                string location = (string.IsNullOrEmpty(lineSpan.Path) ? "" : (Path.GetFileName(lineSpan.Path) + "(" + (lineSpan.StartLinePosition.Line + 1) + "): "));
                compile.Errors.Add(location + diagnostic.Id + " " + diagnostic.GetMessage());
            }

            // On failure Assembly and Symbols stay unset.
            if (result.Success)
            {
                compile.Assembly = output.ToArray();
                compile.Symbols = pdb.ToArray();
            }

            return compile;
        }
    }
}
