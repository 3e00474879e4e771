using System;
using System.Collections.Generic;
using System.Text;

namespace IxbeLia.Games
{
    /// <summary>
    /// A chess position and the whole of the rules: the legal moves (castling, en passant and
    /// promotion included), check, the algebraic name of a move, and the draws by repetition, by
    /// fifty moves and by too little material.
    ///
    /// <para>
    /// Squares run from a1 (0) to h8 (63), rank times 8 plus file; a piece is its kind (1 pawn,
    /// 2 knight, 3 bishop, 4 rook, 5 queen, 6 king), positive for white and negative for black.
    /// A move is an int: from in bits 0-5, to in bits 6-11, the promotion kind in bits 12-14 and
    /// flags from bit 15 (1 en passant, 2 castling, 4 a pawn's double step). No legal move is 0.
    /// </para>
    /// </summary>
    public sealed class ChessPosition
    {
        public const int Pawn = 1, Knight = 2, Bishop = 3, Rook = 4, Queen = 5, King = 6;
        private const int EnPassantMove = 1, CastlingMove = 2, DoubleStep = 4;

        public sbyte[] Squares = new sbyte[64];
        public bool WhiteToMove = true;

        /// <summary>Castling still allowed: 1 white short, 2 white long, 4 black short, 8 black long.</summary>
        public int Castling;

        /// <summary>The square a pawn's double step just passed over, or -1.</summary>
        public int EnPassant = -1;

        /// <summary>Half moves since the last capture or pawn move.</summary>
        public int HalfMoves;

        private ulong _key;

        /// <summary>The key of every position of the game so far, this one last.</summary>
        private List<ulong> _history = new List<ulong>();

        private readonly Stack<Undo> _undo = new Stack<Undo>();

        private struct Undo
        {
            public int Move, CapturedAt, Castling, EnPassant, HalfMoves;
            public sbyte Moved, Captured;
            public ulong Key;
        }

        public static int From(int move) => move & 63;
        public static int To(int move) => (move >> 6) & 63;
        public static int Promotion(int move) => (move >> 12) & 7;
        public static int Flags(int move) => (move >> 15) & 7;
        private static int Encode(int from, int to, int promotion = 0, int flags = 0) => from | to << 6 | promotion << 12 | flags << 15;

        public static ChessPosition Start()
        {
            var p = new ChessPosition { Castling = 15 };
            sbyte[] back = { Rook, Knight, Bishop, Queen, King, Bishop, Knight, Rook };
            for (int f = 0; f < 8; f++)
            {
                p.Squares[f] = back[f];
                p.Squares[8 + f] = Pawn;
                p.Squares[48 + f] = -Pawn;
                p.Squares[56 + f] = (sbyte)-back[f];
            }
            p._key = p.ComputeKey();
            p._history.Add(p._key);
            return p;
        }

        /// <summary>A copy that plays on by itself; its past counts for repetitions.</summary>
        public ChessPosition Clone() => new ChessPosition
        {
            Squares = (sbyte[])Squares.Clone(),
            WhiteToMove = WhiteToMove,
            Castling = Castling,
            EnPassant = EnPassant,
            HalfMoves = HalfMoves,
            _key = _key,
            _history = new List<ulong>(_history),
        };

        // -- Geometry ------------------------------------------------------------------

        private static readonly int[][] KnightTargets = Targets(new[] { (1, 2), (2, 1), (2, -1), (1, -2), (-1, -2), (-2, -1), (-2, 1), (-1, 2) });
        private static readonly int[][] KingTargets = Targets(new[] { (1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0), (-1, -1), (0, -1), (1, -1) });

        /// <summary>Rays[square][direction] lists the squares outward; directions 0-3 are straight, 4-7 diagonal.</summary>
        private static readonly int[][][] Rays = MakeRays();

        private static int[][] Targets((int df, int dr)[] steps)
        {
            var all = new int[64][];
            for (int sq = 0; sq < 64; sq++)
            {
                var list = new List<int>();
                foreach (var (df, dr) in steps)
                {
                    int f = (sq & 7) + df, r = (sq >> 3) + dr;
                    if (f >= 0 && f < 8 && r >= 0 && r < 8) list.Add(r * 8 + f);
                }
                all[sq] = list.ToArray();
            }
            return all;
        }

