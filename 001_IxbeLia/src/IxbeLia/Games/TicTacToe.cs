using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.Games
{
    /// <summary>Tic Tac Toe: three in a row wins, X moves first. A move is one byte, the cell 0..8 read row by row.</summary>
    internal sealed class TicTacToe : IGameBoard, IGameHud
    {
        public static readonly PipeGame Game = new PipeGame
        {
            Id = 1,
            Name = "Tic Tac Toe",
            Description = "Three in a row wins. X moves first; in a rematch the other player starts.",
            Sprite = GameArt.MarkX,
            Create = () => new TicTacToe(),
            ScoreBoard = Scores.TicTacToe,
            First = new GameOption { Name = "Who starts", Hint = "Who plays X and moves first.",
                Labels = new[] { "ttt::You", "ttt::Them", "Random" }, Values = new[] { 0, 1, 2 },
                Get = () => Starts, Set = v => Starts = v },
            BotLevel = new GameOption { Name = "Computer", Hint = "Easy misses things, Normal wins and blocks, Perfect never loses.",
                Labels = new[] { "Easy", "Normal", "Perfect" }, Values = new[] { 0, 1, 2 },
                Get = () => BotSkill, Set = v => BotSkill = v },
        };

        [Setting("TicTacToeFirst", Min = 0, Max = 2)] public static int Starts = 2;
        [Setting("TicTacToeBot", Min = 0, Max = 2)] public static int BotSkill = 1;

        /// <summary>An item drawn as the X or the O, only on this screen; 0 or less draws the pixel mark.</summary>
        [Setting("TicTacToeX")] public static int XItem;
        [Setting("TicTacToeO")] public static int OItem;

        private const byte X = 1, O = 2;
        private static readonly int[][] Lines =
        {
            new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 },
            new[] { 0, 3, 6 }, new[] { 1, 4, 7 }, new[] { 2, 5, 8 },
            new[] { 0, 4, 8 }, new[] { 2, 4, 6 },
        };

        private readonly byte[] _cells = new byte[9];
        private readonly double[] _placedAt = new double[9];
        private int _firstSeat;
        private int[] _line;
        private double _endedAt;

        public int Result { get; private set; } = -1;
        public int Turn { get; private set; }

        /// <summary>The seat playing X moves first.</summary>
        private byte MarkOf(int seat) => seat == _firstSeat ? X : O;

        public void Reset(int firstSeat)
        {
            _firstSeat = firstSeat;
            Turn = firstSeat;
            Array.Clear(_cells, 0, 9);
            _line = null;
            Result = -1;
        }

        public bool Apply(int seat, byte[] move)
        {
            if (Result != -1 || seat != Turn || move == null || move.Length < 1 || move[0] > 8 || _cells[move[0]] != 0)
                return false;
            _cells[move[0]] = MarkOf(seat);
            _placedAt[move[0]] = GameArt.Now;
            _line = Winning(_cells, MarkOf(seat));
            if (_line != null) Result = seat;
            else if (_cells.All(c => c != 0)) Result = 2;
            if (Result != -1) _endedAt = GameArt.Now;
            Turn = 1 - seat;
            return true;
        }

        private static int[] Winning(byte[] cells, byte mark) => Lines.FirstOrDefault(l => l.All(i => cells[i] == mark));

        // -- The computer ------------------------------------------------------------

        public Func<byte[]> Think(int level)
        {
            // The board as it is now; moves made while the computer thinks don't reach it.
            byte[] cells = (byte[])_cells.Clone();
            byte mark = MarkOf(Turn);
            return () =>
            {
                int cell = Choose(cells, mark, level, new Random());
                return cell < 0 ? null : new[] { (byte)cell };
            };
        }

        /// <summary>
        /// The computer's cell, -1 on a full board. Perfect (2) plays out every game to the end;
        /// Normal (1) takes a win, blocks one, and otherwise likes the middle, then the corners;
        /// Easy (0) plays like Normal only half the time and anywhere otherwise.
        /// </summary>
        internal static int Choose(byte[] cells, byte mark, int level, Random random)
        {
            List<int> free = Enumerable.Range(0, 9).Where(i => cells[i] == 0).ToList();
            if (free.Count == 0) return -1;
            if (level >= 2)
            {
                Dictionary<int, int> scores = free.ToDictionary(i => i, i => Score(cells, i, mark, mark));
                List<int> equal = free.Where(i => scores[i] == scores.Values.Max()).ToList();
                return equal[random.Next(equal.Count)];
            }
            if (level <= 0 && random.Next(2) == 0)
                return free[random.Next(free.Count)];
            byte other = (byte)(3 - mark);
            foreach (byte who in new[] { mark, other })
                foreach (int i in free)
                {
                    cells[i] = who;
                    bool wins = Winning(cells, who) != null;
                    cells[i] = 0;
                    if (wins) return i;
                }
            if (cells[4] == 0) return 4;
            List<int> corners = free.Where(i => i != 4 && i % 2 == 0).ToList();
            List<int> from = corners.Count > 0 ? corners : free;
            return from[random.Next(from.Count)];
        }

        /// <summary>
        /// How cell <paramref name="at"/> turns out for <paramref name="me"/> when <paramref name="mover"/>
        /// takes it and both play on perfectly: a win scores 10 less the moves it took, a loss the
        /// opposite, a draw 0.
        /// </summary>
        private static int Score(byte[] cells, int at, byte mover, byte me)
        {
            cells[at] = mover;
            int filled = 0;
            foreach (byte c in cells)
                if (c != 0) filled++;
            int score = 0;
            if (Winning(cells, mover) != null) score = (mover == me ? 1 : -1) * (10 - filled);
            else if (filled < 9)
            {
                byte next = (byte)(3 - mover);
                score = next == me ? int.MinValue : int.MaxValue;
                for (int i = 0; i < 9; i++)
                    if (cells[i] == 0)
                    {
                        int reply = Score(cells, i, next, me);
                        score = next == me ? Math.Max(score, reply) : Math.Min(score, reply);
                    }
            }
            cells[at] = 0;
            return score;
        }

        // -- Drawing -----------------------------------------------------------------

        public byte[] Draw(SpriteBatch sb, Rectangle area, int mySeat, bool canMove)
        {
            int side = Math.Min(area.Width, area.Height);
            var board = new Rectangle(area.X + (area.Width - side) / 2, area.Y + (area.Height - side) / 2, side, side);
            const int gap = 6;
            // Four gaps, two between the cells and one at each edge. A 240 board gives 72 px cells.
            int cell = (side - gap * 4) / 3;
            Rectangle Cell(int i) => new Rectangle(board.X + gap + (i % 3) * (cell + gap), board.Y + gap + (i / 3) * (cell + gap), cell, cell);
            canMove &= Result == -1;

            int hover = -1;
            if (canMove)
                for (int i = 0; i < 9; i++)
                    if (_cells[i] == 0 && MusicPlayerWindow.MouseIn(Cell(i))) hover = i;
            byte[] made = null;
            if (hover >= 0)
            {
                MusicDrawing.Hover("ttt:cell");
                // The click is used up here, so nothing under the board takes it too.
                if (MusicPlayerWindow.Clicked)
                {
                    MusicPlayerWindow.Clicked = false;
                    made = new[] { (byte)hover };
                }
            }

            double now = GameArt.Now;
            MusicDrawing.Fill(sb, board, new Color(28, 22, 30));
            GameArt.Sharp(sb);
            GameArt.Tile(sb, GameArt.Felt, board, Color.White * 0.35f);
            for (int i = 0; i < 9; i++)
                GameArt.Tile(sb, i % 2 == 0 ? GameArt.LightTile : GameArt.DarkTile, Cell(i), i == hover ? Color.Lerp(Color.White, Main.OurFavoriteColor, 0.35f) : Color.White);
            for (int i = 0; i < 9; i++)
            {
                if (_cells[i] != 0)
                    // Each mark pops in over a quarter second as it is played.
                    Mark(sb, _cells[i], Cell(i), GameArt.EaseBack(GameArt.Clamp01((now - _placedAt[i]) / 0.25)), 1f);
                else if (i == hover)
                    Mark(sb, MarkOf(mySeat), Cell(i), 1f, 0.35f);
            }
            GameArt.Smooth(sb);

            // The three in a row are struck through, the stroke growing over 0.4 s.
            if (_line != null)
            {
                Vector2 from = Cell(_line[0]).Center.ToVector2(), to = Cell(_line[2]).Center.ToVector2();
                GameArt.Line(sb, from, Vector2.Lerp(from, to, GameArt.EaseOut(GameArt.Clamp01((now - _endedAt) / 0.4))), 6, new Color(255, 120, 120));
            }
            return made;
        }

        /// <summary>An X or an O in a cell: the item chosen for it, or the pixel mark.</summary>
        private static void Mark(SpriteBatch sb, byte mark, Rectangle cell, float size, float alpha)
        {
            int item = mark == X ? XItem : OItem;
            if (item > 0 && item < TextureAssets.Item.Length)
            {
                // Item textures load on demand, so this comes before TextureAssets.Item is read.
                Main.instance.LoadItem(item);
                Texture2D tex = TextureAssets.Item[item].Value;
                Rectangle frame = Main.itemAnimations[item] != null ? Main.itemAnimations[item].GetFrame(tex, -1) : tex.Bounds;
                int inset = (int)(cell.Width * (1 - 0.7f * size) / 2);
                MusicDrawing.Icon(sb, tex, frame, new Rectangle(cell.X + inset, cell.Y + inset, cell.Width - inset * 2, cell.Height - inset * 2), Color.White * alpha, 4f);
                return;
            }
            GameArt.Sprite(sb, mark == X ? GameArt.MarkX : GameArt.MarkO, cell.Center.ToVector2(), cell.Width * 0.8f * size, Color.White * alpha);
        }

        public string SeatName(int seat) => seat == _firstSeat ? "X" : "O";

        public void DrawSeat(SpriteBatch sb, Rectangle area, int seat)
        {
            GameArt.Sharp(sb);
            Mark(sb, MarkOf(seat), area, 1.4f, 1f);
            GameArt.Smooth(sb);
        }

        public void DrawSeatExtras(SpriteBatch sb, Rectangle area, int seat) { }

        public int SideWidth => 0;

        public void DrawSide(SpriteBatch sb, Rectangle area) { }

        public string Note => Result == 0 || Result == 1 ? L10n.T("Three in a row") : null;
    }
}
