namespace IxbeLia.Casino
{
    /// <summary>How a blackjack hand went, kept in <see cref="BlackjackHand.Result"/> (0 until the payout).</summary>
    public static class BlackjackResult
    {
        public const byte Lose = 1, Push = 2, Win = 3, Blackjack = 4;
    }
}