        private static int[][][] MakeRays()
        {
            var steps = new[] { (1, 0), (-1, 0), (0, 1), (0, -1), (1, 1), (1, -1), (-1, 1), (-1, -1) };
            var rays = new int[64][][];
            for (int sq = 0; sq < 64; sq++)
            {
                rays[sq] = new int[8][];
                for (int d = 0; d < 8; d++)
                {
                    var list = new List<int>();
                    int f = (sq & 7) + steps[d].Item1, r = (sq >> 3) + steps[d].Item2;
                    for (; f >= 0 && f < 8 && r >= 0 && r < 8; f += steps[d].Item1, r += steps[d].Item2) list.Add(r * 8 + f);
                    rays[sq][d] = list.ToArray();
                }
            }
            return rays;
        }

        // -- Keys, for repetitions -------------------------------------------------------

        private static readonly ulong[] PieceKeys = new ulong[13 * 64];
        private static readonly ulong[] CastlingKeys = new ulong[16];
        private static readonly ulong[] FileKeys = new ulong[8];
        private static readonly ulong BlackKey;

        static ChessPosition()
        {
            // A fixed sequence (splitmix64), so keys are the same in every run.
            ulong seed = 0x9E3779B97F4A7C15;
            ulong Next()
            {
                ulong z = seed += 0x9E3779B97F4A7C15;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
                return z ^ (z >> 31);
            }
            for (int i = 0; i < PieceKeys.Length; i++) PieceKeys[i] = Next();
            for (int i = 0; i < 16; i++) CastlingKeys[i] = Next();
            for (int i = 0; i < 8; i++) FileKeys[i] = Next();
            BlackKey = Next();
        }

        private static ulong PieceKey(sbyte piece, int sq) => PieceKeys[(piece + 6) * 64 + sq];

        /// <summary>
        /// The castling kept when a move touches a square: a king leaving e1 or e8 gives up both
        /// sides, a rook leaving its corner (or taken there) its own.
        /// </summary>
        private static readonly int[] CastlingKept = KeptTable();

        private static int[] KeptTable()
        {
            var kept = new int[64];
            for (int sq = 0; sq < 64; sq++) kept[sq] = 15;
            kept[4] = ~3 & 15; kept[7] = ~1 & 15; kept[0] = ~2 & 15;
            kept[60] = ~12 & 15; kept[63] = ~4 & 15; kept[56] = ~8 & 15;
            return kept;
        }

        /// <summary>
        /// An en passant square tells positions apart only while a pawn of the side to move stands
        /// beside the pawn that stepped, ready to take it.
        /// </summary>
        private ulong EnPassantKey()
        {
            if (EnPassant < 0) return 0;
            int stepped = EnPassant + (WhiteToMove ? -8 : 8);
            sbyte taker = (sbyte)(WhiteToMove ? Pawn : -Pawn);
            int file = stepped & 7;
            bool can = file > 0 && Squares[stepped - 1] == taker || file < 7 && Squares[stepped + 1] == taker;
            return can ? FileKeys[EnPassant & 7] : 0;
        }

        private ulong ComputeKey()
        {
            ulong key = CastlingKeys[Castling] ^ (WhiteToMove ? 0 : BlackKey) ^ EnPassantKey();
            for (int sq = 0; sq < 64; sq++)
                if (Squares[sq] != 0) key ^= PieceKey(Squares[sq], sq);
            return key;
        }

        /// <summary>How often this very position has stood in the game, this time included.</summary>
        public int Repetitions()
        {
            int count = 0;
            foreach (ulong key in _history)
                if (key == _key) count++;
            return count;
        }

        /// <summary>This position stood earlier in the game (used by the computer's search).</summary>
        internal bool Repeated()
        {
            // Only positions since the last capture or pawn move can come back.
            for (int i = _history.Count - 3; i >= 0 && i >= _history.Count - 1 - HalfMoves; i -= 2)
                if (_history[i] == _key) return true;
            return false;
        }

