using System;
using System.Collections.Generic;

namespace IxbeLia.Casino
{
	/// <summary>
	/// Holdem hand scoring and the odds readout. Everything leans on <see cref="Cards"/>.
	/// </summary>
	public static class PokerHands
	{
		// category bits are the top of the score; ordering inside a category is packed below
		public const int HighCard = 0;
		public const int Pair = 1;
		public const int TwoPair = 2;
		public const int Trips = 3;
		public const int Straight = 4;
		public const int Flush = 5;
		public const int FullHouse = 6;
		public const int Quads = 7;
		public const int StraightFlush = 8;

		public static int Category(int score) => score >> 20;

		/// <summary>Packs a category and up to five rank indices (high first) into one comparable number.</summary>
		private static int Pack(int category, params int[] ranks)
		{
			// The category sits at bit 20, with five 4-bit ranks below at bits 16, 12, 8, 4 and 0,
			// so a plain int compare orders hands. Aces with K, Q, J kickers: 1<<20 | 0xCBA90 =
			// 0x1CBA90.
			int s = category << 20;
			for (int i = 0; i < 5; i++) s |= (i < ranks.Length ? ranks[i] : 0) << (16 - i * 4);
			return s;
		}

		private static int Kicker(int score, int i) => (score >> (16 - i * 4)) & 15;

		/// <summary>
		/// Best five card score of up to seven cards, categories ordered so a straight beats trips and a
		/// flush beats a straight and the rest follow poker. Ranks come off <see cref="Cards.Rank"/>.
		/// </summary>
		public static int Best(IList<byte> cards)
		{
			int n = cards.Count;
			var counts = new int[13];
			var suitCount = new int[4];
			var suitMask = new int[4];
			int mask = 0;
			for (int i = 0; i < n; i++)
			{
				int rank = Cards.Rank(cards[i]);
				int suit = Cards.Suit(cards[i]);
				counts[rank]++;
				suitCount[suit]++;
				suitMask[suit] |= 1 << rank;
				mask |= 1 << rank;
			}
			// straight flush
			for (int s = 0; s < 4; s++)
			{
				if (suitCount[s] < 5) continue;
				int top = StraightTop(suitMask[s]);
				if (top >= 0) return Pack(StraightFlush, top);
			}
			// the distinct ranks present, bucketed by how many copies of a rank there are
			var quads = new List<int>(); var trips = new List<int>(); var pairs = new List<int>(); var singles = new List<int>();
			// Scanning from the ace down leaves each bucket highest first.
			for (int r = 12; r >= 0; r--)
				switch (counts[r])
				{
					case 4: quads.Add(r); break;
					case 3: trips.Add(r); break;
					case 2: pairs.Add(r); break;
					case 1: singles.Add(r); break;
				}
			if (quads.Count > 0)
			{
				int quad = quads[0];
				int kick = HighestExcept(counts, quad);
				return Pack(Quads, quad, kick);
			}
			if (trips.Count > 0 && (trips.Count > 1 || pairs.Count > 0))
			{
				int top = trips[0];
				// With two sets of trips, the lower set plays as the pair unless a higher pair is
				// present.
				int pair = trips.Count > 1 ? Math.Max(trips[1], pairs.Count > 0 ? pairs[0] : -1) : pairs[0];
				return Pack(FullHouse, top, pair);
			}
			// Checked after the full house and before the straight. With seven cards, at most one
			// suit can reach five.
			for (int s = 0; s < 4; s++)
			{
				if (suitCount[s] >= 5)
				{
					var take = new List<int>();
					for (int r = 12; r >= 0 && take.Count < 5; r--)
						if ((suitMask[s] & (1 << r)) != 0) take.Add(r);
					return Pack(Flush, take.ToArray());
				}
			}
			int straight = StraightTop(mask);
			if (straight >= 0) return Pack(Straight, straight);
			if (trips.Count > 0) { int t = trips[0]; var k = Highest(counts, 2, t); return Pack(Trips, t, k[0], k[1]); }
			// With three pairs, the third pair's rank can still be the kicker.
			if (pairs.Count >= 2) { int p1 = pairs[0], p2 = pairs[1]; var k = Highest(counts, 1, p1, p2); return Pack(TwoPair, p1, p2, k[0]); }
			if (pairs.Count == 1) { int p1 = pairs[0]; var k = Highest(counts, 3, p1); return Pack(Pair, p1, k[0], k[1], k[2]); }
			var all = Highest(counts, 5);
			return Pack(HighCard, all.ToArray());
		}

