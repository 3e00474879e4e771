using System.Threading;

namespace IxbeLia.Psp {
    internal sealed partial class PspLink {
        /// <summary>One word of the shared block. Each side reads what the other wrote, so every
        /// read and write goes straight to memory, in order.</summary>
        private unsafe int Get(int offset) => Volatile.Read(ref *(int*)(_base + offset));

        private unsafe void Set(int offset, int value) => Volatile.Write(ref *(int*)(_base + offset), value);
    }
}
