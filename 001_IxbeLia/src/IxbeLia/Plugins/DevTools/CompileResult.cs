/*
 * Holds a compile's output: assembly and symbol bytes plus error lines; success means an assembly
 * exists.
 */
using System.Collections.Generic;

namespace IxbeLia.Plugins.DevTools
{
    public sealed class CompileResult
    {
        public bool Success { get { return Assembly != null; } }
        public byte[] Assembly;
        public byte[] Symbols;
        public List<string> Errors = new List<string>();
    }
}
