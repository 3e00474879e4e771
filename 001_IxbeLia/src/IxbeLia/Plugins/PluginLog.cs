using System;
using System.Collections.Generic;
using System.IO;
using TerraAngel;

namespace IxbeLia.Plugins
{
    /// <summary>
    /// The plugin log: a file in the Plugins folder, a line in the game's console, and a
    /// tail of recent lines kept in memory.
    /// </summary>
    public static class PluginLog
    {
        public static int Count { get; private set; }
        private static readonly HashSet<string> _reported = new HashSet<string>();
        private static readonly List<string> _recent = new List<string>();

        public static void Info(string text)
        {
            ClientLoader.Console.WriteLine(text);
            Write(text);
        }

        public static void Error(string text, Exception ex = null)
        {
            ClientLoader.Console.WriteError(text);
            Write("ERROR " + text + (ex == null ? "" : Environment.NewLine + ex));
        }

        /// <summary>
        /// For errors that repeat every frame (a renderer, a draw method): printed and
        /// written once per message text for the whole run.
        /// </summary>
        public static void ErrorOnce(string text, Exception ex = null)
        {
            lock (_reported)
                if (!_reported.Add(text))
                    return;

            Error(text, ex);
        }

        /// <summary>The kept lines written after the first <paramref name="count"/> lines, oldest first.</summary>
        public static List<string> Since(int count)
        {
            lock (_recent)
            {
                int first = Math.Max(0, count - (Count - _recent.Count));
                return _recent.GetRange(Math.Min(first, _recent.Count), _recent.Count - Math.Min(first, _recent.Count));
            }
        }

        private static void Write(string text)
        {
            lock (_recent)
            {
                _recent.Add(DateTime.Now.ToString("HH:mm:ss") + " " + text);
                Count++;
                if (_recent.Count > 300)
                    _recent.RemoveAt(0);
            }

            try
            {
                Directory.CreateDirectory(PluginLoader.PluginsFolder);
                File.AppendAllText(Path.Combine(PluginLoader.PluginsFolder, "plugins.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + text + Environment.NewLine);
            }
            catch { }
        }
    }
}
