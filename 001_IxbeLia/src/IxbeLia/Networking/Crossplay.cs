using System;
using System.Runtime.InteropServices;
using IxbeLia.Core;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Crossplay needs the newest network version, no proxy, and the native networking library
    /// (GNS_Wrapper) present and loadable. Builds without it stay off crossplay.
    /// </summary>
    public static class Crossplay
    {
        public static bool Allowed { get { return NetworkVersion.IsLatest && !Proxy.Enabled && NativeAvailable; } }
        public static bool NativeAvailable
        {
            get
            {
                if (!_native.HasValue)
                    _native = Probe();
                return _native.Value;
            }
        }

        static bool? _native;

        static bool Probe()
        {
            try
            {
                if (!HostOS.IsWindows)
                    return GameFolder.HasNative("GNS_Wrapper");
                return GameFolder.HasFile("GNS_Wrapper.dll") && LoadLibrary("GNS_Wrapper.dll") != IntPtr.Zero;
            }
            catch (Exception) { return false; }
        }

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibrary(string fileName);
    }
}
