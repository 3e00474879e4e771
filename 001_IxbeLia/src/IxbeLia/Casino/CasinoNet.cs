using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Net.Pipe;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Casino
{
	/// <summary>
	/// The casino tables played over the pipe: the table a player hosts (with its bots and the IxbeLia players
	/// who sat down at it), other players' open tables, how the chips are settled with the wallet, and the
	/// announcements of open tables.
	///
	/// Only the host runs the table's clock, its chips and its deck; a guest whose host goes quiet
	/// leaves the table and gets the chips back.
	/// </summary>
	public static class CasinoNet
	{
		/// <summary>Own pipe channel.</summary>
		public const byte Channel = 79;

		private const byte Ad = 1;        // table open: game, table, stake, seats
		private const byte Closed = 2;
		private const byte Join = 3;      // wants a seat: game, table, buy-in (int)
		private const byte Welcome = 4;   //   the host's answer: the seat
		private const byte Refuse = 5;
		private const byte Leave = 6;
		private const byte State = 7;     // the table
		private const byte Private = 8;   // your cards
		private const byte Action = 9;    // what the seat does: hand (ushort), what, amount (int)
		private const byte Rebuy = 10;    // more chips between hands (int)

		private const double AdEvery = 6;
		private const double AdLasts = 16;   // an ad that stops coming is a table that closed
		private const double HostSilence = 60;

		public static CasinoGame Game;

		/// <summary>Other players' open tables, as last advertised.</summary>
		public static readonly List<TableAd> Ads = new List<TableAd>();
		private static readonly HashSet<string> _announced = new HashSet<string>();
		public static bool Hosting;
		public static byte TableId;
		public static int Host = -1;
		public static bool Open;

		public static PokerTable Poker;
		public static BlackjackTable Blackjack;

		/// <summary>Your cards at the table you are at, while the hand they are for is that table's.</summary>
		public static readonly byte[] MyHole = { 255, 255 };
		public static ushort MyHoleHand;

		public static bool AtTable { get { return Poker != null || Blackjack != null; } }
		public static int MySeat { get { return Poker != null ? Poker.SeatOf(Me) : (Blackjack == null ? -1 : Blackjack.SeatOf(Me)); } }
		public static int Me { get { return Main.myPlayer; } }

		/// <summary>The last thing said at the table, shown a moment.</summary>
		public static string Notice;
		public static double NoticeAt;
		private static double _lastSent = -1, _lastHeard;
		private static ushort _sentSeq;
		private static double _joinedAt;
		private static ushort _sentHoles;       // the hand whose cards every player was sent
		private static PokerTable _pokerSeen;
		private static BlackjackTable _blackjackSeen;
		private static int _seenSeq = -1;       // the host's own table as published, once
		private static readonly Random _random = new Random();

		/// <summary>The table changed, for what is drawn around it.</summary>
		public static event Action<PokerTable, PokerTable> PokerChanged;

		public static event Action<BlackjackTable, BlackjackTable> BlackjackChanged;

		private static bool _hooked;
		private static double _lastTick = -1;
		private static int _stackAtStart = -1;   // carried stack when the hand being played out was dealt
		private static int _startedHand = -1;

		private static double Now { get { return GameArt.Now; } }
		private static bool PipeOk { get { return Main.netMode == 1 && PipeNet.Enabled && PipeNet.Ready; } }

		// ---- host: open a table of your own ----

		/// <summary>Open a poker table. The stake is the big blind; the chips put down are from the wallet.</summary>
		/// <param name="bots">computer players filling the empty seats up to six.</param>
		/// <param name="open">let every IxbeLia player who is on this pipe sit down too.</param>
		public static bool HostPoker(int bigBlind, int buyIn, int bots, bool open)
		{
			if (!Ready(buyIn)) return false;
			// Any table already joined is left quietly first, and its chips go back to the wallet.
			Close(true);

			Game = CasinoGame.Poker;
			Hosting = true;
			Host = Me;
			Open = open && PipeOk;
			// Table ids run 1 to 255.
			TableId = (byte)_random.Next(1, 256);
			// The small blind is half the big blind, but at least 1. A big blind of 25 gives 12,
			// and 1 gives 1.
			Poker = new PokerTable { Id = TableId, BigBlind = bigBlind, SmallBlind = Math.Max(1, bigBlind / 2) };

			CasinoWallet.Take(buyIn);
			Poker.Sit(SeatKind.Player, Me, 0, buyIn, 0);
			int start = _random.Next(PokerBot.Names.Length);
			for (int i = 0; i < bots; i++)
				Poker.Sit(SeatKind.Bot, -1, (start + i * 5) % PokerBot.Names.Length, bigBlind * 100);
			AfterOpen();
			return true;
		}

		public static bool HostBlackjack(int minBet, int buyIn, bool open)
		{
			if (!Ready(buyIn)) return false;
			Close(true);

			Game = CasinoGame.Blackjack;
			Hosting = true;
			Host = Me;
			Open = open && PipeOk;
			TableId = (byte)_random.Next(1, 256);
			Blackjack = new BlackjackTable { Id = TableId, MinBet = minBet };

			CasinoWallet.Take(buyIn);
			Blackjack.Sit(SeatKind.Player, Me, buyIn);
			Blackjack.Clock = 15;
			AfterOpen();
			return true;
		}

		private static bool Ready(int buyIn)
		{
			if (Main.gameMenu) return false;
			// A broke player may be given chips before the check, so the check sees the new
			// balance.
			CasinoWallet.GiftIfBroke(buyIn);
			if (CasinoWallet.Free < buyIn)
			{
				ClientChat.Error(L10n.F("You have {0} chips: not enough for that.", CasinoWallet.Free.ToString("N0")));
				return false;
			}
			return true;
		}

		private static void AfterOpen()
		{
			_lastHeard = Now;
			// Far in the past, so the first ad goes out on the first tick.
			_lastAd = -100;
			_sentSeq = 0;
			// -1 makes the first Publish run Seen even when Seq is 0.
			_seenSeq = -1;
			_sentHoles = 0;
			_stackAtStart = _startedHand = -1;
			_pokerSeen = null;
			_blackjackSeen = null;
			MyHole[0] = MyHole[1] = 255;
			SoundEngine.PlaySound(SoundID.MenuOpen);
			Publish();
			if (Open) ClientChat.Info(L10n.F("Your {0} table is open: every IxbeLia player here can join it.", GameName(Game)));
		}

		// ---- everyone: sit down somewhere / stand up ----

		/// <summary>Ask to sit at an open table, putting down this much of the wallet.</summary>
		public static bool JoinTable(TableAd ad, int buyIn)
		{
			if (!PipeOk || !GameLobby.Online(ad.Host) || !Ready(buyIn)) return false;
			Close(true);

			Game = ad.Game;
			Hosting = false;
			Host = ad.Host;
			Open = true;
			TableId = ad.Id;
			_lastHeard = Now;
			_stackAtStart = _startedHand = -1;
			_pokerSeen = null;
			_blackjackSeen = null;
			MyHole[0] = MyHole[1] = 255;
			CasinoWallet.Take(buyIn);
			if (Game == CasinoGame.Poker) Poker = new PokerTable { Id = ad.Id, BigBlind = ad.Stake, SmallBlind = Math.Max(1, ad.Stake / 2) };
			else Blackjack = new BlackjackTable { Id = ad.Id, MinBet = ad.Stake };
			// The buy-in is held until the host welcomes the guest or seats it.
			_joinChips = buyIn;
			_joinedAt = Now;
			PipeNet.SendTo(Host, Channel, Message(Join, Game, ad.Id, BitConverter.GetBytes(buyIn)));
			SoundEngine.PlaySound(SoundID.MenuOpen);
			return true;
		}

		public static void Close(bool quiet = false)
		{
			if (!AtTable) return;
			// This must run before the tables are cleared, because it reads the seat's stack.
			SettleLeaving();
			if (Hosting && Open && PipeOk)
			{
				PipeNet.Broadcast(Channel, Message(Closed, Game, TableId));
				// Closed is broadcast for the ad lists and also sent directly to every seated
				// player.
				foreach (int to in Members()) PipeNet.SendTo(to, Channel, Message(Closed, Game, TableId));
			}
			else if (!Hosting && PipeOk && GameLobby.Online(Host))
				PipeNet.SendTo(Host, Channel, Message(Leave, Game, TableId));

			Poker = null;
			Blackjack = null;
			Hosting = false;
			Host = -1;
			CasinoWallet.Return();
			if (!quiet) SoundEngine.PlaySound(SoundID.MenuClose);
		}

		/// <summary>Leaving in the middle of a hand: what the stack has changed since the hand was dealt is settled now.</summary>
		private static void SettleLeaving()
		{
			int me = MySeat;
			if (me < 0 || _stackAtStart < 0) return;
			// Settling happens only if the seat was dealt into the hand still being played
			// (Preflop to River). Otherwise the showdown has already settled it, or nothing was at
			// stake.
			if (Poker != null && Poker.Phase > PokerPhase.Waiting && Poker.Phase <= PokerPhase.River
				&& Poker.Seats[me].Dealt && Poker.HandNo == _startedHand)
			{
				int stack = Poker.Seats[me].Stack;
				if (stack != _stackAtStart) CasinoWallet.Settle(true, stack - _stackAtStart, stack);
			}
			else if (Blackjack != null && (Blackjack.Phase == BlackjackPhase.Playing || Blackjack.Phase == BlackjackPhase.Dealer)
				&& Blackjack.Seats[me].Hands.Count > 0 && Blackjack.RoundNo == _startedHand)
			{
				int stack = Blackjack.Seats[me].Stack;
				if (stack != _stackAtStart) CasinoWallet.Settle(false, stack - _stackAtStart, stack);
			}
			_stackAtStart = -1;
		}

		/// <summary>More chips at your seat, allowed in the lobby, between hands and while waiting to sit in again.</summary>
		public static void AddChips(int chips)
		{
			int me = MySeat;
			if (me < 0 || chips <= 0) return;
			CasinoWallet.GiftIfBroke(chips);
			// Take only what is free. The amount sent is what was taken.
			chips = (int)Math.Min(chips, CasinoWallet.Free);
			if (!CasinoWallet.Take(chips)) return;
			if (Hosting)
			{
				if (Poker != null) Poker.AddChips(me, chips);
				else if (Blackjack != null) Blackjack.AddChips(me, chips);
				Publish();
			}
			else PipeNet.SendTo(Host, Channel, Message(Rebuy, Game, TableId, BitConverter.GetBytes(chips)));
			SoundEngine.PlaySound(SoundID.Grab);
		}

		// ---- the player's own play ----

		/// <summary>What your seat does. A host acts for themselves; a guest sends it with the hand it is for.</summary>
		public static void Act(byte action, int amount)
		{
			int me = MySeat;
			if (me < 0) return;
			if (Hosting)
			{
				// Publish only when the table accepted the action.
				if (Poker != null ? Poker.Act(me, action, amount) : Blackjack != null && Blackjack.Act(me, action, amount))
					Publish();
				return;
			}
			// The hand number travels with the action so the host can drop an action meant for a
			// hand that is already over. Blackjack Ready is the exception.
			ushort hand = Poker != null ? Poker.HandNo : (Blackjack == null ? (ushort)0 : Blackjack.RoundNo);
			// Payload layout: hand (2 bytes), action (1), amount (4). After the 3-byte header,
			// that makes the 10 bytes the host checks for.
			byte[] data = new byte[7];
			BitConverter.GetBytes(hand).CopyTo(data, 0);
			data[2] = action;
			BitConverter.GetBytes(amount).CopyTo(data, 3);
			PipeNet.SendTo(Host, Channel, Message(Action, Game, TableId, data));
		}

		public static void AddBot()
		{
			if (!Hosting || Poker == null) return;
			var used = new HashSet<int>(Poker.Seats.Where(s => s.Kind == SeatKind.Bot).Select(s => s.Bot));
			// When every name is in use, this falls back to 0 and a name repeats.
			int name = Enumerable.Range(0, PokerBot.Names.Length).FirstOrDefault(b => !used.Contains(b));
			if (Poker.Sit(SeatKind.Bot, -1, name, Poker.BigBlind * 100) >= 0) Publish();
		}

		public static void RemoveBot()
		{
			if (!Hosting || Poker == null) return;
			// the last one not already leaving
			int seat = Array.FindLastIndex(Poker.Seats, s => s.Kind == SeatKind.Bot && !s.Leaving);
			if (seat < 0) return;
			Poker.Stand(seat);
			Publish();
		}

		public static string GameName(CasinoGame game)
		{
			return L10n.T(game == CasinoGame.Poker ? "Poker" : "Blackjack");
		}

		public static void Tell(string text)
		{
			Say(text);
		}

		public static string SeatName(PokerSeat s)
		{
			return s.Kind == SeatKind.Bot ? PokerBot.Name(s.Bot) : GameLobby.Name(s.Player);
		}

		// ---- the loop ----

		public static void Update()
		{
			if (!_hooked)
			{
				_hooked = true;
				PipeNet.OnMessage += OnMessage;
			}
			// An ad expires AdLasts seconds after its last refresh, or at once if its host goes
			// offline.
			Ads.RemoveAll(a => Now > a.Until || !GameLobby.Online(a.Host));
			if (Main.gameMenu)
			{
				if (AtTable) Close(true);
				Ads.Clear();
				return;
			}
			if (!AtTable) return;

			if (Hosting) HostTick();
			else if (!GameLobby.Online(Host) || Now - _lastHeard > HostSilence)
			{
				Say(L10n.T("The table's host is gone: the table closed."));
				Close();
			}
		}

		private static void HostTick()
		{
			double now = Now;
			// The first tick advances 0 seconds, and no tick advances more than 0.5 s, so a stall
			// cannot push the clock far ahead.
			double dt = _lastTick < 0 ? 0 : Math.Min(0.5, now - _lastTick);
			_lastTick = now;
			if (Poker != null)
			{
				for (int i = 0; i < 6; i++)
				{
					var s = Poker.Seats[i];
					// A seated player who has gone offline is stood up once. The Leaving check
					// stops it being repeated every tick.
					if (s.Kind == SeatKind.Player && s.Player != Me && !GameLobby.Online(s.Player) && !s.Leaving)
						Poker.Stand(i);
					// Broke bots are refilled to 100 big blinds, but only between games in the
					// lobby.
					if (s.Kind == SeatKind.Bot && s.Stack == 0 && Poker.Phase == PokerPhase.Waiting)
						s.Stack = Poker.BigBlind * 100;
				}
				Poker.Tick(dt, BotMove);
			}
			else if (Blackjack != null)
			{
				for (int i = 0; i < 4; i++)
				{
					var s = Blackjack.Seats[i];
					if (s.Kind == SeatKind.Player && s.Player != Me && !GameLobby.Online(s.Player) && !s.Leaving)
						Blackjack.Stand(i);
				}
				Blackjack.Tick(dt);
			}

			// the table put up where the chat can be seen, for as long as it has a seat to offer
			if (Open && PipeOk && now - _lastAd > AdEvery)
			{
				_lastAd = now;
				int seats = Poker != null ? Poker.Seated : Blackjack.Seated;
				int max = Poker != null ? 6 : 4;
				if (seats < max)
				{
					int stake = Poker != null ? Poker.BigBlind : Blackjack.MinBet;
					// The stake goes out as two bytes, low byte first, and 590 rebuilds it. 300 is
					// sent as 44, 1, which reads back as 44 + 256 = 300.
					PipeNet.Broadcast(Channel, Message(Ad, Game, TableId, new[] { (byte)(stake & 0xFF), (byte)((stake >> 8) & 0xFF), (byte)seats, (byte)max }));
				}
			}
			Publish();
		}

		private static double _botAt;
		private static string _botFor;

		/// <summary>One bot's move now, read once when the hand or what is on the table changes - not rolled again every frame.</summary>
		private static (byte action, int amount)? BotMove(int seat)
		{
			// The key changes whenever the hand, the seat, the board or the bet to match changes.
			// The first call for a new key only sets a 0.9 to 2.3 s delay.
			string situation = Poker.HandNo + ":" + seat + ":" + Poker.BoardCount + ":" + Poker.CurrentBet;
			if (_botFor != situation)
			{
				// shortly after it comes to the seat: a player being watched does not answer at once
				_botFor = situation;
				_botAt = Now + 0.9 + _random.NextDouble() * 1.4;
				return null;
			}
			if (Now < _botAt) return null;
			// Cleared after deciding, so if the same situation asks again, it waits a fresh delay.
			_botFor = null;
			return PokerBot.Decide(Poker, seat, Poker.Hole(seat), _random);
		}

		/// <summary>Everything that changed goes out to the seated - the whole table each time, but only when it HAS changed.</summary>
		private static void Publish()
		{
			if (Poker != null && Hosting)
			{
				if (Poker.Seq != _seenSeq)
				{
					_seenSeq = Poker.Seq;
					// read through the same bytes every other client gets, so the host's own screen can never disagree with theirs
					var shown = PokerTable.Read(Poker.Write(), 0);
					int me = Poker.SeatOf(Me);
					if (me >= 0 && Poker.Seats[me].Dealt && Poker.Phase != PokerPhase.Waiting)
					{
						MyHole[0] = Poker.Hole(me)[0];
						MyHole[1] = Poker.Hole(me)[1];
						MyHoleHand = Poker.HandNo;
					}
					Seen(shown);
				}
				if (Poker.Seq == _sentSeq) return;
				// Sends are throttled to one per 0.2 s, except at Showdown. A throttled change
				// keeps _sentSeq behind, so a later Publish still sends it.
				if (Open && PipeOk && (Now - _lastSent > 0.2 || Poker.Phase == PokerPhase.Showdown))
				{
					_lastSent = Now;
					_sentSeq = Poker.Seq;
					var state = Message(State, Game, TableId, Poker.Write());
					foreach (int to in Members()) PipeNet.SendTo(to, Channel, state);
					// Hole cards go out once per hand, once the deal is done, and only to other
					// players dealt in. The host's own cards are read directly.
					if (_sentHoles != Poker.HandNo && Poker.Phase > PokerPhase.Waiting && Poker.Phase <= PokerPhase.River)
					{
						_sentHoles = Poker.HandNo;
						for (int i = 0; i < 6; i++)
						{
							var s = Poker.Seats[i];
							if (s.Kind != SeatKind.Player || s.Player == Me || !s.Dealt) continue;
							var hole = Poker.Hole(i);
							// The hand number is sent low byte first, matching the read of Private.
							PipeNet.SendTo(s.Player, Channel, Message(Private, Game, TableId, new[] { (byte)(Poker.HandNo & 0xFF), (byte)(Poker.HandNo >> 8), hole[0], hole[1] }));
						}
					}
				}
				else if (!Open || !PipeOk)
					_sentSeq = Poker.Seq;
			}
			else if (Blackjack != null && Hosting)
			{
				if (Blackjack.Seq != _seenSeq || Blackjack.Seq != _sentSeq)
				{
					if (Blackjack.Seq != _seenSeq)
					{
						_seenSeq = Blackjack.Seq;
						Seen(BlackjackTable.Read(Blackjack.Write(), 0));
					}
					if (Blackjack.Seq == _sentSeq) return;
					if (Open && PipeOk && (Now - _lastSent > 0.2 || Blackjack.Phase == BlackjackPhase.Payout))
					{
						_lastSent = Now;
						_sentSeq = Blackjack.Seq;
						var state = Message(State, Game, TableId, Blackjack.Write());
						foreach (int to in Members()) PipeNet.SendTo(to, Channel, state);
					}
					else if (!Open || !PipeOk) _sentSeq = Blackjack.Seq;
				}
			}
		}

		private static IEnumerable<int> Members()
		{
			// ToList takes a snapshot of the seated players, leaving out this player.
			return Poker != null ? Poker.Seats.Where(s => s.Kind == SeatKind.Player && s.Player != Me).Select(s => s.Player).ToList()
				: (Blackjack != null ? Blackjack.Seats.Where(s => s.Kind == SeatKind.Player && s.Player != Me).Select(s => s.Player).ToList()
				: Enumerable.Empty<int>());
		}

		/// <summary>The hand turning over, or the table changing, wherever it happened - and the player's own money answering it.</summary>
		private static void Seen(PokerTable now)
		{
			var before = _pokerSeen;
			_pokerSeen = now;
			int me = now.SeatOf(Me);
			if (me >= 0)
			{
				var s = now.Seats[me];
				if (s.Dealt && now.HandNo != _startedHand && now.Phase >= PokerPhase.Preflop)
				{
					_startedHand = now.HandNo;
					// Blinds and bets already put in count as part of the starting stack. Stack
					// 900 plus 100 committed starts at 1000, and ending on 1150 settles +150.
					_stackAtStart = s.Stack + s.Committed;
				}
				// the hand turned over and the table pays - only when PLAYED AND PAID for, not just walked into, and only once per hand
				if (now.Phase == PokerPhase.Showdown && now.HandNo == _startedHand && _stackAtStart >= 0)
				{
					int change = s.Stack - _stackAtStart;
					CasinoWallet.Settle(true, change, s.Stack, Math.Sign(change));
					_stackAtStart = -1;
					if (s.Won > 0)
					{
						SoundEngine.PlaySound(SoundID.Grab);
						// Only a net-positive win of at least 20 big blinds is announced. With a
						// big blind of 50, that means 1000 or more.
						if (change > 0 && s.Won >= now.BigBlind * 20) CasinoNews.Won(CasinoGame.Poker, s.Won);
					}
				}
			}
			Describe(before, now);
			PokerChanged?.Invoke(before, now);
		}

		private static void Seen(BlackjackTable now)
		{
			var before = _blackjackSeen;
			_blackjackSeen = now;
			int me = now.SeatOf(Me);
			if (me >= 0)
			{
				var s = now.Seats[me];
				if (s.Hands.Count > 0 && now.RoundNo != _startedHand && now.Phase != BlackjackPhase.Betting)
				{
					_startedHand = now.RoundNo;
					_stackAtStart = s.Stack + s.Hands.Sum(h => h.Bet);
				}
				if (now.Phase == BlackjackPhase.Payout && now.RoundNo == _startedHand && _stackAtStart >= 0)
				{
					int change = s.Stack - _stackAtStart;
					CasinoWallet.Settle(false, change, s.Stack, Math.Sign(change));
					_stackAtStart = -1;
					// Any positive blackjack result is announced, with no threshold as there is
					// for poker.
					if (change > 0)
					{
						SoundEngine.PlaySound(SoundID.Grab);
						CasinoNews.Won(CasinoGame.Blackjack, change);
					}
				}
			}
			BlackjackChanged?.Invoke(before, now);
		}

		/// <summary>What changed at the table, as speech - a bot folding is not something that happens and goes unsaid.</summary>
		private static void Describe(PokerTable before, PokerTable now)
		{
			if (before == null) return;
			for (int i = 0; i < 6; i++)
			{
				var was = before.Seats[i];
				var is_ = now.Seats[i];
				if (is_.Empty || was.Kind != is_.Kind) continue;
				if (is_.LastAction == was.LastAction && is_.Bet == was.Bet && is_.Folded == was.Folded) continue;
				// Entering the hand, blinds and no action are not announced.
				if (is_.LastAction == (byte)PokerAct.None || is_.LastAction == (byte)PokerAct.WentIn || is_.LastAction == (byte)PokerAct.Blind) continue;
				string what = PokerAction.Name(is_.LastAction);
				if (is_.LastAction == (byte)PokerAct.Raised || is_.LastAction == (byte)PokerAct.Called
					|| is_.LastAction == (byte)PokerAct.Bet || is_.LastAction == (byte)PokerAct.AllIn)
					what = L10n.T(what) + " " + is_.Bet.ToString("N0");
				else what = L10n.T(what);
				Say(SeatName(is_) + ": " + what);
			}
			if (now.Phase == PokerPhase.Showdown && before.Phase != PokerPhase.Showdown)
			{
				var winners = now.Seats.Where(s => s.Won > 0).ToList();
				if (winners.Count > 0)
					Say(L10n.F("{0} wins {1}", string.Join(", ", winners.Select(SeatName)), winners.Sum(w => w.Won).ToString("N0"))
						+ (now.QuietWin || now.WinningScore == 0 ? "" : " (" + L10n.T(PokerHands.Name(now.WinningScore)) + ")"));
			}
		}

		private static void Say(string text)
		{
			Notice = text;
			NoticeAt = Now;
		}

		// ---- the wire ----

		private static byte[] Message(byte kind, CasinoGame game, byte table, byte[] payload = null)
		{
			var message = new byte[3 + (payload == null ? 0 : payload.Length)];
			message[0] = kind;
			message[1] = (byte)game;
			message[2] = table;
			payload?.CopyTo(message, 3);
			return message;
		}

		private static void OnMessage(PipeInbound m)
		{
			// The sender's own echoes and anything shorter than the 3-byte header are ignored. A
			// bad message is logged rather than thrown back into the pipe.
			if (m.Channel != Channel || m.Data == null || m.Data.Length < 3 || m.FromPlayer == Main.myPlayer || Main.gameMenu) return;
			try { Handle(m.FromPlayer, m.Data); }
			catch (Exception e) { ClientLog.LogException(e); }
		}

		private static void Handle(int from, byte[] d)
		{
			byte kind = d[0];
			var game = (CasinoGame)d[1];
			byte table = d[2];
			// Messages naming an unknown game are ignored.
			if (game != CasinoGame.Poker && game != CasinoGame.Blackjack) return;
			bool mine = AtTable && Game == game && TableId == table;

			switch (kind)
			{
				case Ad:
				{
					if (d.Length < 7) break;
					var ad = Ads.FirstOrDefault(a => a.Host == from && a.Id == table);
					bool fresh = ad == null;
					if (ad == null) { ad = new TableAd { Host = from, Id = table, Game = game }; Ads.Add(ad); }
					ad.Stake = d[3] | (d[4] << 8);
					ad.Seated = d[5];
					ad.Max = d[6];
					ad.Until = Now + AdLasts;
					// Each host:table pair is announced once, because _announced is never emptied.
					// A guest's own table is not announced again.
					if (fresh && (!mine || Hosting) && _announced.Add(from + ":" + table))
						CasinoNews.TableOpened(from, game, table, game == CasinoGame.Poker ? (ad.Stake / 2).ToString("N0") + "/" + ad.Stake.ToString("N0") : ad.Stake.ToString("N0") + "+");
					break;
				}
				case Closed:
				{
					Ads.RemoveAll(a => a.Host == from && a.Id == table);
					if (mine && !Hosting && from == Host)
					{
						Say(L10n.T("The host closed the table."));
						ClientChat.Info(L10n.F("{0} closed the {1} table.", GameLobby.Name(from), GameName(game)));
						Close();
					}
					break;
				}
				case Join:
				{
					// A join for a table this player is not hosting is answered with a refusal.
					if (!Hosting || !mine || d.Length < 7) { PipeNet.SendTo(from, Channel, Message(Refuse, game, table)); break; }
					OnJoin(from, BitConverter.ToInt32(d, 3));
					break;
				}
				case Refuse:
				{
					if (mine && !Hosting && from == Host) { ClientChat.Error(L10n.T("The table is full or closed.")); Close(); }
					break;
				}
				case Welcome:
				{
					if (mine && !Hosting && from == Host)
					{
						_lastHeard = Now;
						// Being welcomed clears the pending buy-in, which stops the 12-second
						// give-up in OnState.
						_joinChips = 0;
						ClientChat.Info(L10n.F("You sat at {0}'s {1} table.", GameLobby.Name(from), GameName(game)));
					}
					break;
				}
				case Leave:
				{
					if (!mine || !Hosting) break;
					if (Poker != null) { int seat = Poker.SeatOf(from); if (seat >= 0) Poker.Stand(seat); }
					else if (Blackjack != null) { int seat = Blackjack.SeatOf(from); if (seat >= 0) Blackjack.Stand(seat); }
					Publish();
					break;
				}
				case State:
				{
					if (!mine || Hosting || from != Host) break;
					_lastHeard = Now;
					OnState(d);
					break;
				}
				case Private:
				{
					if (mine && !Hosting && from == Host && d.Length >= 7)
					{
						MyHoleHand = (ushort)(d[3] | (d[4] << 8));
						MyHole[0] = d[5];
						MyHole[1] = d[6];
					}
					break;
				}
				case Action:
				{
					if (!Hosting || !mine || d.Length < 10) break;
					ushort hand = BitConverter.ToUInt16(d, 3);
					byte act = d[5];
					int amount = BitConverter.ToInt32(d, 6);
					if (Poker != null)
					{
						int seat = Poker.SeatOf(from);
						if (seat >= 0 && hand == Poker.HandNo) Poker.Act(seat, act, amount);
					}
					else if (Blackjack != null)
					{
						int seat = Blackjack.SeatOf(from);
						// a ready is taken whatever round it names
						if (seat >= 0 && (hand == Blackjack.RoundNo || act == BlackjackAction.Ready)) Blackjack.Act(seat, act, amount);
					}
					Publish();
					break;
				}
				case Rebuy:
				{
					if (!Hosting || !mine || d.Length < 7) break;
					// Rebuys from guests are clamped to 0 to 1,000,000.
					int amount = Math.Max(0, Math.Min(1000000, BitConverter.ToInt32(d, 3)));
					if (Poker != null)
					{
						int seat = Poker.SeatOf(from);
						// At poker, chips can only be added in the lobby, at showdown, or to a
						// seat not dealt into the current hand.
						if (seat >= 0 && (Poker.Phase == PokerPhase.Waiting || Poker.Phase == PokerPhase.Showdown || !Poker.Seats[seat].Dealt)) Poker.AddChips(seat, amount);
					}
					else if (Blackjack != null)
					{
						int seat = Blackjack.SeatOf(from);
						if (seat >= 0) Blackjack.AddChips(seat, amount);
					}
					Publish();
					break;
				}
			}
		}

		private static void OnJoin(int from, int buyIn)
		{
			// Buy-ins from guests are clamped to 1 to 1,000,000.
			buyIn = Math.Max(1, Math.Min(1000000, buyIn));
			int seat;
			if (Poker != null)
			{
				seat = Poker.SeatOf(from);
				if (seat < 0)
				{
					// a full table of bots: a friend sits down in place of one of them
					if (Poker.Seats.All(s => !s.Empty)) for (int i = Array.FindLastIndex(Poker.Seats, s => s.Kind == SeatKind.Bot && !s.Dealt); i >= 0; i = -1) Poker.Seats[i].Clear();
					seat = Poker.Sit(SeatKind.Player, from, 0, buyIn);
				}
			}
			else
			{
				seat = Blackjack.SeatOf(from);
				if (seat < 0) seat = Blackjack.Sit(SeatKind.Player, from, buyIn);
			}
			if (seat < 0)
			{
				PipeNet.SendTo(from, Channel, Message(Refuse, Game, TableId));
				return;
			}
			PipeNet.SendTo(from, Channel, Message(Welcome, Game, TableId, new[] { (byte)seat }));
			Say(L10n.F("{0} sat down.", GameLobby.Name(from)));
			// Resetting these makes the next Publish send the whole table straight away, so the
			// new member sees it.
			_sentSeq = 0;
			_lastSent = -1;
			Publish();
		}

		/// <summary>The host's table, on every seated screen: kept until a newer one says otherwise.</summary>
		private static void OnState(byte[] d)
		{
			if (Game == CasinoGame.Poker)
			{
				var now = PokerTable.Read(d, 3);
				// a late copy of an older table of the same hand is dropped
				if (Poker != null && Poker.HandNo == now.HandNo && unchecked((short)(now.Seq - Poker.Seq)) <= 0 && Poker.Seated > 0) return;
				Poker = now;
				if (now.SeatOf(Me) >= 0) _joinChips = 0;
				else if (_joinChips > 0 && Now - _joinedAt > 12) { Close(); return; }
				if (now.HandNo != MyHoleHand) MyHole[0] = MyHole[1] = 255;
				// Seen gets a second, separate read, so the table kept in Poker and the one
				// remembered as seen are different objects.
				Seen(PokerTable.Read(d, 3));
			}
			else
			{
				var now = BlackjackTable.Read(d, 3);
				if (Blackjack != null && Blackjack.RoundNo == now.RoundNo && unchecked((short)(now.Seq - Blackjack.Seq)) <= 0 && Blackjack.Seated > 0) return;
				Blackjack = now;
				Seen(BlackjackTable.Read(d, 3));
			}
		}

		private static double _lastAd;
		private static int _joinChips;
	}
}
