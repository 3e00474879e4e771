using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxbeLia.Casino;
using IxbeLia.Games;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxbeLia.Tests.Games
{
    /// <summary>The rules the games rest on: chess, poker hands, blackjack payouts, Tetris lines and the Tic Tac Toe computer.</summary>
    public class RuleTests
    {
        // -- Chess ---------------------------------------------------------------------

        /// <summary>A position from its FEN's first four fields.</summary>
        static ChessPosition Fen(string fen)
        {
            string[] f = fen.Split(' ');
            var p = ChessPosition.Start();
            Array.Clear(p.Squares, 0, 64);
            int rank = 7, file = 0;
            foreach (char c in f[0])
            {
                if (c == '/') { rank--; file = 0; }
                else if (char.IsDigit(c)) file += c - '0';
                else
                {
                    int kind = "pnbrqk".IndexOf(char.ToLowerInvariant(c)) + 1;
                    p.Squares[rank * 8 + file++] = (sbyte)(char.IsUpper(c) ? kind : -kind);
                }
            }
            p.WhiteToMove = f[1] == "w";
            p.Castling = (f[2].Contains('K') ? 1 : 0) | (f[2].Contains('Q') ? 2 : 0) | (f[2].Contains('k') ? 4 : 0) | (f[2].Contains('q') ? 8 : 0);
            p.EnPassant = f[3] == "-" ? -1 : (f[3][1] - '1') * 8 + (f[3][0] - 'a');
            return p;
        }

        static long Perft(ChessPosition p, int depth)
        {
            if (depth == 0) return 1;
            long nodes = 0;
            foreach (int move in p.Legal())
            {
                p.Make(move);
                nodes += Perft(p, depth - 1);
                p.Unmake();
            }
            return nodes;
        }

        static List<string> Names(ChessPosition p) => p.Legal().Select(p.San).ToList();

        static void Play(ChessPosition p, params string[] moves)
        {
            foreach (string san in moves)
                p.Make(p.Legal().Single(m => p.San(m) == san));
        }

        /// <summary>Counts of every move sequence from positions with castling, en passant and promotions, as published for these positions.</summary>
        [Fact]
        public void ChessMoveGenerationMatchesTheKnownCounts()
        {
            Assert.Equal(8902, Perft(ChessPosition.Start(), 3));
            Assert.Equal(2039, Perft(Fen("r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq -"), 2));
            Assert.Equal(9467, Perft(Fen("r3k2r/Pppp1ppp/1b3nbN/nP6/BBP1P3/q4N2/Pp1P2PP/R2Q1RK1 w kq -"), 3));
        }

        [Fact]
        public void ChessMovesAreNamedAndTheSpecialOnesPlayed()
        {
            Assert.Contains("exd6", Names(Fen("4k3/8/8/3pP3/8/8/8/4K3 w - d6")));
            Assert.Contains("e8=Q+", Names(Fen("8/4P3/8/8/k7/8/8/4K3 w - -")));
            Assert.Contains("e8=N", Names(Fen("8/4P3/8/8/k7/8/8/4K3 w - -")));
            var castle = Names(Fen("r3k2r/8/8/8/8/8/8/R3K2R w KQkq -"));
            Assert.Contains("O-O", castle);
            Assert.Contains("O-O-O", castle);
            // Not through an attacked square.
            var attacked = Names(Fen("r3k2r/8/8/8/8/8/5r2/R3K2R w KQ -"));
            Assert.DoesNotContain("O-O", attacked);
            Assert.Contains("O-O-O", attacked);
            var knights = Names(Fen("4k3/8/8/8/8/8/8/1N2KN2 w - -"));
            Assert.Contains("Nbd2", knights);
            Assert.Contains("Nfd2", knights);
            Assert.Contains("R1a3", Names(Fen("4k3/8/8/R7/8/8/8/R3K3 w - -")));

            // En passant takes the pawn beside, and castling carries the rook.
            var ep = Fen("4k3/8/8/3pP3/8/8/8/4K3 w - d6");
            int take = ep.Legal().Single(m => ep.San(m) == "exd6");
            Assert.Equal(-ChessPosition.Pawn, ep.CapturedBy(take));
            ep.Make(take);
            Assert.Equal(0, ep.Squares[35]);
            var c = Fen("r3k2r/8/8/8/8/8/8/R3K2R w KQkq -");
            Play(c, "O-O");
            Assert.Equal(ChessPosition.Rook, c.Squares[5]);
            Assert.Equal(0, c.Squares[7]);
            // A king that has moved castles no more.
            var moved = Fen("r3k2r/8/8/8/8/8/8/R3K2R w KQkq -");
            Play(moved, "Kf1", "Kd8", "Ke1", "Ke8");
            Assert.DoesNotContain("O-O", Names(moved));

            var fool = ChessPosition.Start();
            Play(fool, "f3", "e5", "g4", "Qh4#");
            Assert.True(fool.InCheck());
            Assert.Empty(fool.Legal());
            var stalemate = Fen("k7/8/1Q6/8/8/8/8/7K b - -");
            Assert.False(stalemate.InCheck());
            Assert.Empty(stalemate.Legal());
        }

        [Fact]
        public void ChessDrawsByRepetitionFiftyMovesAndTooLittleMaterial()
        {
            var p = ChessPosition.Start();
            Play(p, "Nf3", "Nf6", "Ng1", "Ng8");
            Assert.Equal(2, p.Repetitions());
            Assert.Equal(4, p.HalfMoves);
            Play(p, "Nf3", "Nf6", "Ng1", "Ng8");
            Assert.Equal(3, p.Repetitions());
            Play(p, "e4");
            Assert.Equal(0, p.HalfMoves);
            Assert.Equal(1, p.Repetitions());

            Assert.True(Fen("4k3/8/8/8/8/8/8/4K3 w - -").InsufficientMaterial());
            Assert.True(Fen("4k3/8/8/8/8/8/8/2B1K3 w - -").InsufficientMaterial());
            Assert.True(Fen("4k3/8/8/8/8/8/8/1N2K3 w - -").InsufficientMaterial());
            Assert.True(Fen("4kb2/8/8/8/8/8/8/2B1K3 w - -").InsufficientMaterial());
            Assert.False(Fen("2b1k3/8/8/8/8/8/8/2B1K3 w - -").InsufficientMaterial());
            Assert.False(Fen("4k3/8/8/8/8/8/8/1NN1K3 w - -").InsufficientMaterial());
            Assert.False(Fen("4k3/8/8/8/8/8/4P3/4K3 w - -").InsufficientMaterial());
        }

        [Fact]
        public void ChessComputerTakesAMateInOne()
        {
            var p = ChessPosition.Start();
            Play(p, "f3", "e5", "g4");
            for (int level = 1; level < ChessBot.Levels.Length; level++)
                Assert.Equal("Qh4#", p.San(new ChessBot(p.Clone(), new Random(level)).Think(level)));
        }

        // -- Poker -----------------------------------------------------------------------

        /// <summary>A card from its rank and suit letters: "As" is the ace of spades.</summary>
        static byte Card(string c) => (byte)("23456789TJQKA".IndexOf(c[0]) + 13 * "cdhs".IndexOf(c[1]));

        static int Hand(string cards) => PokerHands.Best(cards.Split(' ').Select(Card).ToList());

        [Fact]
        public void PokerHandsRankInTheirOrder()
        {
            string[] best = {
                "As Ks Qs Js Ts 2c 3d",  // straight flush
                "9c 9d 9h 9s Kd 2c 3d",  // quads
                "9c 9d 9h Kd Ks 2c 3d",  // full house
                "2h 5h 9h Jh Kh Ac Ad",  // a flush beats the pair beside it
                "6c 7d 8h 9s Tc Ac Ad",  // straight
                "Ac 2d 3h 4s 5c Kd Qd",  // the wheel, the lowest straight
                "9c 9d 9h Kd Qs 2c 4d",  // trips
                "9c 9d Kh Kd Qs 2c 4d",  // two pair
                "Ac Ad Kh 9d 7s 4c 2d",  // a pair of aces, king kicker
                "Ac Ad Qh 9d 7s 4c 2d",  // the same pair, queen kicker
                "Ac Kd 9h 7d 5s 4c 2d",  // high card
            };
            int[] scores = best.Select(Hand).ToArray();
            for (int i = 1; i < scores.Length; i++)
                Assert.True(scores[i - 1] > scores[i], best[i - 1] + " should beat " + best[i]);
            Assert.Equal(PokerHands.Straight, PokerHands.Category(Hand("Ac 2d 3h 4s 5c Kd Qd")));
            Assert.Equal(PokerHands.Flush, PokerHands.Category(Hand("2h 5h 9h Jh Kh Ac Ad")));
            // The best five of seven: the board plays when the hole cards add nothing.
            Assert.Equal(Hand("2c 3d Ts Js Qs Ks As"), Hand("4c 5d Ts Js Qs Ks As"));
        }

        // -- Blackjack -------------------------------------------------------------------

        static BlackjackHand HandOf(int bet, params string[] cards)
        {
            var h = new BlackjackHand { Bet = bet };
            h.Cards.AddRange(cards.Select(Card));
            return h;
        }

        /// <summary>A table whose dealer has these cards and whose only seat plays these hands, settled.</summary>
        static BlackjackSeat Settle(string[] dealer, params BlackjackHand[] hands)
        {
            var t = new BlackjackTable();
            BlackjackSeat s = t.Seats[t.Sit(SeatKind.Player, 0, 1000)];
            s.Hands.AddRange(hands);
            t.Dealer.AddRange(dealer.Select(Card));
            t.Phase = BlackjackPhase.Dealer;
            t.Tick(0);
            Assert.Equal(BlackjackPhase.Payout, t.Phase);
            return s;
        }

        [Fact]
        public void BlackjackPaysThreeToTwoEvenMoneyAndPushes()
        {
            // The dealer stands on 17.
            BlackjackSeat s = Settle(new[] { "Kc", "7d" },
                HandOf(20, "Ah", "Kh"), HandOf(10, "Kd", "Qd"), HandOf(10, "Ks", "7s"), HandOf(10, "Kh", "6h"), HandOf(10, "Kc", "Qc", "5c"));
            Assert.Equal(new[] { BlackjackResult.Blackjack, BlackjackResult.Win, BlackjackResult.Push, BlackjackResult.Lose, BlackjackResult.Lose }, s.Hands.Select(h => h.Result));
            Assert.Equal(1000 + 50 + 20 + 10, s.Stack);

            // A bust loses even when the dealer busts after it.
            s = Settle(new[] { "Kc", "5d", "9h" }, HandOf(10, "Kd", "5d"), HandOf(10, "Kc", "Qc", "2c"));
            Assert.Equal(new[] { BlackjackResult.Win, BlackjackResult.Lose }, s.Hands.Select(h => h.Result));
            Assert.Equal(1020, s.Stack);

            // Against a dealer's natural only a natural pushes; a split ace and king is only 21.
            var split = HandOf(10, "As", "Kd");
            split.FromSplit = true;
            s = Settle(new[] { "Ac", "Qd" }, HandOf(10, "Ah", "Kh"), HandOf(10, "Kd", "Qd"), split);
            Assert.Equal(new[] { BlackjackResult.Push, BlackjackResult.Lose, BlackjackResult.Lose }, s.Hands.Select(h => h.Result));
            Assert.Equal(1010, s.Stack);
        }

        /// <summary>A winning horse pays the stake times the odds shown, to the chip: 100 at 2.3 is 230.</summary>
        [Fact]
        public void HorseRaceWinsPayTheOddsShown()
        {
            for (int seed = 0; seed < 20; seed++)
            {
                var race = new HorseRace(seed);
                race.Run(seed);
                int winner = race.Order[0];
                decimal odds = decimal.Parse(race.OddsWin[winner].ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
                for (int stake = 1; stake <= 100; stake++)
                    Assert.Equal((long)(stake * odds), race.Payout(HorseRace.Key(winner, HorseRace.Win), stake));
            }
        }

        [Fact]
        public void BlackjackSplitsAPairOnceIntoTwoHands()
        {
            var t = new BlackjackTable();
            int seat = t.Sit(SeatKind.Player, 0, 100);
            BlackjackSeat s = t.Seats[seat];
            s.Hands.Add(HandOf(10, "8s", "8h"));
            t.Phase = BlackjackPhase.Playing;
            t.ToActSeat = seat;
            Assert.True(t.Act(seat, BlackjackAction.Split, 0));
            Assert.Equal(2, s.Hands.Count);
            Assert.All(s.Hands, h => { Assert.Equal(2, h.Cards.Count); Assert.Equal(6, h.Cards[0] % 13); Assert.Equal(10, h.Bet); Assert.True(h.FromSplit); });
            Assert.Equal(90, s.Stack);
            Assert.False(t.CanSplit(seat));
        }

        // -- Tetris ----------------------------------------------------------------------

        static void Press(TetrisField field, params Keys[] keys)
        {
            field.Step(new KeyboardState(keys), new KeyboardState(), true);
            field.Step(new KeyboardState(), new KeyboardState(keys), true);
        }

        static int Column(int[,] grid, int kind)
        {
            for (int r = 0; r < TetrisField.Rows; r++)
                for (int c = 0; c < TetrisField.Cols; c++)
                    if (grid[r, c] == kind) return c;
            return -1;
        }

        /// <summary>
        /// Four garbage rows rise with one hole under the stack; an I dropped upright into the
        /// hole clears all four at once, scores a Tetris and sends four rows to the other side.
        /// </summary>
        [Fact]
        public void TetrisFourLinesClearAtOnce()
        {
            // The field's texts come from the started client's language.
            HeadlessRun.Output.ToString();
            var field = new TetrisField(1);
            int sent = 0;
            field.SendGarbage = lines => sent += lines;
            int hole = -1;
            for (int tries = 0; hole < 0; tries++)
            {
                Assert.True(tries < 1000);
                field.Start();
                // The piece after this one is the I.
                if (field.Next[0] != 1) continue;
                field.AddGarbage(4);
                // The piece locks without a line, so the owed garbage rises under it.
                Press(field, Keys.Space);
                int[,] grid = field.VisibleKinds();
                int h = Enumerable.Range(0, TetrisField.Cols).Single(c => grid[TetrisField.Rows - 1, c] == 0);
                if (Enumerable.Range(0, TetrisField.Rows).All(r => grid[r, h] == 0)) hole = h;
            }
            Press(field, Keys.Up);
            // The I stands upright; the piece is kept in view by a step of gravity first.
            while (Column(field.VisibleKinds(), 1) < 0) field.Step(new KeyboardState(), new KeyboardState(), true);
            while (Column(field.VisibleKinds(), 1) != hole)
                Press(field, Column(field.VisibleKinds(), 1) < hole ? Keys.Right : Keys.Left);
            int score = field.Score;
            Press(field, Keys.Space);
            Assert.Equal(4, field.Lines);
            Assert.True(field.Score - score >= 800);
            Assert.Equal(4, sent);
            // After the flash the rows go, and only the first piece is left, down at the floor.
            Thread.Sleep(400);
            field.Step(new KeyboardState(), new KeyboardState(), true);
            int[,] left = field.VisibleKinds();
            Assert.Equal(4, left.Cast<int>().Count(k => k != 0));
            Assert.DoesNotContain(8, left.Cast<int>());
        }

        // -- Tic Tac Toe -------------------------------------------------------------------

        static readonly int[][] Lines = { new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 }, new[] { 0, 3, 6 }, new[] { 1, 4, 7 }, new[] { 2, 5, 8 }, new[] { 0, 4, 8 }, new[] { 2, 4, 6 } };

        static bool Won(byte[] cells, byte mark) => Lines.Any(l => l.All(i => cells[i] == mark));

        /// <summary>Every answer of the other side, and the computer's reply to each.</summary>
        static void Explore(byte[] cells, byte bot, bool botMoves, Random random)
        {
            byte other = (byte)(3 - bot);
            Assert.False(Won(cells, other));
            if (Won(cells, bot) || cells.All(c => c != 0)) return;
            if (botMoves)
            {
                int cell = TicTacToe.Choose(cells, bot, 2, random);
                cells[cell] = bot;
                Explore(cells, bot, false, random);
                cells[cell] = 0;
                return;
            }
            for (int i = 0; i < 9; i++)
                if (cells[i] == 0)
                {
                    cells[i] = other;
                    Explore(cells, bot, true, random);
                    cells[i] = 0;
                }
        }

        [Fact]
        public void TicTacToeComputerNeverLosesAndBlocks()
        {
            Explore(new byte[9], 1, true, new Random(1));
            Explore(new byte[9], 2, false, new Random(2));
            // Normal takes its own row before blocking, and blocks before anything else.
            Assert.Equal(5, TicTacToe.Choose(new byte[] { 1, 1, 0, 2, 2, 0, 0, 0, 0 }, 2, 1, new Random(3)));
            Assert.Equal(2, TicTacToe.Choose(new byte[] { 1, 1, 0, 0, 2, 0, 0, 0, 0 }, 2, 1, new Random(4)));
        }
    }
}
