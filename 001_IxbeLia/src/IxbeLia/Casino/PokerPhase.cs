namespace IxbeLia.Casino
{
    /// <summary>
    /// Where a poker hand stands, in the order the table goes through it: the comparisons
    /// "before Preflop" and "after River" rely on it. One byte in a table's state.
    /// </summary>
    public enum PokerPhase : byte
    {
        /// <summary>No hand in play: seats fill and the next deal waits for its clock.</summary>
        Waiting = 0,
        Preflop = 1,
        Flop = 2,
        Turn = 3,
        River = 4,
        /// <summary>The hand is decided and the pots are paid; the next deal follows.</summary>
        Showdown = 5,
    }
}
