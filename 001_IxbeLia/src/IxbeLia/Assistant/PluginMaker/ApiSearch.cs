/*
 * Builds a cached list of types from the game assembly and from selected loaded assemblies, and
 * answers text queries against it. Find does two word searches, one over type full names and one
 * over declared members. FindType resolves a single name through a chain of ever looser matches,
 * and Describe uses it to print a type's declared members or enum values. Signature, Param and
 * Name turn reflection objects into C#-like text for both outputs. The cache is filled on the
 * first read of Types and never rebuilt, so assemblies loaded later are not seen.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IxbeLia.Assistant.PluginMaker
{
    /// <summary>
    /// Searches the names of the game and mod APIs so the AI Assistant can find things itself.
    /// </summary>
    internal static class ApiSearch
    {
        /// <summary>
        /// Backing store for Types; stays null until the first read.
        /// </summary>
        private static List<Type> _types;

        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        private static List<Type> Types
        {
            get
            {
                if (_types == null)
                {
                    HashSet<string> wanted = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "ImGui.NET", "0Harmony", "Microsoft.Xna.Framework", "Microsoft.Xna.Framework.Game",
                        "Microsoft.Xna.Framework.Graphics", "ReLogic"
                    };
                    // The assembly holding Terraria.Main is always included. Other loaded
                    // assemblies join when their simple name is in the wanted set or starts with
                    // the prefix, both compared case-insensitively.
                    List<Assembly> assemblies = new List<Assembly> { typeof(Terraria.Main).Assembly };
                    assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => wanted.Contains(a.GetName().Name)
                        || a.GetName().Name.StartsWith("TerraAngel", StringComparison.OrdinalIgnoreCase)));
                    // Distinct keeps the game assembly from being scanned twice if it also
                    // matched. Types whose name contains '<' or starts with "__" are dropped.
                    _types = assemblies.Distinct().SelectMany(Loadable)
                        .Where(t => !t.Name.Contains("<") && !t.Name.StartsWith("__")).ToList();
                }
                return _types;
            }
        }

        /// <summary>
        /// When only some types fail to load, ReflectionTypeLoadException still carries the loaded
        /// ones, with nulls for the failures, and those nulls are filtered out. Any other error
        /// yields no types, so one bad assembly does not stop the cache from being built.
        /// </summary>
        private static IEnumerable<Type> Loadable(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException rtl) { return rtl.Types.Where(t => t != null); }
            catch { return new Type[0]; }
        }

        /// <summary>Find types and members by any words, e.g. 'Player statLife'.</summary>
        public static string Find(string query)
        {
            // Spaces, dots and commas all split, so "Terraria.Player statLife" becomes three
            // words. A null query acts like an empty one.
            string[] words = (query ?? "").Split(new char[] { ' ', '.', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "Give some words of a name.";
            }
            List<string> results = new List<string>();
            // types whose name matches all the words
            foreach (Type type in Types)
            {
                // A type matches only if its full name contains every word. For "Player statLife"
                // that is usually no type, so such queries rely on the member pass.
                if (words.All(w => type.FullName.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    results.Add("type " + type.FullName + Kind(type));
                }
                // Checked after each add, so this pass stops once it holds 61 entries.
                if (results.Count > 60)
                {
                    break;
                }
            }
            // members whose name contains the last word and whose type name contains the rest
            string member = words[words.Length - 1];
            // With a single word, typeWords is empty and every type is scanned for members whose
            // name contains it.
            string[] typeWords = words.Take(words.Length - 1).ToArray();
            foreach (Type type in Types)
            {
                // Each remaining word must appear, case-insensitively, in the type's simple or
                // full name.
                if (typeWords.Length != 0 && !typeWords.All(w =>
                    type.Name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0
                    || type.FullName.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    continue;
                }
                MemberInfo[] members;
                // Types whose members cannot be read are skipped rather than ending the search.
                try { members = type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly); }
                catch { continue; }
                foreach (MemberInfo m in members)
                {
                    if (m is MethodInfo mi && mi.IsSpecialName)
                    {
                        continue; // property getters and setters
                    }
                    // Nested types are left out here because this pass lists only members.
                    if (m.Name.IndexOf(member, StringComparison.OrdinalIgnoreCase) < 0 || m is Type)
                    {
                        continue;
                    }
                    results.Add(Signature(m));
                    // The cap of 80 counts entries from both passes. This break leaves only the
                    // member loop.
                    if (results.Count >= 80)
                    {
                        break;
                    }
                }
                // Stops the outer type scan as well once the cap is reached.
                if (results.Count >= 80)
                {
                    break;
                }
            }
            if (results.Count == 0)
            {
                return "Nothing found for '" + query + "'. Try fewer or other words.";
            }
            // Duplicate lines are removed before taking 80. The hint is based on the count before
            // that removal.
            return string.Join("\n", results.Distinct().Take(80))
                + (results.Count >= 80 ? "\n(more results: be more precise, e.g. 'Player statLife')" : "");
        }

        private static string Kind(Type t)
        {
            // Enum is tested before value type because enums are value types too. A static class
            // shows up as both abstract and sealed. Ordinary classes get no tag.
            return t.IsEnum ? " (enum)" : t.IsInterface ? " (interface)" : t.IsValueType ? " (struct)" : (t.IsAbstract && t.IsSealed) ? " (static class)" : "";
        }

        /// <summary>Finds a type by name, first as an exact full name, then a simple name.</summary>
        public static Type FindType(string name)
        {
            name = (name ?? "").Trim();
            // Tries, in order: exact full name; simple name in the Terraria namespace; simple name
            // anywhere; case-insensitive full-name suffix after a dot; case-insensitive simple
            // name. For example, "player" fails the first three and is matched by the first type
            // in list order whose full name ends in ".player". Returns null when nothing matches.
            Type t = Types.FirstOrDefault(x => x.FullName == name)
                ?? Types.FirstOrDefault(x => x.Name == name && x.Namespace == "Terraria")
                ?? Types.FirstOrDefault(x => x.Name == name)
                ?? Types.FirstOrDefault(x => x.FullName.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                ?? Types.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            return t;
        }

        /// <summary>All public members of a type (and its fields), e.g. 'Player' or 'Terraria.Player'.</summary>
        public static string Describe(string typeName, string filter)
        {
            Type t = FindType(typeName);
            if (t == null)
            {
                return "No type '" + typeName + "'. Use find_api to search.";
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(t.IsEnum ? "enum " : t.IsInterface ? "interface " : t.IsValueType ? "struct " : "class ").Append(t.FullName);
            // A base type is shown only for classes whose base is not object.
            if (t.BaseType != null && t.BaseType != typeof(object) && !t.IsEnum && !t.IsValueType)
            {
                sb.Append(" : ").Append(Name(t.BaseType));
            }
            sb.AppendLine();
            if (t.IsEnum)
            {
                // Enum names are filtered by case-insensitive substring and capped at 300. Each is
                // printed with its underlying value as a long.
                foreach (string field in Enum.GetNames(t).Where(n => string.IsNullOrEmpty(filter) || n.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).Take(300))
                {
                    sb.AppendLine("  " + field + " = " + Convert.ToInt64(Enum.Parse(t, field)));
                }
                return PluginTools.Cut(sb.ToString(), 14000);
            }
            // Only members declared on this type are listed, public and non-public alike. Property
            // and event accessor methods and names containing '<' are left out.
            IEnumerable<MemberInfo> members = t.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => !(m is MethodInfo mm && mm.IsSpecialName) && !m.Name.Contains("<"));
            if (!string.IsNullOrEmpty(filter))
            {
                members = members.Where(m => m.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            // Sorting by MemberType first groups the members by kind, then by name.
            List<MemberInfo> sorted = members.OrderBy(m => m.MemberType).ThenBy(m => m.Name).ToList();
            foreach (MemberInfo m in sorted.Take(400))
            {
                sb.AppendLine("  " + Signature(m, false));
            }
            // At most 400 lines are printed; the rest are only counted.
            if (sorted.Count > 400)
            {
                sb.AppendLine("  ... " + (sorted.Count - 400) + " more: use filter.");
            }
            if (sorted.Count == 0)
            {
                sb.AppendLine("  (no members" + (string.IsNullOrEmpty(filter) ? "" : " matching '" + filter + "'") + ")");
            }
            return PluginTools.Cut(sb.ToString(), 16000);
        }

        /// <summary>
        /// Find passes withType true so each line names its declaring type. Describe passes false
        /// because the type is already in its header.
        /// </summary>
        private static string Signature(MemberInfo m, bool withType = true)
        {
            string prefix = withType ? (m.DeclaringType?.FullName + ".") : "";
            switch (m)
            {
                case FieldInfo f:
                    return (f.IsPublic ? "" : "[non-public] ") + (f.IsStatic ? "static " : "") + (f.IsLiteral ? "const " : "")
                        + Name(f.FieldType) + " " + prefix + f.Name;
                case PropertyInfo p:
                    MethodInfo get = p.GetGetMethod(true), set = p.GetSetMethod(true);
                    MethodInfo accessor = get ?? set;
                    // A property's visibility and static flag come from its getter, or from its
                    // setter when it has no getter.
                    bool isPublic = accessor != null && accessor.IsPublic, isStatic = accessor != null && accessor.IsStatic;
                    return (isPublic ? "" : "[non-public] ") + (isStatic ? "static " : "") + Name(p.PropertyType) + " "
                        + prefix + p.Name + " { " + (p.CanRead ? "get; " : "") + (p.CanWrite ? "set; " : "") + "}";
                case MethodInfo mt:
                    // Methods that are virtual but final, such as sealed overrides, are not tagged
                    // virtual.
                    return (mt.IsPublic ? "" : "[non-public] ") + (mt.IsStatic ? "static " : "") + (mt.IsVirtual && !mt.IsFinal ? "virtual " : "")
                        + Name(mt.ReturnType) + " " + prefix + mt.Name + "(" + string.Join(", ", mt.GetParameters().Select(Param)) + ")";
                case ConstructorInfo c:
                    // Constructors are shown as "new TypeName(...)" with no type prefix.
                    return (c.IsPublic ? "" : "[non-public] ") + "new " + Name(c.DeclaringType) + "(" + string.Join(", ", c.GetParameters().Select(Param)) + ")";
                case EventInfo e:
                    return "event " + Name(e.EventHandlerType) + " " + prefix + e.Name;
                default:
                    return m.MemberType + " " + prefix + m.Name;
            }
        }

        private static string Param(ParameterInfo p)
        {
            // Out parameters are tagged "out". Every other by-ref parameter is tagged "ref". The
            // element type is then unwrapped so the by-ref type itself is not printed.
            string type = p.IsOut ? "out " : (p.ParameterType.IsByRef ? "ref " : "");
            Type pt = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
            // Default values are printed through string concatenation, and a null default prints
            // as "null".
            return type + Name(pt) + " " + p.Name + (p.HasDefaultValue ? " = " + (p.DefaultValue ?? "null") : "");
        }

        private static string Name(Type t)
        {
            if (t == null)
            {
                return "?";
            }
            if (t.IsArray)
            {
                // The comma count is the array rank minus one. For example, a two-dimensional int
                // array gives "int[,]", and jagged arrays recurse through their element type.
                return Name(t.GetElementType()) + "[" + new string(',', t.GetArrayRank() - 1) + "]";
            }
            if (t.IsGenericType)
            {
                string baseName = t.Name;
                int cut = baseName.IndexOf('`');
                // The arity suffix after the backquote is cut off and the arguments are named
                // recursively. For example, Dictionary`2 of String and Int32 becomes
                // "Dictionary<string, int>".
                return (cut > 0 ? baseName.Substring(0, cut) : baseName) + "<" + string.Join(", ", t.GetGenericArguments().Select(Name)) + ">";
            }
            // Common primitives map to C# keywords. Every other type falls back to its simple name
            // without a namespace.
            switch (t.FullName)
            {
                case "System.Int32": return "int";
                case "System.Single": return "float";
                case "System.Boolean": return "bool";
                case "System.String": return "string";
                case "System.Void": return "void";
                case "System.Double": return "double";
                case "System.Byte": return "byte";
                case "System.Int16": return "short";
                case "System.Int64": return "long";
                case "System.UInt32": return "uint";
                case "System.Object": return "object";
            }
            return t.Name;
        }
    }
}
