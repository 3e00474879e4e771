namespace IxbeLia.Casino
{
    // A matched line awarded by the slot machines.
    public sealed class SlotWin
    {
        /// <summary>
        /// Plain fields with no checks between them.
        /// </summary>
        public int Line;
        public int Symbol;
        public int Count;     // symbols matched
        public int Pay;
    }
}
