using System;
using ImGuiNET;

namespace IxbeLia.Plugins
{
    /// <summary>Whether ImGui's native library (cimgui, beside the client) can be loaded on this machine.</summary>
    internal static class ImGuiNativeLoader
    {
        private static bool? _loaded;

        public static string Error { get; private set; }

        public static bool EnsureLoaded()
        {
            if (_loaded.HasValue)
                return _loaded.Value;
            try
            {
                // The first call into cimgui loads it; its version answers only when it is there.
                Error = null;
                _loaded = !string.IsNullOrEmpty(ImGui.GetVersion());
                if (!_loaded.Value) Error = "cimgui gave no version";
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException || e is TypeInitializationException)
            {
                Error = e.Message;
                _loaded = false;
            }
            return _loaded.Value;
        }
    }
}