        // -- Attacks ---------------------------------------------------------------------

        /// <summary>Whether a piece of the given colour attacks the square.</summary>
        public bool Attacked(int sq, bool byWhite)
        {
            int sign = byWhite ? 1 : -1;
            int file = sq & 7;
            // A white pawn attacks up the board, so it stands a rank below the square it hits.
            int pawnFrom = byWhite ? sq - 8 : sq + 8;
            if (pawnFrom >= 0 && pawnFrom < 64)
            {
                if (file > 0 && Squares[pawnFrom - 1] == sign * Pawn) return true;
                if (file < 7 && Squares[pawnFrom + 1] == sign * Pawn) return true;
            }
            foreach (int t in KnightTargets[sq])
                if (Squares[t] == sign * Knight) return true;
            foreach (int t in KingTargets[sq])
                if (Squares[t] == sign * King) return true;
            for (int d = 0; d < 8; d++)
            {
                int slider = d < 4 ? Rook : Bishop;
                foreach (int t in Rays[sq][d])
                {
                    sbyte p = Squares[t];
                    if (p == 0) continue;
                    if (p == sign * slider || p == sign * Queen) return true;
                    break;
                }
            }
            return false;
        }

        private int KingSquare(bool white)
        {
            sbyte king = (sbyte)(white ? King : -King);
            for (int sq = 0; sq < 64; sq++)
                if (Squares[sq] == king) return sq;
            return -1;
        }

        /// <summary>The side to move is in check.</summary>
        public bool InCheck()
        {
            int king = KingSquare(WhiteToMove);
            return king >= 0 && Attacked(king, !WhiteToMove);
        }

        // -- Moves -----------------------------------------------------------------------

        /// <summary>Every legal move of the side to move.</summary>
        public List<int> Legal() => Generate(false);

        /// <summary>The legal moves, or only the captures and promotions.</summary>
        internal List<int> Generate(bool capturesOnly)
        {
            var moves = new List<int>(48);
            Pseudo(moves, capturesOnly);
            bool white = WhiteToMove;
            var legal = new List<int>(moves.Count);
            foreach (int m in moves)
            {
                Make(m);
                int king = KingSquare(white);
                if (king < 0 || !Attacked(king, !white)) legal.Add(m);
                Unmake();
            }
            return legal;
        }

        /// <summary>The moves that follow each piece's way of moving, whether or not they leave the king in check.</summary>
        private void Pseudo(List<int> moves, bool capturesOnly)
        {
            bool white = WhiteToMove;
            int sign = white ? 1 : -1;
            for (int sq = 0; sq < 64; sq++)
            {
                sbyte piece = Squares[sq];
                if (piece == 0 || (piece > 0) != white) continue;
                switch (piece * sign)
                {
                    case Pawn:
                        PawnMoves(moves, sq, white, capturesOnly);
                        break;
                    case Knight:
                        foreach (int t in KnightTargets[sq]) Step(moves, sq, t, sign, capturesOnly);
                        break;
                    case King:
                        foreach (int t in KingTargets[sq]) Step(moves, sq, t, sign, capturesOnly);
                        if (!capturesOnly) CastlingMoves(moves, white);
                        break;
                    default:
                        int kind = piece * sign;
                        for (int d = kind == Bishop ? 4 : 0; d < (kind == Rook ? 4 : 8); d++)
                            foreach (int t in Rays[sq][d])
                            {
                                sbyte p = Squares[t];
                                if (p == 0) { if (!capturesOnly) moves.Add(Encode(sq, t)); continue; }
                                if ((p > 0) != white) moves.Add(Encode(sq, t));
                                break;
                            }
                        break;
                }
            }
        }

        private void Step(List<int> moves, int from, int to, int sign, bool capturesOnly)
        {
            sbyte p = Squares[to];
            if (p == 0 ? !capturesOnly : p * sign < 0) moves.Add(Encode(from, to));
        }

