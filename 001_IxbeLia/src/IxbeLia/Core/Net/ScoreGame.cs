namespace IxbeLia.Core.Net
{
    /// <summary>Board ids as the Tetris window names them; the same numbers as <see cref="IxbeLia.Games.Scores"/>.</summary>
    public enum ScoreGame : byte
    {
        Tetris = IxbeLia.Games.Scores.Tetris,
    }
}
