namespace IxbeLia.Games
{
    /// <summary>Board ids under the names the arcade games use; the same numbers as <see cref="Scores"/>.</summary>
    public static class GameScores
    {
        public const byte Breakout = Scores.Breakout;
    }
}
