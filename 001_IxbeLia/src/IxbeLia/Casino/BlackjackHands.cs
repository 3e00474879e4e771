using System;
using System.Collections.Generic;

namespace IxbeLia.Casino
{
	/// <summary>
	/// Everything a blackjack hand's values and odds live in. Pure functions over a cards list, no UI
	/// state. The basic-strategy table is a simplified multi-deck one, going by the player's hand and
	/// the dealer's up card.
	/// </summary>
	public static class BlackjackHands
	{
		/// <summary>A card's value in a hand: 2-9 as marked, face cards and tens 10, aces 11.</summary>
		public static int CardValue(byte card)
		{
			int rank = Cards.Rank(card);
			if (rank == Cards.Ace) return 11;
			return rank >= 8 ? 10 : rank + 2;
		}

		/// <summary>The best total (under 22 when possible, so a soft hand takes its aces back one at a time) and whether it is soft.</summary>
		public static int Value(IList<byte> cards, out bool soft)
		{
			int total = 0;
			int aces = 0;
			foreach (byte c in cards)
			{
				// The hidden hole card counts nothing, so a client sees only the up card's value.
				if (c == Cards.NoCard) continue;
				total += CardValue(c);
				if (Cards.Rank(c) == Cards.Ace) aces++;
			}
			// Aces drop from 11 to 1 one at a time until the total fits: A, A, 9 is 31, then 21
			// and still soft.
			while (total > 21 && aces > 0) { total -= 10; aces--; }
			soft = aces > 0;
			return total;
		}

		public static int Value(IList<byte> cards) { return Value(cards, out _); }

		/// <summary>A natural: two cards making 21.</summary>
		public static bool Natural(IList<byte> cards) { return cards.Count == 2 && Value(cards) == 21; }

		/// <summary>Odds a hit busts a hard hand, counting each rank once.</summary>
		public static double BustChance(IList<byte> cards)
		{
			int total = Value(cards, out var soft);
			// A soft hand or a total of 11 or less can't bust on one card.
			if (soft || total <= 11) return 0;
			int bust = 0;
			for (int r = 0; r < 13; r++)
			{
				// Each rank weighs the same regardless of what has been dealt. Hard 16 busts on
				// six through king: 8/13, about 0.615.
				int v = r == Cards.Ace ? 1 : r >= 8 ? 10 : r + 2;
				if (total + v > 21) bust++;
			}
			return bust / 13.0;
		}

		/// <summary>How often the dealer busts for each up card (rounded).</summary>
		public static double DealerBustChance(byte up)
		{
			switch (CardValue(up))
			{
				case 2: return 0.353;
				case 3: return 0.376;
				case 4: return 0.403;
				case 5: return 0.429;
				case 6: return 0.421;
				case 7: return 0.262;
				case 8: return 0.245;
				case 9: return 0.228;
				case 10: return 0.214;
				default: return 0.117;
			}
		}

		/// <summary>
		/// The basic-strategy play for this hand given the up card; where doubling is not allowed the
		/// play falls back to the alternative, and pairs only split when splitting is allowed.
		/// </summary>
		public static byte BestPlay(IList<byte> cards, byte dealerUp, bool canDouble, bool canSplit)
		{
			byte Double(byte otherwise) => canDouble ? (byte)BlackjackAction.Double : otherwise;
			int up = CardValue(dealerUp);
			int v = Value(cards, out bool soft);
			// pairs first; tens and fives play as their totals
			if (canSplit && cards.Count == 2)
			{
				// Only the first card's value is checked; canSplit carries the pair test.
				int pair = CardValue(cards[0]);
				bool split;
				switch (pair)
				{
					case 11: split = true; break;
					case 8: split = true; break;
					case 10: split = false; break;
					case 5: split = false; break;
					case 9: split = up != 7 && up <= 9; break;
					case 7: split = up <= 7; break;
					case 6: split = up <= 6; break;
					case 4: split = up == 5 || up == 6; break;
					// Twos and threes.
					default: split = up <= 7; break;
				}
				if (split) return (byte)BlackjackAction.Split;
			}
			// A single soft card, a lone ace, falls through to the hard rules.
			if (soft && cards.Count >= 2)
			{
				if (v >= 19) return (byte)BlackjackAction.Stand;
				if (v == 18) return up >= 3 && up <= 6 ? Double((byte)BlackjackAction.Stand) : up < 9 ? (byte)BlackjackAction.Stand : (byte)BlackjackAction.Hit;
				if (v == 17) return up >= 3 && up <= 6 ? Double((byte)BlackjackAction.Hit) : (byte)BlackjackAction.Hit;
				if (v >= 15) return up >= 4 && up <= 6 ? Double((byte)BlackjackAction.Hit) : (byte)BlackjackAction.Hit;
				return up == 5 || up == 6 ? Double((byte)BlackjackAction.Hit) : (byte)BlackjackAction.Hit;
			}
			if (v >= 17) return (byte)BlackjackAction.Stand;
			if (v >= 13) return up <= 6 ? (byte)BlackjackAction.Stand : (byte)BlackjackAction.Hit;
			if (v == 12) return up >= 4 && up <= 6 ? (byte)BlackjackAction.Stand : (byte)BlackjackAction.Hit;
			// Value 11 is an ace up card, so hard 11 doubles against everything but the ace.
			if (v == 11) return up <= 10 ? Double((byte)BlackjackAction.Hit) : (byte)BlackjackAction.Hit;
			if (v == 10) return up <= 9 ? Double((byte)BlackjackAction.Hit) : (byte)BlackjackAction.Hit;
			if (v == 9) return up >= 3 && up <= 6 ? Double((byte)BlackjackAction.Hit) : (byte)BlackjackAction.Hit;
			return (byte)BlackjackAction.Hit;
		}
	}
}
