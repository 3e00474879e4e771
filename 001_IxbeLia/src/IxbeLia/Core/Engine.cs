using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace IxbeLia.Core
{
    /// <summary>
    /// Which graphics engine the game runs on: XNA 4.0 or FNA. Off Windows it is
    /// always FNA. On Windows it is XNA unless the config, a command line flag or a
    /// missing XNA install asks for FNA.
    /// </summary>
    public static class Engine
    {
        /// <summary>Version and public key token of the XNA 4.0 assemblies.</summary>
        public const string XnaAssemblySuffix = ", Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";

        [Setting("UseFna")]
        public static bool UseFna = false;

        public static bool IsXna { get; private set; }
        public static bool IsFna => !IsXna;

        /// <summary>
        /// True when XNA 4.0 is not installed, so FNA is running even though it was not
        /// asked for.
        /// </summary>
        public static bool XnaMissing { get; private set; }

        /// <summary>
        /// What actually loaded at launch. UseFna takes effect on the next launch, so a
        /// mismatch with UsedFnaAtStart is what the settings UI has to explain.
        /// </summary>
        public static bool UsedFnaAtStart { get; private set; }

        public static string Name => IsXna ? "XNA" : "FNA";

        /// <summary>
        /// Settings are not loaded yet at this point in startup, so this reads the flag
        /// out of QuameNex.json itself. Case-insensitive, so -fna and -FNA both work.
        /// </summary>
        public static void Decide(string[] args)
        {
            if (!HostOS.IsWindows)
            {
                // XNA exists only on Windows.
                IsXna = false;
                UsedFnaAtStart = true;
                return;
            }

            bool fna = ConfigSaysFna(args);
            foreach (var arg in args)
            {
                if (string.Equals(arg, "-fna", StringComparison.OrdinalIgnoreCase))
                    fna = true;
                else if (string.Equals(arg, "-xna", StringComparison.OrdinalIgnoreCase))
                    fna = false;
            }

            if (!fna && !XnaInstalled())
            {
                XnaMissing = true;
                fna = true;
            }

            IsXna = !fna;
            UsedFnaAtStart = fna;
        }

        /// <summary>Saves the setting; it takes effect on the next launch.</summary>
        public static void Set(bool useFna)
        {
            UseFna = useFna;
            ClientSettings.Save();
            var note = useFna == UsedFnaAtStart ? " (this session already uses it)." : ".";
            ClientChat.Info((useFna ? "FNA engine on" : "FNA engine off, back to XNA") + ": restart the game to use it" + note);
        }

        private static bool XnaInstalled()
        {
            try
            {
                Assembly.Load("Microsoft.Xna.Framework.Game, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553");
                Assembly.Load("Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>The save folder the game will use, read from the command line before the game runs.</summary>
        public static string SavePath(string[] args)
        {
            string savePath = null;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (string.Equals(args[i], "-savedirectory", StringComparison.OrdinalIgnoreCase))
                    savePath = args[i + 1];
            }
            if (savePath == null)
                savePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "My Games", "Terraria");
            return savePath;
        }

        private static bool ConfigSaysFna(string[] args)
        {
            try
            {
                var path = Path.Combine(SavePath(args), "IxbeLia", "QuameNex.json");
                return File.Exists(path)
                    && Regex.IsMatch(File.ReadAllText(path), "\"UseFna\"\\s*:\\s*true", RegexOptions.IgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
