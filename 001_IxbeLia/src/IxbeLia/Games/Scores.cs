/*
 * Keeps per-game leader boards in memory, stores them in a JSON file, and swaps entries with other
 * clients over a pipe channel. Local results from Submit, RecordMatch and RecordCasino write this
 * client's own entry, call Changed to bump Version and schedule a save, then broadcast a one-entry
 * message. Incoming messages are parsed by OnMessage and folded in by Merge, while OnPeer sends a
 * newly seen peer whatever changed since that peer was last synced. Most entry points call Load
 * first, which reads the file only once. Update must run to subscribe the handlers and flush the
 * delayed save, and the global board is derived from the game boards by weights and cached against
 * Version.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using IxbeLia.Core;
using IxbeLia.Identity;
using IxbeLia.Languages;
using IxbeLia.Net.Pipe;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Games
{
    // The leader boards of the client's games. Never server state: each client
    // keeps its own books on disk and merges what the pipe brings from others.
    // Synced incrementally with whoever signs on; the global board is
    // computed from the game boards and cached until one of them changes.
    public static class Scores
    {
        /// <summary>
        /// OnMessage drops anything arriving on another channel, and every Broadcast and SendTo
        /// here uses this one.
        /// </summary>
        public const byte Channel = 74;

        /// <summary>
        /// Game ids are the keys of _books and _seen and the second byte of each message. Ranking
        /// and Mine compute Global (0) from the other boards rather than reading it from a book.
        /// </summary>
        public const byte Tetris = 1;
        public const byte TicTacToe = 2;
        public const byte Chess = 3;
        public const byte TetrisVersus = 4;
        public const byte Snake = 5;
        public const byte Poker = 6;
        public const byte Blackjack = 7;
        public const byte Bets = 8;
        public const byte Breakout = 9;
        public const byte Pong = 10;
        /// <summary>
        /// RecordCasino adds this to the final chips and CasinoPart subtracts it again, so a player
        /// who ends with exactly 100,000 chips contributes nothing to the global board.
        /// </summary>
        public const int CasinoBase = 100000; // chips 0 is score 100000
        public const byte Global = 0;

        public static readonly byte[] Boards = { Global, Tetris, TetrisVersus, Snake, Breakout, Pong,
                                                 Chess, TicTacToe, Poker, Blackjack, Bets };

        /// <summary>
        /// OnPeer reads this value and advances it, and Save writes it under "Synced", so after a
        /// restart a returning peer is still sent only the rows changed since then.
        /// </summary>
        private static readonly Dictionary<ulong, long> _synced = new Dictionary<ulong, long>(); // Unix second he was last brought up to date
        /// <summary>
        /// One entry per client id per board; Merge and the local record methods replace entries
        /// whole instead of editing them in place.
        /// </summary>
        private static readonly Dictionary<byte, Dictionary<ulong, ScoreEntry>> _books = new Dictionary<byte, Dictionary<ulong, ScoreEntry>>();
        /// <summary>
        /// Moves writes it, and Load and Save persist it under "Seen"; ranks are 1-based.
        /// </summary>
        private static readonly Dictionary<byte, Dictionary<ulong, int>> _seen = new Dictionary<byte, Dictionary<ulong, int>>(); // rank everyone was last seen in
        /// <summary>
        /// Not saved to disk: Moves rebuilds it from _seen.
        /// </summary>
        private static readonly Dictionary<byte, Dictionary<ulong, int>> _moves = new Dictionary<byte, Dictionary<ulong, int>>(); // places climbed since the last look, int.MaxValue when new
        private static readonly Dictionary<byte, double> _lastLook = new Dictionary<byte, double>(); // when each board was last looked at
        /// <summary>
        /// Set before the file is read, so a missing or unreadable file is not tried again during
        /// the session.
        /// </summary>
        private static bool _loaded;
        /// <summary>
        /// Keeps the three event handlers from being subscribed more than once.
        /// </summary>
        private static bool _hooked;
        /// <summary>
        /// GameArt.Now time at which Update saves; -1 means no save is pending. Each change pushes
        /// it two seconds ahead, so a burst of changes leads to one write once things go quiet.
        /// </summary>
        private static double _saveAt = -1;

        /// <summary>
        /// These weights feed GlobalParts, BreakoutPart and CasinoPart, with results truncated to
        /// int; for example, a Tetris score of 25,000 adds 250 global points.
        /// </summary>
        public const double TetrisWeight = 0.01;
        public const double TicTacToeWeight = 4;
        public const double ChessRatingWeight = 1.5;
        public const int ChessGamePoints = 3;
        public const double VersusWeight = 5;
        public const double SnakeWeight = 0.2;
        public const double BreakoutWeight = 0.02;
        public const double CasinoWeight = 0.1;

        /// <summary>
        /// The rating of a first chess game, and the rating assumed for an opponent with no chess
        /// entry.
        /// </summary>
        public const int StartElo = 1200;
        /// <summary>
        /// With equal ratings the expected result is 0.5, so a win adds 16 and a loss takes 16
        /// away.
        /// </summary>
        private const int EloK = 32;

        // Compact over the pipe: who this is, and favicon-sized head marks, so
        // the board fills itself in what I've never played.
        private const byte Entries = 1;
        /// <summary>
        /// The first byte of a message gives its layout. OnMessage reads the look flag when it is
        /// at least 2 and the win, loss and draw counts when it is 3, while Pack always writes
        /// EntriesFull.
        /// </summary>
        private const byte EntriesWithLook = 2;
        private const byte EntriesFull = 3; // plus wins, losses and draws
        /// <summary>
        /// OnPeer sends at most this many rows per board to one peer, plus the client's own row,
        /// split into messages of PerMessage entries each.
        /// </summary>
        private const int FirstSync = 60;
        private const int PerMessage = 4;

        /// <summary>
        /// Changed bumps it on every edit, and GlobalRanking compares it with _globalVersion to
        /// decide whether the cached board is stale.
        /// </summary>
        public static int Version { get; private set; }
        private static List<ScoreEntry> _global;
        /// <summary>
        /// Starting at -1, it never equals Version, so the first call to GlobalRanking always
        /// computes.
        /// </summary>
        private static int _globalVersion = -1;
        private static long UnixNow => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        #region API

        /// <summary>
        /// Returns the display name of a board, translated where needed; an unknown id shows as "#"
        /// and the number, for example "#42".
        /// </summary>
        public static string GameName(byte game)
        {
            switch (game)
            {
                case Global: return L10n.T("Global");
                case Tetris: return "Tetris";
                case TicTacToe: return L10n.T("Tic Tac Toe");
                case Chess: return L10n.T("Chess");
                case TetrisVersus: return L10n.T("Tetris Versus");
                case Snake: return "Snake";
                case Breakout: return "Breakout";
                case Pong: return L10n.T("Ping Pong");
                case Poker: return L10n.T("Poker");
                case Blackjack: return L10n.T("Blackjack");
                case Bets: return L10n.T("Bets");
                default: return "#" + game;
            }
        }

        /// <summary>
        /// The first call loads the file and subscribes the message, peer and key-rotation
        /// handlers, so nothing from the pipe is taken in before Update has run at least once.
        /// Later calls only flush a pending save.
        /// </summary>
        public static void Update()
        {
            Load();
            if (!_hooked)
            {
                _hooked = true;
                PipeNet.OnMessage += OnMessage;
                ClientIdentity.PeerSeen += OnPeer;
                ClientIdentity.Rotated += MoveMine;
            }
            // The save fires only once the two-second quiet period set by Changed, Moves or OnPeer
            // has passed.
            if (_saveAt >= 0 && GameArt.Now > _saveAt)
            {
                _saveAt = -1;
                Save();
            }
        }

        private static bool KeepsBest(byte game) => game == Tetris || game == Snake || game == Breakout; // a height or a length never goes back down, and a cleared lower rung never took points away

        // Best first. Every client holds everything it was shown, so they agree.
        public static List<ScoreEntry> Ranking(byte game)
        {
            Load();
            if (game == Global)
                return GlobalRanking();
            // A board nobody has recorded on yields an empty list, and Ranking does not create it.
            if (!_books.TryGetValue(game, out var book))
                return new List<ScoreEntry>();
            // On equal scores the earlier When ranks higher, and the lower id breaks any remaining
            // tie, so each client orders the same entries the same way.
            return book.Values.OrderByDescending(e => e.Score).ThenBy(e => e.When).ThenBy(e => e.Id).ToList();
        }

        /// <summary>
        /// Gives a 1-based rank, or 0 when the id has no entry, since FindIndex returns -1.
        /// </summary>
        public static int RankOf(byte game, ulong id) => Ranking(game).FindIndex(e => e.Id == id) + 1;

        public static ScoreEntry Mine(byte game)
        {
            Load();
            // The global ranking drops totals of zero or less, so this is null for a client
            // without a positive global score.
            if (game == Global)
                return GlobalRanking().FirstOrDefault(e => e.Id == ClientIdentity.Id);
            return _books.TryGetValue(game, out var book) && book.TryGetValue(ClientIdentity.Id, out var mine) ? mine : null;
        }

        /// <summary>
        /// Returns 0 when this client has no entry on the board.
        /// </summary>
        public static int Best(byte game) => Mine(game)?.Score ?? 0;

        // Whose head goes on the entry: the owner himself if he is here (skins and
        // accessories as they are), else a draw of the look his own client shared,
        // else nobody. A returning look supersedes whatever was remembered.
        public static Player HeadOf(ScoreEntry entry)
        {
            // On the main menu the local player is not used, and the lookup falls through to the
            // stored look.
            if (entry.Id == ClientIdentity.Id && !Main.gameMenu)
                return Main.LocalPlayer;
            var slot = ClientIdentity.PlayerWith(entry.Id);
            if (slot >= 0)
            {
                var look = PlayerLook.Of(Main.player[slot]);
                // Computed entries are global copies rebuilt on each Version change, so only real
                // book entries take the fresher look. Changed then also schedules the save and
                // invalidates the global cache.
                if (!entry.Computed && !look.Same(entry.Look))
                {
                    entry.Look = look;
                    Changed();
                }
                return Main.player[slot];
            }
            // Null when the entry never carried a look, for example one received as an Entries
            // message.
            return entry.Look?.Dummy(); // a drawing mannequin
        }

        // Places each entry climbed since the board was last looked at: positive
        // when it rose, negative when it fell, int.MaxValue when it is new. Rebuilt
        // when the board was not looked at in the last three seconds; the ranks
        // seen are saved, so this holds across sessions.
        public static Dictionary<ulong, int> Moves(byte game)
        {
            Load();
            var now = GameArt.Now;
            // Despite its name, wasRecent is true on the first look at a board or after more than
            // three seconds without one. Repeated calls within three seconds, such as once per
            // frame while a board is open, get the same map back.
            var wasRecent = !_lastLook.TryGetValue(game, out var last) || now - last > 3;
            _lastLook[game] = now; // what you just played counts, the next look rates it
            if (wasRecent || !_moves.ContainsKey(game))
            {
                var previous = _seen.TryGetValue(game, out var s) ? s : new Dictionary<ulong, int>();
                var moves = new Dictionary<ulong, int>();
                var ranks = new Dictionary<ulong, int>();
                var ranking = Ranking(game);
                for (var i = 0; i < ranking.Count; i++)
                {
                    ranks[ranking[i].Id] = i + 1;
                    // For example, an entry last seen at rank 5 that is now rank 2 gets 3, and one
                    // that drops from 2 to 4 gets -2.
                    moves[ranking[i].Id] = previous.TryGetValue(ranking[i].Id, out var was) ? was - (i + 1) : int.MaxValue;
                }
                if (previous.Count == 0)
                    moves.Clear(); // nothing to rate first plays against
                _moves[game] = moves;
                _seen[game] = ranks;
                // The new ranks become the baseline for the next rating and are saved, so the
                // moves shown after a restart compare against the last look before it.
                _saveAt = GameArt.Now + 2;
            }
            return _moves[game];
        }

        #endregion

        #region Identity

        // A stable key was rotated: the board gets nothing wrong, the listed entry
        // simply knows its new name.
        public static void MoveMine(ulong from, ulong to)
        {
            Load();
            foreach (var book in _books.Values)
                if (book.TryGetValue(from, out var entry))
                {
                    // The entry is removed and added again because the key itself changes. An
                    // entry already held under the new id is overwritten, and Changed runs even
                    // when no board held the old id.
                    book.Remove(from);
                    entry.Id = to;
                    book[to] = entry;
                }
            Changed();
        }

        // Records a new best for this client and shares it.
        // Returns whether it was a best.
        public static bool Submit(byte game, int score)
        {
            Load();
            // Scores of zero or less are never recorded, matching Merge, which also ignores them
            // from others.
            if (score <= 0)
                return false;
            var mine = Mine(game);
            // Only a strict improvement counts on every board, so an equal score neither replaces
            // the entry nor moves its When.
            if (mine != null && mine.Score >= score)
                return false;
            // 0 when this is the first entry on the board, which the notice test below treats as a
            // climb.
            var before = RankOf(game, ClientIdentity.Id);
            // When marks the moment the best was reached and breaks ties in Ranking; Updated marks
            // it as changed for OnPeer.
            var entry = new ScoreEntry { Id = ClientIdentity.Id, Name = Main.LocalPlayer?.name ?? "", Score = score, When = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Updated = UnixNow, Look = PlayerLook.Of(Main.LocalPlayer) };
            Book(game)[entry.Id] = entry;
            Changed();
            var after = RankOf(game, entry.Id);
            var of = Ranking(game).Count;
            // Reaching #1 is announced only when someone else is on the board. Otherwise a notice
            // comes only for a first entry or a better rank, so going from #4 to #4 with a higher
            // score stays silent.
            if (after == 1 && of > 1)
                Notice(L10n.F("New best in {0}: {1}! You're #1 of {2}.", GameName(game), score.ToString("N0"), of));
            else if (before == 0 || after < before)
                Notice(L10n.F("New best in {0}: {1}! You're #{2} of {3}.", GameName(game), score.ToString("N0"), after, of));
            // Outside multiplayer, or while the pipe is not ready, the entry stays local. Its
            // fresh Updated still lets a later OnPeer sync send it.
            if (Main.netMode == NetmodeID.MultiplayerClient && PipeNet.Enabled && PipeNet.Ready)
                PipeNet.Broadcast(Channel, Pack(game, new List<ScoreEntry> { entry }));
            return true;
        }

        /// <summary>
        /// Creates an empty board on first use. Reads through it, as in GlobalParts, therefore add
        /// empty boards that OnPeer then walks and Save writes.
        /// </summary>
        private static Dictionary<ulong, ScoreEntry> Book(byte game)
        {
            if (!_books.TryGetValue(game, out var book))
                _books[game] = book = new Dictionary<ulong, ScoreEntry>();
            return book;
        }

        // Someone else's entry. Boards that keep the best take the higher score,
        // the others the newer one; a missing look is filled in from either side.
        private static bool Merge(byte game, ScoreEntry entry)
        {
            // Entries for this client's own id are refused, so its own rows are changed only by
            // the local record methods.
            if (entry.Id == 0 || entry.Score <= 0 || entry.Id == ClientIdentity.Id)
                return false;
            var book = Book(game);
            book.TryGetValue(entry.Id, out var mine);
            // On best-keeping boards the current entry stays when its score is higher, or equal
            // with a When the same or later; elsewhere it stays when its When is the same or
            // later. For example, a Snake entry of 40 from t=100 stays against 40 from t=90 but
            // gives way to 45.
            if (mine != null && (KeepsBest(game) ? mine.Score > entry.Score || mine.Score == entry.Score && mine.When >= entry.When : mine.When >= entry.When))
            {
                // Filling in the look counts as a change, and Updated is bumped so the look is
                // passed on to later peers.
                if (mine.Look == null && entry.Look != null)
                {
                    mine.Look = entry.Look; // keep my stats, take the missing look
                    mine.Updated = UnixNow;
                    return true;
                }
                return false;
            }
            if (entry.Look == null && mine != null)
                entry.Look = mine.Look;
            // Stamping Updated with the local time makes OnPeer pass the entry on to any peer
            // synced before it arrived.
            entry.Updated = UnixNow;
            book[entry.Id] = entry;
            // Trimming removes the lowest scores beyond Kept and can take out the entry just
            // merged, yet it still returns true.
            if (book.Count > Kept)
            {
                foreach (var loser in book.Values.OrderBy(e => e.Score).Take(book.Count - Kept).ToList())
                    book.Remove(loser.Id);
            }
            return true;
        }

        #endregion

        #region Local results

        // A finished match. Elo moves only on the chess board; the other match
        // boards count points for wins and draws.
        public static void RecordMatch(byte game, ulong opponent, double result)
        {
            Load();
            // Only chess, tic tac toe, Tetris Versus and Pong keep match results; other ids are
            // ignored.
            if (game != Chess && game != TicTacToe && game != TetrisVersus && game != Pong)
                return;
            var mine = Mine(game);
            var entry = new ScoreEntry
            {
                Id = ClientIdentity.Id,
                Name = Main.LocalPlayer?.name ?? "",
                Score = mine != null ? mine.Score : (game == Chess ? StartElo : 0),
                Wins = mine != null ? mine.Wins : 0,
                Losses = mine != null ? mine.Losses : 0,
                Draws = mine != null ? mine.Draws : 0,
                Look = PlayerLook.Of(Main.LocalPlayer)
            };
            var before = entry.Score;
            if (game == Chess)
            {
                // The opponent's rating is read from this client's chess book, with StartElo used
                // when the opponent is 0 or unknown.
                var other = opponent != 0 && Book(Chess).TryGetValue(opponent, out var them) ? them.Score : StartElo;
                // Standard Elo expectation: at 1200 against 1400 it is about 0.24, so a win gives
                // 1200 + 32 × 0.76 ≈ 1224.
                var expected = 1.0 / (1.0 + Math.Pow(10, (other - before) / 400.0));
                // The rating never drops below 100.
                entry.Score = Math.Max(100, (int)Math.Round(before + EloK * (result - expected)));
            }
            else
            {
                // A win (result 1 or more) gives 3 points, a draw (between 0 and 1) gives 1 and a
                // loss gives nothing, so these boards never go down.
                entry.Score += result >= 1 ? ChessGamePoints : result > 0 ? 1 : 0;
            }
            if (result >= 1)
                entry.Wins++;
            else if (result > 0)
                entry.Draws++;
            else
                entry.Losses++;
            // When is refreshed on every match, unlike Submit, which moves it only on a new best.
            entry.When = UnixNow;
            entry.Updated = UnixNow;
            Book(game)[entry.Id] = entry;
            Changed();
            var change = entry.Score - before;
            var move = (change >= 0 ? "+" : "") + change;
            // Chess always announces the new rating; other boards speak only when points were
            // gained, so losses are silent.
            if (game == Chess)
                Notice(L10n.F("Chess rating: {0} ({1}). You're #{2} of {3}.", entry.Score, move, RankOf(game, entry.Id), Ranking(game).Count));
            else if (change > 0)
                Notice(L10n.F("{0}: {1} rank points ({2}). You're #{3} of {4}.", GameName(game), entry.Score, move, RankOf(game, entry.Id), Ranking(game).Count));
            if (Main.netMode == NetmodeID.MultiplayerClient && PipeNet.Enabled && PipeNet.Ready)
                PipeNet.Broadcast(Channel, Pack(game, new List<ScoreEntry> { entry }));
        }

        public static int BreakoutPart(ulong id)
        {
            // Breakout counts ×0.02 and Pong ×5, each truncated: Breakout 5,000 and Pong 7 give
            // 100 + 35 = 135.
            var score = Book(Breakout).TryGetValue(id, out var s) ? (int)(s.Score * BreakoutWeight) : 0;
            var pong = Book(Pong).TryGetValue(id, out var p) ? (int)(p.Score * 5) : 0;
            return score + pong;
        }

        // The casino boards' chips over their 100,000-chip opening, kept small.
        public static int CasinoPart(ulong id)
        {
            long net = 0;
            if (Book(Poker).TryGetValue(id, out var p))
                net += p.Score - CasinoBase;
            if (Book(Blackjack).TryGetValue(id, out var b))
                net += b.Score - CasinoBase;
            if (Book(Bets).TryGetValue(id, out var h))
                net += h.Score - CasinoBase;
            // The sum can be negative and pulls the global total down: Poker 150,000 and Blackjack
            // 90,000 give a net of 40,000, which becomes 4,000.
            return (int)(net * CasinoWeight);
        }

        // A final chip count for a casino board, offset by CasinoBase as chips 0
        // would be a score of zero and that entry nowhere. Wins and the rest
        // go in too.
        public static void RecordCasino(byte game, long chips, int wins, int losses, int draws)
        {
            Load();
            if (game != Poker && game != Blackjack && game != Bets)
                return;
            // The entry is replaced on every call, not only on a best. The score is clamped
            // between 1 and int.MaxValue, so ending 200,000 chips down still records 1 and the
            // entry stays on the board.
            var entry = new ScoreEntry { Id = ClientIdentity.Id, Name = Main.LocalPlayer?.name ?? "", Score = (int)Math.Max(1, Math.Min(int.MaxValue, CasinoBase + chips)), Wins = wins, Losses = losses, Draws = draws, When = UnixNow, Updated = UnixNow, Look = PlayerLook.Of(Main.LocalPlayer) };
            Book(game)[entry.Id] = entry;
            Changed();
            if (Main.netMode == NetmodeID.MultiplayerClient && PipeNet.Enabled && PipeNet.Ready)
                PipeNet.Broadcast(Channel, Pack(game, new List<ScoreEntry> { entry }));
        }

        // The rungs the global rating is made of, in points; chess counts its
        // games plus the Elo number above 1000.
        public static (int Tetris, int Versus, int Chess, int TicTacToe, int Snake) GlobalParts(ulong id)
        {
            int snake = Book(Snake).TryGetValue(id, out var s) ? (int)(s.Score * SnakeWeight) : 0;
            int versus = Book(TetrisVersus).TryGetValue(id, out var v) ? (int)(v.Score * VersusWeight) : 0;
            int tetris = Book(Tetris).TryGetValue(id, out var t) ? (int)(t.Score * TetrisWeight) : 0;
            int chess = 0;
            // For example, a rating of 1300 over 10 games gives 300 × 1.5 + 30 = 480, while 900
            // over 20 games gives -150 + 60, which is clamped to 0.
            if (Book(Chess).TryGetValue(id, out var e) && e.Games > 0)
                chess = Math.Max(0, (int)((e.Score - 1000) * ChessRatingWeight) + e.Games * ChessGamePoints);
            int ttt = Book(TicTacToe).TryGetValue(id, out var r) ? (int)(r.Score * TicTacToeWeight) : 0;
            return (tetris, versus, chess, ttt, snake);
        }

        // Tetris x0.01, Versus x5, Chess games x3 plus the Elo number above 1000
        // x1.5, Tic Tac Toe x4, Snake x0.2, with Breakout, Pong and the casino,
        // from the boards I know about.
        private static List<ScoreEntry> GlobalRanking()
        {
            // The cache holds until Changed bumps Version, and callers receive the cached list
            // itself.
            if (_global != null && _globalVersion == Version)
                return _global;
            var merged = new Dictionary<ulong, ScoreEntry>();
            foreach (var game in new[] { Tetris, TetrisVersus, Chess, TicTacToe, Snake, Breakout, Pong, Poker, Blackjack, Bets })
                foreach (var e in Book(game).Values)
                    if (!merged.TryGetValue(e.Id, out var at) || e.When > at.When)
                        merged[e.Id] = new ScoreEntry { Id = e.Id, Name = e.Name, When = e.When, Look = e.Look ?? at?.Look, Computed = true }; // newest name and look wins, whatever the game was played as
            // Each total is worked out from the books by id, not from the copies, so it includes
            // every board the id appears on.
            foreach (var e in merged.Values)
            {
                var (tetris, versus, chess, ttt, snake) = GlobalParts(e.Id);
                e.Score = tetris + versus + chess + ttt + snake + BreakoutPart(e.Id) + CasinoPart(e.Id);
            }
            // Totals of zero or less are left out, and ties fall back on When and then id, as in
            // Ranking.
            _global = merged.Values.Where(e => e.Score > 0).OrderByDescending(e => e.Score).ThenBy(e => e.When).ThenBy(e => e.Id).ToList();
            _globalVersion = Version;
            return _global;
        }

        /// <summary>
        /// Every edit to a book goes through here, which invalidates the global cache and pushes
        /// the save two seconds ahead.
        /// </summary>
        private static void Changed()
        {
            Version++;
            _saveAt = GameArt.Now + 2;
        }

        #endregion

        #region Sync

        /// <summary>
        /// Runs when ClientIdentity reports a peer, giving the player slot to reply to and the
        /// peer's id.
        /// </summary>
        private static void OnPeer(int player, ulong id)
        {
            Load();
            var first = !_synced.TryGetValue(id, out var since); // what changed since they were last synced, not the entire book
            var pending = since;
            foreach (var game in _books.Keys)
            {
                // Rows belonging to the peer are left out, and only the top FirstSync rows changed
                // since the last sync are sent, best first.
                var rows = Ranking(game).Where(e => e.Id != id && (first || e.Updated > since)).Take(FirstSync).ToList();
                var mine = Mine(game); // my own goes along even when it is outside the first rows
                if (mine != null && (first || mine.Updated > since) && !rows.Contains(mine))
                    rows.Add(mine);
                foreach (var r in rows)
                    pending = Math.Max(pending, r.Updated);
                // Rows are sent in chunks of PerMessage, so 61 rows go out as 16 messages.
                for (var i = 0; i < rows.Count; i += PerMessage)
                    PipeNet.SendTo(player, Channel, Pack(game, rows.Skip(i).Take(PerMessage).ToList()));
            }
            _synced[id] = Math.Max(pending, first ? UnixNow : since); // everything up to here was looked at, sent or not there
            _saveAt = GameArt.Now + 2;
        }

        private static byte[] Pack(byte game, List<ScoreEntry> entries)
        {
            // Layout: kind, game and count bytes, then per entry an 8-byte id, 4-byte score,
            // 4-byte When, a name length byte and the name, a look flag and look bytes, and three
            // 2-byte counts, in BitConverter's machine byte order.
            var body = new List<byte> { EntriesFull, game, (byte)entries.Count };
            foreach (var e in entries)
            {
                body.AddRange(BitConverter.GetBytes(e.Id));
                body.AddRange(BitConverter.GetBytes(e.Score));
                // When is clamped into the uint range because OnMessage reads it back as four
                // bytes.
                body.AddRange(BitConverter.GetBytes((uint)Math.Max(0, Math.Min(uint.MaxValue, e.When))));
                var name = Encoding.UTF8.GetBytes(e.Name ?? "");
                // Names are capped at 30 bytes so the length fits in a byte and the message stays
                // small.
                if (name.Length > 30)
                    name = Encoding.UTF8.GetBytes(TrimName(e.Name, 30));
                body.Add((byte)name.Length);
                body.AddRange(name);
                body.Add((byte)(e.Look != null ? 1 : 0));
                e.Look?.Write(body);
                // Counts above 65,535 are sent as 65,535.
                body.AddRange(BitConverter.GetBytes((ushort)Math.Min(e.Wins, ushort.MaxValue)));
                body.AddRange(BitConverter.GetBytes((ushort)Math.Min(e.Losses, ushort.MaxValue)));
                body.AddRange(BitConverter.GetBytes((ushort)Math.Min(e.Draws, ushort.MaxValue)));
            }
            return body.ToArray();
        }

        // Shortens the name a character at a time until it fits the byte count.
        private static string TrimName(string name, int bytes)
        {
            // Removing whole characters keeps the result a string of whole characters: a name of
            // 31 bytes whose last character takes two bytes comes out at 29 bytes.
            while (name.Length > 0 && Encoding.UTF8.GetByteCount(name) > bytes)
                name = name.Substring(0, name.Length - 1);
            return name;
        }

        private static void OnMessage(PipeInbound m)
        {
            // Messages on other channels, too short for the header, of an unknown kind, or sent by
            // this player are dropped before anything is parsed.
            if (m.Channel != Channel || m.Data == null || m.Data.Length < 3 || (m.Data[0] != EntriesWithLook && m.Data[0] != Entries && m.Data[0] != EntriesFull) || m.FromPlayer == Main.myPlayer)
                return;
            try
            {
                Load();
                byte game = m.Data[1];
                int count = m.Data[2];
                int at = 3;
                var before = RankOf(game, ClientIdentity.Id);
                bool changed = false;
                string passer = null;
                // 17 is the fixed part of an entry (8 + 4 + 4 + 1). Parsing stops at the announced
                // count or when the data runs out, so a cut-off message still yields its complete
                // entries.
                for (int i = 0; i < count && at + 17 <= m.Data.Length; i++)
                {
                    var entry = new ScoreEntry { Id = BitConverter.ToUInt64(m.Data, at), Score = BitConverter.ToInt32(m.Data, at + 8), When = BitConverter.ToUInt32(m.Data, at + 12) };
                    int len = m.Data[at + 16];
                    at += 17;
                    if (at + len > m.Data.Length)
                        break;
                    entry.Name = Encoding.UTF8.GetString(m.Data, at, len);
                    at += len;
                    if (m.Data[0] >= 2 && at < m.Data.Length)
                    {
                        // A look takes 14 bytes here; when the flag is set but fewer bytes remain,
                        // the look is skipped and parsing carries on at the next field.
                        if (m.Data[at++] == 1 && at + 14 <= m.Data.Length)
                        {
                            entry.Look = PlayerLook.Read(m.Data, at);
                            at += 14;
                        }
                    }
                    if (m.Data[0] >= 3 && at + 6 <= m.Data.Length)
                    {
                        entry.Wins = BitConverter.ToUInt16(m.Data, at);
                        entry.Losses = BitConverter.ToUInt16(m.Data, at + 2);
                        entry.Draws = BitConverter.ToUInt16(m.Data, at + 4);
                        at += 6;
                    }
                    // Entries for the Global board are ignored, since it is always computed here.
                    if (game == Global || !Merge(game, entry))
                        continue;
                    changed = true;
                    var mine = Mine(game);
                    // passer is the name of the last merged entry that now outscores this client.
                    if (mine != null && entry.Score > mine.Score)
                        passer = entry.Name;
                }
                if (!changed)
                    return;
                Changed();
                var after = RankOf(game, ClientIdentity.Id);
                // The notice comes only when this client was already ranked and fell, and someone
                // in this message outscored it.
                if (before > 0 && after > before && passer != null)
                    Notice(L10n.F("{0} passed you in {1}: you're #{2} now.", passer, GameName(game), after));
            }
            catch (Exception ex)
            {
                // A malformed message is logged; entries merged before the exception stay in the
                // book, but Changed is not called for them.
                ClientLog.LogException(ex);
            }
        }

        private static void Notice(string text)
        {
            ClientChat.Info(text);
        }

        #endregion

        #region Disk

        // Past this many entries a board drops its lowest ones.
        private const int Kept = 500;

        /// <summary>
        /// scores.json in the client's IxbeLia folder, next to its .tmp sibling used by Save.
        /// </summary>
        private static string FilePath => Path.Combine(ClientSettings.IxbeLiaFolder, "scores.json");

        private static void Load()
        {
            if (_loaded) return;
            _loaded = true;
            try
            {
                // With no file the boards start empty, and the first Save creates it.
                if (!File.Exists(FilePath)) return;
                var root = JObject.Parse(File.ReadAllText(FilePath));
                foreach (var board in (root["Boards"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    if (!byte.TryParse(board.Name, out var game))
                        continue;
                    var book = Book(game);
                    foreach (var row in board.Value as JArray ?? new JArray())
                    {
                        // Ids are stored as hex strings; rows with an unreadable or zero id are
                        // skipped.
                        if (!ulong.TryParse((string)row["Id"], NumberStyles.HexNumber, null, out var id) || id == 0)
                            continue;
                        // Missing fields default to empty or zero, so files written without look
                        // or counts still load.
                        book[id] = new ScoreEntry { Id = id, Name = (string)row["Name"] ?? "", Score = (int?)row["Score"] ?? 0, When = (long?)row["When"] ?? 0, Updated = (long?)row["Updated"] ?? 0, Look = PlayerLook.FromJson(row["Look"]), Wins = (int?)row["Wins"] ?? 0, Losses = (int?)row["Losses"] ?? 0, Draws = (int?)row["Draws"] ?? 0 };
                    }
                }
                // Peer ids that cannot be parsed are skipped, so that peer gets a full first sync
                // next time.
                foreach (var row in (root["Synced"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                    if (ulong.TryParse(row.Name, NumberStyles.HexNumber, null, out var id))
                        _synced[id] = (long)row.Value;
                // Seen ranks restore the baseline Moves compares against; _moves itself is rebuilt
                // on the next look.
                foreach (var board in (root["Seen"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    if (!byte.TryParse(board.Name, out var game))
                        continue;
                    var map = new Dictionary<ulong, int>();
                    foreach (var p in (board.Value as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                        if (ulong.TryParse(p.Name, NumberStyles.HexNumber, null, out var id))
                            map[id] = (int)p.Value;
                    _seen[game] = map;
                }
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
        }

        private static void Save()
        {
            try
            {
                var boards = new JObject();
                foreach (var board in _books)
                    boards[board.Key.ToString()] = new JArray(board.Value.Values.Select(e => new JObject { ["Id"] = ClientIdentity.Hex(e.Id), ["Name"] = e.Name, ["Score"] = e.Score, ["When"] = e.When, ["Updated"] = e.Updated, ["Look"] = e.Look?.ToJson(), ["Wins"] = e.Wins, ["Losses"] = e.Losses, ["Draws"] = e.Draws }));
                var seen = new JObject();
                foreach (var board in _seen)
                {
                    var row = new JObject();
                    foreach (var p in board.Value)
                        row[ClientIdentity.Hex(p.Key)] = p.Value;
                    seen[board.Key.ToString()] = row;
                }
                Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
                // The file is written to a temporary path and then moved into place, so a failed
                // write leaves the previous scores.json where it was.
                var tmp = FilePath + ".tmp";
                var synced = new JObject();
                foreach (var p in _synced)
                    synced[ClientIdentity.Hex(p.Key)] = p.Value;
                File.WriteAllText(tmp, new JObject { ["Boards"] = boards, ["Seen"] = seen, ["Synced"] = synced }.ToString());
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
                File.Move(tmp, FilePath);
            }
            catch (Exception ex)
            {
                // Failures are logged and not retried until the next change schedules another
                // save.
                ClientLog.LogException(ex);
            }
        }

        #endregion
    }
}
