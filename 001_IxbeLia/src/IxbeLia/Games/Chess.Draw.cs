using System;
using Terraria;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Games
{
    // The board's marks and its pieces: the last move, the piece picked up and where it may go,
    // a king in check, and the pieces sliding to where they were moved.
    internal sealed partial class Chess
    {
        /// <summary>How long a moved piece takes to slide to its square, in seconds.</summary>
        private const double SlideTime = 0.18;

        private static readonly Color Check = new Color(255, 70, 70);

        private void DrawMarks(SpriteBatch sb, int mySeat, bool canMove, double now)
        {
            if (_lastFrom >= 0)
            {
                MusicDrawing.Fill(sb, SquareRect(_lastFrom), LastMove * 0.28f);
                MusicDrawing.Fill(sb, SquareRect(_lastTo), LastMove * 0.4f);
            }

            // The king in check glows, and keeps glowing once mated.
            if (_pos.InCheck())
            {
                int king = Array.IndexOf(_pos.Squares, (sbyte)(_pos.WhiteToMove ? 6 : -6));
                float glow = Result != -1 ? 0.7f : 0.35f + 0.3f * GameArt.Pulse(1.1);
                if (king >= 0)
                    MusicDrawing.Fill(sb, SquareRect(king), Check * glow);
            }

            // Once the game is over the frame around the board lights up for a moment.
            if (Result != -1)
            {
                float fade = 1f - GameArt.Clamp01((now - _endedAt - 1.2) / 0.8);
                if (fade > 0)
                    GameArt.Frame(sb, new Rectangle(_board.X - FrameWidth + 2, _board.Y - FrameWidth + 2,
                        _board.Width + FrameWidth * 2 - 4, _board.Height + FrameWidth * 2 - 4), LastMove * (0.8f * fade), 3);
            }

            if (!canMove || _selected < 0)
                return;
            MusicDrawing.Fill(sb, SquareRect(_selected), Selected * 0.45f);
            foreach (int move in MovesFrom(_selected))
            {
                int to = ChessPosition.To(move);
                var r = SquareRect(to);
                if (_pos.CapturedBy(move) != 0)
                    // A piece that can be taken gets a ring; an empty target a dot.
                    GameArt.Ring(sb, r.Center.ToVector2(), _square * 0.95f, Color.Black * 0.35f);
                else
                    GameArt.Disc(sb, r.Center.ToVector2(), _square * 0.3f, _square * 0.3f, Color.Black * 0.3f);
                if (_dragging && MusicPlayerWindow.MouseIn(r))
                    GameArt.Frame(sb, r, Selected * 0.9f, 2);
            }
        }

        private void DrawPieces(SpriteBatch sb, double now)
        {
            // A new round's pieces fade in over its first 0.3 s.
            float appear = GameArt.Clamp01((now - _resetAt) / 0.3);
            float slide = GameArt.EaseOut(GameArt.Clamp01((now - _movedAt) / SlideTime));
            bool sliding = slide < 1f;
            int size = (int)(_square * 0.9f);

            GameArt.Sharp(sb);
            // A piece just taken shrinks and fades where it stood while the taker slides in.
            double taken = (now - _movedAt) / 0.3;
            if (_capturedAt >= 0 && _captured != 0 && taken < 1)
                GameArt.Sprite(sb, GameArt.Piece(Math.Abs(_captured), _captured > 0), Center(_capturedAt),
                    size * (1f - 0.4f * (float)taken), Color.White * (1f - (float)taken));

            for (int sq = 0; sq < 64; sq++)
            {
                sbyte piece = _pos.Squares[sq];
                if (piece == 0 || _dragging && sq == _selected) continue;
                if (sliding && _slides.Exists(s => s.To == sq)) continue;
                GameArt.Sprite(sb, GameArt.Piece(Math.Abs(piece), piece > 0), Center(sq), size, Color.White * appear);
            }
            // The sliding pieces are drawn as they were before the move, so a promoting pawn turns
            // into its new piece only when it lands.
            if (sliding)
                foreach (Slide s in _slides)
                    GameArt.Sprite(sb, GameArt.Piece(Math.Abs(s.Piece), s.Piece > 0),
                        Vector2.Lerp(Center(s.From), Center(s.To), slide), size);
            // The piece in the hand follows the mouse, a little larger.
            if (_dragging && _selected >= 0 && _pos.Squares[_selected] != 0)
            {
                sbyte held = _pos.Squares[_selected];
                GameArt.Sprite(sb, GameArt.Piece(Math.Abs(held), held > 0), MusicPlayerWindow.MousePoint.ToVector2(), _square * 1.1f);
            }
            GameArt.Smooth(sb);
        }
    }
}
