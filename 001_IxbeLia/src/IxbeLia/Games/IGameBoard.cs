using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Games
{
    /// <summary>
    /// What every game played in the lobby is: its rules, the computer's move and its board.
    /// Seats are 0 and 1; a move travels as the bytes the board makes and takes.
    /// </summary>
    public interface IGameBoard
    {
        /// <summary>-1 while the round is played, the winning seat, or 2 for a draw.</summary>
        int Result { get; }

        /// <summary>The seat whose move it is.</summary>
        int Turn { get; }

        /// <summary>A new round, with <paramref name="firstSeat"/> to the board's first hand.</summary>
        void Reset(int firstSeat);

        /// <summary>Plays a seat's move; false when the rules refuse it (nothing changes then).</summary>
        bool Apply(int seat, byte[] move);

        /// <summary>
        /// The computer's move for the position as it is now, to be worked out in the background;
        /// null from the function when it has none.
        /// </summary>
        Func<byte[]> Think(int level);

        /// <summary>Draws the board in <paramref name="area"/>; returns a move the player made this frame, or null.</summary>
        byte[] Draw(SpriteBatch sb, Rectangle area, int mySeat, bool canMove);
    }
}
