/*
 * Plain data for the lobby: an invitation received, the one we sent, and the match in progress,
 * all of which GameLobby changes directly. GameMatch also derives whose turn it is, whether the
 * computer should think, the result in effect and the seconds left on the turn clock.
 */
using System;
using System.Threading.Tasks;
using Terraria;

namespace IxbeLia.Games
{
    public sealed class GameInvite
    {
        public PipeGame Game;
        public int From;
        public bool ToEveryone;
        /// <summary>
        /// First stays 2 unless an invitation carries a first-seat byte of 0 or 1; TurnSeconds -1
        /// means the invitation sent no seconds.
        /// </summary>
        public int First = 2;
        public int TurnSeconds = -1;
        public byte Match;
        public double Until;
    }

    public sealed class OutgoingInvite
    {
        public PipeGame Game;
        public int To;                 // a seat, or 255 for everyone
        public byte Match;
        public double Until;
    }

    public sealed class GameMatch
    {
        public PipeGame Game;
        public int Opponent;
        public int MySeat;
        public byte Id;
        public MatchState State;
        public IGameBoard Board;
        /// <summary>Who sits to the board's first hand this round.</summary>
        public int FirstSeat;
        public int Round;
        public int Ply;
        public int MyWins, TheirWins, Draws;
        public bool IWantRematch, TheyWantRematch;
        public string OpponentName = "";
        /// <summary>A result that overrides the board's own.</summary>
        public int ForcedResult = -1;
        public double JoiningUntil;
        public int TurnSeconds;
        public double TurnStarted;

        /// <summary>
        /// In a real-time game it is always our turn while Playing.
        /// </summary>
        public bool MyTurn => State == MatchState.Playing && (Game.RealTime || Board.Turn == MySeat);

        // A machine opponent.
        public bool VsBot;
        public int BotLevel;
        public Task<byte[]> BotTask;
        public int BotRound, BotPly;
        public double BotAt;
        /// <summary>
        /// True while the computer is to move in a round with no result yet; GameLobby.UpdateBot
        /// starts or drops its task on this.
        /// </summary>
        public bool BotThinking => VsBot && State == MatchState.Playing && Board.Turn != MySeat && Result < 0;

        /// <summary>
        /// A ForcedResult of -1 means no override, so the board's own result, negative while the
        /// round runs, shows through.
        /// </summary>
        public int Result => ForcedResult >= 0 ? ForcedResult : Board.Result;
        /// <summary>
        /// TurnStarted is in frames, so the elapsed time is divided by 60: 30-second turns with 600
        /// frames gone leave 20 seconds, never less than 0, and 0 when there is no clock.
        /// </summary>
        public float SecondsLeft => TurnSeconds > 0
            ? Math.Max(0f, TurnSeconds - (float)((Main.timeForVisualEffects - TurnStarted) / 60f)) : 0f;
    }
}
