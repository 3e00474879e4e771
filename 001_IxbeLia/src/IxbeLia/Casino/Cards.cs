using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace IxbeLia.Casino
{
	/// <summary>
	/// Cards by index instead of by value: a card is its rank plus 13 times its suit. Rank 12 is the
	/// ace, rank 0 the two; the index form packs straight onto the wire (rank/suit are a mod and a div).
	/// </summary>
	public static class Cards
	{
		private static readonly string[] RankTexts = { "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K", "A" };
		private static readonly string[] RankNames = { "Twos", "Threes", "Fours", "Fives", "Sixes", "Sevens", "Eights", "Nines", "Tens", "Jacks", "Queens", "Kings", "Aces" };
		private static readonly string[] HighNames = { "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Jack", "Queen", "King", "Ace" };
		/// <summary>Stands for the hidden hole card on the wire.</summary>
		public const byte NoCard = 255;
		public const int Ace = 12;

		/// <summary>
		/// One shared generator; Fair serializes its GetBytes calls through a lock on it.
		/// </summary>
		private static readonly System.Security.Cryptography.RandomNumberGenerator Rng = System.Security.Cryptography.RandomNumberGenerator.Create();

		public static int Rank(byte card) => card % 13;
		public static int Suit(byte card) => card / 13;
		public static bool Red(byte card) => Suit(card) == 1 || Suit(card) == 2;
		public static string RankText(int rank) => RankTexts[rank];
		public static string RankPlural(int rank) => RankNames[rank];
		public static string RankName(int rank) => HighNames[rank];

		/// <summary>A uniform integer below the given bound, straight off the OS generator.</summary>
		public static int Fair(int max)
		{
			// A bound of 0 or 1 returns 0 without drawing.
			if (max <= 1) return 0;
			byte[] b = new byte[4];
			// Only values below the largest multiple of max are kept. For max 52 the limit is
			// 4294967248, and the top 47 values are redrawn.
			uint limit = uint.MaxValue - uint.MaxValue % (uint)max; // rejection keeps it off any modulo bias
			uint v;
			do
			{
				lock (Rng) Rng.GetBytes(b);
				v = BitConverter.ToUInt32(b, 0);
			} while (v >= limit);
			return (int)(v % (uint)max);
		}

		/// <summary>A freshly shuffled shoe of the given number of decks.</summary>
		public static List<byte> Shuffled(int decks = 1)
		{
			var deck = new List<byte>(52 * decks);
			for (int d = 0; d < decks; d++)
				for (int c = 0; c < 52; c++) deck.Add((byte)c);
			// Fisher-Yates: each position i swaps with a uniform pick from 0 to i, so every order
			// is equally likely. Six decks give 312 cards.
			for (int i = deck.Count - 1; i > 0; i--)
			{
				int j = Fair(i + 1);
				byte t = deck[i];
				deck[i] = deck[j];
				deck[j] = t;
			}
			return deck;
		}
	}
}
