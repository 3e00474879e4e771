using System;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Core
{
    /// <summary>
    /// Sharp display. By default Windows makes Terraria look blurry when text scaling
    /// or a high display scale is on: the OS stretches the finished image and the
    /// stretch is blurry. Turning this on tells the game it is DPI-aware, so it draws
    /// at the screen's own resolution and the scaling turns sharp instead of blurry.
    /// </summary>
    public static class DisplayScaling
    {
        /// <summary>
        /// Persisted setting; ApplyAtStart reads it from the config file at launch.
        /// </summary>
        [Setting("DpiAware")]
        public static bool DpiAware = false;

        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        /// <summary>Whether the settings file already said true when the client started.</summary>
        public static bool AppliedAtStart { get; private set; }

        public static void ApplyAtStart(string savePath)
        {
            bool applied = false;
            try
            {
                var path = Path.Combine(savePath, "IxbeLia", "QuameNex.json");
                applied = HostOS.IsWindows && File.Exists(path) && (bool?)JObject.Parse(File.ReadAllText(path))["DpiAware"] == true;
            }
            catch { }

            if (!HostOS.IsWindows)
                return;

            if (Engine.IsXna)
            {
                // Win32 DPI awareness is per-process and permanent, so only do this on
                // native Windows, and only when it is on.
                AppliedAtStart = applied && SetProcessDPIAware();
                return;
            }

            // FNA on Windows uses SDL2, which takes its DPI awareness from this
            // environment variable. 'system' is SDL's DPI-aware mode.
            Environment.SetEnvironmentVariable("SDL_WINDOWS_DPI_AWARENESS", applied ? "system" : "unaware");
            // FNA only creates a high-DPI back buffer when asked to.
            if (applied)
                Environment.SetEnvironmentVariable("FNA_GRAPHICS_ENABLE_HIGHDPI", "1");
            AppliedAtStart = applied;
        }

        /// <summary>Saves the setting; it takes effect on the next launch.</summary>
        public static void Set(bool on)
        {
            DpiAware = on;
            ClientSettings.Save();
            ClientChat.Info("Sharp Display " + (on ? "on" : "off") + ": restart the game to see it" +
                (on == AppliedAtStart ? " (this session already looks like that)." : "."));
        }
    }
}
