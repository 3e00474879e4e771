using System;
using System.Linq;

namespace IxbeLia.Casino
{
    /// <summary>Server-side bots: a Monte Carlo hand read plus personality, called on the authoritative table.</summary>
    public static class PokerBot
    {
        public static readonly string[] Names = { "Guide", "Merchant", "Nurse", "Demolitionist", "Arms Dealer",
            "Goblin Tinkerer", "Wizard", "Mechanic", "Tavernkeep", "Pirate", "Stylist", "Angler", "Princess",
            "Tax Collector", "Golfer", "Zoologist" };

        /// <summary>
        /// Any bot number, negative included, picks a name; numbers that differ by the list length
        /// share one.
        /// </summary>
        public static string Name(int bot) => Names[Math.Abs(bot) % Names.Length];

        /// <summary>Each bot has a different temper: some bluff, some call, some tighten up sooner.</summary>
        private static double Aggression(int bot) => 0.8 + (bot * 37 % 7) * 0.08;

        /// <summary>
        /// For a non-negative bot this runs 0 to 0.1 in steps of 0.025: bot 1 gets 53 % 5 = 3, so
        /// 0.075. Aggression likewise runs 0.8 to 1.28.
        /// </summary>
        private static double Looseness(int bot) => (bot * 53 % 5) * 0.025;

        /// <summary>The chosen action and, for raises, the table-relative raise-to.</summary>
        public static (byte action, int amount) Decide(PokerTable t, int seat, byte[] hole, Random random)
        {
            PokerSeat s = t.Seats[seat];
            int opponents = t.Seats.Count(x => x.Live) - 1;
            // Only dealt board cards count, and equity is estimated over 260 samples against at
            // least one opponent.
            double equity = PokerHands.Equity(hole, t.Board.Take(t.BoardCount).ToArray(), Math.Max(1, opponents), 260, random);
            double aggression = Aggression(s.Bot), looseness = Looseness(s.Bot);

            int toCall = t.ToCall(seat), pot = t.Pot, stack = s.Stack;
            double risk = random.NextDouble();

            if (toCall == 0)
            {
                // No bet to face: poke at the pot when the hand is good, occasionally as a bluff.
                bool goodHand = equity > 0.62 / aggression;
                bool bluff = opponents <= 2 && risk < 0.07 * aggression;
                if (goodHand || bluff)
                {
                    double fraction = equity > 0.85 ? 0.75 + random.NextDouble() * 0.5 : 0.45 + random.NextDouble() * 0.3;
                    // At least a big blind over the current bet: a pot of 40 at fraction 0.6 aims
                    // 24 over it.
                    int to = t.CurrentBet + Math.Max(t.BigBlind, (int)(pot * fraction));
                    return Raise(t, seat, to);
                }
                return (PokerAction.Check, 0);
            }

            // Pot odds: 20 to call into 60 gives 20 / 80 = 0.25, so calling needs equity plus
            // looseness of 0.29.
            double commitment = (double)toCall / (pot + toCall);
            // Strong hands, or fair ones for aggressive bots, raise or shove.
            if (equity > 0.78 / Math.Sqrt(aggression) || equity > 0.6 && risk < 0.25 * aggression)
            {
                if (stack <= pot * 1.2 || equity > 0.9 && risk < 0.3)
                    return (PokerAction.AllIn, 0);
                int to = t.CurrentBet + Math.Max(t.MinRaise, (int)(pot * (0.6 + random.NextDouble() * 0.5)));
                return Raise(t, seat, to);
            }
            if (equity + looseness >= commitment + 0.04 || toCall <= t.BigBlind && equity > 0.22)
                return (PokerAction.Call, 0);
            return (PokerAction.Fold, 0);
        }

        /// <summary>Clamp a raise to something the table can take: a legal raise, or all in.</summary>
        private static (byte, int) Raise(PokerTable t, int seat, int to)
        {
            int min = t.MinRaiseTo(seat), max = t.MaxRaiseTo(seat);
            to = Math.Max(min, Math.Min(max, to));
            if (to < max)
                to = Math.Min(max, Math.Max(min, (to + t.BigBlind / 2) / t.BigBlind * t.BigBlind));
            // Reaching the whole stack is sent as all in.
            if (to >= max)
                return (PokerAction.AllIn, 0);
            return (t.CurrentBet == 0 ? PokerAction.Bet : PokerAction.Raise, to);
        }
    }
}
