using System;
using System.Linq;
using ICSharpCode.Decompiler.CSharp;
using ICSharpCode.Decompiler.Metadata;
using ICSharpCode.Decompiler.TypeSystem;

namespace IxbeLia.Plugins.DevTools
{
    /// <summary>
    /// Decompiles the game's own methods: how vanilla does it, so a patch can copy the vanilla parts.
    /// </summary>
    public static class GameDecompiler
    {
        private static readonly object _lock = new object();
        private static object _decompiler;

        /// <summary>The source of the member. No type or member: says so.</summary>
        public static string Member(string typeName, string memberName)
        {
            lock (_lock)
            {
                CSharpDecompiler decompiler = Decompiler();
                ITypeDefinition type = Find(decompiler, typeName);
                if (type == null)
                    return "No type '" + typeName + "' in the game.";

                // exact name first; a member's name may also be written in different case
                var members = type.Members.Where(m => string.Equals(m.Name, memberName, StringComparison.Ordinal))
                    .Concat<IEntity>(type.NestedTypes.Where(t => t.Name == memberName)).ToArray();
                // Only when nothing matched exactly: "update" then finds Update. Nested types are
                // not searched again here.
                if (members.Length == 0)
                    members = type.Members.Where(m => string.Equals(m.Name, memberName, StringComparison.OrdinalIgnoreCase)).ToArray();

                if (members.Length == 0)
                {
                    // Up to 15 distinct member names that contain the asked text in any case, to
                    // suggest what was meant.
                    var names = string.Join(", ", type.Members.Select(m => m.Name).Distinct()
                        .Where(n => n.IndexOf(memberName, StringComparison.OrdinalIgnoreCase) >= 0).Take(15));
                    return "No member '" + memberName + "' in " + type.FullName + "." + (names.Length > 0 ? " Similar: " + names : "");
                }

                var text = new System.Text.StringBuilder();
                foreach (IEntity member in members.Take(6))
                    text.AppendLine(decompiler.DecompileAsString(member.MetadataToken));
                // The text is cut at 20000 characters.
                return text.Length > 20000 ? text.ToString(0, 20000) + "\n... (cut: the method is very long)" : text.ToString();
            }
        }

        private static CSharpDecompiler Decompiler()
        {
            // No lock of its own: Member, its only caller, already holds _lock.
            if (_decompiler == null)
            {
                string gameFile = typeof(Terraria.Main).Assembly.Location;
                var settings = new ICSharpCode.Decompiler.DecompilerSettings(LanguageVersion.CSharp7_3) { ThrowOnAssemblyResolveErrors = false };
                var resolver = new ICSharpCode.Decompiler.Metadata.UniversalAssemblyResolver(gameFile, false, ".NETFramework,Version=v4.8");
                _decompiler = new CSharpDecompiler(gameFile, resolver, settings);
            }
            return (CSharpDecompiler)_decompiler;
        }

        /// <summary>By full name (Terraria.Main), then by name (Main), exact match first.</summary>
        private static ITypeDefinition Find(CSharpDecompiler decompiler, string name)
        {
            // A null name becomes an empty one, so the lookups below don't throw on it.
            name = (name ?? "").Trim();
            var type = decompiler.TypeSystem.MainModule.GetTypeDefinition(new FullTypeName(name));
            if (type != null)
                return type;
            // "Player" gives Terraria.Player before a Player in another namespace; otherwise a
            // full name ending in ".Player", in any case.
            return decompiler.TypeSystem.MainModule.TypeDefinitions.FirstOrDefault(t => t.Name == name && t.Namespace == "Terraria")
                ?? decompiler.TypeSystem.MainModule.TypeDefinitions.FirstOrDefault(t => t.Name == name)
                ?? decompiler.TypeSystem.MainModule.TypeDefinitions.FirstOrDefault(t => t.FullName.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
