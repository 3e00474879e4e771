/*
 * Runs no-limit hold'em hands at a six-seat table that persists between hands. Tick drives the
 * phase machine: it deals once two eligible seats are waiting, asks bots or the clock for the seat
 * to act, and ends a hand after the showdown pause. Act checks an action, moves chips through Put,
 * then hands off to AfterFold or Advance, which passes the turn or closes the street through
 * NextStreet, DealStreet, RunOut and Showdown. Seats, blinds, board and betting fields are shared
 * state, and each change bumps Seq through Changed. Write and Read serialize the public state,
 * without hole cards, in one fixed byte order that both must keep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxbeLia.Casino
{
    public static class PokerAction
    {
        /// <summary>
        /// These byte values are kept in PokerSeat.LastAction and written as-is by Write, so
        /// renumbering them changes the serialized form.
        /// </summary>
        public const byte None = 0, Fold = 1, Check = 2, Call = 3, Bet = 4, Raise = 5, AllIn = 6, SmallBlind = 7, BigBlind = 8;

        /// <summary>
        /// None and any unknown code map to an empty string.
        /// </summary>
        public static string Name(byte action) => action switch
        {
            Fold => "Fold", Check => "Check", Call => "Call", Bet => "Bet", Raise => "Raise", AllIn => "All in",
            SmallBlind => "Small blind", BigBlind => "Big blind", _ => "",
        };
    }

    /// <summary>
    /// One seat's committed state. The hole cards live apart in the table and are copied into
    /// <see cref="Shown"/> only at a showdown.
    /// </summary>
    public sealed class PokerSeat
    {
        public SeatKind Kind;
        /// <summary>
        /// -1 marks a seat with no player; Write stores it as 0 and Read restores -1 for non-player
        /// seats.
        /// </summary>
        public int Player = -1;
        public int Bot;
        /// <summary>
        /// Chips behind, not counting what sits in Bet or Committed.
        /// </summary>
        public int Stack;
        public int Bet;               // chips put in this street
        public int Committed;         // chips put in this hand
        public bool Dealt;            // holds cards this hand
        public bool Folded;
        public bool AllIn;
        /// <summary>
        /// Advance treats a seat that has not acted as still owing a turn; a full raise clears this
        /// flag on every other seat that can act.
        /// </summary>
        public bool Acted;
        public bool SittingOut;
        public bool Leaving;          // stands when this hand ends
        public byte LastAction;
        /// <summary>
        /// Chips paid out this hand through Award; StartHand resets it.
        /// </summary>
        public int Won;
        /// <summary>
        /// 255 marks an unknown card. Showdown copies the hole cards here.
        /// </summary>
        public byte[] Shown = { 255, 255 };
        /// <summary>
        /// Reset by any non-fold action and by a re-buy.
        /// </summary>
        public int Timeouts;          // turns timed out in a row

        public bool Empty => Kind == SeatKind.Empty;
        /// <summary>
        /// A live seat holds undealt-free, unfolded cards and stays in the showdown even when all
        /// in.
        /// </summary>
        public bool Live => Kind != SeatKind.Empty && Dealt && !Folded;
        /// <summary>
        /// All-in seats are live but skipped when finding who acts.
        /// </summary>
        public bool CanAct => Live && !AllIn;

        /// <summary>
        /// Returns the seat to the empty state; a new Shown array replaces the old one.
        /// </summary>
        public void Clear()
        {
            Kind = SeatKind.Empty;
            Player = -1;
            Bot = 0;
            Stack = Bet = Committed = Won = Timeouts = 0;
            Dealt = Folded = AllIn = Acted = SittingOut = Leaving = false;
            LastAction = 0;
            Shown = new byte[] { 255, 255 };
        }
    }

    /// <summary>
    /// No-limit Texas hold'em, authoritative on the server. Betting state advances by a seat's action
    /// or by the clock running out on it. Players are seats at a long-lived table; hands are just
    /// played at it in between.
    /// </summary>
    public sealed class PokerTable
    {
        public const int MaxSeats = 6;
        /// <summary>
        /// Clock lengths in seconds: one turn, the pause after a showdown, and the shorter pause
        /// when everyone else folds.
        /// </summary>
        public const double TurnSeconds = 25, ShowdownSeconds = 5.5, QuietWinSeconds = 3;

        public readonly PokerSeat[] Seats = new PokerSeat[MaxSeats];
        public byte Id;
        public int SmallBlind = 5, BigBlind = 10;

        /// <summary>
        /// Act only accepts Preflop through River, so those phases must stay contiguous in that
        /// order.
        /// </summary>
        public PokerPhase Phase;
        /// <summary>
        /// -1 means none. Before the first hand Button is -1, so Next starts the button search at
        /// seat 0.
        /// </summary>
        public int Button = -1, ToAct = -1;
        /// <summary>
        /// MinRaise is the size of the last full raise on this street; CollectBets sets it back to
        /// the big blind.
        /// </summary>
        public int CurrentBet, MinRaise;
        /// <summary>
        /// 255 marks a board card not yet dealt.
        /// </summary>
        public readonly byte[] Board = { 255, 255, 255, 255, 255 };
        public int BoardCount;
        public ushort HandNo;
        public ushort Seq;
        public double Clock;          // seconds: to act, or until the next deal
        public bool QuietWin;         // everyone folded around, so no cards were shown
        /// <summary>
        /// Highest PokerHands.Best score among pot winners at the last showdown; 0 after a quiet
        /// win.
        /// </summary>
        public int WinningScore;
        /// <summary>
        /// Cards are drawn from the end of the list.
        /// </summary>
        private List<byte> _deck = new();
        /// <summary>
        /// Per-seat hole cards, kept out of Write so clients never receive them.
        /// </summary>
        private readonly byte[][] _hole = new byte[MaxSeats][];

        public PokerTable()
        {
            // Every seat and hole array is created up front, so no entry is ever null.
            for (int i = 0; i < MaxSeats; i++)
            {
                Seats[i] = new PokerSeat();
                _hole[i] = new byte[] { 255, 255 };
            }
        }

        /// <summary>
        /// Put adds to both Bet and Committed, so this already includes the current street. Finish
        /// zeroes Committed, so the pot reads 0 during the result pause.
        /// </summary>
        public int Pot => Seats.Sum(s => s.Committed);
        public int Seated => Seats.Count(s => !s.Empty);

        /// <summary>The table seat a player holds, or -1.</summary>
        public int SeatOf(int player) => Array.FindIndex(Seats, s => s.Kind == SeatKind.Player && s.Player == player);

        /// <summary>
        /// Returns the seat's own array, not a copy.
        /// </summary>
        public byte[] Hole(int seat) => _hole[seat];

        /// <summary>
        /// With CurrentBet 40 and the seat's Bet 10, the seat owes 30; a seat already level or
        /// above owes 0.
        /// </summary>
        public int ToCall(int seat) => Math.Max(0, CurrentBet - Seats[seat].Bet);

        /// <summary>Smallest legal raise-to for the seat to act: a full bet when it can, otherwise all in.</summary>
        public int MinRaiseTo(int seat) => Math.Min(CurrentBet + Math.Max(MinRaise, BigBlind), Seats[seat].Bet + Seats[seat].Stack);

        /// <summary>Largest: calling plus whatever is left behind — a short all-in below the minimum is allowed.</summary>
        public int MaxRaiseTo(int seat) => Seats[seat].Bet + Seats[seat].Stack;

        /// <summary>
        /// Clients can compare Seq to spot a new state; the ushort wraps.
        /// </summary>
        private void Changed() => Seq++;

        /// <summary>Seat a kind of player somewhere free, preferring a named number.</summary>
        public int Sit(SeatKind kind, int player, int bot, int stack, int preferred = -1)
        {
            // The preferred seat counts only when it is in range and empty; otherwise the first
            // empty seat is taken, or -1 when the table is full.
            int seat = preferred is >= 0 and < MaxSeats && Seats[preferred].Empty ? preferred : Array.FindIndex(Seats, s => s.Empty);
            if (seat < 0)
                return -1;
            // Clearing first drops anything left by the previous occupant.
            Seats[seat].Clear();
            Seats[seat].Kind = kind;
            Seats[seat].Player = player;
            Seats[seat].Bot = bot;
            Seats[seat].Stack = stack;
            Changed();
            return seat;
        }

        public void Stand(int seat)
        {
            PokerSeat s = Seats[seat];
            if (s.Empty)
                return;
            // A seat still in the hand folds now, and its chips stay in the pot.
            if (Phase != PokerPhase.Waiting && Phase != PokerPhase.Showdown && s.Live)
            {
                // EndHand clears seats marked Leaving, so the seat frees up after the hand.
                s.Leaving = true;
                // Going through Act on the seat's own turn also passes the turn or ends the hand.
                if (ToAct == seat)
                    Act(seat, PokerAction.Fold, 0);
                else
                {
                    // Not their turn, but their cards go in all the same.
                    s.Folded = true;
                    s.LastAction = PokerAction.Fold;
                    // If only one live seat remains, AfterFold awards the pot; otherwise the turn
                    // stays where it was.
                    if (Seats.Count(x => x.Live) == 1)
                        AfterFold();
                }
                Changed();
            }
            else if (Phase == PokerPhase.Showdown || Phase != PokerPhase.Waiting && s.Dealt)
            {
                // The seat folded earlier or the hand is in its result pause, so it is only marked
                // and cleared by EndHand.
                s.Leaving = true;
                Changed();
            }
            else
            {
                // Between hands or when not dealt in, the seat empties at once.
                s.Clear();
                Changed();
            }
        }

        /// <summary>Re-buy at the table: adds chips and brings the seat back in.</summary>
        public void AddChips(int seat, int chips)
        {
            PokerSeat s = Seats[seat];
            // Empty seats and non-positive amounts are ignored.
            if (s.Empty || chips <= 0)
                return;
            s.Stack += chips;
            // Re-buying brings a seat back in and forgets past timeouts.
            s.SittingOut = false;
            s.Timeouts = 0;
            Changed();
        }

        public void SetSittingOut(int seat, bool value)
        {
            // Only a real change bumps Seq.
            if (!Seats[seat].Empty && Seats[seat].SittingOut != value)
            {
                Seats[seat].SittingOut = value;
                Seats[seat].Timeouts = 0;
                Changed();
            }
        }

        /// <summary>Between hands: can this seat take the next one?</summary>
        private bool Eligible(PokerSeat s) => !s.Empty && !s.SittingOut && !s.Leaving && s.Stack > 0;

        /// <summary>
        /// Advance the table by <paramref name="seconds"/>. Bot decisions come from <paramref name="bot"/>.
        /// </summary>
        public void Tick(double seconds, Func<int, (byte action, int amount)?> bot)
        {
            // The clock never goes below zero.
            Clock = Math.Max(0, Clock - seconds);
            switch (Phase)
            {
                case PokerPhase.Waiting:
                    // Deals once two can play and the wait has run out.
                    if (Seats.Count(Eligible) >= 2)
                    {
                        // With two eligible seats the deal waits for the clock. With fewer, the
                        // clock is held at no less than 2, so a newly completed table waits about
                        // two seconds before dealing.
                        if (Clock <= 0)
                            StartHand();
                    }
                    else if (Clock < 2)
                        Clock = 2;
                    break;

                case PokerPhase.Showdown:
                    // The result pause has run out, so seats are tidied and the table goes back to
                    // waiting.
                    if (Clock <= 0)
                        EndHand();
                    break;

                default:
                    if (ToAct >= 0)
                    {
                        PokerSeat s = Seats[ToAct];
                        // Bots act on the tick they are asked, without waiting for the clock; an
                        // action Act rejects falls back to check, or fold if there is a bet.
                        if (s.Kind == SeatKind.Bot)
                        {
                            if (bot?.Invoke(ToAct) is var (action, amount) && !Act(ToAct, action, amount))
                                Act(ToAct, ToCall(ToAct) == 0 ? PokerAction.Check : PokerAction.Fold, 0);
                        }
                        else if (Clock <= 0)
                        {
                            // The seat is saved first because Act moves ToAct on.
                            int seat = ToAct;
                            s.Timeouts++;
                            Act(seat, ToCall(seat) == 0 ? PokerAction.Check : PokerAction.Fold, 0);
                            // Sitting out takes effect at the next deal, since Eligible excludes
                            // such seats.
                            if (Seats[seat].Timeouts >= 2)
                                Seats[seat].SittingOut = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>Next seat, starting after <paramref name="from"/>, that qualifies.</summary>
        private int Next(int from, Func<PokerSeat, bool> ok)
        {
            // Scans every seat once, wrapping, and checks `from` itself last. From seat 4 the
            // order is 5, 0, 1, 2, 3, 4.
            for (int step = 1; step <= MaxSeats; step++)
            {
                // A negative `from` becomes -1, so the first seat checked is 0.
                int seat = ((from < 0 ? -1 : from) + step + MaxSeats) % MaxSeats;
                if (ok(Seats[seat]))
                    return seat;
            }
            return -1;
        }

        private void StartHand()
        {
            List<int> dealt = Enumerable.Range(0, MaxSeats).Where(i => Eligible(Seats[i])).ToList();
            // Seats may have left since Tick counted them, so the count is checked again.
            if (dealt.Count < 2)
            {
                Phase = PokerPhase.Waiting;
                Changed();
                return;
            }

            HandNo++;
            QuietWin = false;
            WinningScore = 0;
            _deck = Cards.Shuffled(1);
            foreach (PokerSeat s in Seats)
            {
                s.Bet = s.Committed = s.Won = 0;
                s.Folded = s.AllIn = s.Acted = false;
                s.LastAction = 0;
                s.Shown = new byte[] { 255, 255 };
                // Only seats eligible now are dealt in; others stay out for the whole hand.
                s.Dealt = Eligible(s);
            }
            for (int i = 0; i < 5; i++)
                Board[i] = 255;
            BoardCount = 0;

            // Button advances; heads-up it posts the small blind, otherwise the seat after it does.
            Button = Next(Button, Eligible);
            // Heads-up, the button posts the small blind; otherwise the next dealt seat after the
            // button does.
            int smallSeat = dealt.Count == 2 ? Button : Next(Button, s => s.Dealt);
            int bigSeat = Next(smallSeat, s => s.Dealt);
            // Two passes deal one card at a time to each dealt seat, starting with the small
            // blind.
            for (int card = 0; card < 2; card++)
            {
                int seat = smallSeat;
                for (int n = 0; n < dealt.Count; n++)
                {
                    _hole[seat][card] = Draw();
                    seat = Next(seat, s => s.Dealt);
                }
            }

            // A short stack posts what it has and goes all in.
            Post(smallSeat, SmallBlind, PokerAction.SmallBlind);
            Post(bigSeat, BigBlind, PokerAction.BigBlind);
            // The bet to match is the full big blind even if the big blind seat posted less.
            CurrentBet = BigBlind;
            MinRaise = BigBlind;
            Phase = PokerPhase.Preflop;
            // Preflop action starts after the big blind; heads-up that is the button.
            ToAct = Next(bigSeat, s => s.CanAct);
            // Blinds count as not acted, so the big blind still gets to act when the action comes
            // back unraised.
            foreach (PokerSeat s in Seats)
                s.Acted = false;
            Clock = TurnSeconds;

            // If the blinds left nobody able to bet (short stacks), run it out right away.
            if (ToAct < 0 || Seats.Count(s => s.CanAct) == 0 || Seats.Count(s => s.CanAct) == 1 && Seats.Where(s => s.CanAct).All(s => s.Bet >= CurrentBet))
                RunOut();
            // Every path through a new hand bumps Seq once here.
            Changed();
        }

        private byte Draw()
        {
            // Takes the card at the end of the deck.
            byte card = _deck[_deck.Count - 1];
            _deck.RemoveAt(_deck.Count - 1);
            return card;
        }

        private void Post(int seat, int amount, byte action)
        {
            PokerSeat s = Seats[seat];
            // Posting never takes more than the stack.
            int chips = Math.Min(amount, s.Stack);
            s.Stack -= chips;
            s.Bet += chips;
            s.Committed += chips;
            s.LastAction = action;
            if (s.Stack == 0)
                s.AllIn = true;
        }

        /// <summary>
        /// Take a seat's action. Returns false if it isn't legal right now — amounts are the seat's total
        /// <see cref="PokerSeat.Bet"/> for the street after the action (raise-to).
        /// </summary>
        public bool Act(int seat, byte action, int amount)
        {
            // Only the seat whose turn it is may act, and only during a betting street.
            if (seat != ToAct || seat < 0 || Phase < PokerPhase.Preflop || Phase > PokerPhase.River)
                return false;
            PokerSeat s = Seats[seat];
            // Owed chips are measured before anything moves.
            int toCall = ToCall(seat);

            switch (action)
            {
                case PokerAction.Fold:
                    s.Folded = true;
                    break;

                case PokerAction.Check:
                    // Checking is only legal with nothing to call.
                    if (toCall != 0)
                        return false;
                    break;

                case PokerAction.Call:
                    // A call with nothing owed is recorded as a check.
                    if (toCall == 0)
                        action = PokerAction.Check;
                    else
                    {
                        // A short stack calls for less and goes all in. Owing 50 with 30 left puts
                        // in 30.
                        int call = Math.Min(toCall, s.Stack);
                        Put(s, call);
                        if (s.AllIn)
                            action = PokerAction.AllIn;
                    }
                    break;

                case PokerAction.Bet:
                case PokerAction.Raise:
                case PokerAction.AllIn:
                    {
                        // All in ignores the amount: the raise-to is the seat's bet plus its whole
                        // stack.
                        int to = action == PokerAction.AllIn ? s.Bet + s.Stack : amount;
                        int max = s.Bet + s.Stack;
                        // Raise-to amounts above the stack are cut to all in.
                        if (to > max)
                            to = max;
                        // A raise-to that does not top the current bet is only legal as an all-in
                        // call for less; CurrentBet stays and nobody gets to act again.
                        if (to <= CurrentBet)
                        {
                            // Not enough to raise: only an all in for a call or less is allowed.
                            if (action != PokerAction.AllIn)
                                return false;
                            Put(s, Math.Min(toCall, s.Stack));
                            action = PokerAction.AllIn;
                            break;
                        }
                        int raised = to - CurrentBet;
                        // With CurrentBet 20 and MinRaise 10, raising to 30 is full; raising to 25
                        // is legal only when it puts the seat all in.
                        bool full = raised >= Math.Max(MinRaise, BigBlind);
                        if (!full && to < max)
                            return false;
                        // Put moves only the difference between the seat's new total and what it
                        // already has in.
                        Put(s, to - s.Bet);
                        // A full raise reopens betting for everyone else. A short all-in does not,
                        // but it still lifts CurrentBet, so others owe the difference.
                        if (full)
                        {
                            MinRaise = raised; // the next raise must be at least this one again
                            foreach (PokerSeat other in Seats)
                                if (other != s && other.CanAct)
                                    other.Acted = false;
                        }
                        // CurrentBet is read before the update, so the first chips on a street are
                        // a Bet. Preflop it is already the big blind, so a preflop raise is never
                        // labelled Bet.
                        action = s.AllIn ? PokerAction.AllIn : CurrentBet == 0 ? PokerAction.Bet : PokerAction.Raise;
                        CurrentBet = to;
                        break;
                    }

                default:
                    // Unknown actions are rejected without touching any state.
                    return false;
            }

            s.Acted = true;
            s.LastAction = action;
            // A fold keeps the timeout count that Tick is building.
            if (action != PokerAction.Fold)
                s.Timeouts = 0;

            // Folding may end the hand; any other action just moves the turn on.
            if (action == PokerAction.Fold)
                AfterFold();
            else
                Advance();
            Changed();
            return true;
        }

        private static void Put(PokerSeat s, int chips)
        {
            // Chips are capped at the stack, and an emptied stack marks the seat all in.
            chips = Math.Min(chips, s.Stack);
            s.Stack -= chips;
            s.Bet += chips;
            s.Committed += chips;
            if (s.Stack == 0)
                s.AllIn = true;
        }

        private void AfterFold()
        {
            // When one live seat is left, it takes the whole pot without showing cards. Pot still
            // sums Committed after CollectBets, so it covers every street.
            if (Seats.Count(s => s.Live) == 1)
            {
                QuietWin = true;
                CollectBets();
                Award(Seats.First(s => s.Live), Pot);
                Finish(QuietWinSeconds);
            }
            else
                Advance();
        }

        /// <summary>Find who acts next, or close the street.</summary>
        private void Advance()
        {
            // The next seat that can act and either has not acted or owes chips. If none remains,
            // the street is over.
            int next = Next(ToAct, s => s.CanAct && (!s.Acted || s.Bet < CurrentBet));
            if (next >= 0)
            {
                ToAct = next;
                Clock = TurnSeconds;
                return;
            }
            NextStreet();
        }

        /// <summary>
        /// Committed is kept, because Pot and the side-pot split at showdown depend on it.
        /// </summary>
        private void CollectBets()
        {
            foreach (PokerSeat s in Seats)
            {
                s.Bet = 0;
                s.Acted = false;
            }
            CurrentBet = 0;
            MinRaise = BigBlind;
        }

        private void NextStreet()
        {
            CollectBets();
            // After the river's betting there is nothing left to deal.
            if (Phase == PokerPhase.River)
            {
                Showdown();
                return;
            }
            DealStreet();

            // With nobody able to bet there's nothing left to decide — run out the board.
            if (Seats.Count(s => s.CanAct) < 2)
            {
                // Fewer than two seats can still bet, so the remaining cards are dealt without
                // more turns.
                RunOut();
                return;
            }
            // After the flop, the first seat able to act after the button starts.
            ToAct = Next(Button, s => s.CanAct);
            Clock = TurnSeconds;
        }

        private void DealStreet()
        {
            // One card is burned before each street.
            _deck.RemoveAt(_deck.Count - 1); // burn
            int count = Phase == PokerPhase.Preflop ? 3 : 1;
            for (int i = 0; i < count; i++)
                Board[BoardCount++] = Draw();
            // DealStreet is only reached from Preflop, Flop or Turn, so the chain stops at River.
            Phase = Phase == PokerPhase.Preflop ? PokerPhase.Flop : Phase == PokerPhase.Flop ? PokerPhase.Turn : PokerPhase.River;
        }

        /// <summary>Everyone left can only stare at each other: deal the rest and show.</summary>
        private void RunOut()
        {
            // From StartHand this runs from Preflop and deals flop, turn and river back to back.
            CollectBets();
            while (Phase != PokerPhase.River)
                DealStreet();
            Showdown();
        }

        private void Showdown()
        {
            // Nobody acts during the showdown.
            ToAct = -1;
            List<int> live = Enumerable.Range(0, MaxSeats).Where(i => Seats[i].Live).ToList();
            var scores = new Dictionary<int, int>();
            foreach (int seat in live)
            {
                // Every live seat's hole cards become visible.
                Seats[seat].Shown = (byte[])_hole[seat].Clone();
                // Each hand is scored over hole cards plus the dealt board; a higher score wins.
                scores[seat] = PokerHands.Best(_hole[seat].Concat(Board.Take(BoardCount)).ToArray());
            }

            // Side pots: each level of contribution splits among the seats that invested at least that much.
            var levels = Seats.Where(s => s.Committed > 0).Select(s => s.Committed).Distinct().OrderBy(v => v).ToList();
            // Contributions 50, 100 and 100 give levels 50 and 100: 150 chips for the first level,
            // 100 for the second, which only the two 100s can win.
            int previous = 0;
            foreach (int level in levels)
            {
                int chips = 0;
                foreach (PokerSeat s in Seats)
                    chips += Math.Max(0, Math.Min(s.Committed, level) - previous);
                var contenders = live.Where(i => Seats[i].Committed >= level).ToList();
                previous = level;
                if (chips == 0)
                    continue;
                // If no live seat reached this level, the chips go back in equal shares to every
                // seat that put in at least that much.
                if (contenders.Count == 0)
                {
                    foreach (PokerSeat s in Seats.Where(s => s.Committed >= level))
                        s.Stack += chips / Math.Max(1, Seats.Count(x => x.Committed >= level));
                    continue;
                }
                int best = contenders.Max(i => scores[i]);
                var winners = contenders.Where(i => scores[i] == best).ToList();
                // Splitting 101 chips between two winners gives 50 each and leaves one odd chip.
                int share = chips / winners.Count, odd = chips - share * winners.Count;
                // The odd chip goes to the first winner after the button.
                int left = Next(Button, s => winners.Contains(Array.IndexOf(Seats, s)));
                foreach (int seat in winners)
                    Award(Seats[seat], share + (seat == left ? odd : 0));
                WinningScore = Math.Max(WinningScore, best);
            }
            // Committed is cleared once every level has been paid out.
            foreach (PokerSeat s in Seats)
                s.Committed = 0;
            Finish(ShowdownSeconds);
        }

        private static void Award(PokerSeat s, int chips)
        {
            // Won adds up what the seat collects from every level.
            s.Stack += chips;
            s.Won += chips;
        }

        /// <summary>Freeze the hand for everyone to see the result briefly.</summary>
        private void Finish(double seconds)
        {
            // Zeroing here makes Pot read 0 during the result pause.
            foreach (PokerSeat s in Seats)
            {
                s.Committed = 0;
                s.Bet = 0;
            }
            // Quiet wins also pause in the Showdown phase, which Tick counts down to EndHand.
            Phase = PokerPhase.Showdown;
            ToAct = -1;
            Clock = seconds;
        }

        /// <summary>Clear the seats of anyone leaving; players left without chips sit out.</summary>
        private void EndHand()
        {
            foreach (PokerSeat s in Seats)
            {
                // Seats marked Leaving are freed only now, after their chips are settled.
                if (s.Leaving)
                    s.Clear();
                else
                {
                    s.Dealt = false;
                    // Players left with no chips sit out until they re-buy; bots with no chips are
                    // kept out by Eligible instead.
                    if (s.Kind == SeatKind.Player && s.Stack == 0)
                        s.SittingOut = true;
                }
            }
            Phase = PokerPhase.Waiting;
            ToAct = -1;
            // Short pause before the next deal check.
            Clock = 1.5;
            Changed();
        }

        // -- wire / persistence ----------------------------------------------------------

        public byte[] Write()
        {
            using var mem = new MemoryStream();
            using var w = new BinaryWriter(mem);
            // This field order must match Read exactly.
            w.Write(Id);
            w.Write(Seq);
            w.Write(HandNo);
            // Blinds are stored as ushort, and Button and ToAct as sbyte so -1 survives.
            w.Write((ushort)SmallBlind);
            w.Write((ushort)BigBlind);
            w.Write((byte)Phase);
            w.Write((sbyte)Button);
            w.Write((sbyte)ToAct);
            w.Write(CurrentBet);
            w.Write(MinRaise);
            // The clock is sent as whole seconds rounded up and capped at 255.
            w.Write((byte)Math.Min(255, Math.Ceiling(Clock)));
            // Bit 0 is QuietWin; the board count sits in the bits above it.
            w.Write((byte)((QuietWin ? 1 : 0) | BoardCount << 1));
            w.Write(WinningScore);
            for (int i = 0; i < 5; i++)
                w.Write(Board[i]);
            foreach (PokerSeat s in Seats)
            {
                // An empty seat writes only its kind byte.
                w.Write((byte)s.Kind);
                if (s.Empty)
                    continue;
                // Non-player seats write 0 here; Read skips the byte for them.
                w.Write((byte)Math.Max(0, s.Player));
                w.Write((byte)s.Bot);
                w.Write(s.Stack);
                w.Write(s.Bet);
                w.Write(s.Committed);
                w.Write(s.Won);
                // Six seat flags are packed into one byte, one bit each.
                int flags = (s.Dealt ? 1 : 0) | (s.Folded ? 2 : 0) | (s.AllIn ? 4 : 0) | (s.Acted ? 8 : 0)
                          | (s.SittingOut ? 16 : 0) | (s.Leaving ? 32 : 0);
                w.Write((byte)flags);
                w.Write(s.LastAction);
                w.Write(s.Shown[0]);
                w.Write(s.Shown[1]);
            }
            w.Flush();
            return mem.ToArray();
        }

        /// <summary>
        /// Reads from offset to the end of the array, in Write's field order.
        /// </summary>
        public static PokerTable Read(byte[] data, int offset)
        {
            using var mem = new MemoryStream(data, offset, data.Length - offset);
            using var r = new BinaryReader(mem);
            var t = new PokerTable
            {
                Id = r.ReadByte(), Seq = r.ReadUInt16(), HandNo = r.ReadUInt16(), SmallBlind = r.ReadUInt16(),
                BigBlind = r.ReadUInt16(), Phase = (PokerPhase)r.ReadByte(), Button = r.ReadSByte(), ToAct = r.ReadSByte(),
                CurrentBet = r.ReadInt32(), MinRaise = r.ReadInt32(), Clock = r.ReadByte(),
            };
            byte info = r.ReadByte();
            t.QuietWin = (info & 1) != 0;
            // The board count is capped at 5, the size of Board.
            t.BoardCount = Math.Min(5, info >> 1);
            t.WinningScore = r.ReadInt32();
            for (int i = 0; i < 5; i++)
                t.Board[i] = r.ReadByte();
            foreach (PokerSeat s in t.Seats)
            {
                s.Kind = (SeatKind)r.ReadByte();
                if (s.Empty)
                    continue;
                // The player byte is always present; it is kept only for player seats and skipped
                // for the rest.
                s.Player = s.Kind == SeatKind.Player ? r.ReadByte() : -1;
                if (s.Kind != SeatKind.Player)
                    r.ReadByte();
                s.Bot = r.ReadByte();
                s.Stack = r.ReadInt32();
                s.Bet = r.ReadInt32();
                s.Committed = r.ReadInt32();
                s.Won = r.ReadInt32();
                int flags = r.ReadByte();
                s.Dealt = (flags & 1) != 0;
                s.Folded = (flags & 2) != 0;
                s.AllIn = (flags & 4) != 0;
                s.Acted = (flags & 8) != 0;
                s.SittingOut = (flags & 16) != 0;
                s.Leaving = (flags & 32) != 0;
                s.LastAction = r.ReadByte();
                s.Shown = new[] { r.ReadByte(), r.ReadByte() };
            }
            // Hole cards are not in the stream, so a table built here keeps 255 for every hole
            // card.
            return t;
        }
    }
}