		/// <summary>Top card of a five run present in the mask, with the wheel only when ace, five, four, three and two all showed (the ace plays low).</summary>
		private static int StraightTop(int mask)
		{
			// Runs topped by the ace down to the six; r is the top rank, so 4 is the six.
			for (int r = 12; r >= 4; r--)
			{
				int run = 0b11111 << (r - 4);
				if ((mask & run) == run) return r;
			}
			// Bits 12 and 0 to 3: ace, two, three, four, five.
			if ((mask & 0b1_0000_0000_1111) != 0b1_0000_0000_1111) return -1;
			return 3; // five high
		}

		private static int HighestExcept(int[] counts, int except)
		{
			for (int r = 12; r >= 0; r--) if (r != except && counts[r] > 0) return r;
			return 0;
		}

		private static List<int> Highest(int[] counts, int howMany, params int[] except)
		{
			var list = new List<int>();
			for (int r = 12; r >= 0 && list.Count < howMany; r--)
				if (counts[r] > 0 && Array.IndexOf(except, r) < 0) list.Add(r);
			while (list.Count < howMany) list.Add(0);
			return list;
		}

		/// <summary>A score as words: a pair, two pair, a straight to the ace, and so on.</summary>
		public static string Name(int score)
		{
			int hi = Kicker(score, 0), second = Kicker(score, 1);
			switch (Category(score))
			{
				case StraightFlush: return hi == Cards.Ace ? "Royal flush" : "Straight flush, " + Cards.RankName(hi) + " high";
				case Quads: return "Four " + Cards.RankPlural(hi);
				case FullHouse: return "Full house, " + Cards.RankPlural(hi) + " over " + Cards.RankPlural(second);
				case Flush: return "Flush, " + Cards.RankName(hi) + " high";
				case Straight: return "Straight, " + Cards.RankName(hi) + " high";
				case Trips: return "Three " + Cards.RankPlural(hi);
				case TwoPair: return "Two pair, " + Cards.RankPlural(hi) + " and " + Cards.RankPlural(second);
				case Pair: return "Pair of " + Cards.RankPlural(hi);
				default: return Cards.RankName(hi) + " high";
			}
		}

		/// <summary>
		/// The odds as a number: this hole against that many opponents' random holes over the board, deal
		/// out the rest of the five and count (split pots shared). A Monte Carlo over the given trials.
		/// </summary>
		public static double Equity(byte[] hole, IList<byte> board, int opponents, int trials, Random random)
		{
			// No opponents counts as a certain win; zero trials makes the result NaN.
			if (opponents <= 0) return 1;
			var dealt = new bool[52];
			foreach (byte c in hole) dealt[c] = true;
			foreach (byte c in board) dealt[c] = true;
			var pool = new List<byte>();
			for (byte c = 0; c < 52; c++) if (!dealt[c]) pool.Add(c);
			var left = pool.ToArray();
			// Cards each trial needs: the rest of the board plus two per opponent. Preflop against
			// three opponents that is 5 + 6 = 11 from the 50 unseen.
			int need = 5 - board.Count + opponents * 2;
			double score = 0;
			var best = new byte[7];
			var them = new byte[7];
			for (int trial = 0; trial < trials; trial++)
			{
				// The array is reused across trials; a partial Fisher-Yates from any order still
				// gives a uniform draw of the first need cards.
				for (int i = 0; i < need; i++) // partial shuffle to draw as you read
				{
					int j = i + random.Next(left.Length - i);
					byte t = left[i];
					left[i] = left[j];
					left[j] = t;
				}
				int at = 0;
				for (int i = 0; i < board.Count; i++) best[2 + i] = board[i];
				for (int i = board.Count; i < 5; i++) best[2 + i] = left[at++];
				best[0] = hole[0]; best[1] = hole[1];
				int hand = Best(best);
				bool beaten = false;
				int ties = 0;
				Array.Copy(best, 2, them, 2, 5);
				for (int o = 0; o < opponents && !beaten; o++)
				{
					them[0] = left[at++];
					them[1] = left[at++];
					int h = Best(them);
					if (h > hand) { beaten = true; break; }
					if (h == hand) ties++;
				}
				// A tie with k opponents shares the pot k+1 ways, so two tying opponents give 1/3.
				if (!beaten) score += ties == 0 ? 1 : 1.0 / (ties + 1);
			}
			return score / trials;
		}
	}
}
