namespace IxbeLia.Casino
{
    /// <summary>Who sits in a poker or blackjack seat; one byte in a table's state. Seats start empty.</summary>
    public enum SeatKind : byte
    {
        Empty = 0,
        Player = 1,
        Bot = 2,
    }
}