        private void PawnMoves(List<int> moves, int sq, bool white, bool capturesOnly)
        {
            int forward = white ? 8 : -8;
            int one = sq + forward;
            int rank = sq >> 3;
            bool promotes = (one >> 3) == (white ? 7 : 0);
            if (Squares[one] == 0 && (!capturesOnly || promotes))
            {
                AddPawn(moves, sq, one, promotes, 0);
                int two = one + forward;
                if (rank == (white ? 1 : 6) && Squares[two] == 0 && !capturesOnly) moves.Add(Encode(sq, two, 0, DoubleStep));
            }
            for (int df = -1; df <= 1; df += 2)
            {
                int file = (sq & 7) + df;
                if (file < 0 || file > 7) continue;
                int to = one + df;
                sbyte p = Squares[to];
                if (p != 0 && (p > 0) != white) AddPawn(moves, sq, to, promotes, 0);
                else if (to == EnPassant) moves.Add(Encode(sq, to, 0, EnPassantMove));
            }
        }

        private static void AddPawn(List<int> moves, int from, int to, bool promotes, int flags)
        {
            if (!promotes) { moves.Add(Encode(from, to, 0, flags)); return; }
            for (int kind = Queen; kind >= Knight; kind--) moves.Add(Encode(from, to, kind, flags));
        }

        private void CastlingMoves(List<int> moves, bool white)
        {
            int king = white ? 4 : 60;
            int sign = white ? 1 : -1;
            if (Squares[king] != sign * King || Attacked(king, !white)) return;
            // Short: the king passes f and lands on g, the rook from h to f.
            if ((Castling & (white ? 1 : 4)) != 0 && Squares[king + 3] == sign * Rook
                && Squares[king + 1] == 0 && Squares[king + 2] == 0
                && !Attacked(king + 1, !white) && !Attacked(king + 2, !white))
                moves.Add(Encode(king, king + 2, 0, CastlingMove));
            // Long: b, c and d empty; the king passes d and lands on c, the rook from a to d.
            if ((Castling & (white ? 2 : 8)) != 0 && Squares[king - 4] == sign * Rook
                && Squares[king - 1] == 0 && Squares[king - 2] == 0 && Squares[king - 3] == 0
                && !Attacked(king - 1, !white) && !Attacked(king - 2, !white))
                moves.Add(Encode(king, king - 2, 0, CastlingMove));
        }

        /// <summary>The piece a move takes (with its colour), or 0.</summary>
        public sbyte CapturedBy(int move)
        {
            int to = To(move);
            if ((Flags(move) & EnPassantMove) != 0) return Squares[to + (Squares[From(move)] > 0 ? -8 : 8)];
            return Squares[to];
        }

        /// <summary>Plays a move (one of <see cref="Legal"/>).</summary>
        public void Make(int move)
        {
            int from = From(move), to = To(move), promotion = Promotion(move), flags = Flags(move);
            sbyte piece = Squares[from];
            bool white = piece > 0;
            int capturedAt = (flags & EnPassantMove) != 0 ? to + (white ? -8 : 8) : to;
            sbyte captured = Squares[capturedAt];
            _undo.Push(new Undo
            {
                Move = move, Moved = piece, Captured = captured, CapturedAt = capturedAt,
                Castling = Castling, EnPassant = EnPassant, HalfMoves = HalfMoves, Key = _key,
            });

            // The key is brought along piece by piece rather than counted again.
            _key ^= CastlingKeys[Castling] ^ EnPassantKey() ^ PieceKey(piece, from);
            if (captured != 0) _key ^= PieceKey(captured, capturedAt);
            sbyte placed = promotion != 0 ? (sbyte)(white ? promotion : -promotion) : piece;
            _key ^= PieceKey(placed, to);
            Squares[from] = 0;
            Squares[capturedAt] = 0;
            Squares[to] = placed;
            if ((flags & CastlingMove) != 0)
            {
                bool shortSide = to > from;
                int rookFrom = shortSide ? from + 3 : from - 4, rookTo = shortSide ? from + 1 : from - 1;
                _key ^= PieceKey(Squares[rookFrom], rookFrom) ^ PieceKey(Squares[rookFrom], rookTo);
                Squares[rookTo] = Squares[rookFrom];
                Squares[rookFrom] = 0;
            }
            Castling &= CastlingKept[from] & CastlingKept[to];
            EnPassant = (flags & DoubleStep) != 0 ? (from + to) / 2 : -1;
            HalfMoves = Math.Abs(piece) == Pawn || captured != 0 ? 0 : HalfMoves + 1;
            WhiteToMove = !WhiteToMove;
            _key ^= BlackKey ^ CastlingKeys[Castling] ^ EnPassantKey();
            _history.Add(_key);
        }

