namespace IxbeLia.Casino
{
    /// <summary>
    /// The table's action codes (<see cref="PokerAction"/>) under the names the table talk uses.
    /// A seat goes into a hand by posting a blind: Blind is the small blind and WentIn the big one,
    /// so neither is announced.
    /// </summary>
    public enum PokerAct : byte
    {
        None = PokerAction.None,
        Called = PokerAction.Call,
        Bet = PokerAction.Bet,
        Raised = PokerAction.Raise,
        AllIn = PokerAction.AllIn,
        Blind = PokerAction.SmallBlind,
        WentIn = PokerAction.BigBlind,
    }
}
