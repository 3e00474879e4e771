namespace IxbeLia.Casino
{
    /// <summary>
    /// A casino game, as it travels in one byte on the wire and in a chat table link. Lobby (0) is
    /// the casino's own front page, where no game is chosen.
    /// </summary>
    public enum CasinoGame : byte
    {
        Lobby = 0,
        Poker = 1,
        Blackjack = 2,
        Slots = 3,
        /// <summary>The shared wheel; CasinoNews knows it as 4.</summary>
        Roulette = 4,
        /// <summary>The shared races; CasinoNews knows them as 5.</summary>
        Horses = 5,
    }
}
