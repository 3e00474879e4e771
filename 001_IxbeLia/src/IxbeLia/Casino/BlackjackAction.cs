namespace IxbeLia.Casino
{
    /// <summary>
    /// Blackjack moves, as the table takes them and the best-play table returns them. Bet with an
    /// amount is how a seat says it is ready for the deal (0 sits the round out), so Ready is Bet.
    /// </summary>
    public static class BlackjackAction
    {
        public const byte Bet = 1, Hit = 2, Stand = 3, Double = 4, Split = 5;
        public const byte Ready = Bet;
    }
}
