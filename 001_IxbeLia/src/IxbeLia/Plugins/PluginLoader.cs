/*
 * Finds plugins in the Plugins folder under the client settings folder, keeps one PluginEntry per
 * library, source folder or fork, and turns them on and off to match a comma-separated setting.
 * Pack libraries are read from disk and loaded at once, while forks, sources and converted
 * libraries are built on a background task; the builds are queued in _built, which LoadBuilt
 * drains when Update calls it. _entries is the state every method reads, and _built is the only
 * list the background tasks touch, guarded by a lock. LoadEnabled adds an assembly resolver once
 * and scans before it loads, so references between plugins resolve to the plugins' own assemblies.
 * An assembly cannot be dropped, so CleanUp removes the tools, patches, windows and console
 * commands that came from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using IxbeLia.Core;
using TerraAngel;
using TerraAngel.Tools;
using TerraAngel.Plugin;

namespace IxbeLia.Plugins
{
    public static class PluginLoader
    {
        /// <summary>
        /// Worked out again on each access, so it follows any change to IxbeLiaFolder.
        /// </summary>
        public static string PluginsFolder => Path.Combine(Core.ClientSettings.IxbeLiaFolder, "Plugins");

        public static string SourcesFolder => Path.Combine(PluginsFolder, "Sources");
        public static string ForksFolder => Path.Combine(PluginsFolder, "Forks");

        /// <summary>
        /// The pack's key is the file name with its suffix removed, so this matches
        /// TerraAngel.MideNor.dll or TerraAngel.TAPlugin.dll. It is null when that file counts as
        /// Converted, or when no such file exists. If both files exist, the first one in _entries
        /// wins.
        /// </summary>
        private static PluginEntry Pack => _entries.FirstOrDefault(e => e.Kind == PluginKind.Pack && e.Key == "TerraAngel");
        /// <summary>
        /// SetEnabled keeps a single fork in the list. If the setting holds more than one, the
        /// first fork in _entries order is used.
        /// </summary>
        private static PluginEntry EnabledFork => _entries.FirstOrDefault(e => e.Kind == PluginKind.Fork && IsEnabled(e));
        public static string CompiledFolder => Path.Combine(PluginsFolder, "Compiled");

        /// <summary>
        /// Holds entry keys separated by commas, compared without case. For example "b, A,,a"
        /// parses to {b, A}: the empty item is dropped and "a" counts as a duplicate of "A".
        /// SetEnabled writes the list back sorted, as "A,b".
        /// </summary>
        [Setting("PluginsEnabled")] public static string EnabledList = "";

        private static readonly List<PluginEntry> _entries = new List<PluginEntry>();
        /// <summary>
        /// Filled by the background build tasks and emptied by LoadBuilt, always under
        /// lock(_built).
        /// </summary>
        private static readonly List<KeyValuePair<PluginEntry, DevTools.CompileResult>> _built =
            new List<KeyValuePair<PluginEntry, DevTools.CompileResult>>();
        /// <summary>
        /// Maps a fork folder to the time it was scanned and the newest .cs write time found then.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<DateTime, DateTime>> _forkTimes =
            new Dictionary<string, KeyValuePair<DateTime, DateTime>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a DLL path to its write time when it was checked and the result. The result is
        /// reused until the file's write time changes.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<DateTime, bool>> _modernCache =
            new Dictionary<string, KeyValuePair<DateTime, bool>>(StringComparer.OrdinalIgnoreCase);
        private static bool _resolverAdded;
        /// <summary>
        /// Holds the entries that are inside LoadAssembly. This stops PluginAssembly from enabling
        /// a pack again while that pack's own load triggers a resolve.
        /// </summary>
        private static readonly HashSet<PluginEntry> _loading = new HashSet<PluginEntry>();

        public static IReadOnlyList<PluginEntry> Entries => _entries;
        public static bool AnyLoaded => _entries.Any(e => e.Loaded);

        /// <summary>
        /// Parsed again on every access and returned as a new set. Changing the set does not change
        /// EnabledList until SetEnabled joins it back.
        /// </summary>
        private static HashSet<string> Enabled =>
            new HashSet<string>(EnabledList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase);

        public static bool IsEnabled(PluginEntry entry) => Enabled.Contains(entry.Key);

        // Finds whatever is in the folder: library .dll (modern .NET or not), sources (loose .cs or a project folder) and forks
        public static void Scan()
        {
            // Created first so that GetFiles does not throw on a first run.
            Directory.CreateDirectory(PluginsFolder);
            Directory.CreateDirectory(SourcesFolder);

            // Only top-level files ending in .MideNor.dll or .TAPlugin.dll become entries. Other
            // DLLs here are found only by the assembly resolver. A library that references a
            // modern System.Runtime becomes Converted, and any other becomes a Pack.
            var found = Directory.GetFiles(PluginsFolder, "*.dll")
                .Where(f => f.EndsWith(".MideNor.dll", StringComparison.OrdinalIgnoreCase)
                    || f.EndsWith(".TAPlugin.dll", StringComparison.OrdinalIgnoreCase))
                .Select(f => new KeyValuePair<string, PluginKind>(f, IsModernDotNet(f) ? PluginKind.Converted : PluginKind.Pack))
                .ToList();

            // Every folder of Sources that holds .cs is a project
            foreach (var dir in Directory.GetDirectories(SourcesFolder))
                if (Directory.GetFiles(dir, "*.cs", SearchOption.AllDirectories).Length > 0)
                    found.Add(new KeyValuePair<string, PluginKind>(dir, PluginKind.Source));
            // The loose .cs of the root of Sources: a small mod goes here without any ceremony
            if (Directory.GetFiles(SourcesFolder, "*.cs").Length > 0)
                found.Add(new KeyValuePair<string, PluginKind>(SourcesFolder, PluginKind.Source));

            // Every folder of Forks is a fork of the pack
            Directory.CreateDirectory(ForksFolder);
            DevTools.ForkBuilder.WriteReadme(ForksFolder);
            foreach (var dir in Directory.GetDirectories(ForksFolder))
                found.Add(new KeyValuePair<string, PluginKind>(dir, PluginKind.Fork));

            // An entry whose path is no longer found, compared without case, is unloaded and
            // dropped. Its key stays in EnabledList.
            foreach (var gone in _entries.Where(e => !found.Any(f => f.Key.Equals(e.File, StringComparison.OrdinalIgnoreCase))).ToList())
            {
                Unload(gone);
                _entries.Remove(gone);
            }

            // Paths are sorted so that new entries are appended in alphabetical order. Existing
            // entries keep their position.
            foreach (var item in found.OrderBy(f => f.Key, StringComparer.OrdinalIgnoreCase))
            {
                var entry = _entries.FirstOrDefault(e => string.Equals(e.File, item.Key, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    _entries.Add(new PluginEntry { File = item.Key, Kind = item.Value, Key = KeyOf(item.Key, item.Value) });
                    continue;
                }
                // A loaded entry keeps its kind until it is unloaded, even if its DLL is now
                // classified differently.
                if (!entry.Loaded) entry.Kind = item.Value;
            }
        }

        /// <summary>
        /// Examples: Forks/Mine gives "Mine", and Forks/TerraAngel gives "TerraAngel-fork", so it
        /// cannot be taken for the pack. The root of Sources gives "Sources", and Sources/Tools
        /// gives "Tools". Plugins/Map.TAPlugin.dll gives "Map".
        /// </summary>
        private static string KeyOf(string file, PluginKind kind)
        {
            if (kind == PluginKind.Fork)
            {
                // Trimming the separators stops GetFileName from returning an empty string for a
                // path that ends with a slash.
                var folder = Path.GetFileName(file.TrimEnd('\\', '/'));
                // A fork named like the pack or like the sources gets a key of its own
                return folder.Equals("TerraAngel", StringComparison.OrdinalIgnoreCase) ||
                    folder.Equals("Sources", StringComparison.OrdinalIgnoreCase) ? folder + "-fork" : folder;
            }

            if (kind == PluginKind.Source)
                return string.Equals(file.TrimEnd('\\', '/'), SourcesFolder.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase) ? "Sources" : Path.GetFileName(file.TrimEnd('\\', '/'));

            var name = Path.GetFileName(file);
            foreach (var suffix in new[] { ".MideNor.dll", ".TAPlugin.dll" })
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    return name.Substring(0, name.Length - suffix.Length);
            return Path.GetFileNameWithoutExtension(name);
        }

        // Sources are watched as one: the newest .cs of the project (fork or source) gives its write time
        internal static DateTime WriteTimeOf(PluginEntry entry)
        {
            // Any IO failure, such as a folder deleted midway, gives default(DateTime).
            try
            {
                if (entry.Kind == PluginKind.Fork)
                {
                    // Scanning the whole tree is slow: the result is reused for three seconds
                    KeyValuePair<DateTime, DateTime> seen;
                    // For example, a scan at 10:00:00 is returned again at 10:00:02 and redone at
                    // 10:00:03.
                    if (_forkTimes.TryGetValue(entry.File, out seen) && (DateTime.UtcNow - seen.Key).TotalSeconds < 3)
                        return seen.Value;

                    // Build output is skipped only when the path uses backslashes around obj or
                    // bin. DefaultIfEmpty turns a tree with no .cs into a single null, which maps
                    // to DateTime.MinValue, so Max does not throw.
                    var newest = Directory.GetFiles(entry.File, "*.cs", SearchOption.AllDirectories)
                        .Where(f => f.IndexOf("\\obj\\", StringComparison.OrdinalIgnoreCase) < 0
                            && f.IndexOf("\\bin\\", StringComparison.OrdinalIgnoreCase) < 0)
                        .DefaultIfEmpty().Max(f => f == null ? DateTime.MinValue : File.GetLastWriteTimeUtc(f));
                    _forkTimes[entry.File] = new KeyValuePair<DateTime, DateTime>(DateTime.UtcNow, newest);
                    return newest;
                }

                if (entry.Kind == PluginKind.Source)
                {
                    // The root of Sources has to look only at its own, or entering Sources would count all of its other projects
                    var option = entry.Key == "Sources" ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
                    return Directory.GetFiles(entry.File, "*.cs", option).DefaultIfEmpty()
                        .Max(f => f == null ? DateTime.MinValue : File.GetLastWriteTimeUtc(f));
                }

                // For a DLL this is its own write time, or default if the file has gone.
                return File.Exists(entry.File) ? File.GetLastWriteTimeUtc(entry.File) : default(DateTime);
            }
            catch { return default(DateTime); }
        }

        private static bool IsModernDotNet(string file)
        {
            var stamp = File.GetLastWriteTimeUtc(file);
            KeyValuePair<DateTime, bool> cached;
            // The cache skips reading the whole file again on each Scan while the DLL is
            // unchanged.
            if (_modernCache.TryGetValue(file, out cached) && cached.Key == stamp) return cached.Value;
            var modern = ReadIsModernDotNet(file);
            _modernCache[file] = new KeyValuePair<DateTime, bool>(stamp, modern);
            return modern;
        }

        /// <summary>
        /// A library is modern when it references System.Runtime with a major version of 5 or more.
        /// For example, major 8 makes it Converted and major 4 makes it a Pack. Any failure to read
        /// the file counts as not modern.
        /// </summary>
        private static bool ReadIsModernDotNet(string file)
        {
            try
            {
                return Assembly.ReflectionOnlyLoad(File.ReadAllBytes(file)).GetReferencedAssemblies()
                    .Any(r => r.Name == "System.Runtime" && r.Version.Major >= 5);
            }
            catch { return false; }
        }

        /// <summary>
        /// The resolver is added before anything loads, so the first plugin's references can
        /// already be resolved. OrderBy puts Pack entries first, because false sorts before true,
        /// and keeps the rest in order. A plugin that references the pack then finds it already
        /// loaded.
        /// </summary>
        public static void LoadEnabled()
        {
            AddResolver();
            Scan();
            // The packs first
            foreach (var entry in _entries.OrderBy(e => e.Kind != PluginKind.Pack).ToList())
                if (IsEnabled(entry) && !entry.Loaded) Load(entry);
        }
        /// <summary>
        /// Lookups go from strict to loose: an exact key, then an exact name, then the first key or
        /// name that contains the text. For example, "map" finds key "MiniMap" only if no key or
        /// name equals "map".
        /// </summary>
        public static PluginEntry Find(string name) =>
            _entries.FirstOrDefault(e => string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase))
            ?? _entries.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? _entries.FirstOrDefault(e => e.Key.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                                            || e.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// The setting is written and saved before any load. The choice therefore persists if
        /// loading fails, and LoadBuilt, which drops builds of disabled entries, sees this entry as
        /// enabled.
        /// </summary>
        public static void SetEnabled(PluginEntry entry, bool enabled)
        {
            var set = Enabled;
            if (enabled)
            {
                set.Add(entry.Key);
                // Only one TerraAngel at a time: the pack and its forks turn each other off
                foreach (var other in _entries.Where(e => e != entry &&
                    ((entry.Kind == PluginKind.Fork && (e.Kind == PluginKind.Fork || e == Pack)) ||
                     (entry == Pack && e.Kind == PluginKind.Fork))).ToList())
                {
                    // Remove returns true only when the other entry was enabled. Entries that were
                    // enabled but not loaded are only taken off the list, without a log line.
                    if (set.Remove(other.Key) && other.Loaded)
                    {
                        PluginLog.Info("Turning off " + other.Key + ": " + entry.Key + " takes its place (only one TerraAngel at a time)");
                        Unload(other);
                    }
                }
            }
            else set.Remove(entry.Key);
            EnabledList = string.Join(",", set.OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
            Core.ClientSettings.Save();

            if (enabled && !entry.Loaded) Load(entry);
            else if (!enabled && entry.Loaded) Unload(entry);
        }

        // Shuts the loaded plugins off for a server; the list returned brings them back afterwards
        public static List<PluginEntry> UnloadAllForServer()
        {
            // EnabledList is left as it is, so the IsEnabled check in LoadAgain still passes for
            // these entries later.
            var list = _entries.Where(e => e.Loaded).ToList();
            foreach (var entry in list)
            {
                try { Unload(entry); }
                catch (Exception e) { PluginLog.Error("Could not unload " + entry.Key + ": " + e.Message, e); }
            }
            if (list.Count > 0) PluginLog.Info("Plugins off on this server (" + list.Count + "): they come back when you leave");
            return list;
        }

        /// <summary>
        /// Skips entries that are already loaded, were disabled meanwhile, or were dropped by a
        /// later Scan. For non-pack kinds, Load only starts a build, so failures show up later in
        /// LoadBuilt.
        /// </summary>
        public static void LoadAgain(IEnumerable<PluginEntry> entries)
        {
            foreach (var entry in entries.Distinct())
            {
                if (!entry.Loaded && IsEnabled(entry) && _entries.Contains(entry))
                {
                    try { Load(entry); }
                    catch (Exception e) { PluginLog.Error("Could not load " + entry.Key + " again: " + e.Message, e); }
                }
            }
        }

        public static void Reload(PluginEntry entry)
        {
            var previous = entry.Assembly;
            var library = previous?.GetName().Name;
            // Other loaded plugins whose assembly references this library by name are collected
            // before the unload, for the warning below.
            var followers = library == null ? new List<string>() : _entries
                .Where(e => e != entry && e.Loaded && e.Assembly != null && e.Assembly.GetReferencedAssemblies()
                    .Any(r => string.Equals(r.Name, library, StringComparison.OrdinalIgnoreCase)))
                .Select(e => e.Name).ToList();

            Unload(entry);
            Load(entry);

            // .NET never unloads an assembly: a plugin that held onto it keeps its old copy until the game restarts
            if (library != null && entry.Assembly != previous)
            {
                var warned = (followers.Count > 0 ? string.Join(", ", followers) + " and the C# console" : "The C# console")
                    + " keep using the copy loaded first until the game restarts.";
                PluginLog.Info(entry.Name + " was reloaded. " + warned);
            }
        }

        public static void Load(PluginEntry entry)
        {
            // Clearing the error first lets PluginAssembly and the retry in LoadBuilt treat this
            // entry as worth loading again.
            entry.Error = null;

            // TerraAngel pack: a library that is already compiled
            if (entry.Kind == PluginKind.Pack)
            {
                // Not modified since it was loaded: the assembly already loaded is reused
                if (entry.Assembly != null && entry.LoadedFrom == entry.File && entry.LoadedWriteTime == entry.WriteTime)
                {
                    LoadAssembly(entry, null, null, entry.File);
                    return;
                }
                byte[] bytes, symbols;
                try
                {
                    bytes = File.ReadAllBytes(entry.File);
                    // Symbols are taken from a .pdb next to the DLL when one exists, so stack
                    // traces can show source lines.
                    var pdb = Path.ChangeExtension(entry.File, ".pdb");
                    symbols = File.Exists(pdb) ? File.ReadAllBytes(pdb) : null;
                }
                catch (Exception e) { entry.Error = e.Message; return; }
                LoadAssembly(entry, bytes, symbols, entry.File);
                return;
            }

            // Fork, source and converted library: built in the background, loaded later by LoadBuilt
            if (entry.Building) return;
            entry.Building = true;
            entry.BuildErrors.Clear();

            var what = entry.Kind == PluginKind.Converted ? "converting " + entry.Key + " (a TerraAngel build for .NET 10)"
                : entry.Kind == PluginKind.Fork ? "building the TerraAngel fork " + entry.Key
                : "compiling the sources of " + entry.Key;
            DevTools.DevToolsInstaller.Ensure(what, () =>
            {
                PluginLog.Info(char.ToUpper(what[0]) + what.Substring(1) + "...");

                // Each loaded plugin's LoadedFrom path is offered as a reference. A plugin whose
                // compiled copy could not be written has a null LoadedFrom and is left out.
                var references = _entries.Where(e => e.Loaded && e.LoadedFrom != null).Select(e => e.LoadedFrom).ToList();
                var pack = Pack;
                // Without an enabled fork the pack is referenced as well
                if (pack != null && EnabledFork == null && !references.Contains(pack.File)) references.Add(pack.File);

                // The build runs off the calling thread. A result is queued even when it throws:
                // the exception is turned into a single error, so LoadBuilt still clears Building.
                System.Threading.Tasks.Task.Run(delegate
                {
                    DevTools.CompileResult result;
                    try
                    {
                        if (entry.Kind == PluginKind.Fork)
                        {
                            DevTools.ForkBuilder.Report report;
                            result = DevTools.ForkBuilder.Build(entry.Key, entry.File, pack?.File, new string[0], out report);
                            PluginLog.Info(entry.Key + ": " + report.Summary + ". Report: Plugins/Compiled/" + entry.Key + ".fork.txt");
                        }
                        else result = entry.Kind == PluginKind.Converted ? DevTools.PluginConverter.Convert(entry.File, references)
                            : DevTools.SourceBuilder.Build(entry, references);
                    }
                    catch (Exception e)
                    {
                        result = new DevTools.CompileResult();
                        result.Errors.Add(e.GetType().Name + ": " + e.Message);
                        PluginLog.Error("Building " + entry.Key + ": " + e.Message, e);
                    }

                    lock (_built) _built.Add(new KeyValuePair<PluginEntry, DevTools.CompileResult>(entry, result));
                });
            });
        }

        // Loads what the background builds have finished
        internal static void LoadBuilt()
        {
            List<KeyValuePair<PluginEntry, DevTools.CompileResult>> built;
            lock (_built)
            {
                // The queue is copied and cleared under the lock, and loading happens outside it.
                // This keeps the lock short, so build tasks adding results are not blocked while
                // plugins load.
                if (_built.Count == 0) return;
                built = _built.ToList();
                _built.Clear();
            }

            foreach (var item in built)
            {
                var entry = item.Key;
                var result = item.Value;
                entry.Building = false;

                if (!result.Success)
                {
                    // At most 30 errors are kept. For example, 3 errors give "does not compile:
                    // <first> (+2 more, see Plugins/Compiled)", and a failure with no errors gives
                    // "unknown error".
                    entry.BuildErrors = result.Errors.Take(30).ToList();
                    entry.Error = (entry.Kind == PluginKind.Converted ? "could not be converted: " : "does not compile: ")
                        + (result.Errors.FirstOrDefault() ?? "unknown error")
                        + (result.Errors.Count > 1 ? " (+" + (result.Errors.Count - 1) + " more, see Plugins/" + (entry.Kind == PluginKind.Converted ? "Converted" : "Compiled") + ")" : "");
                    PluginLog.Error(entry.Key + " " + entry.Error, null);
                    continue;
                }

                // A build that finishes after its entry was disabled is thrown away.
                if (!IsEnabled(entry)) continue;

                // They stay for inspection (Plugins/Compiled)
                Directory.CreateDirectory(CompiledFolder);
                // Examples: a converted Foo.MideNor.dll keeps the name Foo.MideNor.dll, fork
                // "Mine" becomes Mine.Fork.TAPlugin.dll, and the root of Sources becomes
                // Sources.Source.TAPlugin.dll.
                var fileName = (entry.Kind == PluginKind.Converted ? Path.GetFileNameWithoutExtension(entry.File)
                    : entry.Key + (entry.Kind == PluginKind.Fork ? ".Fork.TAPlugin" : ".Source.TAPlugin")) + ".dll";
                var compiledPath = Path.Combine(CompiledFolder, fileName);
                try
                {
                    File.WriteAllBytes(compiledPath, result.Assembly);
                }
                catch { compiledPath = null; }
                try
                {
                    if (compiledPath != null) File.WriteAllBytes(Path.ChangeExtension(compiledPath, ".pdb"), result.Symbols);
                }
                catch { /* inspection only */ }

                // The assembly is loaded from the bytes in memory, not from the file that was just
                // written.
                LoadAssembly(entry, result.Assembly, result.Symbols, compiledPath);

                // With the fork loaded, the enabled plugins that failed get another try
                if (entry.Kind == PluginKind.Fork && entry.Loaded)
                {
                    // Only enabled entries that are not loaded, not building and hold an error are
                    // tried again.
                    foreach (var other in _entries.Where(e => e != entry && IsEnabled(e) && !e.Loaded && !e.Building && e.Error != null).ToList())
                        Load(other);
                }
            }
        }

        private static void LoadAssembly(PluginEntry entry, byte[] bytes, byte[] symbols, string loadedFrom)
        {
            // The entry stays in _loading until the finally block, including while its constructor
            // and Load run.
            _loading.Add(entry);
            try
            {
                if (bytes != null)
                {
                    // Outside XNA the plugin is retargeted before it is loaded
                    bytes = Core.Engine.IsXna ? bytes : XnaRetarget.Patch(bytes);
                }

                // A null bytes argument means the reuse path from Load, so the assembly the entry
                // already holds is used.
                var assembly = bytes == null ? entry.Assembly
                    : (symbols != null ? Assembly.Load(bytes, symbols) : Assembly.Load(bytes));
                entry.Assembly = assembly;

                // When an assembly has several plugin classes, only the first one from GetTypes is
                // created.
                var type = PluginTypes(assembly).FirstOrDefault();
                if (type == null) throw new InvalidOperationException("no public class that inherits TerraAngel.Plugin.Plugin or IxbeLia.Plugins.ClientPlugin");

                var instance = Create(type, entry.File);
                entry.Instance = instance;
                entry.LoadedFrom = loadedFrom;
                // These are set before instance.Load. A pack whose Load fails therefore still
                // matches the reuse check in Load next time.
                entry.LoadedWriteTime = entry.WriteTime;

                PluginLog.Info("Loading " + instance.Name);
                instance.Load();
                // IsInited is set only after Load returns, so Unload calls instance.Unload only
                // for a plugin whose Load finished.
                instance.IsInited = true;

                if (instance is ClientPlugin cp) cp.Enabled = true;
                PluginLog.Info("Loaded " + instance.Name);
            }
            catch (Exception e)
            {
                // Exceptions from a constructor called through reflection arrive wrapped in
                // TargetInvocationException, so the inner exception is the one described.
                var real = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                entry.Error = Describe(real);
                PluginLog.Error("Could not load " + entry.Key + ": " + entry.Error, real);
                // CleanUp removes whatever a Load that failed partway had already registered.
                // entry.Assembly stays set, and PluginAssembly can still hand it out.
                if (entry.Instance != null) CleanUp(entry);
                entry.Instance = null;
            }
            finally { _loading.Remove(entry); }
        }

        public static void Unload(PluginEntry entry)
        {
            // Does nothing for an entry that has no instance.
            if (entry.Instance == null) return;
            var instance = entry.Instance;

            try
            {
                if (instance.IsInited) instance.Unload();
                PluginLog.Info("Unloaded " + instance.Name);
            }
            catch (Exception e) { PluginLog.Error("Error unloading " + instance.Name + ": " + e.Message, e); }

            // Runs even if the plugin's own Unload threw, so its registrations are still removed.
            CleanUp(entry);
        }

        // Removes everything that belongs to the assembly: its tools, patches, windows and console commands
        private static void CleanUp(PluginEntry entry)
        {
            // Everything is matched by assembly identity, and entry.Assembly is kept, so Load can
            // reuse it for a pack that has not changed.
            if (entry.Instance is ClientPlugin cp) cp.Enabled = false;
            entry.Instance.IsInited = false;

            if (entry.Assembly != null)
            {
                ToolManager.RemoveToolsOf(entry.Assembly);
                PluginPatches.RemovePatchesOf(entry.Assembly);
                ClientLoader.MainRenderer.ClientWindows.RemoveAll(w => w.GetType().Assembly == entry.Assembly);
                // The command keys are copied with ToList before removal, because removing from a
                // dictionary while enumerating it throws.
                foreach (var command in ClientLoader.ConsoleWindow.ConsoleCommands
                    .Where(c => c.Value.CommandAction.Method.DeclaringType?.Assembly == entry.Assembly)
                    .Select(c => c.Key).ToList()) ClientLoader.ConsoleWindow.RemoveCommand(command);
            }

            entry.Instance = null;
        }

        private static IEnumerable<Type> PluginTypes(Assembly assembly)
        {
            Type[] types;
            // A missing or mismatched dependency shows up here as ReflectionTypeLoadException. It
            // is turned into one readable message built from the first loader exception.
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e)
            {
                var missing = e.LoaderExceptions.FirstOrDefault();
                throw new InvalidOperationException("a library it needs is missing or was built for another game version ("
                    + (missing == null ? e.Message : missing.Message) + ")");
            }
            // Only concrete classes that can be assigned to Plugin are returned.
            return types.Where(t => typeof(Plugin).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
        }

        private static Plugin Create(Type type, string path)
        {
            // A constructor that takes the plugin path comes first
            var withPath = type.GetConstructor(new[] { typeof(string) });
            // The path passed in is entry.File, the source DLL, folder or fork, and not the
            // compiled copy.
            if (withPath != null) return (Plugin)withPath.Invoke(new object[] { path });

            // Takes a parameterless constructor of any visibility, then sets PluginPath by
            // reflection, because that constructor does not receive it.
            var empty = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (empty == null) throw new InvalidOperationException(type.Name + " needs a constructor with no arguments or one that takes the plugin path (string)");

            var plugin = (Plugin)empty.Invoke(null);
            typeof(Plugin).GetField("PluginPath").SetValue(plugin, path);
            return plugin;
        }

        /// <summary>
        /// Turns the common load failures into short messages for the plugin list. Any other
        /// exception keeps its own message.
        /// </summary>
        private static string Describe(Exception ex)
        {
            if (ex is BadImageFormatException)
                return "not a .NET library this client can load";
            var file = ex as FileNotFoundException;
            if (file != null) return "missing library " + (file.FileName ?? file.Message);
            if (ex is TypeLoadException || ex is MissingMethodException || ex is MissingFieldException)
                return "uses something this client does not have (" + ex.Message + ")";
            return ex.Message;
        }

        private static void AddResolver()
        {
            // The flag makes repeated LoadEnabled calls add the handler only once.
            if (_resolverAdded) return;
            _resolverAdded = true;
            DevTools.DevToolsInstaller.AddResolver();

            // Loading an assembly from bytes does not solve its references to other DLLs
            var loaded = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
            AppDomain.CurrentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs args)
            {
                // Only the simple name is used, so any version of a requested assembly is answered
                // with whatever matches that name.
                var name = new AssemblyName(args.Name).Name;
                // The plugins' own assemblies come first
                var equivalent = PluginAssembly(name);
                // A null from PluginAssembly falls through to the cache and the folder search
                // below.
                if (equivalent != null) return equivalent;

                lock (loaded)
                {
                    Assembly assembly;
                    if (loaded.TryGetValue(name, out assembly)) return assembly;

                    // Plugins comes first and Plugins/Libraries second. The first name.dll found
                    // is loaded from bytes, retargeted outside XNA, and cached by simple name.
                    // Returning null lets the runtime report the failure.
                    foreach (var folder in new[] { PluginsFolder, Path.Combine(PluginsFolder, "Libraries") })
                    {
                        var path = Path.Combine(folder, name + ".dll");
                        if (File.Exists(path))
                        {
                            assembly = Assembly.Load(Core.Engine.IsXna ? File.ReadAllBytes(path) : XnaRetarget.Patch(File.ReadAllBytes(path)));
                            loaded[name] = assembly;
                            return assembly;
                        }
                    }
                }
                return null;
            };
        }

        // The assembly of a plugin by its name; with a fork enabled, the pack's name leads to the fork
        private static Assembly PluginAssembly(string name)
        {
            var fork = EnabledFork;
            // With a fork enabled, a request for TerraAngel.MideNor gets the fork's assembly, or
            // null while the fork has not loaded.
            if (fork != null && string.Equals(name, "TerraAngel.MideNor", StringComparison.OrdinalIgnoreCase))
                return fork.Loaded ? fork.Assembly : null;

            // Lookup order: a loaded entry with that assembly name, then any entry that still
            // holds such an assembly, then a pack whose file name without extension matches the
            // name.
            var entry = _entries.FirstOrDefault(e => e.Loaded && e.Assembly != null
                    && string.Equals(e.Assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                    // Also one whose assembly is there but did not load
                    ?? _entries.FirstOrDefault(e => e.Assembly != null && string.Equals(e.Assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                    // A pack not loaded yet, found by its file name
                    ?? _entries.FirstOrDefault(e => e.Kind == PluginKind.Pack && string.Equals(Path.GetFileNameWithoutExtension(e.File), name, StringComparison.OrdinalIgnoreCase));
            if (entry == null) return null;

            // For a pack, SetEnabled loads synchronously, so entry.Assembly is set when it
            // returns. An entry that already failed, or is loading now, is not enabled again,
            // which avoids a loop. Enabling the pack this way also turns off an enabled fork.
            if (!entry.Loaded && entry.Error == null && !_loading.Contains(entry) && entry.Kind == PluginKind.Pack)
            {
                PluginLog.Info("Turning on " + entry.Key + ": another plugin needs it");
                SetEnabled(entry, true);
            }
            return entry.Assembly;
        }

        public static void Update()
        {
            // Finished builds are loaded first, so a plugin loaded here gets its first Update in
            // this same call.
            LoadBuilt();
            for (int i = 0; i < _entries.Count; i++)
            {
                var entry = _entries[i];
                if (!entry.Loaded) continue;
                // Each plugin's Update is caught on its own, so one failing plugin does not stop
                // the rest. ErrorOnce is used because this runs repeatedly.
                try { entry.Instance.Update(); }
                catch (Exception e) { PluginLog.ErrorOnce(entry.Name + " (update): " + e.Message, e); }
            }
        }

        public static void UnloadAll()
        {
            // EnabledList is not changed, so LoadEnabled would turn the same plugins on again.
            foreach (var entry in _entries) Unload(entry);
        }

        /// <summary>
        /// Entries are yielded lazily as the caller enumerates, from the live list.
        /// </summary>
        public static IEnumerable<ClientPlugin> LoadedClientPlugins()
        {
            foreach (var entry in _entries)
                if (entry.Loaded && entry.Instance is ClientPlugin cp) yield return cp;
        }
    }
}
