using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Casino
{
    /// <summary>
    /// Video slots. Five paylines, three reels. Each reel is a fixed strip
    /// built from weighted symbols and shuffled with a fixed seed, so every
    /// client builds the same reels.
    /// </summary>
    public static class Slots
    {
        /// <summary>
        /// Symbols must equal the length of Weights and Pays, which are indexed by symbol. Rows
        /// also sets how many reels MakeStrips builds and ReturnRate stops, so changing it changes
        /// both.
        /// </summary>
        public const int Cherry = 0, Seven = 8, Symbols = 9, Rows = 3, Lines = 5;
        /// <summary>
        /// Paid per line on a line stake of one unit, the way ReturnRate counts stakes. Three
        /// cherries pay Pays[0] instead.
        /// </summary>
        public const int TwoCherries = 3;

        // Rarity by count, not by a chosen probability, so the reel
        // cannot be tuned away from its own composition: cheap symbols
        // everywhere, the seven once a strip.
        private static readonly int[] Weights = { 7, 6, 5, 4, 3, 3, 2, 1, 1 };

        /// <summary>
        /// Multiples of one line's stake, indexed by symbol, one entry per weight.
        /// </summary>
        public static readonly int[] Pays = { 10, 20, 30, 50, 100, 150, 300, 1000, 2500 };

        /// <summary>One row per line: where each reel must stop for that line.</summary>
        public static readonly int[][] LineRows =
        {
            new[] { 1, 1, 1 }, new[] { 0, 0, 0 }, new[] { 2, 2, 2 },
            new[] { 0, 1, 2 }, new[] { 2, 1, 0 },
        };

        public static readonly int[] Bets = { 10, 25, 50, 100, 250, 500, 1000 };

        /// <summary>The symbol strip of each of the three reels.</summary>
        public static readonly int[][] Strips = MakeStrips();

        private static int[][] MakeStrips()
        {
            var reels = new int[Rows][];
            for (int reel = 0; reel < Rows; reel++)
            {
                // Weights sum to 32, so every strip holds 32 stops and a spin has 32 × 32 × 32 =
                // 32768 possible outcomes.
                var strip = new List<int>();
                for (int s = 0; s < Symbols; s++)
                    strip.AddRange(Enumerable.Repeat(s, Weights[s]));
                // Seeds 7001, 7014 and 7027 give each reel its own order. System.Random with the
                // same seed on the same runtime always yields the same strip.
                var rng = new System.Random(7001 + reel * 13);                        // any order is fair once weighted
                for (int i = strip.Count - 1; i > 0; i--)
                {
                    // j runs over 0 to i inclusive, which makes every order of the strip equally
                    // likely for a uniform generator.
                    int j = rng.Next(i + 1);
                    (strip[i], strip[j]) = (strip[j], strip[i]);
                }
                reels[reel] = strip.ToArray();
            }
            return reels;
        }

        /// <summary>The symbol a reel shows <paramref name="offset"/> rows from its stop,
        /// which is how three rows come from one stopping position.</summary>
        public static int Symbol(int reel, int stop, int offset)
        {
            var strip = Strips[reel];
            // The second modulo brings a negative sum back into range: stop 0 with offset -1 gives
            // 31 on a 32-stop strip. Stop 31 with offset 2 wraps to 1.
            return strip[((stop + offset) % strip.Length + strip.Length) % strip.Length];
        }

        /// <summary>Where each reel stops, one independent draw per reel.</summary>
        public static int[] Spin()
        {
            return new[]
            {
                BetsDice.Next(Strips[0].Length),
                BetsDice.Next(Strips[1].Length),
                BetsDice.Next(Strips[2].Length),
            };
        }

        /// <summary>
        /// Every winning combination, read along the paylines from left to
        /// right. A line pays three of a kind, or two cherries on the left
        /// (which is how the low symbols give anything back at all).
        /// </summary>
        public static List<SlotWin> Evaluate(int[] stops)
        {
            var wins = new List<SlotWin>();
            for (int l = 0; l < Lines; l++)
            {
                int a = Symbol(0, stops[0], LineRows[l][0]);
                int b = Symbol(1, stops[1], LineRows[l][1]);
                int c = Symbol(2, stops[2], LineRows[l][2]);
                // Three of a kind is tested first, so three cherries pay Pays[0] (10) rather than
                // TwoCherries. Each line yields at most one win.
                if (a == b && b == c)
                    wins.Add(new SlotWin { Line = l, Symbol = a, Count = 3, Pay = Pays[a] });
                else if (a == 0 && b == 0)
                    wins.Add(new SlotWin { Line = l, Symbol = 0, Count = 2, Pay = TwoCherries });
            }
            return wins;
        }

        /// <summary>
        /// What the reels pay back as a share of what they take in, computed
        /// over every combination of stops rather than asserted.
        /// </summary>
        public static double ReturnRate()
        {
            long paid = 0, staked = 0;
            var stops = new int[Rows];
            for (stops[0] = 0; stops[0] < Strips[0].Length; stops[0]++)
                for (stops[1] = 0; stops[1] < Strips[1].Length; stops[1]++)
                    for (stops[2] = 0; stops[2] < Strips[2].Length; stops[2]++)
                    {
                        paid += Evaluate(stops).Sum(w => w.Pay);
                        // Each line stakes one unit, and every stop triple is counted once.
                        staked += Lines;
                    }
            return (double)paid / staked;
        }
    }

    /// <summary>
    /// Roulette. One pocket comes up and every bet is a set of numbers held
    /// as a bit mask. A bet returns 36 divided by the count of numbers it
    /// covers, times the stake: a single number pays 35 to 1, an even-money
    /// bet covers eighteen numbers and pays 1 to 1.
    /// </summary>
    public static class Roulette
    {
        /// <summary>Pocket order around a single-zero wheel.</summary>
        public static readonly int[] Wheel =
        {
            0, 32, 15, 19,  4, 21,  2, 25, 17, 34,  6, 27, 13, 36, 11, 30, 8, 23, 10,
            5, 24, 16, 33,  1, 20, 14, 31,  9, 22, 18, 29,  7, 28, 12, 35, 3, 26,
        };

        /// <summary>
        /// Reds must stay above Red and Black. Static fields initialise in textual order, and IsRed
        /// reads Reds while Red is being built.
        /// </summary>
        private static readonly HashSet<int> Reds = new HashSet<int>
        { 1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36 };

        /// <summary>
        /// Where tests only 1 to 36, so zero is in none of these bets and loses them all.
        /// </summary>
        public static readonly ulong Red = Where(IsRed), Black = Where(IsBlack),
                                    Even = Where(n => n % 2 == 0), Odd = Where(n => n % 2 == 1),
                                    Low = Where(n => n <= 18), High = Where(n => n >= 19);

        public static bool IsRed(int n) => Reds.Contains(n);
        /// <summary>
        /// The zero check matters only to direct callers, since Where never passes zero.
        /// </summary>
        public static bool IsBlack(int n) => n != 0 && !Reds.Contains(n);

        public static ulong Of(params int[] numbers)
        {
            ulong m = 0;
            // Numbers must lie in 0 to 36 so that each lands on its own bit of the 64-bit mask.
            foreach (int n in numbers) m |= 1UL << n;
            return m;
        }

        public static ulong Where(System.Func<int, bool> test)
        {
            ulong m = 0;
            for (int n = 1; n <= 36; n++)
                if (test(n)) m |= 1UL << n;
            return m;
        }

        /// <summary>Dozen <paramref name="i"/>: 0 first, 1 second, 2 third.</summary>
        public static ulong Dozen(int i) => Where(n => (n - 1) / 12 == i);

        /// <summary>Column <paramref name="i"/>: 0 bottom, 1 middle, 2 top.</summary>
        public static ulong Column(int i) => Where(n => (n - 1) % 3 == i);

        /// <summary>
        /// Payout divides 36 by this count with integer division. 18 numbers give 2, 4 give 9 and 5
        /// give 7. A mask of all 37 pockets gives 0.
        /// </summary>
        public static int Covers(ulong mask)
        {
            int n = 0;
            // Each pass clears the lowest set bit, so the loop runs once per number covered.
            while (mask != 0) { mask &= mask - 1; n++; }
            return n;
        }

        /// <summary>
        /// Winnings returned, stake included, the way a table pays: a
        /// single number is one bet with one number, everything else is
        /// that many numbers sharing the one stake.
        /// </summary>
        public static long Payout(ulong mask, long amount, int number)
            => (mask & (1UL << number)) == 0 ? 0 : amount * (36 / System.Math.Max(1, Covers(mask)));

        /// <summary>
        /// Wheel has 37 entries, one per pocket with zero included.
        /// </summary>
        public static int Spin() => BetsDice.Next(Wheel.Length);
    }
}
