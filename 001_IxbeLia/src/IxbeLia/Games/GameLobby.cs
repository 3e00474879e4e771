/*
 * Runs two-client matches over pipe channel 71. Every message is laid out as [kind, game id, match
 * id, payload...], and a match is recognised by the sender's player slot together with the
 * one-byte id the host picked. The host's InvitePlayer sends Invite, the guest's AcceptInvite
 * replies Accept and waits in Joining, and the host's OnAccept creates the match and answers
 * Start, which lets the guest begin play. Moves carry the round and, for turn games, the ply, so
 * strays from older turns are dropped. Update runs each frame to hook the pipe, expire
 * invitations, notice departures and run the clocks; CheckOver ends a round, and NextRound starts
 * another once both sides asked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLia.Identity;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Net.Pipe;
using IxbeLia.Gba;
using IxbeLia.Psp;
using IxbeLia.Gta;
using IxbeLia.Casino;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Games {
    /// <summary>Two clients play with each other beside the server chat.
    /// A client asks to play, the other accepts, and a match between those two players begins.
    /// Everything goes over the pipe's channel 71, directly player to player.</summary>
    public static class GameLobby {
        public const byte Channel = 71;

        private const byte Invite = 1;          // game id, invite id, first: 0 pick, 1 host, 2 them
        /// <summary>
        /// Accept, Decline, Cancel, Leave, Busy and Taken carry only the three-byte header; Start
        /// carries the first seat and the turn seconds.
        /// </summary>
        private const byte Accept = 2;
        private const byte Decline = 3;
        private const byte Cancel = 4;
        private const byte Start = 5;
        private const byte Move = 6;            // move bytes
        private const byte Leave = 7;
        private const byte Rematch = 8;         // round number the invite is for
        private const byte Busy = 9;
        private const byte Taken = 10;
        private const byte OutOfTime = 11;      // round number, on a friend's word
        private const byte TimeClaim = 12;      // round number, on the overrun's own word
        private const byte Resign = 13;         // round number

        // Periods in frames (60 a second): for how long a game waits
        // for a player's word before believing the expiry itself.
        private const double GraceTicks = 10 * 60;
        /// <summary>
        /// 3600 frames, one minute, before an unanswered invitation expires on either side.
        /// </summary>
        private const double InviteTicks = 60 * 60;
        /// <summary>
        /// 1200 frames, twenty seconds, for the host's Start to reach a guest who accepted.
        /// </summary>
        private const double JoinTicks = 20 * 60;

        /// <summary>Whether you take incoming invitations.</summary>
        [Setting("GamesInvitations")]
        public static bool AcceptInvitations = true;

        /// <summary>Seconds to play a move within, 0 for as long as you need. Only turn games use it.</summary>
        [Setting("GamesTurnSeconds", Min = 0, Max = 300)]
        public static int TurnSeconds = 30;

        /// <summary>
        /// Filled by the static constructor; Register keeps game ids unique, so Find returns at
        /// most one game per id byte.
        /// </summary>
        public static readonly List<PipeGame> Games = new List<PipeGame>();
        /// <summary>
        /// Invitations received from other clients, newest last; Update drops expired ones and
        /// those whose sender left.
        /// </summary>
        public static readonly List<GameInvite> Invites = new List<GameInvite>();
        /// <summary>
        /// At most one invitation of ours is pending at a time.
        /// </summary>
        public static OutgoingInvite Outgoing;
        /// <summary>
        /// The one current match, against the computer or another client; it stays set after a
        /// round is Over or Abandoned, so tallies and rematches remain available.
        /// </summary>
        public static GameMatch Match;

        /// <summary>
        /// Set on the first Update so the pipe handler is attached exactly once.
        /// </summary>
        private static bool _hooked;
        private static readonly Random _random = new Random();

        /// <summary>
        /// A frame count from the game's visual-effects timer; every deadline in this class is in
        /// frames, unlike GameArt.Now, which is in seconds.
        /// </summary>
        private static double Now => Main.timeForVisualEffects;

        static GameLobby() {
            Register(TicTacToe.Game);
            Register(Chess.Game);
            Register(TetrisBattle.Game);
            Register(PingPong.Game);
        }

        public static void Register(PipeGame game) {
            if (Games.All(g => g.Id != game.Id)) Games.Add(game);
        }

        public static PipeGame Find(byte id) => Games.FirstOrDefault(g => g.Id == id);
        
        /// <summary>
        /// Online games need the pipe enabled and ready, and a world loaded.
        /// </summary>
        public static bool CanPlay => PipeNet.Enabled && PipeNet.Ready && !Main.gameMenu;

        /// <summary>A match against another client, still in line or being played.</summary>
        public static bool InMatch => Match != null && Match.State != MatchState.Abandoned && Match.State != MatchState.Over;

        /// <summary>A match shared with someone who needs the pipe.</summary>
        public static bool InOnlineMatch => InMatch && !Match.VsBot;

        /// <summary>The seconds a match on this game gets, per turn or in all.</summary>
        public static int TurnSecondsFor(PipeGame game) {
            // Real-time games take their setting unclamped, 0 when the game has none, while turn
            // games clamp to 0..255 so the value fits the byte sent in Invite and Start: a setting
            // of 300 goes out as 255.
            if (game.RealTime) return game.TurnTime?.Get() ?? 0;
            return Math.Max(0, Math.Min(255, game.TurnTime?.Get() ?? TurnSeconds));
        }

        public static void Update() {
            if (!_hooked) {
                _hooked = true;
                PipeNet.OnMessage += OnMessage;
                GameOverlay.Ensure();
            }
            // Every game window is ticked before the lobby logic, so they keep running even at the
            // main menu, where the lobby part returns early.
            GameOverlay.KeepOnTop();
            ClientIdentity.Update();
            Scores.Update();
            Tetris.Update();
            Snake.Update();
            SnakeArt.Update();
            TetrisArt.Update();
            BreakoutArt.Update();
            PingPong.Update();
            PokemonWindow.Update();
            PspWindow.Update();
            GtaSix.Update();
            CasinoWindow.Update();

            // Back at the main menu everything is dropped, including a match against the computer.
            if (Main.gameMenu) {
                if (Match != null || Outgoing != null || Invites.Count > 0) {
                    Match = null;
                    Outgoing = null;
                    Invites.Clear();
                }
                return;
            }

            if (Match != null && Match.VsBot) {
                UpdateBot(Match); // the engine thinks in the background (newer turns discard old ones)
                // Checked again because UpdateBot may have ended the round; a real-time board
                // against the computer ticks with keys always on, and its moves are not sent
                // anywhere.
                if (Match != null && Match.State == MatchState.Playing && Match.Board is IRealtimeBoard bot) {
                    bot.Tick(Match.MySeat, true);
                    CheckOver(Match);
                }
            }

            // Outside a multiplayer client there is nobody to play with, so invitations are
            // dropped and only a match against the computer survives.
            if (Main.netMode != NetmodeID.MultiplayerClient) {
                Outgoing = null;
                Invites.Clear();
                // being in a single player world ends the match with whoever it was
                if (Match != null && !Match.VsBot) Match = null;
                return;
            }

            Invites.RemoveAll(i => Now > i.Until || !Online(i.From));
            // An invitation to everyone expires only by time; one to a player also ends as soon as
            // that player is gone.
            if (Outgoing != null && (Now > Outgoing.Until || Outgoing.To != 255 && !Online(Outgoing.To))) {
                // The "didn't answer" notice shows only when the target is still online, that is,
                // when the minute ran out.
                if (Outgoing.To != 255 && Online(Outgoing.To)) Notice("{0} didn't answer your invitation.", Name(Outgoing.To));
                CancelInvite(quiet: true);
            }

            if (Match == null || Match.VsBot) return;
            // A guest whose Start never arrives drops the match after JoinTicks.
            if (Match.State == MatchState.Joining && Now > Match.JoiningUntil) {
                Notice("{0} didn't start the game.", Match.OpponentName);
                Match = null;
                return;
            } else if ((Match.State == MatchState.Playing || Match.State == MatchState.Over || Match.State == MatchState.Joining) && !Online(Match.Opponent)) {
                Match.State = MatchState.Abandoned;
                Notice("{0} left the game.", Match.OpponentName);
                SoundEngine.PlaySound(SoundID.MenuClose);
                return;
            }

            if (Match.State == MatchState.Playing && Match.Board is IRealtimeBoard realTime) {
                GameOverlay.UpdateFocus();
                // Each move the board produced this tick is sent at once; data[0] carries the
                // round and data[1] stays 0, since real-time moves are not checked by ply.
                foreach (byte[] move in realTime.Tick(Match.MySeat, GameOverlay.BoardHasKeys)) {
                    byte[] data = new byte[2 + move.Length];
                    data[0] = (byte)Match.Round;
                    Array.Copy(move, 0, data, 2, move.Length);
                    PipeNet.SendTo(Match.Opponent, Channel, Message(Move, Match.Game, Match.Id, data));
                }
                CheckOver(Match);
            } else if (Match.State == MatchState.Playing && Match.TurnSeconds > 0) {
                double elapsed = Now - Match.TurnStarted;
                // On our own overrun we announce it and concede at once.
                if (Match.MyTurn && elapsed >= Match.TurnSeconds * 60) {
                    PipeNet.SendTo(Match.Opponent, Channel, Message(OutOfTime, Match.Game, Match.Id, new[] { (byte)Match.Round }));
                    Notice("Your time ran out.");
                    EndByTime(Match, 1 - Match.MySeat);
                } else if (!Match.MyTurn && elapsed >= Match.TurnSeconds * 60 + GraceTicks) {
                    PipeNet.SendTo(Match.Opponent, Channel, Message(TimeClaim, Match.Game, Match.Id, new[] { (byte)Match.Round }));
                    Notice("{0} ran out of time.", Match.OpponentName);
                    EndByTime(Match, Match.MySeat);
                }
            }
        }

        /// <summary>Ending a match whose clock ran out, by whoever won.</summary>
        private static void EndByTime(GameMatch match, int winner) {
            // Sets the result directly instead of waiting for the board; resignations and a
            // computer that gives up end rounds this same way.
            match.ForcedResult = winner;
            CheckOver(match);
        }

        /// <summary>The computer's move, thought about in the background so the
        /// game keeps running while it decides, and kept only if nothing newer was asked for.</summary>
        private static void UpdateBot(GameMatch match) {
            // When it is not the computer's turn, any running task is dropped.
            if (!match.BotThinking) { match.BotTask = null; return; }
            // A new task starts when none is held or the round or ply moved on since it began; the
            // old task is not cancelled, and its result is simply never read.
            if (match.BotTask == null || match.BotRound != match.Round || match.BotPly != match.Ply) {
                match.BotRound = match.Round;
                match.BotPly = match.Ply;
                // BotAt is in GameArt.Now seconds: the move is held until the game's BotDelay has
                // passed, even if the engine finished sooner.
                match.BotAt = GameArt.Now + match.Game.BotDelay;
                match.BotTask = Task.Run(match.Board.Think(match.BotLevel));
            } else if (match.BotTask.IsCompleted && GameArt.Now >= match.BotAt) {
                Task<byte[]> task = match.BotTask;
                match.BotTask = null;
                // A faulted or cancelled task yields no move, and its exception is logged.
                byte[] move = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
                if (task.Exception != null) ClientLog.LogException(task.Exception);
                // No move, or a move the board rejects, ends the round in the player's favour.
                if (move == null || !match.Board.Apply(1 - match.MySeat, move)) {
                    Notice("The computer gave up.");
                    EndByTime(match, match.MySeat);
                    return;
                }
                match.Ply++;
                match.TurnStarted = Now;
                SoundEngine.PlaySound(SoundID.MenuTick);
                CheckOver(match);
            }
        }

        // ---- as the host --------------------------------

        public static void InvitePlayer(PipeGame game, int player) {
            if (!CanPlay) { ClientChat.Error("Games need a server and the pipe on (.pipe on)."); return; }
            if (InOnlineMatch) { ClientChat.Error("Finish or leave your game first."); return; }
            // Inviting yourself or an absent player does nothing and shows no message.
            if (player != 255 && (player == (int)Main.myPlayer || !Online(player))) return;
            // an older match at a computer need not be left: a new game is its own match
            if (Match != null && !Match.VsBot) Match = null; // leftover from the last match on this game
            Outgoing = new OutgoingInvite {
                Game = game, To = player, Match = NewMatchId(),
                Until = Now + InviteTicks
            };
            // The payload is the game's first-seat setting (2 when it has none) and the turn
            // seconds, as bytes the guest stores with the invitation.
            byte[] message = Message(Invite, game, Outgoing.Match, new byte[] { (byte)(game.First?.Get() ?? 2), (byte)TurnSecondsFor(game) });
            if (player == 255) {
                PipeNet.Broadcast(Channel, message);
                ClientChat.Info(L10n.F("You invited everyone with IxbeLia to {0}. The first who accepts plays.", L10n.T(game.Name)));
            } else {
                PipeNet.SendTo(player, Channel, message);
                ClientChat.Info(L10n.F("You invited {0} to {1}.", Name(player), L10n.T(game.Name)));
            }
            SoundEngine.PlaySound(SoundID.MenuTick);
        }

        /// <summary>Withdrawing your own invitation.</summary>
        public static void CancelInvite(bool quiet = false) {
            if (Outgoing == null) return;
            byte[] message = Message(Cancel, Outgoing.Game, Outgoing.Match);
            // Cancel goes to the same audience as the invitation; a target already gone is sent
            // nothing.
            if (Outgoing.To == 255) PipeNet.Broadcast(Channel, message);
            else if (Online(Outgoing.To)) PipeNet.SendTo(Outgoing.To, Channel, message);
            Outgoing = null;
            if (!quiet) SoundEngine.PlaySound(SoundID.MenuClose);
        }

        // ---- as the one invited ---------------------------

        public static void AcceptInvite(GameInvite invite) {
            // Removed first, so even a refused acceptance uses up the invitation.
            Invites.Remove(invite);
            if (InOnlineMatch) { ClientChat.Error("Finish or leave your game first."); return; }
            CancelInvite(quiet: true); // withdraw a last invitation that was never answered
            // The guest always takes seat 1 and waits in Joining; its board is created now but
            // reset only when Start brings the first seat and the turn seconds.
            Match = new GameMatch {
                Game = invite.Game, Opponent = invite.From, OpponentName = Name(invite.From),
                MySeat = 1, Id = invite.Match, State = MatchState.Joining,
                Board = invite.Game.Create(), JoiningUntil = Now + JoinTicks
            };
            GamePlays.CountMatch(Match.Game);
            PipeNet.SendTo(invite.From, Channel, Message(Accept, invite.Game, invite.Match));
            SoundEngine.PlaySound(SoundID.MenuTick);
        }

        public static void DeclineInvite(GameInvite invite) {
            Invites.Remove(invite);
            // Invitations to everyone are declined silently; only a direct one gets an answer.
            if (!invite.ToEveryone) PipeNet.SendTo(invite.From, Channel, Message(Decline, invite.Game, invite.Match));
            SoundEngine.PlaySound(SoundID.MenuClose);
        }

        public static void PlayMove(byte[] move) {
            GameMatch match = Match;
            // The move is applied locally first; if it is not our turn or the board rejects it,
            // nothing is sent.
            if (match == null || !match.MyTurn || !match.Board.Apply(match.MySeat, move)) return;
            // data[0] is the round and data[1] the ply before the increment, both cut to a byte;
            // with the header Message adds, move {12, 28} in round 2 at ply 5 goes out as [6,
            // game, id, 2, 5, 12, 28].
            byte[] data = new byte[2 + move.Length];
            data[0] = (byte)match.Round;
            data[1] = (byte)match.Ply;
            Array.Copy(move, 0, data, 2, move.Length);
            match.Ply++;
            match.TurnStarted = Now;
            if (!match.VsBot) PipeNet.SendTo(match.Opponent, Channel, Message(Move, match.Game, match.Id, data));
            SoundEngine.PlaySound(SoundID.MenuTick);
            CheckOver(match);
        }

        /// <summary>Asking for another round. A game against the computer simply deals the next one.</summary>
        public static void AskRematch() {
            GameMatch match = Match;
            // IWantRematch blocks repeats, so asking again does not resend.
            if (match == null || match.State != MatchState.Over || match.IWantRematch) return;
            if (match.VsBot) { NextRound(match); return; }
            match.IWantRematch = true;
            // The request names the round it is for, Round + 1, so the receiver ignores a request
            // meant for another round.
            PipeNet.SendTo(match.Opponent, Channel, Message(Rematch, match.Game, match.Id, new[] { (byte)(match.Round + 1) }));
            SoundEngine.PlaySound(SoundID.MenuTick);
            // If they asked first, both sides are now willing and the new round starts here;
            // otherwise it starts when their request arrives in Handle.
            if (match.TheyWantRematch) NextRound(match);
        }

        /// <summary>Giving up the match.</summary>
        public static void LeaveMatch() {
            GameMatch match = Match;
            if (match == null) return;
            // Leave is sent only to a live opponent of an online match that is not already
            // abandoned.
            if (!match.VsBot && match.State != MatchState.Abandoned && Online(match.Opponent))
                PipeNet.SendTo(match.Opponent, Channel, Message(Leave, match.Game, match.Id));
            Match = null;
            SoundEngine.PlaySound(SoundID.MenuClose);
        }

        /// <summary>Playing a game against the computer: first, second or random in the game's settings.</summary>
        public static void PlayComputer(PipeGame game) {
            if (Main.gameMenu) return;
            if (InOnlineMatch) { ClientChat.Error("Finish or leave your game first."); return; }
            int level = game.BotLevel?.Get() ?? 1;
            int first = game.First?.Get() ?? 2;
            // A setting of 2 picks a random first seat; 0 or 1 is used as given.
            int seat = first == 2 ? _random.Next(2) : first;
            // The player is seat 0, and Opponent -1 marks the computer; no network match id is
            // needed.
            Match = new GameMatch {
                Game = game, Opponent = -1, OpponentName = L10n.F("Computer ({0})", game.BotLevel?.Label(level) ?? ""),
                MySeat = 0, State = MatchState.Playing, Board = game.Create(), FirstSeat = seat, VsBot = true,
                BotLevel = level,
                TurnStarted = Now
            };
            GamePlays.CountMatch(Match.Game);
            Match.Board.Reset(seat);
            SoundEngine.PlaySound(SoundID.MenuOpen);
            GameOverlay.Show();
        }

        /// <summary>Giving up the round you are in.</summary>
        public static void ResignRound() {
            GameMatch match = Match;
            if (match == null || match.State != MatchState.Playing) return;
            // The round byte lets the opponent ignore a resignation from an earlier round.
            if (!match.VsBot) PipeNet.SendTo(match.Opponent, Channel, Message(Resign, match.Game, match.Id, new[] { (byte)match.Round }));
            Notice("You resigned.");
            EndByTime(match, 1 - match.MySeat);
        }

        // ---- what other clients send --------------------

        private static void OnMessage(PipeInbound m) {
            // Only channel 71 messages with the full three-byte header, sent by someone else and
            // received outside the menu, are handled; exceptions are logged so one bad message
            // does not escape into the pipe's handler.
            if (m.Channel != Channel || m.Data == null || m.Data.Length < 3 || m.FromPlayer == (int)Main.myPlayer || Main.gameMenu) return;
            try { Handle(m.FromPlayer, m.Data, m.Broadcast); }
            catch (Exception e) { ClientLog.LogException(e); }
        }

        private static void Handle(int from, byte[] data, bool broadcast) {
            byte kind = data[0];
            PipeGame game = Find(data[1]);
            byte id = data[2];
            // Unknown game ids and sender slots outside 0..254 are dropped.
            if (game == null || from < 0 || from >= 255) return;
            switch (kind) {
            case Invite: OnInvite(game, from, id, broadcast, data); break;
            case Accept: OnAccept(game, from, id); break;
            case Decline:
                // A decline clears our invitation only if it names that invitation's id and comes
                // from the player we invited.
                if (Outgoing != null && Outgoing.Match == id && Outgoing.To == from) {
                    Notice("{0} declined your invitation.", Name(from));
                    Outgoing = null;
                }
                break;
            case Cancel:
                // Only the matching invitation from that sender is removed.
                Invites.RemoveAll(i => i.From == from && i.Match == id);
                break;
            case Start:
                if (Match != null && Match.State == MatchState.Joining && Match.Opponent == from && Match.Id == id && data.Length >= 4) {
                    // Only the low bit is used, so any byte maps to seat 0 or 1; a Start without a
                    // seconds byte turns the clock off.
                    Match.FirstSeat = data[3] & 1;
                    Match.TurnSeconds = data.Length >= 5 ? data[4] : 0; // whoever made the invite rules the seconds
                    Match.State = MatchState.Playing;
                    Match.Board.Reset(Match.FirstSeat);
                    Match.TurnStarted = Now;
                    Notice("{0} vs {1}: the game starts!", L10n.T(game.Name), Match.OpponentName);
                    SoundEngine.PlaySound(SoundID.MenuOpen);
                }
                break;
            case Busy:
            case Taken:
                // Sent to a guest still Joining, Taken means someone else answered the open
                // invitation first; sent to a host, either kind ends the pending invitation.
                if (Match != null && Match.State == MatchState.Joining && Match.Opponent == from && Match.Id == id) {
                    Notice(kind == Taken ? "Someone else accepted {0}'s invitation first." : "{0} is already playing.", Match.OpponentName);
                    Match = null;
                } else if (Outgoing != null && Outgoing.Match == id && Outgoing.To == from) {
                    Notice("{0} is already playing.", Name(from));
                    Outgoing = null;
                }
                break;
            case Move:
                OnMove(from, id, data);
                break;
            case Leave:
                if (Match != null && Match.Opponent == from && Match.Id == id && Match.State != MatchState.Abandoned) {
                    Match.State = MatchState.Abandoned;
                    Notice("{0} left the game.", Match.OpponentName);
                    SoundEngine.PlaySound(SoundID.MenuClose);
                }
                break;
            case OutOfTime:
            case TimeClaim:
                // OutOfTime is the sender conceding, and TimeClaim is the sender saying our time
                // ran out; both must name the current round.
                if (Match != null && Match.Opponent == from && Match.Id == id && Match.State == MatchState.Playing && data.Length >= 4 && data[3] == (byte)Match.Round) {
                    if (kind == OutOfTime) {
                        Notice("{0} ran out of time.", Match.OpponentName);
                        EndByTime(Match, Match.MySeat);
                    } else {
                        Notice("Your time ran out.");
                        EndByTime(Match, 1 - Match.MySeat);
                    }
                }
                break;
            case Resign:
                if (Match != null && !Match.VsBot && Match.Opponent == from && Match.Id == id && Match.State == MatchState.Playing && data.Length >= 4 && data[3] == (byte)Match.Round) {
                    Notice("{0} resigned.", Match.OpponentName);
                    EndByTime(Match, Match.MySeat);
                }
                break;
            case Rematch:
                // The request must name the next round; if we already asked, the round starts, and
                // otherwise windowless games say how to answer in chat.
                if (Match != null && Match.Opponent == from && Match.Id == id && Match.State == MatchState.Over && data.Length >= 4 && data[3] == (byte)(Match.Round + 1)) {
                    Match.TheyWantRematch = true;
                    if (Match.IWantRematch) NextRound(Match);
                    else Notice(Match.Game.Windowless ? "{0} wants a rematch: " + Match.Game.Command + " again to play it." : "{0} wants a rematch.", Match.OpponentName);
                }
                break;
            }
        }

        private static void OnInvite(PipeGame game, int from, byte id, bool everyone, byte[] data) {
            // With invitations turned off, a direct invitation is declined and an open one is
            // ignored without a reply.
            if (!AcceptInvitations) {
                if (!everyone) PipeNet.SendTo(from, Channel, Message(Decline, game, id)); // an open invite is ignored silently
                return;
            }
            // A player already in an online match answers a direct invitation with Busy.
            if (InOnlineMatch) {
                if (!everyone) PipeNet.SendTo(from, Channel, Message(Busy, game, id));
                return;
            }
            Invites.RemoveAll(i => i.From == from); // the newest invite replaces an older one from the same person
            Invites.Add(new GameInvite { Game = game, From = from, Match = id, ToEveryone = everyone,
                Until = Now + InviteTicks,
                First = data.Length >= 4 && data[3] <= 2 ? data[3] : 2,
                TurnSeconds = data.Length >= 5 ? data[4] : -1 });
            // Windowless games are answered by chat command; the others show the game overlay.
            if (game.Windowless) {
                ClientChat.Info(L10n.F("{0} invites you to {1}: type {2} accept to play, or {2} decline.", Name(from), L10n.T(game.Name), game.Command));
                SoundEngine.PlaySound(SoundID.MenuOpen);
            } else {
                ClientChat.Info(L10n.F(everyone ? "{0} invites everyone to {1}: accept it in the game window." : "{0} invites you to {1}: accept it in the game window.", Name(from), L10n.T(game.Name)));
                SoundEngine.PlaySound(SoundID.MenuOpen);
                GameOverlay.Show();
            }
        }

        private static void OnAccept(PipeGame game, int from, byte id) {
            // Anything but a match for our pending invitation is answered with Taken: it must come
            // from the invited player, or from anyone for an open invitation. After the first
            // acceptance of an open invitation Outgoing is null, so later acceptances get Taken
            // too.
            if (Outgoing == null || Outgoing.Match != id || !ReferenceEquals(Outgoing.Game, game) || (Outgoing.To != 255 && Outgoing.To != from) || InOnlineMatch) {
                PipeNet.SendTo(from, Channel, Message(Taken, game, id));
                return;
            }
            bool open = Outgoing.To == 255;
            Outgoing = null;
            int first = game.First?.Get() ?? 2;
            // A setting of 2 picks the first seat at random; the host is seat 0 and sends the
            // result to the guest in Start.
            int seat = first == 2 ? _random.Next(2) : first;
            Match = new GameMatch {
                Game = game, Opponent = from, OpponentName = Name(from),
                MySeat = 0, Id = id, State = MatchState.Playing, Board = game.Create(), FirstSeat = seat,
                TurnSeconds = TurnSecondsFor(game), TurnStarted = Now
            };
            GamePlays.CountMatch(Match.Game);
            Match.Board.Reset(seat);
            PipeNet.SendTo(from, Channel, Message(Start, game, id, new[] { (byte)seat, (byte)Match.TurnSeconds }));
            // An open invitation is withdrawn from everyone else once someone has taken it.
            if (open) PipeNet.Broadcast(Channel, Message(Cancel, game, id));
            Notice("{0} accepted: the game starts!", Match.OpponentName);
            SoundEngine.PlaySound(SoundID.MenuOpen);
            GameOverlay.Show();
        }

        private static void OnMove(int from, byte id, byte[] data) {
            GameMatch match = Match;
            // A move needs at least six bytes: the three-byte header, the round, the ply and one
            // move byte.
            if (match == null || match.Opponent != from || match.Id != id || match.State != MatchState.Playing || data.Length < 6) return;
            // Real-time games skip the ply check, since their moves carry no ply.
            if (data[3] != (byte)match.Round || !match.Game.RealTime && data[4] != (byte)match.Ply) return; // a stray from an old round or turn
            byte[] move = new byte[data.Length - 5];
            Array.Copy(data, 5, move, 0, move.Length);
            // A move the board rejects is dropped without advancing the ply.
            if (!match.Board.Apply(1 - match.MySeat, move)) return;
            match.Ply++;
            match.TurnStarted = Now;
            if (!match.Game.RealTime) SoundEngine.PlaySound(SoundID.MenuTick);
            CheckOver(match);
        }

        private static void CheckOver(GameMatch match) {
            // A negative result means the round is still running; 2 is a draw, and 0 or 1 is the
            // winning seat.
            int result = match.Result;
            if (result < 0) return;
            match.State = MatchState.Over;
            match.IWantRematch = match.TheyWantRematch = false;
            // Standings score 1 for a win, 0.5 for a draw and 0 for a loss, recorded against the
            // opponent's identity.
            if (!match.VsBot && match.Game.ScoreBoard != 0) // a game against the computer gives no standing
                Scores.RecordMatch(match.Game.ScoreBoard, ClientIdentity.Of(match.Opponent), result == 2 ? 0.5 : result == match.MySeat ? 1 : 0);
            if (result == 2) { match.Draws++; Notice("Draw against {0}.", match.OpponentName); }
            else if (result == match.MySeat) {
                match.MyWins++;
                Notice("You beat {0}!", match.OpponentName);
                SoundEngine.PlaySound(SoundID.AchievementComplete);
            } else {
                match.TheirWins++;
                Notice("{0} won this one.", match.OpponentName);
            }
        }

        private static void NextRound(GameMatch match) {
            match.Round++;
            match.Ply = 0;
            match.IWantRematch = match.TheyWantRematch = false;
            match.State = MatchState.Playing;
            match.ForcedResult = -1;
            // & binds tighter than ^, so the first seat flips every round: with FirstSeat 1, round
            // 1 starts with seat 0 and round 2 with seat 1.
            match.Board.Reset(match.FirstSeat ^ match.Round & 1);
            match.TurnStarted = Now;
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        // ---- shared parts -------------------------------

        /// <summary>Kind, game, number, then whatever the message carries.</summary>
        private static byte[] Message(byte kind, PipeGame game, byte match, byte[] payload = null) {
            // Three header bytes with the payload copied after them; with no payload the message
            // is the header alone.
            byte[] data = new byte[3 + (payload != null ? payload.Length : 0)];
            data[0] = kind;
            data[1] = game.Id;
            data[2] = match;
            if (payload != null) Array.Copy(payload, 0, data, 3, payload.Length);
            return data;
        }

        /// <summary>
        /// Ids run from 1 to 255, never 0.
        /// </summary>
        private static byte NewMatchId() => (byte)_random.Next(1, 256);

        /// <summary>
        /// Slots 0..254 holding an active player count as online; 255 is never online, which is why
        /// it can stand for everyone.
        /// </summary>
        public static bool Online(int player) => player >= 0 && player < 255 && Main.player[player] != null && Main.player[player].active;
        public static string Name(int player) {
            string name = player >= 0 && player < 255 ? Main.player[player]?.name : null;
            // An unnamed slot shows as "#" and its number, such as "#7".
            return !string.IsNullOrEmpty(name) ? name : "#" + player;
        }

        /// <summary>
        /// Every other online player whose IxbeLiaKind is 1.
        /// </summary>
        public static IEnumerable<int> Players() {
            for (int i = 0; i < 255; i++)
                if (i != (int)Main.myPlayer && Online(i) && Main.player[i].IxbeLiaKind == 1)
                    yield return i;
        }

        private static void Notice(string format, params object[] args) => ClientChat.Info(L10n.F(format, args));
    }
}
