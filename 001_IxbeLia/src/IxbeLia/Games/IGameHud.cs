using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Games
{
    /// <summary>What a game adds to its window around the board: each seat's mark and extras, and a side column.</summary>
    public interface IGameHud
    {
        /// <summary>What the seat plays as ("White", "X"...).</summary>
        string SeatName(int seat);

        /// <summary>The seat's small marker under the player's name.</summary>
        void DrawSeat(SpriteBatch sb, Rectangle area, int seat);

        /// <summary>Whatever else the seat's strip shows, in the room the name and clock leave.</summary>
        void DrawSeatExtras(SpriteBatch sb, Rectangle area, int seat);

        /// <summary>The side column's width right of the board; 0 for none.</summary>
        int SideWidth { get; }

        void DrawSide(SpriteBatch sb, Rectangle area);

        /// <summary>A short line on how the round stands or ended, or null.</summary>
        string Note { get; }
    }
}
