namespace IxbeLia.Casino
{
    /// <summary>A table somebody is offering to the room.</summary>
    public sealed class TableAd
    {
        public CasinoGame Game;
        public byte Id;
        /// <summary>
        /// Plain mutable fields; nothing here checks Seated against Max.
        /// </summary>
        public int Host, Stake, Seated, Max;
        public double Until;
    }
}
