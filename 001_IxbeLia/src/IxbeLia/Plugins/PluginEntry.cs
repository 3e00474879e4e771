/*
 * Holds one plugin file's state: its kind, loaded instance and assembly, build errors, and the
 * write time recorded at load, which ChangedOnDisk compares with the file's current write time to
 * detect edits after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TerraAngel.Plugin;

namespace IxbeLia.Plugins
{
    public sealed class PluginEntry
    {
        public string File;

        public string Key;

        public PluginKind Kind;

        public Plugin Instance;

        public Assembly Assembly;

        public string LoadedFrom;

        public string Error;
        public List<string> BuildErrors = new List<string>();
        public bool Building;

        public DateTime LoadedWriteTime;

        public bool Loaded { get { return Instance != null && Instance.IsInited; } }
        public string Name { get { return Instance?.Name ?? Key; } }
        /// <summary>
        /// Converted plugins count as TerraAngel plugins whatever their file name; any other plugin
        /// counts only with a case-insensitive ".TAPlugin.dll" suffix.
        /// </summary>
        public bool IsTerraAngel { get { return Kind == PluginKind.Converted || File.EndsWith(".TAPlugin.dll", StringComparison.OrdinalIgnoreCase); } }

        public DateTime WriteTime { get { return PluginLoader.WriteTimeOf(this); } }
        public bool ChangedOnDisk { get { return Loaded && WriteTime != LoadedWriteTime; } }
    }
}
