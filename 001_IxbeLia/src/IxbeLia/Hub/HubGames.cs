/*
 * Draws the hub's Games section in immediate mode: each frame the same call lays out rows, draws
 * them and acts on clicks. DrawPlay, DrawScores and DrawCustomize are the entry points. Each takes
 * the top y and returns the height it used, while the private card and row helpers return the
 * bottom y where the next row starts. Static fields keep what must outlive a frame: the chosen
 * board, the player list's scroll, the cached card order and the item picker. Previews that change
 * the batch's sampling hand it back through HubInput.Restart before the hub draws on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Languages;

namespace IxbeLia.Hub
{
    /// <summary>The Games section, its scoreboard tabs and its options. Games live on a pipe each (Games.GameLobby): invitations, the match strip, the board and its options are the same whatever the game.</summary>
    internal static class HubGames
    {
        /// <summary>
        /// Fill for the main action buttons (Join, the Play buttons, Play vs computer) and for the
        /// scores banner's play button.
        /// </summary>
        private static readonly Color Green = new Color(60, 140, 80);
        /// <summary>
        /// Gold marks the scoreboard: the chosen tab and its underline, the banner title and tint,
        /// and the casino chip count.
        /// </summary>
        private static readonly Color Gold = new Color(255, 214, 80);
        /// <summary>The board shown on the scores tab.</summary>
        private static byte _board;

        /// <summary>
        /// Text of the picker's item search box; MarkRow clears it each time the picker is opened
        /// or closed.
        /// </summary>
        private static string _search = "";
        /// <summary>
        /// Item ids the picker shows. They are recomputed only when the trimmed search text differs
        /// from _resultsFor.
        /// </summary>
        private static List<int> _results = new List<int>();

        /// <summary>
        /// Card keys from GamePlays.Order(). The field is null until the first DrawPlay, which
        /// forces the first read.
        /// </summary>
        private static string[] _order;
        /// <summary>
        /// GameArt.Now at the last read of _order. DrawPlay reads the order again once more than
        /// 0.5 of that clock has passed.
        /// </summary>
        private static double _shownAt;
        /// <summary>
        /// Pixels the player list is scrolled from its top. Each frame it is clamped to 0 up to
        /// content height minus viewport height, and it is reset to 0 whenever the list fits.
        /// </summary>
        private static float _playersScroll;
        /// <summary>
        /// This field and the next are passed by ref to HubKit.Scrollbar, which keeps its drag
        /// state in them between frames.
        /// </summary>
        private static string _playersDrag;
        private static float _playersDragFrom;
        /// <summary>
        /// The mark, "X" or "O", the item picker is choosing for. It is null while the picker is
        /// closed, and DrawCustomize draws the picker only when it is set.
        /// </summary>
        private static string _pickFor;
        /// <summary>
        /// The query that _results was computed for, so the same trimmed text doesn't run Search
        /// again.
        /// </summary>
        private static string _resultsFor;

        /// <summary>
        /// Read through the property on each use, so a theme change shows on the next frame.
        /// </summary>
        private static HubTheme Theme => HubTheme.Current;

        /// <summary>The games panel. Invitations and the match come first; the players and the game cards follow.</summary>
        public static int DrawPlay(SpriteBatch sb, int x, int y, int width)
        {
            // DrawPlay returns the height it used (y - top), not the bottom y its helpers return.
            int top = y;
            GameMatch match = GameLobby.Match;
            // The strip for a running match comes first, with 12 px of space after it.
            if (match != null)
                y = DrawMatch(sb, match, x, y, width) + 12;
            // Loops over a copy of the invitation list, so the foreach isn't disturbed if
            // accepting or declining changes GameLobby.Invites while it runs.
            foreach (GameInvite invite in GameLobby.Invites.ToArray())
            {
                Rectangle row = new Rectangle(x, y, width, 48);
                HubKit.Box(sb, row, Color.Lerp(Theme.Card, Theme.Accent, 0.12f) * HubPrefs.Opacity);
                HubIcon.Game(invite.Game).Draw(sb, new Rectangle(row.X + 10, row.Y + 8, 32, 32), Color.White, 3);
                string text = L10n.F(invite.ToEveryone ? "{0} invites everyone to {1}" : "{0} invites you to {1}", GameLobby.Name(invite.From), L10n.T(invite.Game.Name));
                // The text may use the row width minus 260 px, which keeps it clear of the two
                // buttons starting 196 px from the right edge.
                HubKit.RawText(sb, text, row.X + 52, row.Y + 15, Color.White, 0.78f, width - 260);
                // Button ids carry the sender, so rows from different players keep separate button
                // states.
                if (HubKit.Button(sb, "games:inv:yes:" + invite.From, new Rectangle(row.Right - 196, row.Y + 9, 90, 30), "Join", Green))
                {
                    // Accepting also shows the game window, so the match appears at once.
                    GameLobby.AcceptInvite(invite);
                    GameOverlay.Show();
                }
                if (HubKit.Button(sb, "games:inv:no:" + invite.From, new Rectangle(row.Right - 100, row.Y + 9, 90, 30), "Decline", Theme.Slot))
                    GameLobby.DeclineInvite(invite);
                y = row.Bottom + 8;
            }
            // The players here go before the game cards, with their invitation buttons on every line.
            y += 2;
            // DrawPlayers returns its bottom y; 10 px of space follows before the "Games" heading.
            y = DrawPlayers(sb, x, y, width) + 10;
            HubKit.Text(sb, "Games", x, y, Theme.Muted, 0.72f);
            y += 22;
            // The cards show in the order Games.GamePlays keeps, read again twice a second.
            if (_order == null || GameArt.Now - _shownAt > 0.5)
            {
                // The order is read when _order is null (the first frame) or when the cached copy
                // is older than 0.5 on GameArt.Now, so Order() isn't called every frame.
                _order = GamePlays.Order();
                _shownAt = GameArt.Now;
            }
            // Each key either draws a fixed card (its case continues the loop) or names a pipe
            // game through PipeGameFor. A key that is neither draws nothing.
            foreach (string key in _order)
            {
                switch (key)
                {
                    case "casino": y = DrawCasinoCard(sb, x, y, width) + 10; continue;
                    // The "gba" key stands for three cards in a row, each followed by 10 px.
                    case "gba": y = DrawPokemonCard(sb, x, y, width) + 10; y = DrawPspCard(sb, x, y, width) + 10; y = DrawGtaCard(sb, x, y, width) + 10; continue;
                    case "tetris": y = DrawTetrisCard(sb, x, y, width) + 10; continue;
                    case "snake": y = DrawSnakeCard(sb, x, y, width) + 10; continue;
                }
                // A pipe game's card is drawn only if that game is also registered in
                // GameLobby.Games.
                PipeGame pipe = PipeGameFor(key);
                if (pipe != null && GameLobby.Games.Contains(pipe)) y = DrawGameCard(sb, pipe, x, y, width) + 10;
            }
            // Any other game after them, in the order it was registered.
            foreach (PipeGame game in GameLobby.Games)
            {
                // Skips the four games that PipeGameFor maps from keys, since the loop above
                // already placed them.
                if (game == Chess.Game || game == TetrisBattle.Game || game == TicTacToe.Game || game == PingPong.Game) continue;
                y = DrawGameCard(sb, game, x, y, width) + 10;
            }
            // The height covers the match strip, the invitations, the players and every card.
            return y - top;
        }

        /// <summary>
        /// Maps an order key to its pipe game. Keys that aren't pipe games give null, and DrawPlay
        /// then draws nothing for them.
        /// </summary>
        private static PipeGame PipeGameFor(string key)
        {
            switch (key)
            {
                case "chess": return Chess.Game;
                case "versus": return TetrisBattle.Game;
                case "ttt": return TicTacToe.Game;
                case "pong": return PingPong.Game;
                default: return null;
            }
        }

        /// <summary>The players here with the client, each with an invitation button for every game.</summary>
        private static int DrawPlayers(SpriteBatch sb, int x, int y, int width)
        {
            // The heading is drawn before any check, so it shows in every case; the count chip
            // appears only when playing is possible.
            HubKit.Text(sb, "IxbeLia players here", x, y, Theme.Muted, 0.72f);
            // When CanPlay is false, one note replaces the whole list. It names a pipe that is off
            // first, and the lack of a server otherwise.
            if (!GameLobby.CanPlay)
            {
                string why = !Net.Pipe.PipeNet.Enabled
                    ? "The pipe is off: turn it on with .pipe on to play with others."
                    : "Join a server to play with other IxbeLia players. The computer is always here.";
                Rectangle note = new Rectangle(x, y + 22, width, 40);
                HubKit.Box(sb, note, Theme.Card * HubPrefs.Opacity);
                HubKit.Text(sb, why, note.X + 14, note.Y + 12, Theme.Muted, 0.7f, width - 28);
                return note.Bottom;
            }
            // Players() is read once into a list, so the count chip, the empty check and the loop
            // all see the same players.
            List<int> players = GameLobby.Players().ToList();
            // The chip is placed 8 px after the measured width of the translated heading, 2 px
            // above it.
            HubKit.Chip(sb, players.Count.ToString(), x + (int)HubKit.Measure(L10n.T("IxbeLia players here"), 0.72f) + 8, y - 2, Color.Lerp(Theme.Slot, new Color(110, 230, 110), 0.25f), Color.White, 0.66f, false);
            y += 22;
            if (players.Count == 0)
            {
                Rectangle empty = new Rectangle(x, y, width, 40);
                HubKit.Box(sb, empty, Theme.Card * HubPrefs.Opacity);
                HubKit.Text(sb, "Nobody else with IxbeLia on this server yet.", empty.X + 14, empty.Y + 12, Theme.Muted, 0.72f, width - 28);
                return empty.Bottom;
            }
            // Each row is 44 px plus a 5 px gap, and the last gap is taken off the heights below.
            // Example: five players give a viewport of 3 × 49 − 5 = 142 px and content of 5 × 49 −
            // 5 = 240 px, so the scroll runs from 0 to 98.
            const int RowHeight = 44 + 5;
            // At most three rows show at once; a fourth player turns on scrolling.
            int visible = Math.Min(3, players.Count);
            bool crowded = players.Count > 3;
            Rectangle viewport = new Rectangle(x, y, width, visible * RowHeight - 5);
            float contentHeight = players.Count * RowHeight - 5;
            // With a scrollbar the rows lose 16 px, so the 10 px bar at the viewport's right edge
            // doesn't cover the invitation buttons.
            int rowWidth = crowded ? width - 16 : width;
            if (crowded)
            {
                // Marks the viewport as HubInput's inner scroll area.
                HubInput.InnerScroll = viewport;
                // The wheel scrolls the list only while the pointer is over it, at half a pixel
                // per wheel unit. It is then set to 0 so the outer panel doesn't scroll as well.
                if (HubInput.Wheel != 0 && HubInput.In(viewport)) { _playersScroll -= HubInput.Wheel / 2f; HubInput.Wheel = 0; }
                // Clamped before the scrollbar draws, so a list that shrank can't leave the scroll
                // past its end.
                _playersScroll = MathHelper.Clamp(_playersScroll, 0, contentHeight - viewport.Height);
                // The scrollbar returns the scroll to keep, which includes any change made by
                // dragging it.
                _playersScroll = HubKit.Scrollbar(sb, "games:playersbar", new Rectangle(viewport.Right - 10, viewport.Y + 2, 10, viewport.Height - 4), _playersScroll, contentHeight, viewport.Height, ref _playersDrag, ref _playersDragFrom);
            }
            else _playersScroll = 0;
            // The current clip is saved and intersected with the viewport, and it is begun again
            // after the list. The rows therefore never draw outside an outer clip, and that clip
            // keeps working for what follows.
            bool clipping = HubInput.Clipping;
            Rectangle clip = HubInput.Clip;
            HubInput.BeginClip(sb, clipping ? Rectangle.Intersect(viewport, clip) : viewport);
            // 255 is the target InvitePlayer gets for "everyone". Only a pending invitation to one
            // player turns this on, and it disables every player's buttons.
            bool waiting = GameLobby.Outgoing != null && GameLobby.Outgoing.To != 255;
            for (int i = 0; i < players.Count; i++)
            {
                int who = players[i];
                // Rows are placed from the viewport top minus the scroll. A row lying wholly above
                // or below the viewport is skipped.
                Rectangle row = new Rectangle(x, viewport.Y + i * RowHeight - (int)_playersScroll, rowWidth, 44);
                if (row.Bottom < viewport.Y || row.Y > viewport.Bottom) continue;
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                Rectangle head = new Rectangle(row.X + 8, row.Y + 6, 32, 32);
                HubKit.Fill(sb, head, Color.Black * 0.22f);
                HubKit.Head(sb, Terraria.Main.player[who], new Vector2(head.Center.X, head.Center.Y - 1), 0.72f);
                // Name, rank and the buttons share the row: the buttons take their width and the name and the rank give way.
                int games = GameLobby.Games.Count;
                // Button width is rowWidth − 220 split among the games, minus a 4 px gap, and at
                // most 132. Example: rowWidth 700 and 4 games give 480 / 4 − 4 = 116 px. With no
                // games, Math.Max(1, …) keeps the division off zero.
                int w = Math.Min(132, (rowWidth - 220) / Math.Max(1, games) - 4);
                // The name gets what the buttons leave: 700 − 60 − 4 × 120 = 160 px in the example
                // above.
                HubKit.RawText(sb, GameLobby.Name(who), row.X + 50, row.Y + 6, Color.White, 0.8f, rowWidth - 60 - games * (w + 4));
                ulong id = IxbeLia.Identity.ClientIdentity.Of(who);
                // An identity of 0 means the player has none and is not looked up. Rank 0 means
                // unranked and shows "IxbeLia" instead. Board 0 is the global board.
                int rank = id != 0UL ? Scores.RankOf(0, id) : 0;
                string under = rank > 0 ? L10n.F("#{0} global", rank) : L10n.T("IxbeLia");
                HubKit.RawText(sb, under, row.X + 50, row.Y + 25, rank > 0 ? Tetris.Medal(rank - 1) : Theme.Muted, 0.6f);
                // The buttons are right-aligned. Starting at row.Right − 6 − games × (w + 4) + 4,
                // the last one ends 6 px from the row's right edge.
                int bx = row.Right - 6 - games * (w + 4) + 4;
                // Every game earns a button, and they stand side by side.
                foreach (PipeGame game in GameLobby.Games)
                {
                    // Only the button whose player and game both match the pending invitation
                    // reads "Invited...".
                    bool awaiting = GameLobby.Outgoing != null && GameLobby.Outgoing.To == who && GameLobby.Outgoing.Game == game;
                    string inviteId = "games:invite:" + game.Id + ":" + who;
                    // Buttons are disabled while an invitation to one player waits or an online
                    // match runs. A click invites this player to this game.
                    if (HubKit.Button(sb, inviteId, new Rectangle(bx, row.Y + 7, w, 30), awaiting ? "Invited..." : game.Name, Theme.Slot, L10n.F("Invite to {0}", L10n.T(game.Name)), !waiting && !GameLobby.InOnlineMatch, HubIcon.Game(game)))
                        GameLobby.InvitePlayer(game, who);
                    bx += w + 4;
                }
            }
            HubInput.EndClip(sb);
            if (clipping) HubInput.BeginClip(sb, clip);
            // While rows lie below the viewport, a 2 px accent line at its bottom shows it. The −
            // 1 hides the line once the scroll is within 1 px of the end.
            if (crowded && _playersScroll < contentHeight - viewport.Height - 1) HubKit.Fill(sb, new Rectangle(viewport.X, viewport.Bottom - 2, rowWidth, 2), Theme.Accent * 0.35f);
            // Returns the viewport bottom whatever the scroll, so what follows stays in place.
            return viewport.Bottom;
        }

        /// <summary>
        /// The strip for the running match shows its game, the opponent and the tally, with one
        /// button to show the game window and one to leave.
        /// </summary>
        private static int DrawMatch(SpriteBatch sb, GameMatch match, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 60);
            HubKit.Box(sb, row, Color.Lerp(Theme.Card, Theme.Accent, 0.18f) * HubPrefs.Opacity);
            HubIcon.Game(match.Game).Draw(sb, new Rectangle(row.X + 12, row.Y + 12, 36, 36), Color.White, 3);
            HubKit.Text(sb, match.Game.Name, row.X + 58, row.Y + 9, Theme.Accent, 0.88f);
            // The tally reads your wins, the opponent's wins, then draws.
            string score = L10n.F("vs {0}  ·  You {1}, them {2}, draws {3}", match.OpponentName, match.MyWins, match.TheirWins, match.Draws);
            HubKit.RawText(sb, score, row.X + 58, row.Y + 33, Theme.Muted, 0.68f, width - 280);
            if (HubKit.Button(sb, "games:show", new Rectangle(row.Right - 206, row.Y + 15, 96, 30), "Board", Theme.Slot, "Show the game window"))
                GameOverlay.Show();
            // Against the computer the button reads "Close" instead of "Leave"; both call
            // GameLobby.LeaveMatch.
            if (HubKit.Button(sb, "games:leave", new Rectangle(row.Right - 104, row.Y + 15, 94, 30), match.VsBot ? "Close" : "Leave", Theme.Danger * 0.8f, match.VsBot ? "End the game against the computer" : "Leave the game (the other player is told)"))
                GameLobby.LeaveMatch();
            return row.Bottom;
        }

        /// <summary>
        /// Card for a pipe game. Its height follows from how many lines the description wraps to.
        /// </summary>
        private static int DrawGameCard(SpriteBatch sb, PipeGame game, int x, int y, int width)
        {
            const int ART = 128;
            int textX = x + ART + 24;
            int textWidth = width - ART - 36;
            string[] description = HubKit.Wrap(L10n.T(game.Description), textWidth, 0.66f, 3);
            // The height is the larger of the art plus 20 px and the text column. Example: three
            // description lines give 34 + 45 + 8 + 60 + 6 + 34 + 10 = 197, more than 148, and the
            // 128 px art is centred within it.
            int height = Math.Max(ART + 20, 34 + description.Length * 15 + 8 + 60 + 6 + 34 + 10);

            Rectangle row = new Rectangle(x, y, width, height);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            Rectangle art = new Rectangle(row.X + 10, row.Y + (height - ART) / 2, ART, ART);
            HubKit.Box(sb, new Rectangle(art.X - 4, art.Y - 4, art.Width + 8, art.Height + 8), Color.Black * 0.35f);
            // Chess and TetrisBattle get their own previews; any other pipe game gets the
            // tic-tac-toe board.
            if (game == Chess.Game) ChessPreview(sb, art);
            else if (game == TetrisBattle.Game) TetrisPreview(sb, art);
            else TicTacToePreview(sb, art);

            HubIcon.Game(game).Draw(sb, new Rectangle(textX, row.Y + 8, 22, 22), Color.White, 3);
            HubKit.Text(sb, game.Name, textX + 28, row.Y + 9, Color.White, 0.95f);
            int at = row.Y + 34;
            foreach (string sentence in description)
            {
                HubKit.RawText(sb, sentence, textX, at, Theme.Muted, 0.66f);
                at += 15;
            }
            at += 6;

            // Option rows appear only for options the game defines, and each returned bottom gets
            // 4 px of space.
            if (game.First != null) at = Choices(sb, "card:" + game.Id + ":first", game.First, textX, at, textWidth) + 4;
            if (game.BotLevel != null) at = Choices(sb, "card:" + game.Id + ":bot", game.BotLevel, textX, at, textWidth) + 4;
            at += 2;
            // Each of the two bottom buttons takes half the text column less an 8 px gap, and at
            // most 190 px.
            int half = Math.Min(190, (textWidth - 8) / 2);
            Rectangle awaits = new Rectangle(textX + half + 8, at, half, 32);
            // Without a bot level there is no computer button, so the invitation button moves into
            // the left slot.
            if (game.BotLevel == null) awaits = new Rectangle(textX, at, half, 32);
            else if (HubKit.Button(sb, "games:bot:" + game.Id, new Rectangle(textX, at, half, 32), "Play vs computer", Green, L10n.F("A game against the computer ({0}). Works anywhere, even alone.", game.BotLevel.Current), !Main.gameMenu && !GameLobby.InOnlineMatch, HubIcon.Item(1743)))
                GameLobby.PlayComputer(game);
            // A pending invitation for this game puts a cancel button in the slot that "Invite
            // everyone" would use.
            if (GameLobby.Outgoing != null && GameLobby.Outgoing.Game == game)
            {
                if (HubKit.Button(sb, "games:cancel:" + game.Id, awaits, "Cancel invitation", Theme.Slot))
                    GameLobby.CancelInvite(false);
            }
            else
            {
                // The hint checks the same conditions in the same order as DrawPlayers: able to
                // play, pipe off, then no server.
                string hint = GameLobby.CanPlay ? "Every IxbeLia player here gets the invitation; the first who accepts plays."
                    : !Net.Pipe.PipeNet.Enabled ? "The pipe is off: turn it on with .pipe on."
                    : "Join a server: games with others are played online.";
                // Target 255 invites everyone. The button is disabled when play isn't possible or
                // an online match is running.
                if (HubKit.Button(sb, "games:all:" + game.Id, awaits, "Invite everyone", Theme.Slot, hint, GameLobby.CanPlay && !GameLobby.InOnlineMatch, HubIcon.Item(890))) GameLobby.InvitePlayer(game, 255);
            }
            return row.Bottom;
        }

        /// <summary>A customize-style row of choices for a game. Returns where the row ended.</summary>
        private static int Choices(SpriteBatch sb, string id, GameOption option, int x, int y, int width)
        {
            // The label is translated before it is drawn and measured, so the buttons start after
            // the text as actually shown.
            string name = L10n.T(option.Name);
            HubKit.RawText(sb, name, x, y + 6, Theme.Muted, 0.66f);
            // Buttons start at least 96 px in, so short labels line up, and further in when the
            // label is wider. Example: a label measured at 110 px puts the first button at x +
            // 122.
            int at = x + (int)Math.Max(96, HubKit.Measure(name, 0.66f) + 12);
            // Read once, so every button compares against the same value this frame.
            int current = option.Get();
            for (int i = 0; i < option.Values.Length; i++)
            {
                string label = L10n.T(option.Labels[i]);
                int w = (int)HubKit.Measure(label, 0.78f) + 22;
                // The first choice that would pass the right edge ends the row: it and every later
                // choice go undrawn.
                if (at + w > x + width) break;
                // Picking a value saves the settings at once. The picked choice is filled with On.
                if (HubKit.Button(sb, id + ":" + i, new Rectangle(at, y, w, 26), label, current == option.Values[i] ? On : Theme.Slot, option.Hint)) { option.Set(option.Values[i]); ClientSettings.Save(); }
                at += w + 4;
            }
            // The row is 26 px tall whatever was drawn in it.
            return y + 26;
        }

        // The colour of the choice the player has picked.
        private static Color On => Color.Lerp(Theme.Slot, Theme.Accent, 0.45f);

        /// <summary>
        /// Tetris card with a fixed height of 176 px. Its scores come from board 1.
        /// </summary>
        private static int DrawTetrisCard(SpriteBatch sb, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 176);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            Rectangle art = new Rectangle(row.X + 10, row.Y + 24, 128, 128);
            HubKit.Box(sb, new Rectangle(art.X - 4, art.Y - 4, art.Width + 8, art.Height + 8), Color.Black * 0.35f);
            // TetrisPreview restarts the batch before it returns, so the text drawn next uses the
            // hub's normal state.
            TetrisPreview(sb, art);
            int textX = x + 128 + 24;
            int textWidth = width - 128 - 36;
            HubIcon.Item(1970).Draw(sb, new Rectangle(textX, row.Y + 8, 22, 22), Color.White, 2);
            HubKit.Text(sb, "Tetris", textX + 28, row.Y + 9, Color.White, 0.95f);
            // The wrapped description keeps at most two lines here.
            string[] description = HubKit.Wrap(L10n.T("Gemspark blocks, hold, ghost piece and levels. Your best score joins a board shared by every IxbeLia player."), textWidth, 0.66f, 2);
            int at = row.Y + 34;
            foreach (string sentence in description)
            {
                HubKit.RawText(sb, sentence, textX, at, Theme.Muted, 0.66f);
                at += 15;
            }
            at += 6;
            // A best above 0 means the local player is on board 1, so the chip shows his place
            // from RankOf. Tetris.Medal takes that place counted from zero.
            int best = Scores.Best(1);
            // Counts every entry on the board, for "of {1} players" or the empty-board message.
            int players = Scores.Ranking(1).Count;
            if (best > 0)
            {
                int rank = Scores.RankOf(1, IxbeLia.Identity.ClientIdentity.Id);
                Rectangle chip = HubKit.Chip(sb, "#" + rank, textX, at, Tetris.Medal(rank - 1) * 0.35f, Tetris.Medal(rank - 1), 0.75f, false);
                HubKit.RawText(sb, L10n.F("Your best: {0}  ·  of {1} players", best.ToString("N0"), players), chip.Right + 8, at + 3, Color.White, 0.7f, textWidth - chip.Width - 8);
            }
            else HubKit.Text(sb, players > 0 ? L10n.F("{0} players on the board. Your turn!", players) : L10n.T("Nobody on the board yet: be the first."), textX, at + 3, Theme.Muted, 0.7f, textWidth);
            // Makes room for the 28 px line holding the chip or the message.
            at += 28;
            at = Choices(sb, "tetris:speed", Tetris.SpeedOption, textX, at, textWidth) + 6;
            int half = Math.Min(190, (textWidth - 8) / 2);
            if (HubKit.Button(sb, "games:tetris", new Rectangle(textX, at, half, 32), Tetris.IsOpen ? "Show Tetris" : "Play Tetris", Green, "Opens the Tetris window. Works anywhere, even alone.", !Main.gameMenu, HubIcon.Item(1970)))
                Tetris.Open();
            // Opens board 1 on the scores page through ShowBoard.
            if (HubKit.Button(sb, "games:scores", new Rectangle(textX + half + 8, at, half, 32), "Scores", Theme.Slot, "The board of every IxbeLia player you've met", true, HubIcon.Item(264)))
                ShowBoard(1);
            return row.Bottom;
        }

        /// <summary>
        /// Snake card: 240 px tall, with a 128 × 192 preview. Its scores come from board 5.
        /// </summary>
        private static int DrawSnakeCard(SpriteBatch sb, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 240);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            Rectangle art = new Rectangle(row.X + 10, row.Y + 24, 128, 192);
            HubKit.Box(sb, new Rectangle(art.X - 4, art.Y - 4, art.Width + 8, art.Height + 8), Color.Black * 0.35f);
            // The preview receives Sharp so it can switch to point sampling itself. Restart then
            // returns the batch to the hub's state, keeping the clip if one is on.
            Snake.DrawPreview(sb, art, Sharp);
            HubInput.Restart(sb, HubInput.Clipping);
            int textX = x + 128 + 24;
            int textWidth = width - 128 - 36;
            HubIcon.Item(4009).Draw(sb, new Rectangle(textX, row.Y + 8, 22, 22), Color.White, 2);
            HubKit.Text(sb, "Snake", textX + 28, row.Y + 9, Color.White, 0.95f);
            string[] description = HubKit.Wrap(L10n.T("The snake of the old phones: bricks, Terraria fruit and a life fruit now and then. Your best score joins the shared board."), textWidth, 0.66f, 2);
            int at = row.Y + 34;
            foreach (string sentence in description)
            {
                HubKit.RawText(sb, sentence, textX, at, Theme.Muted, 0.66f);
                at += 15;
            }
            at += 6;
            int best = Scores.Best(5);
            int players = Scores.Ranking(5).Count;
            if (best > 0)
            {
                int rank = Scores.RankOf(5, IxbeLia.Identity.ClientIdentity.Id);
                Rectangle chip = HubKit.Chip(sb, "#" + rank, textX, at, Tetris.Medal(rank - 1) * 0.35f, Tetris.Medal(rank - 1), 0.75f, false);
                HubKit.RawText(sb, L10n.F("Your best: {0}  ·  of {1} players", best.ToString("N0"), players), chip.Right + 8, at + 3, Color.White, 0.7f, textWidth - chip.Width - 8);
            }
            else HubKit.Text(sb, players > 0 ? L10n.F("{0} players on the board. Your turn!", players) : L10n.T("Nobody on the board yet: be the first."), textX, at + 3, Theme.Muted, 0.7f, textWidth);
            at += 28;
            // Three option rows follow, each 26 px tall with 6 px after it.
            at = Choices(sb, "snake:speed", Snake.SpeedOption, textX, at, textWidth) + 6;
            at = Choices(sb, "snake:walls", Snake.WallsOption, textX, at, textWidth) + 6;
            at = Choices(sb, "snake:skin", Snake.SkinOption, textX, at, textWidth) + 6;
            int half = Math.Min(190, (textWidth - 8) / 2);
            if (HubKit.Button(sb, "games:snake", new Rectangle(textX, at, half, 32), Snake.IsOpen ? "Show Snake" : "Play Snake", Green, "Opens the Snake window. Works anywhere, even alone.", !Main.gameMenu, HubIcon.Item(4009)))
                Snake.Open();
            if (HubKit.Button(sb, "games:snakescores", new Rectangle(textX + half + 8, at, half, 32), "Scores", Theme.Slot, "The board of every IxbeLia player you've met", true, HubIcon.Item(264)))
            {
                // Does the same as ShowBoard(5): it picks board 5 and opens index 1 of the games
                // section.
                _board = 5;
                ClientHub.OpenSection("games", 1);
            }
            // The card grows when the option rows push the buttons past 240 px. Example: two
            // description lines put the buttons at row.Y + 194, and 194 + 42 = 236 still fits
            // inside the 240 px frame.
            return Math.Max(row.Bottom, at + 42);
        }

        /// <summary>
        /// A handheld console drawn from filled rectangles: body, top band, screen, a cross pad and
        /// two buttons.
        /// </summary>
        private static int DrawPokemonCard(SpriteBatch sb, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 196);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            Rectangle art = new Rectangle(row.X + 10, row.Y + 30, 128, 136);
            HubKit.Box(sb, new Rectangle(art.X - 4, art.Y - 4, art.Width + 8, art.Height + 8), Color.Black * 0.35f);
            HubKit.Fill(sb, art, new Color(58, 46, 120));
            HubKit.Fill(sb, new Rectangle(art.X, art.Y, art.Width, 18), new Color(92, 78, 170));
            Rectangle screen = new Rectangle(art.X + 14, art.Y + 22, art.Width - 28, 72);
            HubKit.Fill(sb, new Rectangle(screen.X - 4, screen.Y - 4, screen.Width + 8, screen.Height + 8), new Color(24, 22, 36));
            HubKit.Fill(sb, screen, new Color(112, 176, 112));
            // With a trainer the screen shows it walking, otherwise a ball centred on the screen.
            IxbeLia.Gba.Trainer.TrainerResult trainer = IxbeLia.Gba.PokemonGame.Trainer;
            if (trainer != null)
                IxbeLia.Gba.TrainerArt.Walk(sb, trainer, new Rectangle(screen.X, screen.Y + 4, screen.Width, screen.Height - 6), (int)(GameArt.Now / 1.6) % 4, Sharp, s => HubInput.Restart(s, HubInput.Clipping));
            else
                IxbeLia.Gba.PixelArt.PokeBall(sb, new Rectangle(screen.Center.X - 20, screen.Center.Y - 20, 40, 40));
            // The pad and the two buttons under the screen.
            int padY = art.Bottom - 22;
            HubKit.Fill(sb, new Rectangle(art.X + 12, padY - 4, 24, 8), new Color(30, 28, 44));
            HubKit.Fill(sb, new Rectangle(art.X + 20, padY - 12, 8, 24), new Color(30, 28, 44));
            HubKit.Fill(sb, new Rectangle(art.Right - 40, padY - 2, 12, 12), new Color(150, 36, 52));
            HubKit.Fill(sb, new Rectangle(art.Right - 24, padY - 10, 12, 12), new Color(150, 36, 52));
            int textX = x + 128 + 24;
            int textWidth = width - 128 - 36;
            IxbeLia.Gba.PixelArt.PokeBall(sb, new Rectangle(textX, row.Y + 8, 22, 22));
            HubKit.Text(sb, "Game Boy Advance & Nintendo DS", textX + 28, row.Y + 9, Color.White, 0.95f, textWidth - 28);
            string[] description = HubKit.Wrap(L10n.T("A Game Boy Advance & Nintendo DS inside Terraria: bring your own games (.gba, .nds or .zip). In Pokémon FireRed, LeafGreen and Emerald you play as your Terraria character. Saves, save slots and it goes on where you left it. Just for fun: no scores."), textWidth, 0.66f, 4);
            int at = row.Y + 34;
            foreach (string sentence in description)
            {
                HubKit.RawText(sb, sentence, textX, at, Theme.Muted, 0.66f);
                at += 15;
            }
            at += 8;
            // The chip shows the current game's name, or "No games added yet", and adds the count
            // when more than one game is configured.
            int count = IxbeLia.Gba.GbaConfig.Games.Count;
            string current = IxbeLia.Gba.PokemonGame.HasRom ? IxbeLia.Gba.PokemonGame.RomName : L10n.T("No games added yet");
            if (count > 1) current = current + "  ·  " + L10n.F("{0} games", count);
            HubKit.Chip(sb, current, textX, at, Color.Lerp(Theme.Slot, new Color(220, 60, 60), 0.25f), Color.White, 0.66f, false);
            at += 30;
            int half = Math.Min(190, (textWidth - 8) / 2);
            if (HubKit.Button(sb, "games:pokemon", new Rectangle(textX, at, half, 32), IxbeLia.Gba.PokemonWindow.IsOpen ? "Show the console" : "Play", Green, "Opens the Game Boy Advance / DS window. Works anywhere, even alone.", !Main.gameMenu, HubIcon.Item(1774)))
                IxbeLia.Gba.PokemonWindow.Open();
            if (HubKit.Button(sb, "games:pokemontrainer", new Rectangle(textX + half + 8, at, half, 32), "Games...", Theme.Slot, "Your Game Boy Advance games: switch or add more", !Main.gameMenu, HubIcon.Item(271)))
                IxbeLia.Gba.PokemonWindow.OpenGames();
            // Returns the lower of the frame's bottom and the buttons plus 42 px.
            return Math.Max(row.Bottom, at + 42);
        }

        private static int DrawPspCard(SpriteBatch sb, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 196);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            // Loads the configuration before Current and Games are read below.
            IxbeLia.Psp.PspConfig.EnsureLoaded();
            IxbeLia.Psp.PspEntry entry = IxbeLia.Psp.PspGame.Current;
            Rectangle art = new Rectangle(row.X + 10, row.Y + 58, 128, 78);
            HubKit.Box(sb, new Rectangle(art.X - 4, art.Y - 4, art.Width + 8, art.Height + 8), Color.Black * 0.35f);
            HubKit.Fill(sb, art, new Color(30, 31, 38));
            HubKit.Fill(sb, new Rectangle(art.X, art.Y, art.Width, 6), new Color(62, 64, 76));
            Rectangle screen = new Rectangle(art.X + 24, art.Y + 14, art.Width - 48, 46);
            HubKit.Fill(sb, new Rectangle(screen.X - 2, screen.Y - 2, screen.Width + 4, screen.Height + 4), Color.Black);
            // The screen shows the current entry's icon, turned into a texture by
            // GbaSaves.Picture, when there is one; otherwise it shows a gradient.
            Texture2D icon = entry != null && entry.Icon != null ? IxbeLia.Gba.GbaSaves.Picture(entry.Icon) : null;
            if (icon != null) sb.Draw(icon, screen, Color.White);
            else GameArt.Gradient(sb, screen, new Color(22, 26, 70), new Color(66, 34, 104));
            // The pad on the left and the four face buttons on the right.
            int middle = art.Y + 30;
            HubKit.Fill(sb, new Rectangle(art.X + 6, middle - 2, 12, 4), new Color(70, 72, 84));
            HubKit.Fill(sb, new Rectangle(art.X + 10, middle - 6, 4, 12), new Color(70, 72, 84));
            HubKit.Fill(sb, new Rectangle(art.X + 8, middle + 20, 8, 8), new Color(70, 72, 84));
            // Four face buttons, 4 px each, placed in a diamond around art.Right − 12.
            HubKit.Fill(sb, new Rectangle(art.Right - 14, middle - 8, 4, 4), new Color(90, 210, 170));
            HubKit.Fill(sb, new Rectangle(art.Right - 9, middle - 3, 4, 4), new Color(236, 96, 96));
            HubKit.Fill(sb, new Rectangle(art.Right - 14, middle + 2, 4, 4), new Color(130, 160, 240));
            HubKit.Fill(sb, new Rectangle(art.Right - 19, middle - 3, 4, 4), new Color(232, 130, 190));
            int textX = x + 128 + 24;
            int textWidth = width - 128 - 36;
            // The handheld icon in the title is drawn at 26 × 13 px.
            IxbeLia.Psp.PspWindow.Handheld(sb, new Rectangle(textX, row.Y + 13, 26, 13));
            HubKit.Text(sb, "PlayStation Portable", textX + 32, row.Y + 9, Color.White, 0.95f);
            string[] description = HubKit.Wrap(L10n.T("A PSP inside Terraria: bring your own games (.iso, .cso, .chd, .pbp, or a .zip or .7z with them). The emulator is downloaded the first time you play. Saves, save slots and it goes on where you left it. Just for fun: no scores."), textWidth, 0.66f, 3);
            int at = row.Y + 34;
            foreach (string sentence in description)
            {
                HubKit.RawText(sb, sentence, textX, at, Theme.Muted, 0.66f);
                at += 15;
            }
            at += 8;
            int count = IxbeLia.Psp.PspConfig.Games.Count;
            string current = entry != null ? entry.Title : L10n.T("No games added yet");
            if (count > 1) current = current + "  ·  " + L10n.F("{0} games", count);
            HubKit.Chip(sb, current, textX, at, Color.Lerp(Theme.Slot, new Color(60, 90, 200), 0.3f), Color.White, 0.66f, false);
            at += 30;
            int half = Math.Min(190, (textWidth - 8) / 2);
            if (HubKit.Button(sb, "games:psp", new Rectangle(textX, at, half, 32), IxbeLia.Psp.PspWindow.IsOpen ? "Show the console" : "Play", Green, "Opens the PSP window. Works anywhere, even alone.", !Main.gameMenu, HubIcon.Item(1774)))
                IxbeLia.Psp.PspWindow.Open();
            if (HubKit.Button(sb, "games:pspgames", new Rectangle(textX + half + 8, at, half, 32), "Games...", Theme.Slot, "Your PSP games: switch or add more", !Main.gameMenu, HubIcon.Item(271)))
                IxbeLia.Psp.PspWindow.OpenGames();
            return Math.Max(row.Bottom, at + 42);
        }

        /// <summary>Draws a picture with smooth sampling, then puts the hub's batch back.</summary>
        private static void SmoothPicture(SpriteBatch sb, Texture2D picture, Rectangle area)
        {
            // Ends the hub batch and begins one with linear sampling. It uses a scissor rasterizer
            // when HubInput.Clipping is set, so the clip still applies, and HubInput.Matrix, so
            // positions match.
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None,
                HubInput.Clipping ? new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true } : RasterizerState.CullCounterClockwise,
                null, HubInput.Matrix);
            sb.Draw(picture, area, Color.White);
            // Restart puts the hub's own batch state back for whatever draws next.
            HubInput.Restart(sb, HubInput.Clipping);
        }

        private static int DrawGtaCard(SpriteBatch sb, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 196);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            Rectangle art = new Rectangle(row.X + 10, row.Y + 30, 128, 136);
            HubKit.Box(sb, new Rectangle(art.X - 4, art.Y - 4, art.Width + 8, art.Height + 8), Color.Black * 0.35f);
            // The picture is optional: without it the frame stays empty.
            Texture2D card = IxbeLia.Gta.GtaArt.Card;
            if (card != null) SmoothPicture(sb, card, art);
            int textX = x + 128 + 24;
            int textWidth = width - 128 - 36;
            Texture2D pad = IxbeLia.Gta.GtaArt.Pad;
            // The pad icon is tinted with GtaArt.Pink.
            if (pad != null) sb.Draw(pad, new Rectangle(textX, row.Y + 11, 26, 16), IxbeLia.Gta.GtaArt.Pink);
            HubKit.Text(sb, "Grand Theft Auto VI", textX + 32, row.Y + 9, Color.White, 0.95f, textWidth - 32);
            string[] description = HubKit.Wrap(L10n.T("The most awaited game of the decade, running right inside Terraria. Vice City, Leonida and everything in between. Best played with a controller."), textWidth, 0.66f, 3);
            int at = row.Y + 34;
            foreach (string sentence in description)
            {
                HubKit.RawText(sb, sentence, textX, at, Theme.Muted, 0.66f);
                at += 15;
            }
            at += 8;
            Rectangle chip = HubKit.Chip(sb, L10n.T("Early access"), textX, at, Color.Lerp(Theme.Slot, IxbeLia.Gta.GtaArt.Pink, 0.35f), Color.White, 0.66f, false);
            // The status chip starts 6 px after the first chip ends.
            HubKit.Chip(sb, IxbeLia.Gta.GtaSix.StatusText, chip.Right + 6, at, Theme.Slot, Theme.Muted, 0.66f, false);
            at += 30;
            int half = Math.Min(190, (textWidth - 8) / 2);
            if (HubKit.Button(sb, "games:gta", new Rectangle(textX, at, half, 32), "Play", Green, "Starts Grand Theft Auto VI", !Main.gameMenu, HubIcon.Item(1774)))
                IxbeLia.Gta.GtaSix.Open();
            return Math.Max(row.Bottom, at + 42);
        }

        /// <summary>
        /// Casino card: a felt table with a swaying dealer, two cards and a chip stack, plus three
        /// buttons.
        /// </summary>
        private static int DrawCasinoCard(SpriteBatch sb, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 196);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            Rectangle art = new Rectangle(row.X + 10, row.Y + 30, 128, 136);
            HubKit.Box(sb, new Rectangle(art.X - 4, art.Y - 4, art.Width + 8, art.Height + 8), Color.Black * 0.35f);
            HubKit.Fill(sb, art, new Color(46, 26, 22));
            HubKit.Fill(sb, new Rectangle(art.X, art.Y + 70, art.Width, art.Height - 70), new Color(92, 18, 30));
            Vector2 dealer = new Vector2(art.Center.X, art.Y + 84);
            // The sway runs from −1 to 1 with a period of about 2.1 on GameArt.Now. It moves the
            // vector's first part between 0 and 60.
            float sway = (float)Math.Sin(GameArt.Now * 3);
            IxbeLia.Casino.CasinoArt.MoonLord(sb, dealer, 0.12f, Vector2.Zero, new Vector2(30f + sway * 30f, -250f), 0, 0, new Vector2(0f, 1f));
            HubKit.Fill(sb, new Rectangle(art.X, art.Bottom - 38, art.Width, 4), new Color(70, 38, 22));
            HubKit.Fill(sb, new Rectangle(art.X, art.Bottom - 34, art.Width, 34), new Color(40, 150, 92));
            // The cards and chips are drawn with point sampling, then Restart returns the batch.
            Sharp(sb);
            IxbeLia.Casino.CasinoArt.Card(sb, new Vector2(art.Center.X - 42, art.Bottom - 30), 0.55f, 12, true, 1f, 1f, false);
            IxbeLia.Casino.CasinoArt.Card(sb, new Vector2(art.Center.X - 20, art.Bottom - 29), 0.55f, 24, true, 1f, 1f, false);
            IxbeLia.Casino.CasinoArt.Chips(sb, new Vector2(art.Center.X + 34, art.Bottom - 6), 630, 0.9f, 4, 1f);
            HubInput.Restart(sb, HubInput.Clipping);
            int textX = x + 128 + 24;
            int textWidth = width - 128 - 36;
            HubIcon.Item(5461).Draw(sb, new Rectangle(textX, row.Y + 8, 22, 22), Color.White, 2);
            HubKit.Text(sb, "Casino", textX + 28, row.Y + 9, Color.White, 0.95f);
            string[] description = HubKit.Wrap(L10n.T("Poker and Blackjack dealt by the Moon Lord, and a slot machine, Roulette and horse races. Alone or with the IxbeLia players here. Your chips come from your rank in the other games; what you win or lose counts on the boards."), textWidth, 0.66f, 3);
            int at = row.Y + 34;
            foreach (string sentence in description)
            {
                HubKit.RawText(sb, sentence, textX, at, Theme.Muted, 0.66f);
                at += 15;
            }
            at += 8;
            // The wallet is loaded before Total is read.
            IxbeLia.Casino.CasinoWallet.Load();
            HubKit.Chip(sb, L10n.F("{0} chips", IxbeLia.Casino.CasinoWallet.Total.ToString("N0")), textX, at, Color.Lerp(Theme.Slot, Gold, 0.3f), Gold, 0.66f, false);
            // The open-tables chip appears only when at least one ad is listed, at a fixed 160 px
            // into the text column.
            int tables = IxbeLia.Casino.CasinoNet.Ads.Count;
            if (tables > 0)
                HubKit.Chip(sb, L10n.F("{0} open tables here", tables), textX + 160, at, Color.Lerp(Theme.Slot, new Color(110, 230, 110), 0.25f), Color.White, 0.66f, false);
            at += 30;
            // Three buttons with 8 px gaps, each at most 170 px. Example: a 500 px text column
            // gives (500 − 16) / 3 = 161 px.
            int third = Math.Min(170, (textWidth - 16) / 3);
            if (HubKit.Button(sb, "games:casino", new Rectangle(textX, at, third, 32), IxbeLia.Casino.CasinoNet.AtTable ? "Back to the table" : "Cards", Green, "Poker and Blackjack. Works anywhere, even alone.", !Main.gameMenu, HubIcon.Item(5461)))
                IxbeLia.Casino.CasinoWindow.OpenCards();
            if (HubKit.Button(sb, "games:casinobets", new Rectangle(textX + third + 8, at, third, 32), "Bets", Green, "Slot machine, Roulette and horse races, with the same chips", !Main.gameMenu, HubIcon.Item(5574)))
                IxbeLia.Casino.BetsWindow.OpenLobby();
            if (HubKit.Button(sb, "games:casinoscores", new Rectangle(textX + (third + 8) * 2, at, third, 32), "Scores", Theme.Slot, "The casino's boards", true, HubIcon.Item(264)))
                ShowBoard(6);
            return Math.Max(row.Bottom, at + 42);
        }

        /// <summary>
        /// Picks the board and opens index 1 of the "games" section, where DrawScores shows _board.
        /// Cards elsewhere call it to jump straight to a board.
        /// </summary>
        public static void ShowBoard(byte board)
        {
            _board = board;
            ClientHub.OpenSection("games", 1);
        }

        /// <summary>
        /// Draws the board tabs, a banner for the chosen board and one ranked row per entry. It
        /// returns the height used.
        /// </summary>
        public static int DrawScores(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // One row as wide as the panel, then down: the global board and every game hold a tab each, and one row would cut the last of them off.
            int tabX = x;
            // Scores.Boards gives the tabs and their order.
            foreach (byte board in Scores.Boards)
            {
                string label = Scores.GameName(board);
                // A tab is its label's width plus 52 px for the icon and padding.
                int w = (int)HubKit.Measure(label, 0.78f) + 52;
                if (tabX > x && tabX + w > x + width) { tabX = x; y += 40; }
                bool on = board == _board;
                // on was read before the click, so the new tab's highlight shows from the next
                // frame.
                if (HubKit.Button(sb, "scores:tab:" + board, new Rectangle(tabX, y, w, 34), label, on ? Color.Lerp(Theme.Slot, Gold, 0.4f) : Theme.Slot, null, true, BoardIcon(board)))
                    _board = board;
                if (on) HubKit.Fill(sb, new Rectangle(tabX + 10, y + 32, w - 20, 2), Gold);
                tabX += w + 6;
            }
            // Leaves 44 px below the last line of tabs: the 34 px tab plus 10 px.
            y += 44;
            // Ranking and moves are read once for the chosen board and used for the banner and
            // every row.
            List<ScoreEntry> board2 = Scores.Ranking(_board);
            Dictionary<ulong, int> moves = Scores.Moves(_board);
            ulong me = IxbeLia.Identity.ClientIdentity.Id;
            // FindIndex gives −1 when the player isn't on the board, so mine is 0 then and his
            // place counted from 1 otherwise.
            int mine = board2.FindIndex(e => e.Id == me) + 1;
            Rectangle banner = new Rectangle(x, y, width, 82);
            HubKit.Box(sb, banner, Color.Lerp(Theme.Card, Gold, 0.12f) * HubPrefs.Opacity);
            BoardIcon(_board).Draw(sb, new Rectangle(banner.X + 14, banner.Y + 18, 44, 44), Color.White, 3);
            HubKit.RawText(sb, Scores.GameName(_board), banner.X + 70, banner.Y + 9, Gold, 0.92f);
            // Boards 3, 2 and 10 count only games against players, so their empty message says so.
            if (mine > 0) HubKit.RawText(sb, L10n.F("You're #{0} of {1}  ·  {2}", mine, board2.Count, Value(_board, board2[mine - 1])), banner.X + 70, banner.Y + 32, Color.White, 0.78f, width - 250);
            else HubKit.Text(sb, _board == 3 || _board == 2 || _board == 10 ? "Play against a player to get on this board." : "Play a game to get on the board.", banner.X + 70, banner.Y + 32, Color.White, 0.78f, width - 250);
            // What the score is made of: for the global board it is the whole formula.
            string[] hint = HubKit.Wrap(BoardHint(_board), width - 250, 0.58f, 2);
            for (int i = 0; i < hint.Length; i++)
                HubKit.RawText(sb, hint[i], banner.X + 70, banner.Y + 52 + i * 13, Theme.Muted, 0.58f);
            // Board 0 and board 1 both offer Tetris. These flags choose the play button's label,
            // icon, hint and action.
            bool tetris = _board == 1 || _board == 0;
            bool snake = _board == 5;
            bool breakout = _board == 9;
            bool casino = _board == 6 || _board == 7 || _board == 8;
            if (HubKit.Button(sb, "scores:play", new Rectangle(banner.Right - 160, banner.Y + 25, 146, 32), tetris ? "Play Tetris" : snake ? "Play Snake" : breakout ? "Play Breakout" : casino ? "Open the casino" : "Play games", Green, breakout ? "Builds the Breakout field above you, in the world." : null, !Main.gameMenu, tetris ? HubIcon.Item(1970) : BoardIcon(_board)))
            {
                // The checks run casino first; boards matching none of the flags open games
                // section index 0.
                if (casino) IxbeLia.Casino.CasinoWindow.Open();
                else if (tetris) Tetris.Open();
                else if (snake) Snake.Open();
                else if (breakout) BreakoutArt.StartNearYou();
                else ClientHub.OpenSection("games", 0);
            }
            y = banner.Bottom + 12;
            // An empty board shows one line and returns early with its height.
            if (board2.Count == 0)
            {
                HubKit.Text(sb, "Nobody on this board yet: be the first.", x + 4, y, Theme.Muted, 0.72f);
                return y + 26 - top;
            }
            HubKit.Text(sb, L10n.F("{0} players", board2.Count), x, y, Theme.Muted, 0.72f);
            y += 22;
            // The bars are scaled to the top entry's score. The floor of 1 keeps the division
            // below from being by zero.
            long best = Math.Max(1, board2[0].Score);
            for (int i = 0; i < board2.Count; i++)
            {
                ScoreEntry entry = board2[i];
                bool you = entry.Id == me;
                bool trophy = i < 3;
                Rectangle row = new Rectangle(x, y, width, trophy ? 48 : 40);
                // A row outside the visible area isn't drawn, but y still advances by its height
                // plus 5, so the total height and later rows keep their places.
                if (!HubInput.Visible(row)) { y = row.Bottom + 5; continue; }
                // Your own row is tinted with the accent and the top three with their medal
                // colour.
                HubKit.Box(sb, row, (you ? Color.Lerp(Theme.Card, Theme.Accent, 0.25f) : trophy ? Color.Lerp(Theme.Card, Tetris.Medal(i), 0.08f) : Theme.Card) * HubPrefs.Opacity);
                // The bar is the entry's share of the best score across the row, with a floor of 2
                // %. Example: a 608 px row, a best of 5000 and an entry of 1250 give 600 × 0.25 =
                // 150 px.
                int barWidth = (int)((row.Width - 8) * Math.Max(0.02f, (float)entry.Score / (float)best));
                HubKit.Fill(sb, new Rectangle(row.X + 4, row.Bottom - 5, barWidth, 2), Tetris.Medal(i) * 0.5f);

                // The 34 × 28 place box is centred vertically in either row height.
                Rectangle rank = new Rectangle(row.X + 8, row.Y + (row.Height - 28) / 2, 34, 28);
                if (trophy) HubKit.Box(sb, rank, Tetris.Medal(i) * 0.35f);
                string place = (i + 1).ToString();
                // The place number is centred in the box by its measured width.
                HubKit.RawText(sb, place, rank.X + (rank.Width - HubKit.Measure(place, 0.82f)) / 2, rank.Y + 5, Tetris.Medal(i), 0.82f);

                // The player's head when the board knows him, an item otherwise.
                int nameX = row.X + 50;
                Rectangle head = new Rectangle(nameX, row.Y + (row.Height - 32) / 2, 32, 32);
                HubKit.Fill(sb, head, Color.Black * 0.22f);
                // HeadOf may return null; an item icon at 60 % opacity stands in.
                Player them = Scores.HeadOf(entry);
                if (them != null) HubKit.Head(sb, them, new Vector2(head.Center.X, head.Center.Y - 1), 0.72f);
                else HubIcon.Item(271).Draw(sb, new Rectangle(head.X + 6, head.Y + 6, 20, 20), Color.White * 0.6f, 2);
                nameX = head.Right + 10;
                // The name is capped at width − 380 px.
                HubKit.RawText(sb, entry.Name, nameX, row.Y + (trophy ? 7 : 5), you ? Theme.Accent : Color.White, trophy ? 0.86f : 0.8f, width - 380);
                // How far the entry moved on the board; int.MaxValue marks a new one.
                if (moves.TryGetValue(entry.Id, out int delta) && delta != 0)
                {
                    // int.MaxValue marks a new entry; any other non-zero value is shown with an
                    // arrow and its size.
                    bool fresh = delta == int.MaxValue;
                    string move = fresh ? L10n.T("new") : (delta > 0 ? "▲ " : "▼ ") + Math.Abs(delta);
                    Color tone = fresh ? new Color(140, 220, 255) : delta > 0 ? new Color(120, 220, 120) : new Color(255, 120, 120);
                    // The chip follows the name as drawn, using the same cap, so it stays next to
                    // a long name.
                    float nameWidth = Math.Min(HubKit.Measure(entry.Name, trophy ? 0.86f : 0.8f), width - 380);
                    HubKit.Chip(sb, move, nameX + (int)nameWidth + 8, row.Y + (trophy ? 6 : 4), tone * 0.25f, tone, 0.6f, false);
                }
                // The score breakdown for the global board.
                string line;
                // The global board's line adds up the parts from GlobalParts, BreakoutPart and
                // CasinoPart.
                if (_board == 0)
                {
                    var (tetrisPart, battlePart, chessPart, tttPart, snakePart) = Scores.GlobalParts(entry.Id);
                    line = L10n.F("Tetris {0}  ·  Snake {1}  ·  Breakout {2}  ·  Versus {3}  ·  Chess {4}  ·  Tic Tac Toe {5}  ·  Casino {6}", tetrisPart, snakePart, Scores.BreakoutPart(entry.Id), battlePart, chessPart, tttPart, Scores.CasinoPart(entry.Id));
                }
                else if (_board == 1 || _board == 5 || _board == 9)
                    line = you ? L10n.T("you") : Ago(entry.When);
                else
                    line = L10n.F("{0}W  {1}L  {2}D", entry.Wins, entry.Losses, entry.Draws);
                // Whether he is in this world now: a green dot, and on the single-player boards the name he plays under.
                int visible = IxbeLia.Identity.ClientIdentity.PlayerWith(entry.Id);
                // X of the second line; it moves 10 px right when the green dot is drawn.
                int value = nameX;
                // The dot never appears on your own row.
                if (visible >= 0 && !you)
                {
                    HubKit.Fill(sb, new Rectangle(nameX, row.Y + (trophy ? 30 : 26), 6, 6), new Color(110, 230, 110));
                    value += 10;
                    // On the best-score boards 1, 5 and 9, the "ago" line gives way to the name
                    // the player uses in this world.
                    if (_board == 1 || _board == 5 || _board == 9) line = L10n.F("here now as {0}", Main.player[visible].name);
                }
                HubKit.RawText(sb, line, value, row.Y + (trophy ? 26 : 22), Theme.Muted, 0.58f, width - 390);

                // Value formats the amount the same way the banner does.
                string amount = Value(_board, entry);
                float amountWidth = HubKit.Measure(amount, trophy ? 0.95f : 0.85f);
                // The amount is right-aligned 14 px from the edge and centred vertically, larger
                // and in medal colour for the top three.
                HubKit.RawText(sb, amount, row.Right - 14 - amountWidth, row.Y + (row.Height - 20) / 2f, trophy ? Tetris.Medal(i) : Color.White, trophy ? 0.95f : 0.85f);
                // On board 3 an "Elo" label sits 24 px left of the amount.
                if (_board == 3) HubKit.RawText(sb, "Elo", row.Right - 14 - amountWidth - 24, row.Y + (row.Height - 14) / 2f, Theme.Muted, 0.56f);
                y = row.Bottom + 5;
            }
            return y - top;
        }

        /// <summary>When an entry was played: minutes, then hours, then days. An entry without a time gets "".</summary>
        private static string Ago(long when)
        {
            // A time of 0 or less means none was recorded.
            if (when <= 0) return "";
            // when holds Unix seconds.
            TimeSpan gone = DateTimeOffset.UtcNow - DateTimeOffset.FromUnixTimeSeconds(when);
            // Values are truncated. Examples: 30 seconds shows "1 min ago" through the Math.Max
            // floor, 90 minutes shows "1 h ago", and 50 hours shows "2 days ago".
            if (gone.TotalMinutes < 60) return L10n.F("{0} min ago", Math.Max(1, (int)gone.TotalMinutes));
            if (gone.TotalHours < 24) return L10n.F("{0} h ago", (int)gone.TotalHours);
            return L10n.F("{0} days ago", (int)gone.TotalDays);
        }

        /// <summary>Restarts the batch with point sampling, so the pixel art is drawn sharp.</summary>
        private static void Sharp(SpriteBatch sb)
        {
            // Same batch setup as SmoothPicture but with point sampling. Callers here follow it
            // with HubInput.Restart once the pixel art is drawn.
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
                HubInput.Clipping ? new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true } : RasterizerState.CullCounterClockwise,
                null, HubInput.Matrix);
        }

        /// <summary>
        /// Draws an atlas region centred on center, scaled so its width equals size; its height
        /// keeps the region's ratio. Nothing is drawn while the atlas isn't loaded.
        /// </summary>
        private static void Sprite(SpriteBatch sb, Rectangle source, Vector2 center, float size, float rotation = 0f)
        {
            Texture2D atlas = GameArt.Atlas;
            if (atlas == null) return;
            sb.Draw(atlas, center, source, Color.White, rotation, new Vector2(source.Width, source.Height) / 2f,
                size / source.Width, SpriteEffects.None, 0f);
        }

        private static void ChessPreview(SpriteBatch sb, Rectangle art)
        {
            // Returns before Sharp when there is no atlas, so the batch is left untouched.
            Texture2D atlas = GameArt.Atlas;
            if (atlas == null) return;
            // A 128 px frame gives 32 px cells in a 4 × 4 board; C gives the centre of a cell.
            int cell = art.Width / 4;
            Vector2 C(int col, int row) => new Vector2(art.X + col * cell + cell / 2f, art.Y + row * cell + cell / 2f);
            Sharp(sb);
            for (int i = 0; i < 16; i++)
            {
                // A cell is light when its column plus row is even.
                bool light = ((i % 4) + (i / 4)) % 2 == 0;
                sb.Draw(atlas, new Rectangle(art.X + (i % 4) * cell, art.Y + (i / 4) * cell, cell, cell), light ? GameArt.LightTile : GameArt.DarkTile, Color.White);
            }
            // The bob swings ±2 px with a period of about 2.6 on GameArt.Now. Only one piece uses
            // it, drawn 3 px higher and 5 % larger.
            float bob = (float)Math.Sin(GameArt.Now * 2.4) * 2;
            Sprite(sb, GameArt.Piece(6, false), C(1, 0), cell);
            Sprite(sb, GameArt.Piece(1, false), C(3, 1), cell);
            Sprite(sb, GameArt.Piece(5, true), C(0, 2), cell);
            Sprite(sb, GameArt.Piece(2, true), C(2, 1) + new Vector2(0, bob - 3), cell * 1.05f);
            Sprite(sb, GameArt.Piece(1, true), C(1, 3), cell);
            Sprite(sb, GameArt.Piece(4, false), C(3, 3), cell);
            // Returns the batch to the hub's state.
            HubInput.Restart(sb, HubInput.Clipping);
        }

        private static void TicTacToePreview(SpriteBatch sb, Rectangle art)
        {
            Texture2D atlas = GameArt.Atlas;
            if (atlas == null) return;
            // The background is filled before Sharp, with the hub's normal batch.
            HubKit.Fill(sb, art, new Color(28, 22, 30));
            const int gap = 4;
            // Four 4 px gaps and three cells share the width: (128 − 16) / 3 = 37 px with integer
            // division.
            int cell = (art.Width - gap * 4) / 3;
            // Cell(i) reads i row by row: column i % 3, row i / 3.
            Rectangle Cell(int i) => new Rectangle(art.X + gap + (i % 3) * (cell + gap), art.Y + gap + (i / 3) * (cell + gap), cell, cell);
            // X wins on the diagonal; the stroke of the win is drawn over it.
            const string Marks = "XO.OX..OX";
            // Sharp switches to point sampling for the tiles and marks.
            Sharp(sb);
            for (int i = 0; i < 9; i++)
                sb.Draw(atlas, Cell(i), (i % 2 == 0) ? GameArt.LightTile : GameArt.DarkTile, Color.White);
            for (int i = 0; i < 9; i++)
            {
                // '.' is an empty cell with no mark.
                if (Marks[i] == '.') continue;
                Sprite(sb, Marks[i] == 'X' ? GameArt.MarkX : GameArt.MarkO, Cell(i).Center.ToVector2(), cell * 0.8f);
            }
            // The batch is restarted before the stroke, so the stroke is drawn with the hub's
            // normal state.
            HubInput.Restart(sb, HubInput.Clipping);
            // GameArt.Now mod 3 over 0.8, clamped to 1, makes the stroke grow during the first 0.8
            // of each 3-long cycle and then stay full. Example: at 0.4 into the cycle the fraction
            // is 0.5 before easing.
            float wipe = GameArt.Clamp01((float)((GameArt.Now % 3) / 0.8));
            Vector2 from = Cell(0).Center.ToVector2(), to = Cell(8).Center.ToVector2();
            // The stroke runs from cell 0's centre toward cell 8's along the eased fraction,
            // expressed as an offset from the start.
            Vector2 point = Vector2.Lerp(from, to, GameArt.EaseOut(wipe)) - from;
            // Strokes under 1 px are skipped. The pixel is rotated by the offset's angle,
            // stretched to its length and 5 px thick, and centred on the line by the 0.5 origin.
            if (point.Length() > 1)
                sb.Draw(HubKit.Pixel, from, new Rectangle(0, 0, 1, 1), new Color(255, 120, 120), (float)Math.Atan2(point.Y, point.X), new Vector2(0, 0.5f), new Vector2(point.Length(), 5), SpriteEffects.None, 0);
        }

        private static void TetrisPreview(SpriteBatch sb, Rectangle art)
        {
            // The background is drawn with the hub's batch, before Sharp.
            HubKit.Fill(sb, art, new Color(18, 20, 44));
            // A 128 px frame gives 16 px cells, an 8 × 8 grid.
            int cell = art.Width / 8;
            // The stack at the bottom, two rows of eight; 0 is an empty cell.
            int[] stack = { 7, 7, 0, 3, 3, 1, 1, 1, 5, 5, 1, 1, 4, 4, 6, 2 };
            // Maps a block kind from 1 to 7 to a tile type. Index 0 is never drawn, since empty
            // cells are skipped.
            ushort[] tile = { 0, 267, 263, 262, 265, 266, 264, 268 };
            const int Row = 6;
            // sweep runs from 0 to 1 over each 2.4 of GameArt.Now.
            float sweep = (float)((GameArt.Now % 2.4) / 2.4);
            Sharp(sb);
            for (int i = 0; i < stack.Length; i++)
                if (stack[i] != 0) Block(stack[i], i % 8, Row + i / 8);
            // And a piece falling, so the preview has what a game has.
            int sweepRow = Math.Min(5, (int)(sweep / 0.65f * 6));
            // The falling piece is three blocks across columns 1–3 and one below the middle. Its
            // row is sweep / 0.65 × 6, truncated and capped at 5, so it drops one row about every
            // 0.26 and rests from sweep 0.65. Example: sweep 0.5 gives row 4. At rest its lower
            // block fills row 6, column 2, the top stack row's one empty cell.
            Block(3, 1, sweepRow);
            Block(3, 2, sweepRow);
            Block(3, 3, sweepRow);
            Block(3, 2, sweepRow + 1);
            HubInput.Restart(sb, HubInput.Clipping);
            // Once the piece rests and sweep passes 0.72, row 6 flashes white and fades from 0.7
            // to 0 by the end of the cycle. Example: sweep 0.86 gives 0.7 × 0.5 = 0.35.
            if (sweepRow == 5 && sweep > 0.72f) HubKit.Fill(sb, new Rectangle(art.X, art.Y + Row * cell, art.Width, cell), Color.White * (0.7f * (1 - (sweep - 0.72f) / 0.28f)));

            void Block(int kind, int col, float at)
            {
                // Loads the tile texture before TextureAssets.Tile is read. Every kind uses the
                // same 16 px source region of its sheet.
                Main.instance.LoadTiles(tile[kind]);
                sb.Draw(TextureAssets.Tile[tile[kind]].Value, new Rectangle(art.X + col * cell, art.Y + (int)(at * cell), cell, cell), new Rectangle(162, 54, 16, 16), Color.White);
            }
        }

        /// <summary>
        /// Icon for each board's tab and banner. Board 0 and any board not listed get item 264's
        /// icon.
        /// </summary>
        private static HubIcon BoardIcon(byte board)
        {
            switch (board)
            {
                case 1: return HubIcon.Item(1970);
                case 3: return HubIcon.Game(Chess.Game);
                case 2: return HubIcon.Game(TicTacToe.Game);
                case 4: return HubIcon.Game(TetrisBattle.Game);
                case 5: return HubIcon.Item(4009);
                case 9: return HubIcon.Item(1975);
                case 10: return HubIcon.Game(PingPong.Game);
                case 6: return HubIcon.Item(5461);
                case 7: return HubIcon.Item(74);
                case 8: return HubIcon.Item(5574);
                default: return HubIcon.Item(264);
            }
        }

        /// <summary>
        /// The text under the banner. Board 0 and any board not listed get the global formula.
        /// </summary>
        private static string BoardHint(byte board)
        {
            switch (board)
            {
                case 1: return L10n.T("Your best Tetris score.");
                case 3: return L10n.F("Elo rating from games against players; everyone starts at {0}. The computer doesn't count.", 1200);
                case 2: return L10n.T("Rank points from games against players: 3 a win, 1 a draw. The computer doesn't count.");
                case 4: return L10n.T("Rank points from Tetris against players: 3 a win.");
                case 5: return L10n.T("Your best Snake score. Faster games and solid walls give more a fruit.");
                case 9: return L10n.T("Your best Breakout score (.breakout). Later levels give more a brick.");
                case 10: return L10n.T("Rank points from Ping Pong against players (.pingpong): 3 a win. The computer doesn't count.");
                case 6: return L10n.T("Chips won (or lost) at Poker, with the computer and with players. Hands won, lost and split.");
                case 7: return L10n.T("Chips won (or lost) at Blackjack. Rounds won, lost and pushed.");
                case 8: return L10n.T("Chips won (or lost) on the slot machine, the Roulette and the races.");
                default: return L10n.T("Everything together: Tetris best / 100, Snake best / 5, Breakout best / 50, Versus and Ping Pong points x5, Tic Tac Toe points x4, Chess (rating - 1000) x1.5 + 3 a game, and chips won at the casino / 10. Games with players weigh more, Chess the most.");
            }
        }

        /// <summary>A score written for its board: casino chips are signed and counted from the starting stake, rank points are marked as points.</summary>
        private static string Value(byte board, ScoreEntry e)
        {
            // 100000 is where every chip entry starts: only what is above it is a won amount.
            if (board == 6 || board == 7 || board == 8)
            {
                // Example: a score of 100250 shows "+250", 99900 shows "-100" and exactly 100000
                // shows "0".
                long won = e.Score - 100000L;
                return (won > 0 ? "+" : "") + won.ToString("N0");
            }
            switch (board)
            {
                // Boards 2, 4 and 10 hold rank points.
                case 2: case 4: case 10:
                    return L10n.F("{0} pts", e.Score);
            }
            // Every other board shows its raw score with thousands separators.
            return e.Score.ToString("N0");
        }

        /// <summary>
        /// The options page: two switches, the board size, each pipe game's options, Snake's
        /// options and the two tic-tac-toe marks. It returns the height used.
        /// </summary>
        public static int DrawCustomize(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // Each setter lambda writes straight to the static property, and SwitchRow saves
            // afterwards.
            y = SwitchRow(sb, "games:invitations", "Get invitations", "Off: invitations to you are declined by themselves and invitations to everyone don't show.", GameLobby.AcceptInvitations, v => GameLobby.AcceptInvitations = v, x, y, width);
            y = SwitchRow(sb, "games:ontop", "Always on top", "The board and invitations stay over everything, the panel too. Off: the last window you used goes on top.", GameOverlay.AlwaysOnTop, v => GameOverlay.AlwaysOnTop = v, x, y, width);
            // This option is built anew each frame. It holds no value of its own: Get and Set go
            // to GameOverlay.Size.
            y = OptionRow(sb, "games:size", new GameOption
            {
                Name = "Board size",
                Hint = "How big the game window is.",
                Labels = new[] { "Small", "Medium", "Large" },
                Values = new[] { 0, 1, 2 },
                Get = () => GameOverlay.Size,
                Set = v => GameOverlay.Size = v
            }, x, y, width);
            // For each registered game, a heading with its icon, then its option rows.
            foreach (PipeGame game in GameLobby.Games)
            {
                y += 8;
                HubIcon.Game(game).Draw(sb, new Rectangle(x, y, 20, 20), Color.White, 3);
                HubKit.Text(sb, game.Name, x + 26, y + 2, Theme.Muted, 0.76f);
                y += 26;
                // Options are shown in the order First, TurnTime, BotLevel, and any the game lacks
                // (null) are skipped. The ids include the option name, so every button stays
                // distinct.
                foreach (GameOption option in new[] { game.First, game.TurnTime, game.BotLevel })
                {
                    if (option != null)
                        y = OptionRow(sb, "games:opt:" + game.Id + ":" + option.Name, option, x, y, width);
                }
            }
            y += 8;
            HubIcon.Item(4009).Draw(sb, new Rectangle(x, y, 20, 20), Color.White, 2);
            HubKit.Text(sb, "Snake", x + 26, y + 2, Theme.Muted, 0.76f);
            y += 26;
            // These are the same option objects the Snake card shows, so both places change the
            // same settings.
            foreach (GameOption option in new[] { Snake.SpeedOption, Snake.WallsOption, Snake.SkinOption })
                y = OptionRow(sb, "games:snake:" + option.Name, option, x, y, width);
            y += 8;
            HubKit.Text(sb, "Tic Tac Toe icons", x, y, Theme.Muted, 0.72f);
            HubKit.Text(sb, "Any item of the game, only on your screen. Click a mark to change it.", x, y + 16, Theme.Muted, 0.62f, width);
            y += 38;
            // Rows for X then O, with the picker below them while a mark is being chosen.
            y = MarkRow(sb, "X", x, y, width) + 6;
            y = MarkRow(sb, "O", x, y, width) + 10;
            if (_pickFor != null)
                y = DrawPicker(sb, x, y, width);
            return y - top;
        }

        /// <summary>
        /// An on/off row. The switch shows the value passed in, and the row flips it through set.
        /// </summary>
        private static int SwitchRow(SpriteBatch sb, string id, string title, string hint, bool value, Action<bool> set, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 44);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            HubKit.Text(sb, title, x + 14, y + 7, Color.White, 0.82f);
            HubKit.Text(sb, hint, x + 14, y + 25, Theme.Muted, 0.62f, width - 90);
            // Hover is read once and used for both the switch drawing and the toggle test.
            bool hover = HubInput.In(row);
            HubKit.Switch(sb, id, new Rectangle(row.Right - 56, y + 11, 44, 22), value, hover, true);
            // Flips the value and saves the settings on a frame where the pointer is over the row
            // and HubInput.Hover reports for the row id.
            if (hover && HubInput.Hover(id + "row", null))
            {
                set(!value);
                ClientSettings.Save();
            }
            // The row is 44 px tall with 8 px of space after it.
            return row.Bottom + 8;
        }

        /// <summary>
        /// A row of choices aligned to the right edge, with the name and hint on the left.
        /// </summary>
        private static int OptionRow(SpriteBatch sb, string id, GameOption option, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 48);
            HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
            int total = 0;
            int[] widths = new int[option.Labels.Length];
            for (int i = 0; i < widths.Length; i++)
            {
                // Each button is the label's width plus 22 px, but never under 58 px. total counts
                // a 6 px gap after each one.
                widths[i] = Math.Max(58, (int)HubKit.Measure(L10n.T(option.Labels[i]), 0.78f) + 22);
                total += widths[i] + 6;
            }
            // The name and hint are cut to what the buttons leave, with 30 px to spare.
            HubKit.Text(sb, option.Name, x + 14, y + 7, Color.White, 0.82f, width - total - 30);
            HubKit.Text(sb, option.Hint, x + 14, y + 27, Theme.Muted, 0.6f, width - total - 30);
            // The trailing 6 px gap in total is given back. Example: widths 60, 70 and 80 give
            // total 228, so the first button starts at Right − 230 and the last one ends at Right
            // − 8.
            int at = row.Right - 8 - total + 6;
            int current = option.Get();
            for (int i = 0; i < widths.Length; i++)
            {
                // Clicking a choice sets it and saves the settings at once; the current choice is
                // filled with On.
                if (HubKit.Button(sb, id + ":" + i, new Rectangle(at, y + 10, widths[i], 28), option.Labels[i], current == option.Values[i] ? On : Theme.Slot))
                {
                    option.Set(option.Values[i]);
                    ClientSettings.Save();
                }
                at += widths[i] + 6;
            }
            return row.Bottom + 8;
        }

        /// <summary>
        /// A row showing how a mark is drawn, with buttons to pick an item or go back to the
        /// default.
        /// </summary>
        private static int MarkRow(SpriteBatch sb, string mark, int x, int y, int width)
        {
            Rectangle row = new Rectangle(x, y, width, 56);
            bool picking = _pickFor == mark;
            HubKit.Box(sb, row, (picking ? Color.Lerp(Theme.Card, Theme.Slot, 0.5f) : Theme.Card) * HubPrefs.Opacity);
            Rectangle frame = new Rectangle(row.X + 8, row.Y + 6, 44, 44);
            HubKit.Box(sb, frame, IxbeLia.Music.MusicPlayerWindow.PanelColor);
            // An item id of 0 or less means the default pixel mark from the atlas.
            int item = mark == "X" ? TicTacToe.XItem : TicTacToe.OItem;
            HubIcon icon = item <= 0
                ? HubIcon.Sprite(() => GameArt.Atlas, mark == "X" ? GameArt.MarkX : GameArt.MarkO)
                : HubIcon.Item(item);
            icon.Draw(sb, new Rectangle(frame.X + 6, frame.Y + 6, 32, 32), Color.White, 4);
            string name = item > 0 ? Lang.GetItemNameValue(item) : L10n.T("The pixel mark");
            HubKit.Text(sb, L10n.F("{0} is drawn as", mark), row.X + 64, row.Y + 9, Theme.Muted, 0.66f);
            HubKit.RawText(sb, name, row.X + 64, row.Y + 26, Color.White, 0.82f, width - 300);
            // The first button opens the picker for this mark, or closes it when it is already
            // open for this mark. Clicking it on the other mark moves the picker to that mark.
            if (HubKit.Button(sb, "games:pick:" + mark, new Rectangle(row.Right - 210, row.Y + 13, 110, 30), picking ? "Done" : "Choose item", Theme.Slot, null, true, HubIcon.Item(1071)))
            {
                _pickFor = picking ? null : mark;
                _search = "";
                // Opening the picker also focuses its search field.
                if (_pickFor != null) HubInput.SetFocus("games:search");
            }
            // Default is enabled only while an item is set; it stores 0, the pixel mark.
            if (HubKit.Button(sb, "games:letter:" + mark, new Rectangle(row.Right - 94, row.Y + 13, 84, 30), "Default", Theme.Slot, "Back to the pixel " + mark, item > 0))
                SetMark(mark, 0);
            return row.Bottom;
        }

        /// <summary>
        /// "X" sets XItem; any other mark sets OItem. The settings are saved either way.
        /// </summary>
        private static void SetMark(string mark, int item)
        {
            if (mark == "X") TicTacToe.XItem = item;
            else TicTacToe.OItem = item;
            ClientSettings.Save();
        }

        private static int DrawPicker(SpriteBatch sb, int x, int y, int width)
        {
            // Search field with a placeholder naming the mark being chosen.
            _search = HubKit.Field(sb, "games:search", new Rectangle(x, y, width, 30), _search, L10n.F("Find an item for {0}...", _pickFor), 40, HubIcon.Texture("Images/UI/Cursor_2", null), false, true);
            y += 38;
            // The text is trimmed and null is treated as empty before comparing with _resultsFor.
            string query = (_search ?? "").Trim();
            if (query != _resultsFor)
            {
                _resultsFor = query;
                _results = Search(query);
            }
            const int size = 44;
            // Columns are 44 px slots with 4 px gaps, at least one. Example: a 500 px panel gives
            // (500 + 4) / 48 = 10.
            int columns = Math.Max(1, (width + 4) / (size + 4));
            for (int i = 0; i < _results.Count; i++)
            {
                int item = _results[i];
                Rectangle slot = new Rectangle(x + i % columns * (size + 4), y + i / columns * (size + 4), size, size);
                // Clicking an item sets the mark and closes the picker. The loop then stops, since
                // the picker is no longer open.
                if (HubKit.IconButton(sb, "games:item:" + item, slot, HubIcon.Item(item), Lang.GetItemNameValue(item), false, true))
                {
                    SetMark(_pickFor, item);
                    _pickFor = null;
                    break;
                }
            }
            // Height uses a rounded-up row count. Example: 24 results in 10 columns make 3 rows, 3
            // × 48 + 6 = 150 px.
            y += (_results.Count + columns - 1) / columns * (size + 4) + 6;
            return y;
        }

        /// <summary>Items whose name holds the query, at most 40; a few familiar ones when there is no query.</summary>
        private static List<int> Search(string query)
        {
            // An empty query returns a fixed starter list.
            if (query.Length == 0)
                return new List<int> { 75, 58, 29, 109, 182, 178, 179, 177, 180, 181, 166, 1274, 73, 74, 71, 520, 521, 23, 5, 560, 43, 8, 3111, 327 };
            List<int> found = new List<int>();
            // Scans item ids from 1 up to ItemID.Count − 1 and stops at 40 matches. A match is a
            // case-insensitive substring of the item's name, and items with an empty name are
            // skipped.
            for (int item = 1; item < ItemID.Count && found.Count < 40; item++)
            {
                string name = Lang.GetItemNameValue(item);
                if (!string.IsNullOrEmpty(name) && name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                    found.Add(item);
            }
            return found;
        }
    }
}
