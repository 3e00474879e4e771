using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxbeLia.Casino
{
	/// <summary>
	/// The usual order is Betting, Playing, Dealer, Payout, then Betting again. A dealer natural
	/// jumps from the deal straight to Payout, and a deal with no stakes stays in Betting.
	/// </summary>
	public enum BlackjackPhase
	{
		/// <summary>Open seats, standing bets; the deal comes when everyone is ready or the clock runs out.</summary>
		Betting,
		/// <summary>Hands playing out, a turn at a time (the clock moves a stalling player along).</summary>
		Playing,
		/// <summary>The dealer's hand, the hole card turned and then drawn to.</summary>
		Dealer,
		/// <summary>The round's results on the table for a moment, then seating for the next.</summary>
		Payout,
	}

	public sealed class BlackjackHand
	{
		public List<byte> Cards = new List<byte>();
		public int Bet;
		public bool Doubled;
		public bool Done;
		public bool FromSplit;
		public byte Result;

		public int Value => BlackjackHands.Value(Cards);
		/// <summary>
		/// Split hands never count as naturals, so a split ace and ten is paid as a plain 21.
		/// </summary>
		public bool Natural => !FromSplit && BlackjackHands.Natural(Cards);
		public bool Bust => Value > 21;
	}

	public sealed class BlackjackSeat
	{
		public SeatKind Kind;
		/// <summary>The player's index for a human seat; -1 for a bot or an open seat.</summary>
		public int Player = -1;
		public int Stack;
		/// <summary>
		/// Bet is only pending until the deal, when the chips come off Stack. Ready with a Bet of 0
		/// sits the round out.
		/// </summary>
		public int Bet;
		public bool Ready;
		/// <summary>Standing up after this round: the seat is cleared when the next round starts.</summary>
		public bool Leaving;
		public int LastBet;
		public List<BlackjackHand> Hands = new List<BlackjackHand>();

		public bool Empty => Kind == SeatKind.Empty;

		public void Clear()
		{
			Kind = SeatKind.Empty;
			Player = -1;
			Stack = Bet = LastBet = 0;
			Ready = Leaving = false;
			Hands.Clear();
		}
	}

	public sealed class BlackjackTable
	{
		public const int MaxSeats = 4;
		public const int Decks = 6;
		public const double BetSeconds = 15;
		public const double TurnSeconds = 20;
		public const double PayoutSeconds = 4.5;

		public byte Id;
		public BlackjackPhase Phase;
		public readonly BlackjackSeat[] Seats = new BlackjackSeat[MaxSeats];
		public int MinBet = 10;
		public int MaxBet => MinBet * 50;

		public readonly List<byte> Dealer = new List<byte>();
		public bool HoleShown;
		public int ToActSeat = -1;
		public int ToActHand;
		public ushort RoundNo;
		/// <summary>Bumped on every change.</summary>
		public ushort Seq;
		/// <summary>Seconds left on the current phase.</summary>
		public double Clock;

		private List<byte> _shoe = new List<byte>();
		private int _shoeSize;

		public BlackjackTable()
		{
			for (int s = 0; s < MaxSeats; s++) Seats[s] = new BlackjackSeat();
		}

		public int SeatOf(int player) => Array.FindIndex(Seats, s => s.Kind == SeatKind.Player && s.Player == player);
		public int Seated => Seats.Count(s => !s.Empty);
		private void Changed() => Seq++;

		#region Seating

		/// <summary>Seat a player or bot, or -1 when the table is full.</summary>
		public int Sit(SeatKind kind, int player, int stack)
		{
			int s = Array.FindIndex(Seats, x => x.Empty);
			if (s < 0) return -1;
			Seats[s].Clear();
			Seats[s].Kind = kind;
			Seats[s].Player = player;
			Seats[s].Stack = stack;
			Changed();
			return s;
		}

		/// <summary>Standing up: out now when there's no hand riding on it, otherwise after this one's
		/// settled. If it was their turn, the next hand is up.</summary>
		public void Stand(int seat)
		{
			var s = Seats[seat];
			if (s.Empty) return;
			// During betting no chips have been taken yet, and a seat without hands was not dealt
			// in, so it can go at once.
			if (Phase == BlackjackPhase.Betting || s.Hands.Count == 0) s.Clear();
			else
			{
				s.Leaving = true;
				// Done hands are skipped for turns but still settled, since their stakes are
				// already in.
				foreach (var h in s.Hands) h.Done = true;
				if (ToActSeat == seat) NextTurn();
			}
			Changed();
		}

		public void AddChips(int seat, int chips)
		{
			if (!Seats[seat].Empty && chips > 0)
			{
				Seats[seat].Stack += chips;
				Changed();
			}
		}

		#endregion

		#region Clock

		/// <summary>Runs the phase clock: betting, turns, the dealer's play and the payout pause move on
		/// when it runs out; decisions made in time cut theirs short.</summary>
		public void Tick(double seconds)
		{
			Clock = Math.Max(0, Clock - seconds);
			switch (Phase)
			{
				case BlackjackPhase.Betting:
					var sitting = Seats.Where(s => !s.Empty && !s.Leaving).ToList();
					bool anyReady = sitting.Any(s => s.Ready && s.Bet > 0);
					// Deals once some seat has a stake and every seated player has answered, or
					// when the clock has run out.
					if (anyReady && (sitting.All(s => s.Ready) || Clock <= 0)) Deal();
					else if (!anyReady) Clock = BetSeconds; // don't run without anyone ready
					break;
				case BlackjackPhase.Playing:
					if (Clock <= 0 && ToActSeat >= 0) Act(ToActSeat, (byte)BlackjackAction.Stand, 0);
					break;
				case BlackjackPhase.Dealer:
					if (Clock <= 0) DealerStep();
					break;
				case BlackjackPhase.Payout:
					if (Clock <= 0) NewRound();
					break;
			}
		}

		#endregion

		#region Action

		/// <summary>A decision from a seat. A bet of 0 sits the round out; any other bet must lie within
		/// the table limits and the seat's stack. Plays are only taken from the seat whose turn it is.</summary>
		public bool Act(int seat, byte action, int amount)
		{
			if (seat < 0 || seat >= MaxSeats || Seats[seat].Empty) return false;
			var s = Seats[seat];
			if (action == (byte)BlackjackAction.Bet)
			{
				if (Phase != BlackjackPhase.Betting || amount < 0) return false;
				if (amount == 0) { s.Bet = 0; s.Ready = true; }
				else
				{
					// Checked against the stack now and again at the deal, where the chips are
					// taken.
					if (amount < MinBet || amount > MaxBet || amount > s.Stack) return false;
					s.Bet = amount;
					s.Ready = true;
				}
				Changed();
				return true;
			}
			if (Phase != BlackjackPhase.Playing || seat != ToActSeat || ToActHand >= s.Hands.Count) return false;
			var h = s.Hands[ToActHand];
			switch (action)
			{
				case (byte)BlackjackAction.Hit:
					h.Cards.Add(Draw());
					if (h.Value >= 21) h.Done = true;
					break;
				case (byte)BlackjackAction.Stand:
					h.Done = true;
					break;
				case (byte)BlackjackAction.Double:
					// Only on a two-card hand, split hands included. The stake doubles from the
					// stack: a 20 bet takes 20 more and becomes 40.
					if (h.Cards.Count != 2 || s.Stack < h.Bet) return false;
					s.Stack -= h.Bet;
					h.Bet *= 2;
					h.Doubled = true;
					h.Cards.Add(Draw());
					h.Done = true;
					break;
				case (byte)BlackjackAction.Split:
					// CanSplit allows one split per round, on the first hand, of two cards of
					// equal value, so a king and a ten split.
					if (!CanSplit(seat)) return false;
					s.Stack -= h.Bet;
					var pair = new BlackjackHand { Bet = h.Bet, FromSplit = true };
					pair.Cards.Add(h.Cards[1]);
					h.Cards.RemoveAt(1);
					h.FromSplit = true;
					h.Cards.Add(Draw());
					pair.Cards.Add(Draw());
					// The new hand goes in after the current one, so NextTurn reaches it next.
					s.Hands.Add(pair);
					// split aces take one card each and stop
					if (Cards.Rank(h.Cards[0]) == Cards.Ace) { h.Done = true; pair.Done = true; }
					else { h.Done = h.Value >= 21; pair.Done = pair.Value >= 21; }
					break;
				default:
					return false;
			}
			if (h.Done || ToActHand >= s.Hands.Count || s.Hands[ToActHand].Done) NextTurn();
			else Clock = TurnSeconds;
			Changed();
			return true;
		}

		public bool CanSplit(int seat)
		{
			var s = Seats[seat];
			if (Phase != BlackjackPhase.Playing || seat != ToActSeat || s.Hands.Count != 1 || ToActHand != 0) return false;
			var h = s.Hands[0];
			return h.Cards.Count == 2 && BlackjackHands.CardValue(h.Cards[0]) == BlackjackHands.CardValue(h.Cards[1]) && s.Stack >= h.Bet;
		}

		public bool CanDouble(int seat)
		{
			var s = Seats[seat];
			return Phase == BlackjackPhase.Playing && seat == ToActSeat && ToActHand < s.Hands.Count
				&& s.Hands[ToActHand].Cards.Count == 2 && s.Stack >= s.Hands[ToActHand].Bet;
		}

		#endregion

		private byte Draw()
		{
			// a fresh shoe when this one is empty
			if (_shoe.Count == 0)
			{
				_shoe = Cards.Shuffled(Decks);
				_shoeSize = _shoe.Count;
			}
			byte c = _shoe[_shoe.Count - 1];
			_shoe.RemoveAt(_shoe.Count - 1);
			return c;
		}

		private void Deal()
		{
			// Reshuffles between rounds below a quarter of the shoe or under 30 cards. Six decks
			// make 312, so the cut comes under 78 left.
			if (_shoe.Count < _shoeSize / 4 || _shoe.Count < 30)
			{
				_shoe = Cards.Shuffled(Decks);
				_shoeSize = _shoe.Count;
			}
			RoundNo++;
			Dealer.Clear();
			HoleShown = false;
			var playing = new List<BlackjackSeat>();
			foreach (var s in Seats)
			{
				s.Hands.Clear();
				if (!s.Empty && s.Ready && s.Bet > 0 && s.Bet <= s.Stack && !s.Leaving)
				{
					s.Stack -= s.Bet;
					s.Hands.Add(new BlackjackHand { Bet = s.Bet });
					s.LastBet = s.Bet;
					playing.Add(s);
				}
				s.Bet = 0;
				s.Ready = false;
			}
			if (playing.Count == 0) // nobody got up a hand
			{
				Phase = BlackjackPhase.Betting;
				Clock = BetSeconds;
				Changed();
				return;
			}
			// One card per hand in seat order, then the dealer. Run twice, the dealer's second
			// card is the hole card hidden on the wire.
			void Deal1()
			{
				foreach (var s in playing) s.Hands[0].Cards.Add(Draw());
				Dealer.Add(Draw());
			}
			Deal1();
			Deal1();
			foreach (var s in playing) if (s.Hands[0].Natural) s.Hands[0].Done = true;
			Phase = BlackjackPhase.Playing;
			// a dealer natural settles the round at once
			if (BlackjackHands.Natural(Dealer))
			{
				HoleShown = true;
				Settle();
				Changed();
				return;
			}
			ToActSeat = -1;
			ToActHand = 0;
			NextTurn();
			Changed();
		}

		private void NextTurn()
		{
			// The scan moves forward from the current seat and hand and skips only Done hands.
			// With none left, the dealer plays.
			for (int s = Math.Max(0, ToActSeat); s < MaxSeats; s++)
			{
				var seat = Seats[s];
				for (int h = s == ToActSeat ? ToActHand : 0; h < seat.Hands.Count; h++)
					if (!seat.Hands[h].Done)
					{
						ToActSeat = s;
						ToActHand = h;
						Clock = TurnSeconds;
						return;
					}
			}
			ToActSeat = -1;
			ToActHand = 0;
			Phase = BlackjackPhase.Dealer;
			HoleShown = true;
			Clock = 0.9; // a short pause before the dealer draws
		}

		private void DealerStep()
		{
			// When every hand is bust or a natural, drawing can't change any result, so the dealer
			// stops.
			bool needed = Seats.Any(s => s.Hands.Any(h => !h.Bust && !h.Natural));
			// Value gives the best total, so a soft 17 also stands.
			if (needed && BlackjackHands.Value(Dealer) < 17) // stands on all 17s
			{
				Dealer.Add(Draw());
				Clock = 0.8;
				Changed();
				return;
			}
			Settle();
			Changed();
		}

		/// <summary>Pays every hand off the dealer's finished hand and moves to the payout pause.</summary>
		private void Settle()
		{
			// Stakes left the stack at the deal, double or split, so payouts return stake plus
			// winnings. A natural pays bet + bet*3/2 with integer division, so a bet of 15 gets 37
			// back.
			int d = BlackjackHands.Value(Dealer);
			bool dNatural = BlackjackHands.Natural(Dealer);
			bool dBust = d > 21;
			foreach (var s in Seats)
				foreach (var h in s.Hands)
				{
					int v = h.Value;
					// A bust loses before the dealer's hand is looked at, even if the dealer busts
					// too.
					if (h.Bust) h.Result = (byte)BlackjackResult.Lose;
					else if (h.Natural && !dNatural) { h.Result = (byte)BlackjackResult.Blackjack; s.Stack += h.Bet + h.Bet * 3 / 2; }
					else if (dNatural) { h.Result = (byte)(h.Natural ? BlackjackResult.Push : BlackjackResult.Lose); if (h.Natural) s.Stack += h.Bet; }
					else if (dBust || v > d) { h.Result = (byte)BlackjackResult.Win; s.Stack += h.Bet * 2; }
					else if (v == d) { h.Result = (byte)BlackjackResult.Push; s.Stack += h.Bet; }
					else h.Result = (byte)BlackjackResult.Lose;
					h.Done = true;
				}
			Phase = BlackjackPhase.Payout;
			ToActSeat = -1;
			Clock = PayoutSeconds;
		}

		private void NewRound()
		{
			foreach (var s in Seats)
			{
				if (s.Leaving)
				{
					s.Clear();
					continue;
				}
				s.Hands.Clear();
				s.Bet = 0;
				s.Ready = false;
			}
			Dealer.Clear();
			HoleShown = false;
			Phase = BlackjackPhase.Betting;
			Clock = BetSeconds;
			Changed();
		}

		#region Wire

		/// <summary>
		/// The field order here must match Read exactly.
		/// </summary>
		public byte[] Write()
		{
			using (var ms = new MemoryStream())
			using (var w = new BinaryWriter(ms))
			{
				w.Write(Id);
				w.Write(Seq);
				w.Write(RoundNo);
				w.Write((ushort)MinBet);
				w.Write((byte)Phase);
				w.Write((sbyte)ToActSeat);
				w.Write((byte)ToActHand);
				// Clock goes out rounded up to whole seconds, at most 255.
				w.Write((byte)Math.Min(255, Math.Ceiling(Clock)));
				w.Write(HoleShown ? (byte)1 : (byte)0);
				w.Write((byte)Dealer.Count);
				// Until the hole card is shown, card index 1 goes out as NoCard.
				for (int c = 0; c < Dealer.Count; c++) w.Write(c == 1 && !HoleShown ? Cards.NoCard : Dealer[c]);
				foreach (var s in Seats)
				{
					w.Write((byte)s.Kind);
					if (s.Empty) continue;
					w.Write((byte)Math.Max(0, s.Player));
					w.Write(s.Stack);
					w.Write(s.Bet);
					w.Write(s.LastBet);
					w.Write((byte)((s.Ready ? 1 : 0) | (s.Leaving ? 2 : 0)));
					w.Write((byte)s.Hands.Count);
					foreach (var h in s.Hands)
					{
						w.Write(h.Bet);
						w.Write((byte)((h.Doubled ? 1 : 0) | (h.Done ? 2 : 0) | (h.FromSplit ? 4 : 0)));
						w.Write(h.Result);
						w.Write((byte)h.Cards.Count);
						foreach (var c in h.Cards) w.Write(c);
					}
				}
				w.Flush();
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Reads from offset to the end in Write's order; short data throws EndOfStreamException.
		/// The shoe is not sent.
		/// </summary>
		public static BlackjackTable Read(byte[] data, int offset)
		{
			using (var ms = new MemoryStream(data, offset, data.Length - offset))
			using (var r = new BinaryReader(ms))
			{
				var t = new BlackjackTable { Id = r.ReadByte(), Seq = r.ReadUInt16(), RoundNo = r.ReadUInt16(), MinBet = r.ReadUInt16(), Phase = (BlackjackPhase)r.ReadByte(), ToActSeat = r.ReadSByte(), ToActHand = r.ReadByte(), Clock = r.ReadByte(), HoleShown = r.ReadByte() != 0 };
				int dn = r.ReadByte();
				for (int c = 0; c < dn; c++) t.Dealer.Add(r.ReadByte());
				foreach (var s in t.Seats)
				{
					s.Kind = (SeatKind)r.ReadByte();
					if (s.Empty) continue;
					s.Player = r.ReadByte();
					s.Stack = r.ReadInt32();
					s.Bet = r.ReadInt32();
					s.LastBet = r.ReadInt32();
					var flags = r.ReadByte();
					s.Ready = (flags & 1) != 0;
					s.Leaving = (flags & 2) != 0;
					int n = r.ReadByte();
					for (int i = 0; i < n; i++)
					{
						var h = new BlackjackHand { Bet = r.ReadInt32() };
						var f = r.ReadByte();
						h.Doubled = (f & 1) != 0;
						h.Done = (f & 2) != 0;
						h.FromSplit = (f & 4) != 0;
						h.Result = r.ReadByte();
						int cn = r.ReadByte();
						for (int c = 0; c < cn; c++) h.Cards.Add(r.ReadByte());
						s.Hands.Add(h);
					}
				}
				return t;
			}
		}

		#endregion
	}
}
