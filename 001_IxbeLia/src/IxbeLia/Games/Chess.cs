/*
 * Runs a two-seat chess game with Terraria piece art, and renders its board, seat panels and move
 * list. The board and the Apply method share one state: Apply validates a move against the cached
 * legal list, records the animation slides, the capture and the move text, and then updates the
 * legal list and the result. Draw lays out the board each frame and handles input before painting.
 * Input turns a click pair or a drag into a from/to/promotion byte move, or opens the promotion
 * picker. The _noSlideNext flag carries whether that move was dragged into the next Apply call.
 * Think copies the position so the bot can search it apart from later play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Games
{
    /// <summary>Chess, drawn with Terraria pieces.</summary>
    internal sealed partial class Chess : IGameBoard, IGameHud
    {
        /// <summary>
        /// Option values match their labels by position, so Side 2 means Random and TurnSeconds 0
        /// means no limit.
        /// </summary>
        public static readonly PipeGame Game = new PipeGame
        {
            Id = 2,
            Name = "Chess",
            Description = "The classic, with Terraria pieces: castling, en passant, promotion and every draw rule. Checkmate wins.",
            Sprite = GameArt.Piece(2, true),
            Create = () => new Chess(),
            ScoreBoard = 3,
            BoardSizes = new[] { 280, 344, 408 },
            First = new GameOption { Name = "Your color", Hint = "White moves first; in a rematch you swap colors.",
                Labels = new[] { "chess::White", "chess::Black", "Random" }, Values = new[] { 0, 1, 2 },
                Get = () => Side, Set = v => Side = v },
            TurnTime = new GameOption { Name = "Time per move", Hint = "In the games you invite to. Who runs out loses the game.",
                Labels = new[] { "No limit", "30s", "60s", "2 min", "4 min" }, Values = new[] { 0, 30, 60, 120, 240 },
                Get = () => TurnSeconds, Set = v => TurnSeconds = v },
            BotLevel = new GameOption { Name = "Computer", Hint = "Easy blunders, Normal looks two moves ahead, Hard and Master think deeper.",
                Labels = ChessBot.Levels, Values = new[] { 0, 1, 2, 3 },
                Get = () => BotSkill, Set = v => BotSkill = v },
            BotDelay = 0.45,
        };

        [Setting("ChessSide", Min = 0, Max = 2)] public static int Side = 2;
        [Setting("ChessTurnSeconds", Min = 0, Max = 255)] public static int TurnSeconds = 60;
        [Setting("ChessBot", Min = 0, Max = 3)] public static int BotSkill = 1;

        private const int FrameWidth = 12;
        /// <summary>
        /// Material value per piece kind, indexed by the absolute value of a signed square entry;
        /// kinds 0 and 6 count for nothing.
        /// </summary>
        private static readonly int[] Worth = { 0, 1, 3, 3, 5, 9, 0 };

        private ChessPosition _pos = ChessPosition.Start();
        private List<int> _legal = new List<int>();
        private readonly List<string> _san = new List<string>();
        /// <summary>
        /// Captured kinds stored as positive numbers; white's list holds black pieces and black's
        /// holds white pieces.
        /// </summary>
        private readonly List<int> _takenByWhite = new List<int>(), _takenByBlack = new List<int>();
        private int _lastFrom = -1, _lastTo = -1;

        /// <summary>
        /// Pieces to animate for the latest move: the mover, plus the rook when castling.
        /// </summary>
        private readonly List<Slide> _slides = new List<Slide>();
        /// <summary>
        /// Square the captured piece stood on, or -1; for en passant this differs from the move's
        /// target.
        /// </summary>
        private int _capturedAt = -1;
        private double _movedAt = -10;

        /// <summary>
        /// Seat index that plays white; the other seat, 1 minus this, plays black.
        /// </summary>
        private int _whiteSeat;
        private string _ending;
        private sbyte _captured;

        private double _resetAt, _endedAt;
        /// <summary>
        /// -1 while the game runs, the winning seat after checkmate, 2 for any draw.
        /// </summary>
        public int Result { get; private set; } = -1;
        /// <summary>
        /// Seat whose color is to move, for example seat 1 when white is to move and _whiteSeat is
        /// 1.
        /// </summary>
        public int Turn => _pos.WhiteToMove ? _whiteSeat : 1 - _whiteSeat;

        /// <summary>
        /// The given seat becomes white, so it moves first; all history, selection and promotion
        /// state is cleared.
        /// </summary>
        public void Reset(int firstSeat)
        {
            _whiteSeat = firstSeat;
            _pos = ChessPosition.Start();
            _legal = _pos.Legal();
            _san.Clear(); _takenByWhite.Clear(); _takenByBlack.Clear();
            _lastFrom = _lastTo = -1;
            _ending = null;
            Result = -1;
            _slides.Clear(); _capturedAt = -1;
            _selected = -1; _pressed = _dragging = false; _promoFrom = -1;
            _resetAt = GameArt.Now;
        }

        public bool Apply(int seat, byte[] move)
        {
            // The flag is read and cleared before validation, so it affects only this call even if
            // the move is rejected.
            bool slide = _noSlideNext;
            _noSlideNext = false;
            // Squares are 0..63, numbered rank * 8 + file; a move needs at least from and to
            // bytes.
            if (Result != -1 || seat != Turn || move == null || move.Length < 2 || move[0] > 63 || move[1] > 63)
                return false;
            int promotion = move.Length > 2 ? move[2] : 0;

            // A promotion byte of 0 also matches a queen promotion (kind 5), so a plain from/to
            // move onto the last rank promotes to a queen. The encoded value 0 means no match was
            // found.
            int chosen = 0;
            foreach (int m in _legal)
                if (ChessPosition.From(m) == move[0] && ChessPosition.To(m) == move[1]
                    && (ChessPosition.Promotion(m) == promotion || (promotion == 0 && ChessPosition.Promotion(m) == 5)))
                { chosen = m; break; }
            if (chosen == 0) return false;

            // The move text, the moving piece and the captured piece all depend on the position
            // before the move, so they are read before Make.
            string text = _pos.San(chosen);
            sbyte piece = _pos.Squares[move[0]];
            sbyte taken = _pos.CapturedBy(chosen);

            _slides.Clear();
            if (!slide)
                _slides.Add(new Slide { Piece = piece, From = move[0], To = move[1] });
            // Castling carries the rook along.
            if ((ChessPosition.Flags(chosen) & 2) != 0)
            {
                // Rook squares are relative to the king: for a king on 4, a short castle to 6
                // moves the rook from 7 to 5, and a long castle to 2 moves it from 0 to 3.
                int king = move[0];
                bool short_ = move[1] > king;
                _slides.Add(new Slide
                {
                    Piece = _pos.Squares[short_ ? king + 3 : king - 4],
                    From = short_ ? king + 3 : king - 4,
                    To = short_ ? king + 1 : king - 1,
                });
            }
            // En passant (flag bit 1) removes the pawn behind the target. For example, a white
            // pawn moving 36 to 43 captures on 35; a black pawn's offset is +8.
            _captured = taken; _capturedAt = taken == 0 ? -1
                : (ChessPosition.Flags(chosen) & 1) != 0
                ? move[1] - (piece > 0 ? 8 : -8) : move[1];
            _movedAt = GameArt.Now;

            _pos.Make(chosen);
            // A negative captured value is a black piece, so it goes to white's list.
            if (taken != 0) (taken < 0 ? _takenByWhite : _takenByBlack).Add(Math.Abs(taken));
            _san.Add(text);
            _lastFrom = move[0]; _lastTo = move[1];
            _selected = -1; _promoFrom = -1;

            // Game end is checked in order: no legal moves is checkmate (the mover's seat wins) or
            // stalemate, then 100 half-moves without a capture or pawn move, then threefold
            // repetition, then insufficient material.
            _legal = _pos.Legal();
            if (_legal.Count == 0)
            {
                bool check = _pos.InCheck();
                Result = check ? seat : 2;
                _ending = check ? L10n.T("Checkmate") : L10n.T("Stalemate");
            }
            else if (_pos.HalfMoves >= 100) { Result = 2; _ending = L10n.T("Fifty moves without a capture"); }
            else if (_pos.Repetitions() >= 3) { Result = 2; _ending = L10n.T("Threefold repetition"); }
            else if (_pos.InsufficientMaterial()) { Result = 2; _ending = L10n.T("Not enough pieces to mate"); }
            if (Result != -1) _endedAt = GameArt.Now;

            // A capture sound takes precedence; the check sound plays only while the game
            // continues.
            if (taken != 0) SoundEngine.PlaySound(SoundID.Dig);
            else if (Result == -1 && _pos.InCheck()) SoundEngine.PlaySound(SoundID.Item37);
            return true;
        }

        public Func<byte[]> Think(int level)
        {
            // The clone lets the returned function run later, or elsewhere, without seeing moves
            // made after this call.
            var copy = _pos.Clone();
            return () =>
            {
                int m = new ChessBot(copy, new Random()).Think(level);
                // Returns null when the bot yields the empty move 0; otherwise it returns the same
                // three-byte format Apply accepts.
                return m == 0 ? null : new byte[] { (byte)ChessPosition.From(m), (byte)ChessPosition.To(m), (byte)ChessPosition.Promotion(m) };
            };
        }

        // -- Drawing ----------------------------------------------------------------

        private Rectangle _board;
        private int _square;
        private bool _flip;

        /// <summary>
        /// Maps a square to screen space. Unflipped, rank 0 is the bottom row: square 12 has file 4
        /// and rank 1, so col 4 and row 6. Flipped, it is col 3 and row 1.
        /// </summary>
        private Rectangle SquareRect(int sq)
        {
            int file = sq & 7, rank = sq >> 3;
            int col = _flip ? 7 - file : file, row = _flip ? rank : 7 - rank;
            return new Rectangle(_board.X + col * _square, _board.Y + row * _square, _square, _square);
        }

        private Vector2 Center(int sq)
        {
            var r = SquareRect(sq);
            return new Vector2(r.X + r.Width / 2f, r.Y + r.Height / 2f);
        }

        /// <summary>
        /// Inverse of SquareRect; returns -1 outside the board.
        /// </summary>
        private int SquareAt(Point p)
        {
            if (!_board.Contains(p)) return -1;
            int col = (p.X - _board.X) / _square, row = (p.Y - _board.Y) / _square;
            if (col < 0 || col > 7 || row < 0 || row > 7) return -1;
            int file = _flip ? 7 - col : col, rank = _flip ? row : 7 - row;
            return rank * 8 + file;
        }

        /// <summary>
        /// Positive square values are white pieces; this is true when the piece's color is the one
        /// this seat plays.
        /// </summary>
        private bool Mine(int sq, int mySeat)
        {
            sbyte p = _pos.Squares[sq];
            return p != 0 && (p > 0) == (mySeat == _whiteSeat);
        }

        private IEnumerable<int> MovesFrom(int sq) => _legal.Where(m => ChessPosition.From(m) == sq);

        /// <summary>
        /// The square size leaves at least 24 pixels for the frame. For example, side 344 gives
        /// _square 40 and an inner board of 320, inset by 12 on each side.
        /// </summary>
        public byte[] Draw(SpriteBatch sb, Rectangle area, int mySeat, bool canMove)
        {
            int side = Math.Min(area.Width, area.Height);
            var outer = new Rectangle(area.X + (area.Width - side) / 2, area.Y + (area.Height - side) / 2, side, side);
            _square = (side - 24) / 8;
            int inner = _square * 8;
            _board = new Rectangle(outer.X + (side - inner) / 2, outer.Y + (side - inner) / 2, inner, inner);
            // The board is shown from black's side when the viewer does not play white.
            _flip = mySeat != _whiteSeat;

            double now = GameArt.Now;
            canMove &= Result == -1;
            // Losing the right to move, including after the game ends, drops any selection, drag
            // or open promotion picker.
            if (!canMove) { _selected = -1; _pressed = _dragging = false; _promoFrom = -1; }

            // Input is processed before painting, so this frame's selection is drawn immediately.
            // The promotion picker is painted last, on top, and its move takes precedence.
            byte[] made = HandleInput(mySeat, canMove);
            DrawFrame(sb, outer);
            DrawSquares(sb);
            DrawMarks(sb, mySeat, canMove, now);
            DrawPieces(sb, now);
            if (_promoFrom >= 0) made = DrawPromotion(sb, mySeat) ?? made;
            return made;
        }

        // Pick a piece up and drop it on its target, or tap one and then tap where it goes.
        private byte[] HandleInput(int mySeat, bool canMove)
        {
            // While the promotion picker is open, it receives all clicks instead.
            if (!canMove || _promoFrom >= 0) return null;
            Point m = MusicPlayerWindow.MousePoint;
            bool inBoard = MusicPlayerWindow.MouseIn(_board);
            int at = inBoard ? SquareAt(m) : -1;
            byte[] made = null;

            // The hover cursor shows only over the viewer's own pieces or legal targets of the
            // selected piece.
            if (at >= 0 && (Mine(at, mySeat) || (_selected >= 0 && MovesFrom(_selected).Any(x => ChessPosition.To(x) == at))))
                MusicDrawing.Hover("chess:square");

            if (MusicPlayerWindow.Clicked && at >= 0)
            {
                MusicPlayerWindow.Clicked = false;
                // Tap-to-move: a click on a legal target of the current selection makes the move.
                // Clicking another own piece reselects it, and clicking anything else clears the
                // selection.
                if (_selected >= 0 && _selected != at && MovesFrom(_selected).Any(x => ChessPosition.To(x) == at))
                    made = Choose(_selected, at, false);
                else if (Mine(at, mySeat))
                {
                    // The press start point is kept so that later motion can be measured against
                    // it.
                    _selected = at; _pressed = true; _dragging = false; _pressAt = m.ToVector2();
                    SoundEngine.PlaySound(SoundID.MenuTick);
                }
                else
                    _selected = -1;
            }
            if (_pressed)
            {
                if (MusicPlayerWindow.MouseDown)
                {
                    // Moving more than 5 pixels with the button held turns the press into a drag.
                    if (!_dragging && Vector2.Distance(m.ToVector2(), _pressAt) > 5) _dragging = true;
                }
                else
                {
                    // A drag only moves a piece on release over a legal target; a release
                    // elsewhere leaves the piece selected.
                    if (_dragging && at >= 0 && at != _selected && _selected >= 0
                        && MovesFrom(_selected).Any(x => ChessPosition.To(x) == at))
                        made = Choose(_selected, at, true);
                    _pressed = _dragging = false;
                }
            }
            return made;
        }

        /// <summary>
        /// Any legal move between the two squares that carries a promotion opens the picker instead
        /// of returning a move.
        /// </summary>
        private byte[] Choose(int from, int to, bool dragged)
        {
            if (MovesFrom(from).Any(x => ChessPosition.To(x) == to && ChessPosition.Promotion(x) != 0))
            { _promoFrom = from; _promoTo = to; _promoDragged = dragged; _pressed = _dragging = false; return null; }
            // A dragged move sets the flag so Apply adds no slide for the moved piece.
            _noSlideNext = dragged;
            _pressed = _dragging = false;
            return new byte[] { (byte)from, (byte)to, 0 };
        }

        private void DrawFrame(SpriteBatch sb, Rectangle outer)
        {
            MusicDrawing.Fill(sb, outer, new Color(52, 32, 26));
            GameArt.Gradient(sb, new Rectangle(outer.X + 2, outer.Y + 2, outer.Width - 4, outer.Height - 4),
                new Color(104, 64, 44), new Color(70, 42, 32));
            GameArt.Frame(sb, new Rectangle(_board.X - 2, _board.Y - 2, _board.Width + 4, _board.Height + 4),
                new Color(36, 22, 18), 2);
            GameArt.Frame(sb, outer, new Color(150, 104, 70) * 0.6f, 1);

            float tf = 0.6f;
            Color c = new Color(232, 206, 160) * 0.85f;
            for (int i = 0; i < 8; i++)
            {
                string file = "abcdefgh"[_flip ? 7 - i : i].ToString();
                // Unflipped, ranks run 8 down to 1 from the top; flipped, they run 1 to 8.
                string rank = (_flip ? (char)('1' + i) : (char)('8' - i)).ToString();
                float w = MusicDrawing.Measure(file, tf);
                // Files along the bottom, ranks down the left.
                MusicDrawing.RawText(sb, file, _board.X + i * _square + (_square - w) / 2, _board.Bottom + 1, c, tf, 0);
                MusicDrawing.RawText(sb, rank, outer.X + 3, _board.Y + i * _square + (_square - 14 * tf) / 2, c, tf, 0);
            }
        }

        private void DrawSquares(SpriteBatch sb)
        {
            GameArt.Sharp(sb);
            for (int sq = 0; sq < 64; sq++)
            {
                // Square 0 has file plus rank 0, so it is dark; squares with an odd sum are light.
                bool light = (((sq & 7) + (sq >> 3)) % 2) == 1;
                // Gives each square a fixed, varied tile orientation from its index: 0 to 3 covers
                // none, horizontal, vertical or both flips. For example, square 1 gives 7 & 3 = 3.
                var flip = (SpriteEffects)((sq * 7 ^ (sq >> 2)) & 3);
                GameArt.Tile(sb, light ? GameArt.LightTile : GameArt.DarkTile, SquareRect(sq), Color.White, flip);
            }
            GameArt.Smooth(sb);
        }

        // Four pieces, the queen where she belongs and the way up over a back rank.
        private byte[] DrawPromotion(SpriteBatch sb, int mySeat)
        {
            // Dims the board, then stacks four choices on the target file.
            MusicDrawing.Fill(sb, _board, Color.Black * 0.5f);
            bool white = mySeat == _whiteSeat;
            int[] kinds = { 5, 4, 3, 2 };
            var rect = SquareRect(_promoTo);
            // The choices run downward from the target when four squares fit above the board's
            // bottom edge, and upward otherwise.
            bool up = rect.Y + rect.Height * 4 <= _board.Bottom;
            var cells = new Rectangle[4];
            for (int i = 0; i < 4; i++)
                cells[i] = new Rectangle(rect.X, up ? rect.Y + i * _square : rect.Y - i * _square, _square, _square);
            // The backing box spans the first and last cells, whichever direction they run.
            var boardRect = Rectangle.Union(cells[0], cells[3]);
            MusicDrawing.Box(sb, new Rectangle(boardRect.X - 4, boardRect.Y - 4, boardRect.Width + 8, boardRect.Height + 8), MusicPlayerWindow.BackColor * 0.98f);
            int hover = -1;
            for (int i = 0; i < 4; i++)
                if (MusicPlayerWindow.MouseIn(cells[i]))
                {
                    hover = i;
                    MusicDrawing.Fill(sb, cells[i], MusicPlayerWindow.RowHoverColor);
                    MusicDrawing.Hover("chess:promote", "Promote");
                }

            GameArt.Sharp(sb);
            for (int i = 0; i < 4; i++)
                GameArt.Sprite(sb, GameArt.Piece(kinds[i], white), cells[i].Center.ToVector2(),
                    _square * (i == hover ? 1.1f : 0.95f));
            GameArt.Smooth(sb);

            // Any click closes the picker; a click outside the four cells cancels the move.
            if (MusicPlayerWindow.Clicked)
            {
                MusicPlayerWindow.Clicked = false;
                int from = _promoFrom, to = _promoTo;
                _promoFrom = -1;
                if (hover >= 0)
                {
                    _noSlideNext = _promoDragged;
                    return new byte[] { (byte)from, (byte)to, (byte)kinds[hover] };
                }
            }
            return null;
        }

        public string SeatName(int seat) => L10n.T(seat == _whiteSeat ? "chess::White" : "chess::Black");

        public void DrawSeat(SpriteBatch sb, Rectangle area, int seat)
        {
            GameArt.Sharp(sb);
            GameArt.Sprite(sb, GameArt.Piece(6, seat == _whiteSeat), area.Center.ToVector2(), Math.Min(area.Width, area.Height) * 1.1f);
            GameArt.Smooth(sb);
        }

        public void DrawSeatExtras(SpriteBatch sb, Rectangle area, int seat)
        {
            bool white = seat == _whiteSeat;
            // Captured pieces are listed most valuable first and drawn in the opponent's color.
            var taken = (white ? _takenByWhite : _takenByBlack).OrderByDescending(k => Worth[k]).ToList();
            // Material lead from this seat's view, shown only when positive.
            int lead = _takenByWhite.Sum(k => Worth[k]) - _takenByBlack.Sum(k => Worth[k]);
            if (!white) lead = -lead;
            int h = Math.Min(20, area.Height);
            // Spacing overlaps sprites to fit the width, keeping 30 pixels free for the lead text.
            // For example, h 20, width 150 and 5 pieces give (150 - 20 - 30) / 4 = 25, clamped to
            // 14.
            int step = taken.Count <= 1 ? h : Math.Max(6, Math.Min(h - 6, (area.Width - h - 30) / Math.Max(1, taken.Count - 1)));
            GameArt.Sharp(sb);
            for (int i = 0; i < taken.Count; i++)
                GameArt.Sprite(sb, GameArt.Piece(taken[i], !white), new Vector2(area.X + h / 2f + i * step, area.Center.Y), h);
            GameArt.Smooth(sb);
            if (lead > 0)
            {
                // The lead text is placed just after the last sprite.
                float x = area.X + (taken.Count > 0 ? h + (taken.Count - 1) * step + 4 : 0);
                MusicDrawing.RawText(sb, "+" + lead, x, area.Center.Y - 8, new Color(170, 230, 140), 0.7f, 0);
            }
        }

        public int SideWidth => 118;

        public void DrawSide(SpriteBatch sb, Rectangle area)
        {
            MusicDrawing.Box(sb, area, MusicPlayerWindow.PanelDarkColor * 0.9f);
            MusicDrawing.Text(sb, "Moves", area.X + 10, area.Y + 7, MusicPlayerWindow.MutedColor, 0.68f);
            MusicDrawing.Fill(sb, new Rectangle(area.X + 8, area.Y + 27, area.Width - 16, 1), MusicPlayerWindow.MutedColor * 0.25f);

            // Each row holds a white move and the black reply, so 7 moves make 4 rows.
            int pairs = (_san.Count + 1) / 2;
            int rows = Math.Max(1, (area.Height - 38) / 18);
            // Only the newest rows that fit are drawn, at 18 pixels per row.
            int first = Math.Max(0, pairs - rows);
            int y = area.Y + 33;
            for (int pair = first; pair < pairs; pair++)
            {
                if ((pair - first) % 2 == 1) MusicDrawing.Fill(sb, new Rectangle(area.X + 4, y - 1, area.Width - 8, 18), Color.White * 0.03f);
                MusicDrawing.RawText(sb, (pair + 1) + ".", area.X + 8, y, MusicPlayerWindow.MutedColor * 0.8f, 0.62f);
                for (int s = 0; s < 2; s++)
                {
                    int i = pair * 2 + s;
                    if (i >= _san.Count) break;
                    // The latest move is highlighted in the accent color.
                    bool newest = i == _san.Count - 1;
                    MusicDrawing.RawText(sb, _san[i], area.X + 32 + s * 42, y,
                        newest ? MusicPlayerWindow.AccentColor : Color.White * 0.9f, 0.62f, 42);
                }
                y += 18;
            }
            if (_san.Count == 0)
                MusicDrawing.Text(sb, "White moves first.", area.X + 10, area.Y + 36, MusicPlayerWindow.MutedColor * 0.8f, 0.6f, area.Width - 16);
        }

        /// <summary>
        /// Shows the ending reason once the game is over; otherwise shows "Check!" when the side to
        /// move is in check.
        /// </summary>
        public string Note => Result != -1 ? _ending : (_pos.InCheck() ? L10n.T("Check!") : null);

        private struct Slide { public sbyte Piece; public int From, To; }
        /// <summary>
        /// -1 means no square is selected and no promotion is pending.
        /// </summary>
        private int _selected = -1, _promoFrom = -1, _promoTo = -1;
        /// <summary>
        /// _promoDragged remembers how the pending promotion was started, so the final move gets
        /// the same slide handling.
        /// </summary>
        private bool _pressed, _dragging, _promoDragged, _noSlideNext;
        private Vector2 _pressAt;

        private static readonly Color LastMove = new Color(255, 214, 80);
        private static readonly Color Selected = new Color(110, 200, 255);
    }
}
