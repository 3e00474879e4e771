using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxbeLia.Games
{
    /// <summary>
    /// The computer's chess: an alpha-beta search that plays on through the captures at its
    /// horizon, weighing material and where the pieces stand. Easy looks one move ahead, is loose
    /// about what it sees and now and then plays any move at all; Normal looks two half moves
    /// ahead, Hard three; Master deepens for as long as its time allows.
    /// </summary>
    public sealed class ChessBot
    {
        public static readonly string[] Levels = { "Easy", "Normal", "Hard", "Master" };

        private const int Mate = 100000;
        private const int Infinity = 1000000;
        private static readonly int[] Value = { 0, 100, 320, 330, 500, 900, 0 };

        /// <summary>Half moves searched, the noise on each move's score, per level.</summary>
        private static readonly int[] Depth = { 1, 2, 3, 4 };
        private static readonly int[] Noise = { 150, 30, 10, 0 };
        private const int MasterDepth = 7;
        private const double MasterSeconds = 2.0;

        private readonly ChessPosition _pos;
        private readonly Random _random;
        private readonly Stopwatch _clock = new Stopwatch();
        private double _seconds = double.MaxValue;
        private bool _stopped;
        private int _nodes;

        public ChessBot(ChessPosition position, Random random)
        {
            _pos = position;
            _random = random;
        }

        /// <summary>The move chosen at a level (0 Easy to 3 Master), or 0 when there is none.</summary>
        public int Think(int level)
        {
            level = Math.Max(0, Math.Min(Levels.Length - 1, level));
            List<int> moves = _pos.Legal();
            if (moves.Count == 0) return 0;
            // Easy blunders: about one move in four is picked blind.
            if (level == 0 && _random.Next(4) == 0) return moves[_random.Next(moves.Count)];
            _clock.Restart();
            if (level < 3) return Root(moves, Depth[level], Noise[level]);

            // Master: one depth after another, keeping the move of the last search that finished.
            _seconds = MasterSeconds;
            int best = Root(moves, Depth[0], 0);
            for (int depth = 2; depth <= MasterDepth && _clock.Elapsed.TotalSeconds < _seconds / 2; depth++)
            {
                // The last best is searched first, so a search cut short still has it to beat.
                moves.Remove(best);
                moves.Insert(0, best);
                int move = Root(moves, depth, 0);
                if (_stopped) break;
                best = move;
            }
            return best;
        }

        /// <summary>Each move searched to the depth, its score with noise added; the best of them.</summary>
        private int Root(List<int> moves, int depth, int noise)
        {
            int best = moves[0], bestScore = -Infinity;
            foreach (int move in moves)
            {
                _pos.Make(move);
                // With noise every move needs its own score; without, only whether it beats the best.
                int score = -Search(depth - 1, -Infinity, noise > 0 ? Infinity : -bestScore, 1);
                _pos.Unmake();
                if (_stopped) break;
                if (noise > 0) score += _random.Next(-noise, noise + 1);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = move;
                }
            }
            return best;
        }

        private bool OutOfTime()
        {
            if ((++_nodes & 1023) == 0 && _clock.Elapsed.TotalSeconds > _seconds) _stopped = true;
            return _stopped;
        }

        private int Search(int depth, int alpha, int beta, int ply)
        {
            if (OutOfTime()) return 0;
            if (_pos.HalfMoves >= 100 || _pos.Repeated()) return 0;
            bool check = _pos.InCheck();
            // A check is looked at one half move further, so mates just past the horizon are seen.
            if (check && ply < 12) depth++;
            if (depth <= 0) return Quiesce(alpha, beta, ply);
            List<int> moves = _pos.Legal();
            if (moves.Count == 0) return check ? -Mate + ply : 0;
            foreach (int move in Ordered(moves))
            {
                _pos.Make(move);
                int score = -Search(depth - 1, -beta, -alpha, ply + 1);
                _pos.Unmake();
                if (_stopped) return 0;
                if (score >= beta) return score;
                if (score > alpha) alpha = score;
            }
            return alpha;
        }

        /// <summary>Only captures and promotions, until the position is quiet; standing pat is allowed.</summary>
        private int Quiesce(int alpha, int beta, int ply)
        {
            if (OutOfTime()) return 0;
            int stand = Evaluate();
            if (stand >= beta) return stand;
            if (stand > alpha) alpha = stand;
            foreach (int move in Ordered(_pos.Generate(true)))
            {
                _pos.Make(move);
                int score = -Quiesce(-beta, -alpha, ply + 1);
                _pos.Unmake();
                if (_stopped) return 0;
                if (score >= beta) return score;
                if (score > alpha) alpha = score;
            }
            return alpha;
        }

        /// <summary>Promotions and the richest captures by the cheapest pieces first.</summary>
        private IEnumerable<int> Ordered(List<int> moves) => moves.OrderByDescending(m =>
            Value[Math.Abs(_pos.CapturedBy(m))] * 10 - Value[Math.Abs(_pos.Squares[ChessPosition.From(m)])] / 10
            + Value[ChessPosition.Promotion(m)]);

        /// <summary>The position for the side to move, in hundredths of a pawn.</summary>
        private int Evaluate()
        {
            int pieces = 0;
            for (int sq = 0; sq < 64; sq++)
            {
                int kind = Math.Abs(_pos.Squares[sq]);
                if (kind >= ChessPosition.Knight && kind <= ChessPosition.Queen) pieces += Value[kind];
            }
            // Few pieces left: the kings walk to the middle and the pawns run.
            bool ending = pieces <= 1300;
            int score = 0;
            for (int sq = 0; sq < 64; sq++)
            {
                sbyte p = _pos.Squares[sq];
                if (p == 0) continue;
                int v = Value[Math.Abs(p)] + Place(Math.Abs(p), sq, p > 0, ending);
                score += p > 0 ? v : -v;
            }
            return _pos.WhiteToMove ? score : -score;
        }

        /// <summary>What standing on a square is worth to a piece.</summary>
        private static int Place(int kind, int sq, bool white, bool ending)
        {
            int file = sq & 7, rank = white ? sq >> 3 : 7 - (sq >> 3);
            // 0 on the rim to 3 in the four middle squares.
            int centre = 3 - Math.Max(Math.Abs(2 * file - 7), Math.Abs(2 * (sq >> 3) - 7)) / 2;
            switch (kind)
            {
                case ChessPosition.Pawn: return rank * (ending ? 12 : 5) + (file == 3 || file == 4 ? 4 * Math.Min(rank, 3) : 0);
                case ChessPosition.Knight: return centre * 10 - 15;
                case ChessPosition.Bishop: return centre * 5;
                case ChessPosition.Rook: return rank == 6 ? 20 : 0;
                case ChessPosition.Queen: return centre * 2;
                case ChessPosition.King:
                    if (ending) return centre * 10;
                    return (rank == 0 ? 10 : -25 * rank) + (file <= 2 || file >= 6 ? 15 : 0);
            }
            return 0;
        }
    }
}
