namespace IxbeLia.Casino
{
    /// <summary>Where a shared table's round stands; one byte in a State message.</summary>
    public enum BetsPhase : byte
    {
        /// <summary>Bets are taken until the clock runs out.</summary>
        Betting = 0,
        /// <summary>The wheel spins or the horses run.</summary>
        Running = 1,
        /// <summary>The outcome stands and each client pays its own bets.</summary>
        Result = 2,
    }
}
