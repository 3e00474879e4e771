/*
 * Finds, vets and loads Libretro core libraries for the current host. FileName and Url build the
 * download address from HostOS.Kind and the process architecture. Check looks at a downloaded
 * file's header to see that it matches this host. Open and Symbol load the library and look up
 * functions through LoadLibraryW and GetProcAddress on Windows, or through dlopen and dlsym
 * elsewhere. On Linux, Open first edits the file's program headers in place. MathUtil is a
 * separate evenness test for integers.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace IxbeLia.Core
{
    /// <summary>
    /// Downloading and opening Libretro cores.
    /// </summary>
    public static class LibretroCores
    {
        public static bool IsArm64 { get { return RuntimeInformation.ProcessArchitecture == Architecture.Arm64; } }

        public static string Extension
        {
            get
            {
                switch (HostOS.Kind)
                {
                    case HostKind.Linux: return ".so";
                    case HostKind.Mac: return ".dylib";
                    default: return ".dll";
                }
            }
        }

        /// <summary>
        /// For core "abc" this gives abc_libretro.so on Linux, abc_libretro.dylib on macOS and
        /// abc_libretro.dll on Windows.
        /// </summary>
        public static string FileName(string core) { return core + "_libretro" + Extension; }

        /// <summary>libretro's build server, where the cores are downloaded from.</summary>
        [Setting("LibretroServer")]
        public static string Server = "https://buildbot.libretro.com";

        public static string Url(string core)
        {
            // An Arm64 Linux process takes the linux/aarch64 folder. On Windows, pointer size
            // picks 64-bit or 32-bit.
            var host = HostOS.Kind == HostKind.Linux ? (IsArm64 ? "linux/aarch64" : "linux/x86_64")
                     : HostOS.Kind == HostKind.Mac ? (IsArm64 ? "apple/osx/arm64" : "apple/osx/x86_64")
                     : IntPtr.Size == 8 ? "windows/x86_64" : "windows/x86";
            // For example, an x64 Linux process asking for "abc" gets Server +
            // "/nightly/linux/x86_64/latest/abc_libretro.so.zip". IsArm64 is not consulted on
            // Windows.
            return Server + "/nightly/" + host + "/latest/" + FileName(core) + ".zip";
        }

        /// <summary>
        /// Null if the library is for this platform; otherwise the reason it isn't.
        /// </summary>
        public static string Check(byte[] library)
        {
            // Anything under 1024 bytes is refused before any header offset is read, which also
            // keeps the Windows read at 0x3C in range.
            if (library == null || library.Length < 1024)
                return "the library is missing or empty";
            switch (HostOS.Kind)
            {
                case HostKind.Linux:
                    // Only the ELF magic is checked; class and machine type are not.
                    if (library[0] != 0x7F || library[1] != (byte)'E' || library[2] != (byte)'L' || library[3] != (byte)'F')
                        return "it isn't a Linux library";
                    return null;
                case HostKind.Mac:
                    // The first four bytes are read in host byte order and compared with the
                    // 64-bit Mach-O magic and both byte orders of the universal (fat) header
                    // magic. 32-bit Mach-O files are refused.
                    uint magic = BitConverter.ToUInt32(library, 0);
                    if (magic != 0xFEEDFACF && magic != 0xCAFEBABE && magic != 0xBEBAFECA)
                        return "it isn't a macOS library";
                    return null;
                default:
                    if (library[0] != (byte)'M' || library[1] != (byte)'Z')
                        return "it isn't a Windows library";
                    // The value at 0x3C points to the PE signature, and the machine field follows
                    // it at +4. A pointer outside the file leaves machine at 0, which never
                    // matches.
                    int pe = BitConverter.ToInt32(library, 0x3C);
                    ushort machine = pe > 0 && pe + 6 <= library.Length ? BitConverter.ToUInt16(library, pe + 4) : (ushort)0;
                    // 0x8664 is x64 and 0x014C is x86, chosen by this process's pointer size.
                    ushort wanted = IntPtr.Size == 8 ? (ushort)0x8664 : (ushort)0x014C;
                    if (machine != wanted)
                        return "it isn't a " + (IntPtr.Size == 8 ? "64" : "32") + "-bit Windows library";
                    return null;
            }
        }

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryW(string path);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string name);

        /// <summary>
        /// Opens a library; when it won't open, error holds the reason.
        /// </summary>
        public static IntPtr Open(string path, out string error)
        {
            error = null;
            if (HostOS.IsWindows)
            {
                IntPtr module = LoadLibraryW(path);
                // SetLastError = true keeps the failed call's Win32 error code for
                // GetLastWin32Error.
                if (module == IntPtr.Zero)
                    error = "LoadLibrary failed (error " + Marshal.GetLastWin32Error() + ")";
                return module;
            }
            if (HostOS.IsLinux)
                ClearExecutableStack(path);
            // Mode 2 is RTLD_NOW, which resolves all symbols at load time.
            IntPtr handle = HostOS.IsMac ? MacDl.dlopen(path, 2) : LinuxDl.Open(path);
            if (handle == IntPtr.Zero)
            {
                IntPtr raw = HostOS.IsMac ? MacDl.dlerror() : LinuxDl.Error();
                error = raw != IntPtr.Zero ? Marshal.PtrToStringAnsi(raw) : "dlopen failed";
            }
            return handle;
        }

        /// <summary>
        /// Clears the execute flag of a 64-bit ELF library's PT_GNU_STACK header, in place.
        /// </summary>
        private static void ClearExecutableStack(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    var header = new byte[64];
                    // Only 64-bit ELF files (class byte 2) are handled; 32-bit and short files are
                    // left untouched.
                    if (stream.Read(header, 0, 64) < 64 || header[0] != 0x7F
                        || header[1] != (byte)'E' || header[2] != (byte)'L' || header[3] != (byte)'F' || header[4] != 2)
                        return;
                    // e_phoff at 32 gives the program header table, e_phentsize at 54 the entry
                    // size and e_phnum at 56 the entry count. BitConverter reads all of them in
                    // host byte order.
                    long pointer = BitConverter.ToInt64(header, 32);
                    int size = BitConverter.ToUInt16(header, 54);
                    int count = BitConverter.ToUInt16(header, 56);
                    var entry = new byte[8];
                    for (int i = 0; i < count; i++)
                    {
                        stream.Position = pointer + (long)i * size;
                        if (stream.Read(entry, 0, 8) < 8)
                            return;
                        // The first 8 bytes of a 64-bit entry are p_type and p_flags. Only a
                        // PT_GNU_STACK entry (0x6474E551) with the execute flag (value 1) set goes
                        // on.
                        if (BitConverter.ToUInt32(entry, 0) != 0x6474E551 || (BitConverter.ToUInt32(entry, 4) & 1) == 0)
                            continue;

                        stream.Position = pointer + (long)i * size + 4;
                        // Only the four flag bytes are rewritten, with the execute flag cleared,
                        // and the first matching entry ends the scan.
                        var flags = BitConverter.GetBytes(BitConverter.ToUInt32(entry, 4) & ~1u);
                        stream.Write(flags, 0, 4);
                        return;
                    }
                }
            }
            catch { }
        }

        public static IntPtr Symbol(IntPtr module, string name)
        {
            if (HostOS.IsWindows) return GetProcAddress(module, name);
            return HostOS.IsMac ? MacDl.dlsym(module, name) : LinuxDl.Symbol(module, name);
        }

        private static class LinuxDl
        {
            // The dl API is taken from libdl.so.2 when it can be found, otherwise from libc.
            private static bool? _useLibc;
            private static bool UseLibc
            {
                get
                {
                    // The first use probes libdl.so.2 by calling its dlerror. Only a
                    // DllNotFoundException switches every later call to libc, and the answer is
                    // cached.
                    if (_useLibc == null)
                    {
                        try { dlerror2(); _useLibc = false; }
                        catch (DllNotFoundException) { _useLibc = true; }
                    }
                    return _useLibc.Value;
                }
            }

            [DllImport("libdl.so.2", EntryPoint = "dlopen")] private static extern IntPtr dlopen2(string file, int mode);
            [DllImport("libdl.so.2", EntryPoint = "dlsym")] private static extern IntPtr dlsym2(IntPtr handle, string name);
            [DllImport("libdl.so.2", EntryPoint = "dlerror")] private static extern IntPtr dlerror2();

            [DllImport("libc", EntryPoint = "dlopen")] private static extern IntPtr dlopenc(string file, int mode);
            [DllImport("libc", EntryPoint = "dlsym")] private static extern IntPtr dlsymc(IntPtr handle, string name);
            [DllImport("libc", EntryPoint = "dlerror")] private static extern IntPtr dlerrorc();

            public static IntPtr Open(string file) { return UseLibc ? dlopenc(file, 2) : dlopen2(file, 2); }
            public static IntPtr Symbol(IntPtr handle, string name) { return UseLibc ? dlsymc(handle, name) : dlsym2(handle, name); }
            public static IntPtr Error() { return UseLibc ? dlerrorc() : dlerror2(); }
        }

        /// <summary>
        /// The library loader on macOS, from libSystem.B.dylib.
        /// </summary>
        private static class MacDl
        {
            [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "dlopen")] public static extern IntPtr dlopen(string file, int mode);
            [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "dlsym")] public static extern IntPtr dlsym(IntPtr handle, string name);
            [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "dlerror")] public static extern IntPtr dlerror();
        }
    }

    /// <summary>
    /// Integer math helpers.
    /// </summary>
    public static class MathUtil
    {
        public static bool IsEven(int value)
        {
            // The low bit decides, which also holds for negatives in two's complement: -3 & 1 is
            // 1, so -3 is odd.
            return ((value & 1) == 0);
        }
    }
}