        /// <summary>Takes the last move back.</summary>
        internal void Unmake()
        {
            Undo u = _undo.Pop();
            int from = From(u.Move), to = To(u.Move);
            Squares[to] = 0;
            Squares[u.CapturedAt] = u.Captured;
            Squares[from] = u.Moved;
            if ((Flags(u.Move) & CastlingMove) != 0)
            {
                bool shortSide = to > from;
                int rookFrom = shortSide ? from + 3 : from - 4, rookTo = shortSide ? from + 1 : from - 1;
                Squares[rookFrom] = Squares[rookTo];
                Squares[rookTo] = 0;
            }
            Castling = u.Castling;
            EnPassant = u.EnPassant;
            HalfMoves = u.HalfMoves;
            WhiteToMove = !WhiteToMove;
            _key = u.Key;
            _history.RemoveAt(_history.Count - 1);
        }

        // -- Names -------------------------------------------------------------------------

        private static string SquareName(int sq) => "abcdefgh"[sq & 7].ToString() + (char)('1' + (sq >> 3));

        /// <summary>The move in standard algebraic notation, as it is played from this position: "Nbd7", "exd6", "e8=Q+", "O-O", "Qh4#".</summary>
        public string San(int move)
        {
            int from = From(move), to = To(move);
            int kind = Math.Abs(Squares[from]);
            var text = new StringBuilder();
            if ((Flags(move) & CastlingMove) != 0)
                text.Append(to > from ? "O-O" : "O-O-O");
            else
            {
                bool capture = CapturedBy(move) != 0;
                if (kind == Pawn)
                {
                    if (capture) text.Append("abcdefgh"[from & 7]).Append('x');
                    text.Append(SquareName(to));
                    if (Promotion(move) != 0) text.Append('=').Append(" PNBRQK"[Promotion(move)]);
                }
                else
                {
                    text.Append(" PNBRQK"[kind]);
                    // Another piece of the kind that can go there too: the file tells them apart
                    // if it can, else the rank, else both.
                    bool other = false, sameFile = false, sameRank = false;
                    foreach (int m in Legal())
                    {
                        if (To(m) != to || From(m) == from || Math.Abs(Squares[From(m)]) != kind) continue;
                        other = true;
                        sameFile |= (From(m) & 7) == (from & 7);
                        sameRank |= (From(m) >> 3) == (from >> 3);
                    }
                    if (other && (!sameFile || sameRank)) text.Append("abcdefgh"[from & 7]);
                    if (other && sameFile) text.Append((char)('1' + (from >> 3)));
                    if (capture) text.Append('x');
                    text.Append(SquareName(to));
                }
            }
            Make(move);
            if (InCheck()) text.Append(Legal().Count == 0 ? '#' : '+');
            Unmake();
            return text.ToString();
        }

        // -- Draws -------------------------------------------------------------------------

        /// <summary>
        /// Neither side can ever mate: kings alone, a king with one knight or one bishop against a
        /// bare king, or bishops only, all on squares of one colour.
        /// </summary>
        public bool InsufficientMaterial()
        {
            int minors = 0, knights = 0;
            bool light = false, dark = false;
            for (int sq = 0; sq < 64; sq++)
            {
                int kind = Math.Abs(Squares[sq]);
                if (kind == 0 || kind == King) continue;
                if (kind != Knight && kind != Bishop) return false;
                minors++;
                if (kind == Knight) knights++;
                else if ((((sq & 7) + (sq >> 3)) & 1) == 1) light = true;
                else dark = true;
            }
            return minors <= 1 || knights == 0 && !(light && dark);
        }
    }
}
