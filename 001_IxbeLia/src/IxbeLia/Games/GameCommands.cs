/*
 * Chat command handlers for the games. Tic-tac-toe, chess and Ping Pong share GameCommand, which
 * turns the words after the command into GameLobby calls: inviting one player or everyone, playing
 * the computer, answering an invitation or leaving. Tetris and Snake simply open their windows.
 * Ping Pong first checks for its own words to clear the field or ask a rematch, and the scores
 * command prints the top of the Tetris ranking to chat.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Identity;
using IxbeLia.Languages;
using Terraria;

namespace IxbeLia.Games
{
    internal static class GameCommands
    {
        internal static void TicTacToeCommand(CommandContext command) => GameCommand(command, TicTacToe.Game, ".ttt");
        internal static void ChessCommand(CommandContext command) => GameCommand(command, Chess.Game, ".chess");
        internal static void PingPongCommand(CommandContext command)
        {
            // Lowercased and trimmed so that inputs like "Clear" or " again " still match.
            string rest = command.Rest.Trim().ToLowerInvariant();
            if (rest == "clear" || rest == "remove") { PingPong.Clear(); return; }
            if (rest == "again" || rest == "rematch" || rest == "replay")
            {
                // A rematch needs a finished Ping Pong match; another game in Match, or a round
                // still being played, is refused.
                if (GameLobby.Match?.Game != PingPong.Game || GameLobby.Match?.State != MatchState.Over)
                {
                    ClientChat.Error("No finished Ping Pong game to play again.");
                    return;
                }
                GameLobby.AskRematch();
                // AskRematch starts the next round at once when the other side already asked or
                // the opponent is the computer, which sets the state to Playing; a state still
                // Over means the request went out and is waiting.
                if (GameLobby.Match?.State == MatchState.Over)
                    ClientChat.Info(L10n.F("Rematch asked: waiting for {0}.", GameLobby.Match.OpponentName));
                return;
            }
            GameCommand(command, PingPong.Game, ".pingpong");
        }
        internal static void TetrisCommand(CommandContext command) => Tetris.Open();

        internal static void SnakeCommand(CommandContext command) => Snake.Open();

        internal static void ScoresCommand(CommandContext command)
        {
            List<ScoreEntry> ranking = Scores.Ranking(1);
            if (ranking.Count == 0) { ClientChat.Info("No Tetris scores yet: play with .tetris."); return; }
            // At most ten entries are listed, and the header gives both that count and the total:
            // 25 entries print "top 10 of 25".
            ClientChat.Info(L10n.F("Tetris: top {0} of {1}", System.Math.Min(10, ranking.Count), ranking.Count));
            for (int i = 0; i < System.Math.Min(10, ranking.Count); i++)
            {
                bool mine = ranking[i].Id == ClientIdentity.Id;
                // Scores print with thousands separators, and the entry whose id matches this
                // client's identity gets a trailing "<".
                ClientChat.Info($"#{i + 1}  {ranking[i].Name}  {ranking[i].Score:N0}{(mine ? "  <" : "")}");
            }
        }

        private static void GameCommand(CommandContext command, PipeGame game, string name)
        {
            // The trimmed text keeps its case for the player lookup below; only the switch
            // compares it in lower case.
            string rest = command.Rest.Trim();
            switch (rest.ToLowerInvariant())
            {
                case "":
                    ClientChat.Info(L10n.F("Usage: {0} <player | all | bot | accept | decline | leave>. Also in the panel: Games.", name));
                    return;
                // 255 stands for everyone in GameLobby, which then broadcasts the invitation.
                case "all": case "everyone": GameLobby.InvitePlayer(game, 255); return;
                case "bot": case "cpu": case "computer": case "ai": GameLobby.PlayComputer(game); return;
                case "yes": case "accept":
                    // Prefers the latest invitation for this game and falls back to the latest of
                    // any game, so ".chess accept" can answer a tic-tac-toe invitation when that
                    // is the only one.
                    GameInvite invite = GameLobby.Invites.LastOrDefault(i => i.Game == game) ?? GameLobby.Invites.LastOrDefault();
                    if (invite == null) { ClientChat.Error("No invitation to answer."); return; }
                    GameLobby.AcceptInvite(invite); GameOverlay.Show(); return;
                case "no": case "decline":
                    GameInvite refused = GameLobby.Invites.LastOrDefault(i => i.Game == game) ?? GameLobby.Invites.LastOrDefault();
                    if (refused != null) GameLobby.DeclineInvite(refused);
                    return;
                case "leave": case "quit":
                    // Quietly withdraws a pending invitation as well as leaving the match, so
                    // "leave" clears both at once.
                    GameLobby.CancelInvite(true);
                    GameLobby.LeaveMatch();
                    return;
            }
            // Any other word names a player to invite; FindPlayer supplies the message shown when
            // no player matches.
            Player target = ChatTools.FindPlayer(rest, out string problem);
            if (target == null) { ClientChat.Error(problem); return; }
            GameLobby.InvitePlayer(game, target.whoAmI);
        }
    }
}
