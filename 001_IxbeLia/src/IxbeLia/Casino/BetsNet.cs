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
    /// Many players at one table, one wheel or one race together, over the same
    /// pipe the dice ride.  A table is hosted by whoever started it: the host
    /// advertises it, runs the clock, spins and hands out the number every screen
    /// plays the round from.  Joiners send a request and follow the host's state.
    /// When the host leaves, the table falls to the one who has been waiting
    /// longest.  Every client pays its own bets from the number the round ran on.
    /// </summary>
    public static class BetsNet
    {
        public const byte Channel = 80;

        const byte Ad = 1;
        const byte Closed = 2;
        const byte Join = 3;
        const byte Leave = 4;
        const byte State = 5;
        const byte Move = 6;
        const byte MyBets = 7;

        const double AdEvery = 5;
        /// <summary>
        /// Longer than two AdEvery periods, so one lost advert is not fatal.
        /// </summary>
        const double AdLasts = 14;            // a silent table falls off any list in this
        const double HostSilence = 15;        // nothing from the host this long and they've gone
        const double Heartbeat = 6;

        /// <summary>The game at our table.</summary>
        public static CasinoGame Game;
        /// <summary>Are we at a table at all.</summary>
        public static bool AtTable;
        /// <summary>Is the wheel ours.</summary>
        public static bool Hosting;
        public static byte TableId;
        public static ushort Round;
        public static BetsPhase Phase;
        /// <summary>When the run started, on our clock, for whoever arrived late.</summary>
        public static double RunStart;

        public static readonly List<BetsAd> Ads = new List<BetsAd>();
        public static int Host = -1;
        /// <summary>Everyone at our table but us, in the order they sat down.</summary>
        public static readonly List<int> Members = new List<int>();

        /// <summary>Our clock: when betting closes, when the ball stops, when to move on.</summary>
        public static double Ends = double.MaxValue;

        public static readonly List<int> History = new List<int>();
        /// <summary>This round: our own bets, by spot.</summary>
        public static readonly Dictionary<ulong, int> Mine = new Dictionary<ulong, int>();
        /// <summary>Last round's, for putting them back down.</summary>
        public static readonly Dictionary<ulong, int> Last = new Dictionary<ulong, int>();
        /// <summary>Everyone else's own chips this round, as they sent them.</summary>
        public static readonly Dictionary<int, Dictionary<ulong, int>> Others = new Dictionary<int, Dictionary<ulong, int>>();

        /// <summary>The seed this round was started from.</summary>
        public static int Seed;
        /// <summary>The number the wheel has landed on, on every screen at the table.</summary>
        public static int Outcome;
        public static HorseRace Race;
        public static long LastPayout;
        public static long LastStake;

        static readonly List<(ulong spot, int amount)> _undo = new List<(ulong spot, int amount)>();
        static double _lastAd = -100;
        static double _lastState = -100;
        static double _lastBets = -100;
        static bool _paid = true;
        static bool _hooked;
        static double _lastHeard;
        static bool _betsChanged;
        static bool _joined;
        static double _joinedAt;

        /// <summary>Raised only when our own bets have been paid for this round.</summary>
        public static event Action RoundPaid;

        static double Now => GameArt.Now;
        static bool PipeOk => Main.netMode == 1 && PipeNet.Enabled && PipeNet.Ready;
        public static int Me => Main.myPlayer;

        /// <summary>The seconds a round is given, which a roulette wheel and a
        /// race of horses do not share.</summary>
        public static double BettingSeconds => Game == CasinoGame.Horses ? 40 : 30;
        public static double RunSeconds => Game == CasinoGame.Horses ? 25 : 10;
        public static double ResultSeconds => Game == CasinoGame.Horses ? 8 : 6;

        /// <summary>True when no one else is at the table.</summary>
        public static bool Alone => Members.Count == 0;
        /// <summary>
        /// Summed as long so many large bets cannot overflow an int.
        /// </summary>
        public static long Staked => Mine.Values.Sum(v => (long)v);
        public static bool CanBet => AtTable && Phase == BetsPhase.Betting && (Hosting || _joined);
        /// <summary>True while a late joiner is waiting for the round to come over.</summary>
        public static bool Waiting => AtTable && !Hosting && !_joined;
        /// <summary>What the clock has left, or <c>-1</c> with no clock running.</summary>
        public static double SecondsLeft => Ends == double.MaxValue ? -1 : Math.Max(0, Ends - Now);

        // Joining and leaving.

        /// <summary>Take a table for the game — the first advertised one whose
        /// host is still here, else one of our own.  Any table we were at is
        /// left first, and its bets with it.</summary>
        public static void Enter(CasinoGame game)
        {
            // Entering the same game again keeps the seat.
            if (AtTable && Game == game) return;
            Exit();
            Game = game;
            AtTable = true;
            // Last goes too, so Repeat never replays another table's bets.
            Mine.Clear(); Last.Clear(); Others.Clear(); History.Clear(); _undo.Clear();
            // Nothing is owed from the start, so an Exit before any run pays nothing.
            _paid = true; LastPayout = 0; LastStake = 0;

            BetsAd seat = PipeOk ? Ads.FirstOrDefault(a => a.Game == game && GameLobby.Online(a.Host)) : null;
            if (seat != null) JoinAd(seat);
            else
            {
                Hosting = true;
                Host = Me;
                TableId = (byte)(1 + BetsDice.Next(255));
                Members.Clear();
                Round = (ushort)BetsDice.Next(1000);
                NewRound();
                _lastAd = -100;      // put the paper up straight away
            }
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        static void JoinAd(BetsAd ad)
        {
            Hosting = false;
            Host = ad.Host;
            TableId = ad.Id;
            Members.Clear();
            _joined = false;
            _joinedAt = Now;
            _lastHeard = Now;
            Phase = BetsPhase.Betting;
            Ends = double.MaxValue;
            PipeNet.SendTo(Host, Channel, Message(Join, Game, TableId));
        }

        public static void Exit()
        {
            if (!AtTable) return;
            // Bets still open go back; a round already run is paid.
            if (Phase == BetsPhase.Betting) RefundAll(); else Pay();
            if (PipeOk)
            {
                if (Hosting)
                {
                    // Every member is told the same successor, chosen by seating order.
                    int next = NextHost();
                    if (next >= 0)
                        foreach (int p in Members) PipeNet.SendTo(p, Channel, Message(Move, Game, TableId, new[] { (byte)next }));
                    else
                        PipeNet.Broadcast(Channel, Message(Closed, Game, TableId));
                }
                else if (GameLobby.Online(Host))
                    PipeNet.SendTo(Host, Channel, Message(Leave, Game, TableId));
            }
            AtTable = false;
            Hosting = false;
            Host = -1;
            Members.Clear();
            Others.Clear();
            Race = null;
            SoundEngine.PlaySound(SoundID.MenuClose);
        }

        // Putting chips down.

        public static bool Place(ulong key, int amount)
        {
            if (!CanBet || amount <= 0) return false;
            CasinoWallet.GiftIfBroke(10);
            // A bet larger than the free funds is cut down: 500 asked with 120 free places 120.
            amount = (int)Math.Min(amount, CasinoWallet.Free);
            if (amount <= 0 || !CasinoWallet.ChargeBet(amount)) return false;     // a bet you cannot cover has no place to go
            Mine.TryGetValue(key, out int have);
            Mine[key] = have + amount;
            _undo.Add((key, amount));
            _betsChanged = true;
            SoundEngine.PlaySound(SoundID.CoinPickup);
            return true;
        }

        /// <summary>Take back the last chip put down this round, if the wheel has
        /// not yet been spun.</summary>
        public static void Undo()
        {
            if (!CanBet || _undo.Count == 0) return;
            (ulong spot, int amount) = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            if (Mine.TryGetValue(spot, out int have))
            {
                // Never refund more than the spot still holds.
                int back = Math.Min(have, amount);
                CasinoWallet.RefundBet(back);
                if (have - back > 0) Mine[spot] = have - back;
                else Mine.Remove(spot);
                _betsChanged = true;
            }
        }

        /// <summary>Pick one spot up entirely.</summary>
        public static void Remove(ulong key)
        {
            if (!CanBet || !Mine.TryGetValue(key, out int have)) return;
            CasinoWallet.RefundBet(have);
            Mine.Remove(key);
            // A stale undo entry for this spot would otherwise refund part of a later bet on it.
            _undo.RemoveAll(u => u.spot == key);
            _betsChanged = true;
        }

        public static void ClearBets()
        {
            if (CanBet) RefundAll();
        }

        public static void Repeat()
        {
            if (!CanBet) return;
            // Each spot goes through Place, so a repeat may be partial when funds run short.
            foreach (KeyValuePair<ulong, int> p in Last.ToArray()) Place(p.Key, p.Value);
        }

        static void RefundAll()
        {
            foreach (int v in Mine.Values) CasinoWallet.RefundBet(v);
            Mine.Clear();
            _undo.Clear();
            _betsChanged = true;
        }

        /// <summary>Start the wheel now rather than waiting out the timer.</summary>
        public static void Go()
        {
            if (Hosting && Phase == BetsPhase.Betting) StartRun();
        }

        // The round.

        static void NewRound()
        {
            Round++;
            Phase = BetsPhase.Betting;
            // With nobody else here the round has no clock; HostTick starts one when someone
            // joins.
            Ends = Alone ? double.MaxValue : Now + BettingSeconds;
            Seed = BetsDice.Seed();
            Outcome = 0;
            OnNewRound();
            SendState();
        }

        /// <summary>New round, new board — a fresh race rather than last round's,
        /// and nobody's chips carried over.</summary>
        static void OnNewRound()
        {
            // The race is built from the seed, so screens with the same seed get the same field.
            Race = Game == CasinoGame.Horses ? new HorseRace(Seed) : null;
            Others.Clear();
            _undo.Clear();
            _paid = true;
        }

        /// <summary>Spin the wheel, then tell the table the number it landed on
        /// so every screen runs the same round from it.</summary>
        static void StartRun()
        {
            Phase = BetsPhase.Running;
            Ends = Now + RunSeconds;
            RunStart = Now;
            // For horses the outcome is a fresh seed the race runs from, not a place.
            Outcome = Game == CasinoGame.Roulette ? Roulette.Spin() : BetsDice.Seed();
            OnRun();
            SendState();
        }

        /// <summary>The running phase starts from the same number on every screen
        /// that has had the round — the ball moves and the horses race off the
        /// same opening.</summary>
        static void OnRun()
        {
            // The only place _paid is cleared, so Pay settles only a round whose run has started.
            _paid = false;
            _undo.Clear();
            Race?.Run(Outcome);
            SoundEngine.PlaySound(SoundID.Grab);
        }

        static void ToResult()
        {
            Phase = BetsPhase.Result;
            Ends = Now + ResultSeconds;
            Pay();
        }

        /// <summary>Pay our own bets for the round on our own screen; every
        /// player at the table settles their own.</summary>
        static void Pay()
        {
            if (_paid) return;
            _paid = true;
            // Newest first, the 14 most recent: the winning number or the first horse home.
            History.Insert(0, Game == CasinoGame.Roulette ? Outcome : (Race?.Order?[0] ?? 0));
            if (History.Count > 14) History.RemoveAt(History.Count - 1);
            long stake = Staked;
            long total = 0, best = 0;
            foreach (KeyValuePair<ulong, int> p in Mine)
            {
                long payout = Game == CasinoGame.Roulette
                    ? Roulette.Payout(p.Key, p.Value, Outcome)
                    : (Race?.Payout(p.Key, p.Value) ?? 0);
                total += payout;
                if (payout > best) best = payout;
            }
            LastStake = stake;
            LastPayout = total;
            // Last is kept when we sat a round out, so Repeat still has something to put back.
            if (stake > 0)
            {
                Last.Clear();
                foreach (KeyValuePair<ulong, int> p in Mine) Last[p.Key] = p.Value;
                CasinoWallet.BetResult(stake, total);
                if (total > stake)
                {
                    SoundEngine.PlaySound(SoundID.CoinPickup);
                    int winner = Game == CasinoGame.Roulette ? Outcome : (Race?.Order?[0] ?? 0);
                    CasinoNews.Won(Game, total - stake, winner);
                }
            }
            Mine.Clear();
            _betsChanged = true;
            RoundPaid?.Invoke();
        }

        // The loop.  Every screen looks at our table every frame; only the
        // host keeps the clock.

        public static void Update()
        {
            if (!_hooked)
            {
                _hooked = true;
                PipeNet.OnMessage += OnMessage;
            }

            // Adverts every 5 s, each lasting 14 s: one lost advert keeps a table listed, two in a
            // row drop it.
            Ads.RemoveAll(a => Now > a.Until || !GameLobby.Online(a.Host));

            // Leaving the world takes us off the table, and forgets every table
            // we had heard of.
            if (Main.gameMenu) { Exit(); Ads.Clear(); return; }
            if (!AtTable) return;

            if (Hosting) HostTick(); else MemberTick();

            // Our own bets go out to the table, at most once a second.
            if (_betsChanged && PipeOk && Now - _lastBets > 1) { _betsChanged = false; _lastBets = Now; PipeNet.Broadcast(Channel, Message(MyBets, Game, TableId, PackBets())); }
        }

        static void HostTick()
        {
            // Anyone who has dropped off the world leaves the table.
            if (Members.RemoveAll(p => !GameLobby.Online(p)) > 0) SendState();

            if (Phase == BetsPhase.Betting && Alone)
            {
                // Nobody to keep time for — the wheel waits for someone to walk
                // over rather than running a round nobody can see.
                Ends = double.MaxValue;
            }
            else if (Phase == BetsPhase.Betting && Ends == double.MaxValue)
            {
                Ends = Now + BettingSeconds;
                SendState();
            }

            if (Now >= Ends)
            {
                switch (Phase)
                {
                    case BetsPhase.Betting: StartRun(); break;
                    // ToResult sends nothing itself; the members need the result clock.
                    case BetsPhase.Running: ToResult(); SendState(); break;
                    default: NewRound(); break;
                }
            }

            // The paper on the wall — so the next of us who wants a game can see
            // one is being had, and how many are at it.
            if (PipeOk && Now - _lastAd > AdEvery)
            {
                _lastAd = Now;
                // Counts the host too, capped to fit one byte.
                PipeNet.Broadcast(Channel, Message(Ad, Game, TableId, new[] { (byte)Math.Min(255, Members.Count + 1) }));
            }
            // Heartbeat (6 s) is well inside HostSilence (15 s), so members still hear the host
            // when one state is lost.
            if (PipeOk && !Alone && Now - _lastState > Heartbeat) SendState();
        }

        static void MemberTick()
        {
            // Once the run is over on our own clock, settle; the host's state
            // moves us on to the next round.
            if (Phase == BetsPhase.Running && Now >= Ends) ToResult();

            // A join the host never answered within Heartbeat leaves us hosting our own table.
            if (!_joined && Now - _joinedAt > Heartbeat) { TakeOver(); return; }   // nobody answered

            // Losing the pipe counts as losing the host; next is then -1 and we keep the table
            // ourselves.
            if (!GameLobby.Online(Host) || Now - _lastHeard > HostSilence || !PipeOk)
            {
                // The host has gone.  The wheel falls to whoever has been here
                // longest, and if it is us, we carry on from where they were.
                int next = PipeOk ? NextHost() : -1;
                // The new host is not a member of their own table. _lastHeard is reset so they get
                // a full HostSilence before being judged gone.
                if (next < 0 || next == Me) TakeOver(); else { Members.Remove(next); Host = next; _lastHeard = Now; }
            }
        }

        /// <summary>Who among us has been at the table longest and is still
        /// here.  Joiners are added in the order they arrived, so that is the
        /// list's order.</summary>
        static int NextHost()
        {
            // On a joiner's screen Members is the host's list and includes us, so we count as
            // present without an online check.
            foreach (int p in Members) if (p == Me || GameLobby.Online(p)) return p;
            return -1;
        }

        static void TakeOver()
        {
            // A round that already ran is settled before the table restarts.
            Pay();
            Hosting = true;
            Host = Me;
            _joined = true;
            // The member list came from the host's state and has us in it.
            Members.Remove(Me);
            _lastAd = -100;
            // Bets put down while Betting were never paid (_paid is true), so they stay charged on
            // their spots in the round we start. The undo list is cleared, so they can be removed
            // but not undone.
            if (Mine.Count > 0 && Phase == BetsPhase.Betting)
            {
                var spots = new Dictionary<ulong, int>(Mine);
                NewRound();
                foreach (KeyValuePair<ulong, int> p in spots) Mine[p.Key] = p.Value;
            }
            else NewRound();
        }

        // ------------------------------------------------------------ wire

        static byte[] Message(byte kind, CasinoGame game, byte table, byte[] payload = null)
        {
            var data = new byte[3 + (payload != null ? payload.Length : 0)];
            data[0] = kind;
            data[1] = (byte)game;
            data[2] = table;
            payload?.CopyTo(data, 3);
            return data;
        }

        static byte[] PackBets()
        {
            // Round goes low byte first, then up to 12 spots with the largest amounts, 12 bytes
            // each (8 for the spot, 4 for the amount). That is 147 bytes of payload at most.
            var p = new List<byte> { (byte)(Round & 0xff), (byte)(Round >> 8) };
            List<KeyValuePair<ulong, int>> sent = Mine.OrderByDescending(b => b.Value).Take(12).ToList();
            p.Add((byte)sent.Count);
            foreach (KeyValuePair<ulong, int> b in sent) { p.AddRange(BitConverter.GetBytes(b.Key)); p.AddRange(BitConverter.GetBytes(b.Value)); }
            return p.ToArray();
        }

        /// <summary>What every screen at the table needs to agree on: the round,
        /// the phase and its clock, the number every screen must run its game
        /// from, and who else is sitting at the table.</summary>
        static void SendState()
        {
            _lastState = Now;
            if (!PipeOk || Alone) return;      // nobody there to tell
            // The clock goes out in tenths of a second in a ushort. 6000 s (60000 tenths) means no
            // clock, and the reader turns anything at or above 6000 back into MaxValue. 12.34 s
            // goes out as 123 and comes back as 12.3 s.
            double left = Ends == double.MaxValue ? 6000 : Math.Max(0, Ends - Now);
            // Layout after the three-byte header: round at bytes 3 and 4, phase at 5, clock at 6
            // and 7, seed at 8 to 11, outcome at 12 to 15, member count at 16, then one byte per
            // member from 17.
            var p = new List<byte> { (byte)(Round & 0xff), (byte)(Round >> 8), (byte)Phase };
            p.AddRange(BitConverter.GetBytes((ushort)Math.Min(60000, left * 10)));
            p.AddRange(BitConverter.GetBytes(Seed));
            p.AddRange(BitConverter.GetBytes(Outcome));
            p.Add((byte)Members.Count);
            p.AddRange(Members.Select(m => (byte)m));
            byte[] msg = Message(State, Game, TableId, p.ToArray());
            foreach (int m in Members) PipeNet.SendTo(m, Channel, msg);
        }

        static void OnMessage(PipeInbound m)
        {
            // Three bytes are needed for the header Handle reads; our own broadcasts are ignored.
            if (m.Channel != Channel || m.Data == null || m.Data.Length < 3 || m.FromPlayer == Me || Main.gameMenu) return;
            // A malformed packet is logged rather than thrown into the frame.
            try { Handle(m.FromPlayer, m.Data); }
            catch (Exception e) { ClientLog.LogException(e); }
        }

        static void Handle(int from, byte[] d)
        {
            byte kind = d[0]; var game = (CasinoGame)d[1]; byte table = d[2];
            // Game bytes we do not play are ignored.
            if (game != CasinoGame.Roulette && game != CasinoGame.Horses) return;
            bool ours = AtTable && Game == game && TableId == table;

            switch (kind)
            {
                case Ad: OnAd(from, game, table, d); break;

                case Closed: Ads.RemoveAll(a => a.Host == from && a.Id == table); break;

                case Join:
                    if (Hosting && ours)
                    {
                        // A repeated join only resends state.
                        if (!Members.Contains(from))
                        {
                            Members.Add(from);
                            CasinoNet.Tell(L10n.F("{0} came to the table.", GameLobby.Name(from)));
                        }
                        SendState();
                    }
                    break;

                case Leave:
                    if (Hosting && ours && Members.Remove(from)) { Others.Remove(from); SendState(); }
                    break;

                case State:
                    if (ours && !Hosting && d.Length >= 16) OnState(from, d);
                    break;

                case Move:
                    if (ours && !Hosting && from == Host && d.Length >= 4)
                    {
                        int next = d[3];
                        bool member = Members.Remove(next);
                        Host = next;
                        _lastHeard = Now;
                        if (next == Me) TakeOver();
                        else if (!member)
                        {
                            // A host that moved to another table hands us to that table's host.
                            BetsAd to = Ads.FirstOrDefault(a => a.Host == next && a.Game == Game && a.Id != TableId);
                            if (to != null)
                            {
                                if (Phase == BetsPhase.Betting) RefundAll(); else Pay();
                                JoinAd(to);
                            }
                        }
                    }
                    break;

                case MyBets:
                    // Bets carrying another round's number are ignored, so late packets never show
                    // last round's chips.
                    if (ours && d.Length >= 6 && BitConverter.ToUInt16(d, 3) == Round)
                    {
                        var bets = new Dictionary<ulong, int>();
                        int count = d[5];
                        // Entries cut short by the packet's end are dropped rather than read past
                        // it. A count of 2 needs 30 bytes.
                        for (int i = 0; i < count && 6 + i * 12 + 12 <= d.Length; i++)
                            bets[BitConverter.ToUInt64(d, 6 + i * 12)] = BitConverter.ToInt32(d, 14 + i * 12);
                        Others[from] = bets;
                    }
                    break;
            }
        }

        // The paper on the wall.  One per table, kept fresh by the host.

        static void OnAd(int from, CasinoGame game, byte table, byte[] d)
        {
            BetsAd ad = Ads.FirstOrDefault(a => a.Host == from && a.Game == game);
            // Announce a table only the first time it is seen, not on every refresh of its advert.
            bool first = ad == null && !Ads.Any(a => a.Game == game && a.Id == table);
            if (ad == null) { ad = new BetsAd { Host = from, Game = game }; Ads.Add(ad); }
            ad.Id = table;
            ad.Players = d.Length > 3 ? d[3] : 1;
            ad.Until = Now + AdLasts;

            if (AtTable && Game == game)
            {
                // Our own host's advert counts as hearing from them.
                if (TableId == table) { _lastHeard = Now; return; }      // it is ours

                // Two tables for the same game: the one hosted by the lower
                // player number keeps going, and ours moves over to it.
                if (Hosting && from < Me)
                {
                    foreach (int p in Members) PipeNet.SendTo(p, Channel, Message(Move, Game, TableId, new[] { (byte)from }));
                    // Settle as Exit does before joining the other table.
                    if (Phase == BetsPhase.Betting) RefundAll(); else Pay();
                    JoinAd(ad);
                }
            }
            else if (first) CasinoNews.TableOpened(from, game, table, "");
        }

        static void OnState(int from, byte[] d)
        {
            _lastHeard = Now;
            _joined = true;
            // The guest may have been promoted without the Move having arrived.
            if (from != Host) { Members.Remove(from); Host = from; }

            ushort round = BitConverter.ToUInt16(d, 3);
            var phase = (BetsPhase)d[5];
            double left = BitConverter.ToUInt16(d, 6) / 10.0;
            int seed = BitConverter.ToInt32(d, 8);
            int outcome = BitConverter.ToInt32(d, 12);

            Members.Clear();
            int n = d[16];
            for (int i = 0; i < n && 17 + i < d.Length; i++) Members.Add(d[17 + i]);

            // A new round number, or a horse game with no race built yet, settles the old round
            // and rebuilds the race from the host's seed, so every screen starts from the same
            // field.
            if (round != Round || (Race == null && Game == CasinoGame.Horses))
            {
                Pay();
                Round = round;
                Seed = seed;
                OnNewRound();
                Phase = BetsPhase.Betting;
            }

            // Read after any reset above, so a joiner arriving mid-run still counts as coming from
            // Betting and runs OnRun.
            BetsPhase was = Phase;
            Outcome = outcome;
            if (phase != BetsPhase.Betting && was == BetsPhase.Betting)
            {
                // The wheel was moving before we could see it — start at the
                // position it has reached rather than at the beginning.
                RunStart = Now - Math.Max(0, phase == BetsPhase.Running ? RunSeconds - left : RunSeconds);
                OnRun();
            }
            // Skip taking the host's phase when we have already reached Result on our own clock
            // and the host still says Running; the phase would otherwise step back and the clock
            // restart.
            if (phase != BetsPhase.Running || was != BetsPhase.Result)
            {
                Phase = phase;
                Ends = left >= 6000 ? double.MaxValue : Now + left;
            }
            // Pay is guarded by _paid, so repeated Result states settle only once.
            if (Phase == BetsPhase.Result) Pay();
        }
    }

    /// <summary>
    /// The smallest bet and the chip values offered at the live tables.
    /// </summary>
    public static class BetsLimits
    {
        public const int Least = 10;
        /// <summary>The buttons in the field's corner — small, then worth having.</summary>
        public static readonly int[] Chips = { 10, 50, 100, 500, 1000 };
    }
}
