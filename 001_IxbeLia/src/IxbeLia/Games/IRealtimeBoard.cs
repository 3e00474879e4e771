using System.Collections.Generic;

namespace IxbeLia.Games
{
    /// <summary>A game both seats play at once: stepped every frame instead of waiting for turns.</summary>
    public interface IRealtimeBoard
    {
        /// <summary>One frame of play; <paramref name="input"/> says whether the keys are the game's. Returns the moves to send to the other seat.</summary>
        List<byte[]> Tick(int mySeat, bool input);
    }
}
