using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IxbeLia.Core
{
    /// <summary>
    /// Access to the resources compiled into the client. Resources ending in .gz are
    /// stored gzipped and unpacked when read, except the native and Gba ones, which
    /// are read as they are.
    /// </summary>
    public static class Embedded
    {
        private static readonly Assembly Exe = typeof(Embedded).Assembly;

        private static string[] _names;

        /// <summary>Every embedded resource's name, without the .gz of packed ones.</summary>
        public static string[] Names
        {
            get
            {
                if (_names == null)
                {
                    var raw = Exe.GetManifestResourceNames();
                    var names = new System.Collections.Generic.List<string>(raw.Length);
                    foreach (var name in raw)
                        names.Add(IsPacked(name) ? name.Substring(0, name.Length - 3) : name);
                    _names = names.ToArray();
                }
                return _names;
            }
        }

        private static bool IsPacked(string name)
        {
            return name.EndsWith(".gz", StringComparison.Ordinal)
                && !name.StartsWith("IxbeLia.Native.", StringComparison.Ordinal)
                && !name.StartsWith("IxbeLia.Gba.", StringComparison.Ordinal);
        }

        /// <summary>
        /// Opens an embedded resource by name. Callers get an ordinary readable
        /// stream; the gzip is removed behind it.
        /// </summary>
        public static Stream Open(string name)
        {
            var raw = Exe.GetManifestResourceStream(name);
            if (raw != null)
                return raw;

            var packed = Exe.GetManifestResourceStream(name + ".gz");
            if (packed == null)
                return null;
            using (packed)
                return new MemoryStream(Inflate.Gunzip(packed), false);
        }

        /// <summary>Reads an embedded file entirely into memory. Null if it is not embedded.</summary>
        public static byte[] Bytes(string name)
        {
            using (var stream = Open(name))
            {
                if (stream == null)
                    return null;

                if (stream is MemoryStream memory)
                    return memory.ToArray();
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    return copy.ToArray();
                }
            }
        }
    }
}
