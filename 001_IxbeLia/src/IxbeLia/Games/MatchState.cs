namespace IxbeLia.Games
{
    /// <summary>Where a match stands.</summary>
    public enum MatchState
    {
        /// <summary>Accepted, waiting for the host's Start.</summary>
        Joining,
        Playing,
        /// <summary>The round has a result; a rematch starts the next one.</summary>
        Over,
        /// <summary>The other player left or went offline.</summary>
        Abandoned,
    }
}
