using System;
using System.Linq;

namespace IxbeLia.Casino
{
    /// <summary>
    /// A bettable horse race. A seed gives each horse its chance to win and
    /// the odds offered on it; running the race with another seed draws the
    /// finishing order from those chances and how each horse gets there.
    /// </summary>
    public sealed class HorseRace
    {
        public const int Horses = 6;
        public const double Length = 24;        // game-state units head to head
        public const double Margin = 0.08;      // withheld from every pay-out
        /// <summary>
        /// Key packs the kind into the low bit, so kinds must stay 0 and 1.
        /// </summary>
        public const int Win = 0, TopTwo = 1;

        /// <summary>The horses' names.</summary>
        public static readonly string[] Names =
        {
            "Hay of Cthulhu", "Eater of Hay", "Duke Hoofron", "Wall of Mane",
            "Lucky Slime", "Moon Lord's Pride",
        };

        /// <summary>Silk colour for each horse, saturated so they read at small size.</summary>
        public static readonly (byte R, byte G, byte B)[] Silks =
        {
            (206, 46, 58),  (56, 112, 214), (206, 148, 28),
            (48, 150, 90),  (168, 72, 196), (112, 118, 140),
        };

        /// <summary>Finishing order of the last run, winner first.</summary>
        public int[] Order;

        /// <summary>Probability each horse wins and finishes in the top two, and the odds offered on each.</summary>
        public readonly double[] Chance = new double[Horses], ChanceTopTwo = new double[Horses],
                                 OddsWin = new double[Horses], OddsTopTwo = new double[Horses];

        private readonly double[] _finish = new double[Horses];
        private readonly double[] _wave = new double[Horses], _phase = new double[Horses], _surge = new double[Horses];

        public HorseRace(int seed)
        {
            var rng = new Random(seed);
            var weight = new double[Horses];
            for (int i = 0; i < Horses; i++)
                weight[i] = 0.5 + Math.Pow(rng.NextDouble(), 2) * 3;
            double total = weight.Sum();
            for (int i = 0; i < Horses; i++) Chance[i] = weight[i] / total;

            for (int i = 0; i < Horses; i++)
            {
                double topTwo = 0;
                for (int j = 0; j < Horses; j++)
                    if (j != i) topTwo += Chance[j] * Chance[i] / (1 - Chance[j]);
                ChanceTopTwo[i] = Chance[i] + topTwo;
                OddsWin[i] = Odds(Chance[i]);
                OddsTopTwo[i] = Odds(ChanceTopTwo[i]);
            }
        }

        /// <summary>
        /// 0.92 is one minus Margin written out, so changing Margin alone leaves the odds as they
        /// are. Rounding down keeps chance × odds at or under 0.92: a chance of 0.25 gives 3.68,
        /// offered as 3.6. The 1.1 floor takes over above a chance of about 0.836, which only a
        /// top-two chance can reach, since a win chance stays below 3.5/6.
        /// </summary>
        private static double Odds(double chance) => Math.Max(1.1, Math.Floor(0.92 / chance * 10) / 10);

        /// <summary>
        /// Draws an order and a finish for each horse. The order is drawn by
        /// successive weighted removal, which leaves each horse's probability of
        /// ending up first at <see cref="Chance"/> rather than something close to
        /// it.
        /// </summary>
        public void Run(int seed)
        {
            // All draws come from this one generator in a fixed order: one pick per place, then
            // four draws per rank. Reordering them changes the race a seed gives.
            var rng = new Random(seed);
            var bag = Enumerable.Range(0, Horses).ToList();
            var order = new System.Collections.Generic.List<int>();
            while (bag.Count > 0)
            {
                double total = bag.Sum(h => Chance[h]);
                // taken starts as the last horse so that a pick left above zero by rounding still
                // takes one.
                double pick = rng.NextDouble() * total;
                int taken = bag[bag.Count - 1];
                foreach (int h in bag) { pick -= Chance[h]; if (pick <= 0) { taken = h; break; } }
                // List<int>.Remove removes by value, here a horse number, not by index.
                bag.Remove(taken);
                order.Add(taken);
            }
            Order = order.ToArray();

            // The winner finishes first and each following horse a little
            // later. Each horse also gets a wave amplitude, phase and surge
            // that only shape how it runs, not when it finishes.
            double finish = Length * 0.84;
            for (int rank = 0; rank < Horses; rank++)
            {
                int horse = Order[rank];
                _finish[horse] = finish;
                // Finish times rise with rank: the winner at 20.16, each next one 0.288 to 1.008
                // later. The order of crossing therefore matches Order.
                finish += Length * (0.012 + rng.NextDouble() * 0.030);
                _wave[horse] = 0.035 + rng.NextDouble() * 0.050;
                _phase[horse] = rng.NextDouble() * Math.PI * 2;
                _surge[horse] = 1.5 + rng.NextDouble() * 1.5;
            }
        }

        /// <summary>
        /// How far through the race a horse is at time <paramref name="t"/>,
        /// where 1 is the finish line.
        /// </summary>
        public double Position(int horse, double t)
        {
            // Before any Run, Order is null and _finish holds zeros, so this return also keeps t
            // from being divided by zero.
            if (Order == null || t <= 0) return 0;
            double f = t / _finish[horse];
            // A horse that has crossed is not fixed to the line: it runs on
            // a little further rather than stopping at a point.
            if (f >= 1) return 1 + (1 - Math.Exp(-(f - 1) * 6)) * 0.05;
            // An eased progress plus a wave that vanishes at start and finish,
            // so the finish itself is unchanged.
            double progress = f * f * (3 - 2 * f) * 0.25 + f * 0.75;
            // 4f(1 − f) is 1 at mid-race, so the wave peaks at half of _wave, at most 0.0425 of
            // the course.
            return progress + _wave[horse] * Math.Sin(f * Math.PI * _surge[horse] + _phase[horse])
                                              * f * (1 - f) * 4 * 0.5;
        }

        /// <summary>Horses ordered by how far through the race they are, front first.</summary>
        public int[] Standing(double t) => Enumerable.Range(0, Horses)
            .OrderByDescending(h => Position(h, t)).ToArray();

        /// <summary>
        /// Horse 3 on TopTwo packs to 7. HorseOf gives 3 and KindOf gives 1.
        /// </summary>
        public static ulong Key(int horse, int kind) => (ulong)(horse * 2 + kind);
        public static int HorseOf(ulong key) => (int)(key / 2);
        public static int KindOf(ulong key) => (int)(key % 2);

        /// <summary>The amount returned for a bet, stake included.</summary>
        /// <param name="amount">Amount staked.</param>
        public long Payout(ulong key, long amount)
        {
            int horse = HorseOf(key);
            // Any kind other than Win settles as top two. Order is read here, so Run must come
            // first.
            if (KindOf(key) == Win)
                return Order[0] == horse ? amount * (long)Math.Round(OddsWin[horse] * 10) / 10 : 0;
            // Rounding down favours the house: a stake of 7 at odds 1.5 returns 10, not 10.5.
            return (Order[0] == horse || Order[1] == horse) ? amount * (long)Math.Round(OddsTopTwo[horse] * 10) / 10 : 0;
        }
    }

    /// <summary>
    /// A casino game on offer: the game, its id, its host, how many players
    /// it has and until when it stands.
    /// </summary>
    public sealed class BetsAd
    {
        public CasinoGame Game;
        public byte Id;
        public int Host;
        public int Players;
        public double Until;
    }
}
