using System;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.Games
{
	/// <summary>
	/// The ring's own windows: every invite and every game is its own panel, like a browser
	/// window - dragged by its title bar, and allowed to sit on top of the others instead of
	/// being forced into one fixed place. Drawn through the music-player ring, so a panel covers
	/// the game it sits on top of and vanishes with the pause menu.
	///
	/// <para>
	/// They are separate surfaces rather than one stack because they are independent things:
	/// you may be invited while you are already in a game, and refusing one should not cost you
	/// the other.
	/// </para>
	/// </summary>
	public static class GameOverlay
	{
		/// <summary>
		/// One movable window. Its Layer names it to the ring, and its rectangles are refreshed by
		/// Place every frame it is drawn.
		/// </summary>
		internal sealed class Panel
		{
			public string Layer;

			/// <summary>Where it was dragged to, if anywhere; otherwise it is centred.</summary>
			public Vector2? Position;

			/// <summary>
			/// Screen coordinates, for the ring's own hit-testing and for UpdateFocus. It keeps the
			/// last placed rectangle while the panel is hidden.
			/// </summary>
			public Rectangle ScreenRect;

			/// <summary>Where it is this frame, so the buttons can be hit-tested.</summary>
			public Rectangle Rect;
		}

		[Setting("GameWindowSize", Min = 0, Max = 2)]
		public static int Size = 1;

		[Setting("GamesOnTop")]
		public static bool AlwaysOnTop = true;

		/// <summary>
		/// Layer names must differ between panels: they are the keys the ring orders surfaces by.
		/// </summary>
		private static readonly Panel _invites = new Panel { Layer = "games:invites" };

		private static readonly Panel _board = new Panel { Layer = "games:board" };

		private static readonly Color Win = new Color(255, 214, 80);

		private static readonly Color Lose = new Color(255, 120, 120);

		private static readonly Color Green = new Color(60, 140, 80);

		private static readonly Color Danger = new Color(150, 60, 70);

		/// <summary>
		/// The panel under the mouse drag, if any, and where on it the mouse grabbed.
		/// </summary>
		private static Panel _dragging;
		private static Vector2 _dragOffset;

		private static bool _registered;

		private static bool _minimized;

		/// <summary>Whether the board was on the ring's surfaces the last time it checked.</summary>
		private static bool _boardWasShown;

		/// <summary>How many invites are waiting, last time the order was set.</summary>
		private static int _invitesSeen;

		/// <summary>Whether the board window holds the keyboard.</summary>
		private static bool _focused;

		/// <summary>
		/// The mouse state last frame, so UpdateFocus reacts to a press only once.
		/// </summary>
		private static bool _prevMouse;

		/// <summary>The invite panel's own width. Its buttons only need room for a short label.</summary>
		private const int InviteWidth = 400;

		private const int InviteHeight = 96;

		/// <summary>Left edge of the text, inside a panel's border.</summary>
		private const int Pad = 12;

		/// <summary>Height of the title bar every board panel has.</summary>
		private const int HeaderH = 46;

		/// <summary>Height of a player strip or the button row.</summary>
		private const int StripH = 40;

		/// <summary>Height of the footer row.</summary>
		private const int FooterH = 44;

		// ---- which surfaces are up ---------------------------------------------------------

		private static bool ShowsInvites =>
			!Main.gameMenu
			&& (GameLobby.Outgoing != null && !GameLobby.Outgoing.Game.Windowless
				|| GameLobby.Invites.Exists(i => !i.Game.Windowless));

		private static bool ShowsBoard =>
			!Main.gameMenu && GameLobby.Match != null && !GameLobby.Match.Game.Windowless;

		public static void Ensure()
		{
			// Registering twice would add each surface twice. KeepOnTop does nothing until this
			// has run.
			if (_registered)
				return;

			_registered = true;

			MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
			{
				Layer = _invites.Layer,
				Shown = () => ShowsInvites,
				ScreenRect = () => _invites.ScreenRect,
				Draw = DrawInvites
			});

			MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface
			{
				Layer = _board.Layer,
				Shown = () => ShowsBoard,
				ScreenRect = () => _board.ScreenRect,
				Draw = DrawBoard
			});
		}

		/// <summary>
		/// A panel is put back on top whenever there is something new to look at - a game opening,
		/// or an invitation arriving. The music player's own window asks for that itself; without
		/// this, a game started behind it would open somewhere out of sight.
		/// </summary>
		public static void KeepOnTop()
		{
			if (!_registered)
				return;

			var board = ShowsBoard;
			// Zero whenever the invite panel is hidden. Once it comes back up, everything on it
			// counts as newly arrived and brings it forward.
			var pending = ShowsInvites
				? GameLobby.Invites.FindAll(i => !i.Game.Windowless).Count
					+ (GameLobby.Outgoing != null && !GameLobby.Outgoing.Game.Windowless ? 1 : 0)
				: 0;

			if (AlwaysOnTop)
			{
				// Only on the frame the board goes from hidden to shown. A board the player has
				// sent behind another window is not pulled forward again every frame.
				if (board && !_boardWasShown)
					MusicPlayerWindow.BringSurfaceToFront(_board.Layer);

				if (pending > _invitesSeen)
					MusicPlayerWindow.BringSurfaceToFront(_invites.Layer);
			}

			// Recorded even when AlwaysOnTop is off. Turning the setting on later then does not
			// raise panels for things already seen.
			_boardWasShown = board;
			_invitesSeen = pending;
		}

		/// <summary>Arrow/Tab/Space are only the game's while its window holds them.</summary>
		internal static bool BoardHasKeys =>
			_focused && !_minimized && ShowsBoard && Main.hasFocus
			&& !Main.drawingPlayerChat && !Main.editSign && !Main.editChest;

		/// <summary>
		/// Hands the keyboard to the board. Only a window that has been used counts: a game opened
		/// from chat is not in anyone's hands yet, and grabbing the keyboard then would make typing
		/// at the player quietly move a counter.
		/// </summary>
		internal static void FocusBoard() => _focused = true;

		/// <summary>Clicking anywhere else puts focus back, so it is never stuck on an absent window.</summary>
		internal static void UpdateFocus()
		{
			var down = Main.mouseLeft;

			// Only the first frame of a press counts, and only outside the board's screen
			// rectangle. Holding the button, or clicking inside the board (or its minimized
			// strip), leaves focus alone.
			if (down && !_prevMouse && !_board.ScreenRect.Contains(Main.mouseX, Main.mouseY))
				_focused = false;

			_prevMouse = down;
		}

		/// <summary>
		/// Opens the game panel, whichever window was left closed. Called when a move needs answering, so
		/// a game does not go on without you just because its window was dismissed.
		/// </summary>
		public static void Show()
		{
			// There is nothing to open while what is pending is a windowless game: its advert is
			// answered in the connection manager, where it belongs, and that manager is normally
			// covering the world - so putting a window up here would open it somewhere the player
			// cannot see, and the advert would then look as though it had been answered.
			if (GameLobby.Match != null && GameLobby.Match.Game.Windowless
				&& GameLobby.Invites.TrueForAll(i => i.Game.Windowless))
				return;

			_minimized = false;
			_focused = true;

			// Before Ensure there is no board surface to raise, but the window still opens
			// unminimized and focused once it is registered.
			if (_registered)
				MusicPlayerWindow.BringSurfaceToFront(_board.Layer);
		}

		/// <summary>
		/// Clamps the Size setting into BoardSizes, so an out-of-range value takes the nearest end.
		/// With Size 5 and three sizes, index 2 is used. BoardSizes must hold at least one entry,
		/// or index 0 is out of range.
		/// </summary>
		private static int BoardSize(PipeGame game) =>
			game.BoardSizes[Math.Max(0, Math.Min(game.BoardSizes.Length - 1, Size))];

		// ---- placement ---------------------------------------------------------------------

		/// <summary>
		/// Puts the window somewhere it fits: centred by default, or where the title bar was last
		/// dragged to - clamped, so it is never left with its buttons off the edge of the screen.
		/// </summary>
		internal static Rectangle Place(Panel panel, int width, int height, int screenW, int screenH,
			int centerOffsetY = 0)
		{
			// centerOffsetY only moves the default centre. A dragged Position ignores it. Both are
			// clamped below.
			Vector2 at = panel.Position
				?? new Vector2((screenW - width) / 2f, (screenH - height) / 2f + centerOffsetY);

			// Math.Max(0, ...) keeps the clamp's upper bound from going below zero when a panel is
			// wider or taller than the screen. The panel is then pinned to the left or top edge.
			at.X = MathHelper.Clamp(at.X, 0f, Math.Max(0, screenW - width));
			at.Y = MathHelper.Clamp(at.Y, 0f, Math.Max(0, screenH - height));

			panel.Rect = new Rectangle((int)at.X, (int)at.Y, width, height);
			// Rect is in the ring's coordinates and is what the buttons are laid out in.
			// ScreenRect is the same area in screen coordinates, and is what the ring and
			// UpdateFocus test the mouse against.
			panel.ScreenRect = MusicPlayerWindow.ToScreen(panel.Rect);

			return panel.Rect;
		}

		/// <summary>Drags a panel by its title bar, keeping whole and at the front while it moves.</summary>
		internal static void Drag(Panel panel, Rectangle handle, int screenW, int screenH)
		{
			// _dragging is shared, so only one panel moves at a time. Releasing the mouse anywhere
			// ends the drag.
			if (ReferenceEquals(_dragging, panel))
			{
				if (!MusicPlayerWindow.MouseDown)
				{
					_dragging = null;
				}
				else
				{
					var mouse = MusicPlayerWindow.MousePoint.ToVector2();
					panel.Position = new Vector2(
						MathHelper.Clamp(mouse.X - _dragOffset.X, 0f, screenW - panel.Rect.Width),
						MathHelper.Clamp(mouse.Y - _dragOffset.Y, 0f, screenH - panel.Rect.Height));
				}
			}
			else if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(handle))
			{
				_dragging = panel;
				// The grab point relative to the panel's corner is kept, so the panel does not
				// jump to put its corner under the cursor.
				_dragOffset = MusicPlayerWindow.MousePoint.ToVector2()
					- new Vector2(panel.Rect.X, panel.Rect.Y);

				MusicPlayerWindow.BringSurfaceToFront(panel.Layer);
				MusicPlayerWindow.StartSurfaceDrag();
			}

			// A click inside the panel is used up here, so nothing drawn beneath it also reacts.
			if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(panel.Rect))
				MusicPlayerWindow.Clicked = false;
		}

		/// <summary>
		/// A window's own panel, with the part that is grabbed to move it a little stronger in colour
		/// so it reads as one - the way a desktop window's title bar does.
		/// </summary>
		internal static void Window(SpriteBatch sb, Rectangle r, int band = 18)
		{
			MusicDrawing.Box(sb, r, MusicPlayerWindow.BackColor * 0.97f);
			GameArt.Gradient(sb, new Rectangle(r.X + 6, r.Y + 5, r.Width - 12, band),
				new Color(76, 94, 168) * 0.55f, Color.Transparent);
		}

		/// <summary>Three small marks at the top centre, to show a window can be dragged there.</summary>
		internal static void Grip(SpriteBatch sb, Rectangle bar)
		{
			for (var i = 0; i < 3; i++)
				MusicDrawing.Fill(sb, new Rectangle(bar.Center.X - 12 + i * 10, bar.Y + 5, 6, 2),
					MusicPlayerWindow.MutedColor * 0.45f);
		}

		/// <summary>
		/// Measures a label's real width and reserves that much, so two chips never draw over each other.
		/// When there is no room left for one, it is skipped rather than run off the panel.
		/// </summary>
		internal static int Chip(SpriteBatch sb, string text, int x, int y, Color back, Color color, int maxRight)
		{
			// Fewer than StripH (40) px left means no chip. x comes back unchanged, so a later
			// chip would try the same spot.
			if (maxRight - x < StripH)
				return x;

			// Capped so the text plus its 14 px of padding ends at maxRight at most.
			var width = Math.Min(MusicDrawing.Measure(text, 0.62f), maxRight - x - 14);
			var box = new Rectangle(x, y, (int)width + 14, 20);

			MusicDrawing.Box(sb, box, back);
			MusicDrawing.RawText(sb, text, x + 7, y + 3, color, scale: 0.62f, maxWidth: width + 2f);

			// A 5 px gap before the next chip.
			return box.Right + 5;
		}

		/// <summary>
		/// The same carved panel the rest of the pause menu is built from, tinted - rather than a
		/// flat colour too dark to be told apart from the background behind it.
		/// </summary>
		internal static void MenuPanel(SpriteBatch sb, Rectangle r, Color back, Color border)
		{
			Utils.DrawSplicedPanel(sb, MusicDrawing.Tex("Images/UI/PanelBackground"),
				r.X, r.Y, r.Width, r.Height, 10, 10, 10, 10, back);
			Utils.DrawSplicedPanel(sb, MusicDrawing.Tex("Images/UI/PanelBorder"),
				r.X, r.Y, r.Width, r.Height, 10, 10, 10, 10, border);
		}

		/// <summary>A player's own head, in the pause menu's player-selection style.</summary>
		private static void Head(SpriteBatch sb, Player player, Vector2 center, float scale)
		{
			try
			{
				var position = new Vector2(center.X - 4f + 4f * scale, center.Y - 14f + 9f * scale);

				Main.PlayerRenderer.DrawPlayerHead(Main.Camera, player, position, 1f, scale, Color.Transparent);
			}
			catch (Exception e)
			{
				ClientLog.LogException(e);
			}

			GameArt.Smooth(sb);
		}

		// ---- the invites --------------------------------------------------------------------

		private static void DrawInvites(SpriteBatch sb, int screenW, int screenH)
		{
			var waiting = GameLobby.Invites.FindAll(i => !i.Game.Windowless);
			var outgoing = GameLobby.Outgoing != null && !GameLobby.Outgoing.Game.Windowless
				? GameLobby.Outgoing : null;

			// Each invite takes 96 + 6 px. The outgoing row takes 62 (56 drawn plus a 6 px gap),
			// plus a 4 px margin. Two invites and an outgoing one make 2 * 102 + 62 + 4 = 270.
			var height = waiting.Count * (InviteHeight + 6) + (outgoing != null ? 62 : 0) + 4;
			// Pushes the invite panel's default centre above the board. A 400 px board gives 400 /
			// 2 + 120 = 320 px above screen centre, then clamped to the top edge.
			var offset = GameLobby.Match != null ? BoardSize(GameLobby.Match.Game) / 2 + 120 : 60;
			var area = Place(_invites, InviteWidth, height, screenW, screenH, -offset);

			var y = area.Y;

			foreach (var invite in waiting)
			{
				DrawInvite(sb, invite, new Rectangle(area.X, y, area.Width, InviteHeight));
				y += InviteHeight + 6;
			}

			if (outgoing != null)
				DrawOutgoing(sb, outgoing, new Rectangle(area.X, y, area.Width, 56));

			// Drag runs after the buttons are drawn. The buttons get the click first, and only
			// what is left of it is swallowed for the surfaces underneath. The handle stops 120 px
			// short of the right edge, keeping the Join/Decline column out of it.
			Drag(_invites, new Rectangle(area.X, area.Y, area.Width - 120, 24), screenW, screenH);
		}

		private static void DrawInvite(SpriteBatch sb, GameInvite invite, Rectangle r)
		{
			Window(sb, r, 30);

			var pulse = 0.6f + 0.4f * GameArt.Pulse(1.6);
			MusicDrawing.Fill(sb, new Rectangle(r.X + 4, r.Y + 10, 3, r.Height - 20),
				MusicPlayerWindow.AccentColor * pulse);

			Grip(sb, r);

			var icon = new Rectangle(r.X + 16, r.Y + 22, 44, 44);
			MusicDrawing.Box(sb, icon, MusicPlayerWindow.PanelDarkColor * 0.9f);
			invite.Game.DrawIcon(sb, new Rectangle(icon.X + 4, icon.Y + 4, 36, 36), Color.White);

			MusicDrawing.RawText(sb, GameLobby.Name(invite.From), r.X + 72, r.Y + Pad,
				MusicPlayerWindow.AccentColor, 0.86f, r.Width - 196);
			var asked = invite.ToEveryone
				? L10n.F("invites everyone to {0}", L10n.T(invite.Game.Name))
				: L10n.F("invites you to {0}", L10n.T(invite.Game.Name));

			MusicDrawing.RawText(sb, asked, r.X + 72, r.Y + 33,
				Color.White, 0.74f, r.Width - 196);

			// Measured as they are drawn, so two settings never land on top of each other.
			var chipY = r.Y + 58;
			var chipX = r.X + 72;

			if (invite.Game.First != null)
				chipX = Chip(sb, $"{L10n.T(invite.Game.First.Name)}: {invite.Game.FirstFor(invite.First, true)}",
					chipX, chipY, MusicPlayerWindow.PanelColor, Color.White * 0.9f, r.Right - 122);

			// A real-time game's turn limit comes through too, and on the same line rather than a
			// second one - a third row would run the Accept button off the panel.
			if (invite.TurnSeconds >= 0 && invite.Game.RealTime && invite.Game.TurnTime != null)
				Chip(sb, $"{L10n.T(invite.Game.TurnTime.Name)}: {invite.Game.TurnTime.Label(invite.TurnSeconds)}",
					chipX, chipY, MusicPlayerWindow.PanelColor, Color.White * 0.9f, r.Right - 122);
			else if (invite.TurnSeconds >= 0)
				Chip(sb, invite.TurnSeconds == 0 ? L10n.T("No time limit") : L10n.F("{0}s per turn", invite.TurnSeconds),
					chipX, chipY, MusicPlayerWindow.PanelColor, Color.White * 0.9f, r.Right - 122);

			// Keyed by the sender, so each invitation's buttons are its own.
			if (MusicDrawing.TextButton(sb, "games:accept:" + invite.From, new Rectangle(r.Right - 112, r.Y + 14, 100, 30),
				"Join", Green, "Accept the invitation", enabled: true))
			{
				GameLobby.AcceptInvite(invite);
				Show();
			}

			if (MusicDrawing.TextButton(sb, "games:decline:" + invite.From, new Rectangle(r.Right - 112, r.Y + 50, 100, 26),
				"Decline", MusicPlayerWindow.PanelColor, null, enabled: true))
				GameLobby.DeclineInvite(invite);

			TimeBar(sb, r, invite.Until);
		}

		private static void DrawOutgoing(SpriteBatch sb, OutgoingInvite outgoing, Rectangle r)
		{
			Window(sb, r, 20);
			Grip(sb, r);

			outgoing.Game.DrawIcon(sb, new Rectangle(r.X + 14, r.Y + 13, 30, 30), Color.White);

			var target = outgoing.To == 255 ? L10n.T("everyone") : GameLobby.Name(outgoing.To);
			// One to three dots, a new count every half second.
			var dots = new string('.', 1 + (int)(GameArt.Now * 2) % 3);

			MusicDrawing.RawText(sb, L10n.F("Waiting for {0}", target) + dots, r.X + 54, r.Y + 19,
				Color.White, 0.78f, r.Width - 176);

			if (MusicDrawing.TextButton(sb, "games:cancel", new Rectangle(r.Right - 112, r.Y + 14, 100, 28),
				"Cancel", MusicPlayerWindow.PanelColor, "Take your invitation back", enabled: true))
				GameLobby.CancelInvite(false);

			TimeBar(sb, r, outgoing.Until);
		}

		private static void TimeBar(SpriteBatch sb, Rectangle r, double until)
		{
			// 60 * 60 units of Main.timeForVisualEffects. Until that far ahead or further draws a
			// full bar; one already passed draws none. 1800 ahead fills half.
			const double Span = 60 * 60;
			var spent = MathHelper.Clamp((float)((until - Main.timeForVisualEffects) / Span), 0f, 1f);

			MusicDrawing.Fill(sb, new Rectangle(r.X + 10, r.Bottom - 6, r.Width - 20, 2),
				MusicPlayerWindow.PanelDarkColor);
			MusicDrawing.Fill(sb, new Rectangle(r.X + 10, r.Bottom - 6, (int)((r.Width - 20) * spent), 2),
				MusicPlayerWindow.AccentColor * 0.75f);
		}

		// ---- the board ----------------------------------------------------------------------

		private static void DrawBoard(SpriteBatch sb, int screenW, int screenH)
		{
			var match = GameLobby.Match;
			if (match == null)
				return;

			// What the game is + what the rules say about each seat.
			var hud = match.Board as IGameHud;

			var boardSize = BoardSize(match.Game);
			var sideWidth = hud != null && hud.SideWidth > 0 && match.State != MatchState.Joining
				? hud.SideWidth : 0;

			// At least 340 px. Otherwise Pad on each side plus the board, plus the side column and
			// its 8 px gap. A 400 board with a 120 side column gives 24 + 400 + 128 = 552.
			var innerWidth = Math.Max(340, 24 + boardSize + (sideWidth > 0 ? sideWidth + 8 : 0));

			// A round that has just finished starts its result banner.
			if (_seenRound != match.Round || _seenState != match.State)
			{
				if (match.State == MatchState.Over && _seenState == MatchState.Playing)
					_bannerAt = GameArt.Now;

				_seenRound = match.Round;
				_seenState = match.State;
			}

			// This check comes after the round/state tracking above. A round that ends while
			// minimized still stamps _bannerAt, so the banner is only seen on restore within its
			// 3.2 seconds.
			if (_minimized)
			{
				DrawMinimized(sb, match, innerWidth, screenW, screenH);
				return;
			}

			// Title bar, top strip, gap, board, gap, bottom strip, footer and margin. A 400 board
			// gives 46 + 40 + 8 + 400 + 8 + 40 + 44 + 6 = 592.
			var height = HeaderH + StripH + 8 + boardSize + 8 + StripH + FooterH + 6;
			var area = Place(_board, innerWidth, height, screenW, screenH, 0);

			Window(sb, area, HeaderH);
			Grip(sb, area);

			// Once the match is left, nothing more of it is drawn this frame, including the drag
			// handling below.
			if (DrawHeader(sb, match, area))
				return; // the window was closed this frame

			var contentWidth = boardSize + (sideWidth > 0 ? sideWidth + 8 : 0);
			var play = new Rectangle(area.X + (area.Width - contentWidth) / 2,
				area.Y + HeaderH, boardSize, boardSize);

			var top = new Rectangle(area.X + Pad, area.Y + HeaderH, area.Width - 24, StripH);
			// The opponent's strip goes on top. 1 - MySeat takes the seats to be 0 and 1.
			DrawStrip(sb, match, hud, top, 1 - match.MySeat);

			var boardY = top.Bottom + 8;
			var boardRect = new Rectangle(play.X, boardY, boardSize, boardSize);

			// While joining there is no board to play on, so no move can be made.
			if (match.State == MatchState.Joining)
			{
				MusicDrawing.Box(sb, boardRect, MusicPlayerWindow.PanelDarkColor * 0.8f);

				var dots = new string('.', 1 + (int)(GameArt.Now * 2) % 3);
				MusicDrawing.RawText(sb, L10n.T("Starting") + dots, boardRect.X + 20, boardRect.Center.Y - 10,
					Color.White, 0.85f, 0f);
			}
			else
			{
				// A non-null return is a move made this frame, and it is passed straight on to the
				// lobby.
				var move = match.Board.Draw(sb, boardRect, match.MySeat, match.MyTurn);
				if (move != null)
					GameLobby.PlayMove(move);

				// The game's side column, down the right of the board.
				if (sideWidth > 0)
					hud.DrawSide(sb, new Rectangle(boardRect.Right + 8, boardRect.Y, sideWidth, boardSize));

				DrawBanner(sb, match, hud, boardRect);
			}

			var bottom = new Rectangle(area.X + Pad, boardRect.Bottom + 8, area.Width - 24, StripH);
			DrawStrip(sb, match, hud, bottom, match.MySeat);

			DrawFooter(sb, match, hud, new Rectangle(area.X + Pad, bottom.Bottom + 6,
				area.Width - 24, FooterH - 8));

			// The handle stops 76 px short of the right edge, so the minimize (Right - 66) and
			// close (Right - 34) controls are never a drag start.
			Drag(_board, new Rectangle(area.X, area.Y, area.Width - 76, HeaderH - 4), screenW, screenH);
		}

		/// <summary>The title bar. Returns true if the window was closed this frame.</summary>
		private static bool DrawHeader(SpriteBatch sb, GameMatch match, Rectangle r)
		{
			var icon = new Rectangle(r.X + Pad, r.Y + 9, 30, 30);
			match.Game.DrawIcon(sb, icon, Color.White);

			MusicDrawing.Text(sb, match.Game.Name, r.X + 50, r.Y + 9,
				MusicPlayerWindow.AccentColor, 0.86f, r.Width - 190);

			var score = match.Draws > 0
				? L10n.F("{0} - {1}  ({2} draws)", match.MyWins, match.TheirWins, match.Draws)
				: $"{match.MyWins} - {match.TheirWins}";

			MusicDrawing.RawText(sb, L10n.F("vs {0}", match.OpponentName) + "   " + score,
				r.X + 50, r.Y + 28, MusicPlayerWindow.MutedColor, 0.64f, r.Width - 140);

			if (MusicDrawing.TextButton(sb, "games:min", new Rectangle(r.Right - 66, r.Y + 11, 24, 22),
				"-", MusicPlayerWindow.PanelColor, "Minimize", enabled: true))
				_minimized = true;

			// A leave-sprite rather than a blank button: at this size a bare box next to the
			// minimize button read as just another control.
			var done = match.State == MatchState.Playing || match.State == MatchState.Joining;
			if (MusicDrawing.BareIcon(sb, "games:close", new Rectangle(r.Right - 34, r.Y + 13, 17, 18),
				MusicDrawing.Tex("Images/MapDeath"), null,
				done ? (match.VsBot ? "Close the game" : "Leave the game") : "Close", Color.White))
			{
				GameLobby.LeaveMatch();
				return true;
			}

			return false;
		}

		/// <summary>A player's name and score, with their head when they are here.</summary>
		private static void DrawStrip(SpriteBatch sb, GameMatch match, IGameHud hud, Rectangle r, int seat)
		{
			var isLocal = seat == match.MySeat;
			// Only turn-based games highlight a seat, and only while the result is still negative.
			// The banner treats 2 as a draw and a seat number as that seat's win.
			var myTurn = match.State == MatchState.Playing && !match.Game.RealTime
				&& match.Board.Turn == seat && match.Result < 0;

			var back = myTurn
				? Color.Lerp(MusicPlayerWindow.PanelDarkColor, MusicPlayerWindow.PanelColor,
					0.7f)
				: MusicPlayerWindow.PanelDarkColor;
			var edge = myTurn
				? Color.Lerp(Main.OurFavoriteColor * 0.7f, Main.OurFavoriteColor, GameArt.Pulse(1.2))
				: Color.Black;

			MenuPanel(sb, r, back * 0.95f, edge);

			var headSpot = new Rectangle(r.X + 6, r.Y + 5, r.Height - 10, r.Height - 10);
			MusicDrawing.Fill(sb, headSpot, Color.Black * 0.25f);

			Player onlyOne = isLocal ? Main.LocalPlayer
				: GameLobby.Online(match.Opponent) ? Main.player[match.Opponent] : null;

			// The bot has no player behind it to draw a head from, so its seat carries an item
			// picture instead of an empty socket.
			if (!isLocal && match.VsBot)
			{
				// Item textures are loaded on demand, so this comes before TextureAssets.Item is
				// read.
				Main.instance.LoadItem(1743);

				MusicDrawing.Icon(sb, TextureAssets.Item[1743].Value, null,
					new Rectangle(headSpot.X + 2, headSpot.Y + 2, headSpot.Width - 4, headSpot.Height - 4),
					Color.White, 2f);
			}
			else if (onlyOne != null)
			{
				Head(sb, onlyOne, new Vector2(headSpot.Center.X, headSpot.Center.Y - 1), 0.72f);
			}

			// But who they are comes from the lobby - everyone's nameplate there stays correct
			// for as long as they are online at all, which is longer than the Terraria one
			// lingers.
			var name = isLocal ? L10n.T("You") : match.OpponentName;
			// Capped at the same 42 % the name is drawn within. The seat extras then start where
			// the visible text ends.
			var nameWidth = Math.Min(MusicDrawing.Measure(name, 0.8f), r.Width * 0.42f);

			MusicDrawing.RawText(sb, name, r.X + HeaderH, r.Y + 4,
				Color.White, 0.8f, r.Width * 0.42f);

			// The game's own marker for this seat, under the name.
			var markerX = r.X + HeaderH;
			if (hud != null && match.State != MatchState.Joining)
			{
				hud.DrawSeat(sb, new Rectangle(r.X + HeaderH, r.Y + 22, 14, 14), seat);
				MusicDrawing.RawText(sb, hud.SeatName(seat), r.X + 64, r.Y + 21, MusicPlayerWindow.MutedColor,
					0.6f, 0f);

				// The extras start past whichever is wider, the name or the seat name, plus 12 px.
				markerX = (int)Math.Max(r.X + HeaderH + nameWidth + 12,
					r.X + 64 + MusicDrawing.Measure(hud.SeatName(seat), 0.6f) + 12);
			}

			// While it is this seat's turn: the bot shows that it is thinking, a player their clock.
			var turnRight = r.Right - 8;

			if (myTurn && match.VsBot && !isLocal)
			{
				var dots = new string('.', 1 + (int)(GameArt.Now * 2.5) % 3);

				var thinking = $"{L10n.T("Thinking")}{dots}";
				// Measured with all three dots, so the right-aligned text keeps a fixed left edge
				// while the dots cycle.
				var thinkingWidth = MusicDrawing.Measure($"{L10n.T("Thinking")}...", 0.7f);

				MusicDrawing.RawText(sb, thinking, turnRight - thinkingWidth, r.Y + 11,
					MusicPlayerWindow.AccentColor, scale: 0.7f, maxWidth: 0f);

				turnRight -= (int)thinkingWidth + 8;
			}
			else if (myTurn && match.TurnSeconds > 0 && !match.Game.RealTime)
			{
				var left = match.SecondsLeft;
				// Rounded up, so the clock reads 0:00 only at zero. 65.3 seconds shows as 66,
				// drawn "1:06".
				var shown = Math.Ceiling(left);
				var clock = $"{(int)(shown / 60)}:{shown % 60:00}";
				var hot = left <= 5 ? Lose : isLocal ? MusicPlayerWindow.AccentColor : Color.White;

				var box = new Rectangle(turnRight - 60, r.Y + 7, 60, r.Height - 14);
				MusicDrawing.Box(sb, box, Color.Black * 0.35f);

				var width = MusicDrawing.Measure(clock, 0.8f);
				MusicDrawing.RawText(sb, clock, box.X + (box.Width - width) / 2f, box.Y + 4,
					hot, 0.8f, 0f);

				// TurnSeconds is above zero on this branch, so the division is defined. The bar
				// runs from full at the turn's start to empty.
				var drain = MathHelper.Clamp(left / match.TurnSeconds, 0f, 1f);
				MusicDrawing.Fill(sb, new Rectangle(r.X + 6, r.Bottom - 5,
					(int)((r.Width - Pad) * drain), 2), hot * 0.85f);

				turnRight = box.X - 8;
			}

			// The rest of the strip is the game's to spend, and the clock takes the corner even
			// when there are more badges than room.
			if (hud != null && match.State != MatchState.Joining && turnRight - markerX > 30)
				hud.DrawSeatExtras(sb, new Rectangle(markerX, r.Y + 8, turnRight - markerX, r.Height - 16), seat);
		}

		// ---- the result + restart -----------------------------------------------------------

		private static int _seenRound = -1;

		private static MatchState _seenState;

		/// <summary>When the result banner started showing.</summary>
		private static double _bannerAt = -10;

		private static double _resignArmedUntil;

		/// <summary>
		/// The result, flashed across the middle of the board for a few seconds once a round ends.
		/// </summary>
		private static void DrawBanner(SpriteBatch sb, GameMatch match, IGameHud hud, Rectangle board)
		{
			// `board` is the play area itself, so the banner spans it exactly.
			var age = GameArt.Now - _bannerAt;
			// The banner lives 3.2 seconds. _bannerAt starts at -10, so nothing shows before a
			// Playing-to-Over change has been seen.
			if (match.State != MatchState.Over || age > 3.2)
				return;

			// Grows in over the first 0.4 seconds.
			var grow = GameArt.EaseBack(GameArt.Clamp01(age / 0.4));
			// Full until 2.6 seconds, then fades out over the last 0.6.
			var fade = 1f - GameArt.Clamp01((age - 2.6) / 0.6);

			var winner = match.Result;
			var text = winner == 2 ? L10n.T("Draw!")
				: winner == match.MySeat ? L10n.T("You win!")
				: L10n.F("{0} wins", match.OpponentName);

			var tint = winner == 2 ? Color.White
				: winner == match.MySeat ? Win : Lose;

			const int bannerHeight = 64;
			var bar = new Rectangle(board.X, board.Center.Y - bannerHeight / 2, board.Width, bannerHeight);

			MusicDrawing.Fill(sb, bar, Color.Black * 0.62f * fade);
			MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Y, bar.Width, 2), tint * 0.8f * fade);
			MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Bottom - 2, bar.Width, 2), tint * 0.8f * fade);

			var scale = 0.62f * grow;

			// `Big`, so it is the game's own chunky font with a real border behind it.
			// Sized to the board rather than to the window.
			var fitted = MusicDrawing.FitBig(text, board.Width - 20, scale);
			var bigMeasure = FontAssets.DeathText.Value.MeasureString(fitted) * scale;
			Utils.DrawBorderStringBig(sb, fitted,
				new Vector2(bar.Center.X - bigMeasure.X / 2f, bar.Y + 6),
				tint * fade, scale, 0f, 0f, -1);

			var note = hud?.Note;
			if (!string.IsNullOrEmpty(note))
			{
				var width = MusicDrawing.Measure(note, 0.7f);
				MusicDrawing.RawText(sb, note, bar.Center.X - width / 2f, bar.Bottom - 22,
					Color.White * 0.85f * fade, scale: 0.7f, maxWidth: 0f);
			}
		}

		private static void DrawFooter(SpriteBatch sb, GameMatch match, IGameHud hud, Rectangle r)
		{
			// The footer's right-hand button plus an 8 px gap. The status text is held to the
			// width left of it.
			var buttonWidth = 0;

			if (match.State == MatchState.Playing)
			{
				// Two clicks, not one: a stray click in the wrong window should not cost the round.
				var armed = Main.timeForVisualEffects < _resignArmedUntil;

				var resign = new Rectangle(r.Right - 104, r.Y + 4, 104, 28);
				if (MusicDrawing.TextButton(sb, "games:resign", resign, armed ? "Sure?" : "Resign",
					armed ? Danger : Color.Lerp(MusicPlayerWindow.PanelColor, Danger, 0.35f),
					"Give up this round (click twice)", enabled: true))
				{
					if (armed)
					{
						// Disarmed before resigning, so the next round's button starts as
						// "Resign".
						_resignArmedUntil = 0;
						GameLobby.ResignRound();
					}
					else
					{
						// Arms the second click for 180 units of the same clock. A click after
						// that starts over as a first click.
						_resignArmedUntil = Main.timeForVisualEffects + 180;
					}
				}

				buttonWidth = 112;
			}
			else if (match.State == MatchState.Over)
			{
				var again = match.VsBot ? "Play again"
					: match.IWantRematch ? "Waiting..." : match.TheyWantRematch ? "Accept rematch" : "Rematch";

				var button = new Rectangle(r.Right - 130, r.Y + 4, 130, 28);
				var rematchColor = match.TheyWantRematch && !match.IWantRematch
					? Color.Lerp(Green, Color.White, 0.2f * GameArt.Pulse(1))
					: Green;

				// Disabled once this player has asked, until the other side answers.
				if (MusicDrawing.TextButton(sb, "games:rematch", button, again, rematchColor,
					match.VsBot ? "Another round (you swap who starts)"
						: "Play another round (the other player starts)",
					enabled: !match.IWantRematch))
					GameLobby.AskRematch();

				buttonWidth = 138;
			}
			else if (match.State == MatchState.Abandoned)
			{
				if (MusicDrawing.TextButton(sb, "games:closebtn", new Rectangle(r.Right - 100, r.Y + 4, 100, 28),
					"Close", MusicPlayerWindow.PanelColor, null, enabled: true))
				{
					GameLobby.LeaveMatch();
					// Leaving ends the match, so the status line is not drawn from it this frame.
					return;
				}

				buttonWidth = 108;
			}

			var status = Status(match, hud);
			var color = match.MyTurn ? MusicPlayerWindow.AccentColor
				: match.State == MatchState.Abandoned ? Lose : Color.White;

			if (match.State == MatchState.Over)
			{
				var winner = match.Result;
				color = winner == 2 ? Color.White
					: winner == match.MySeat ? Win : Lose;
			}

			MusicDrawing.RawText(sb, status, r.X + 2, r.Y + 9, color, 0.76f, r.Width - buttonWidth - 6);
		}

		/// <summary>The strip left behind once the window is minimized - the status, still moving.</summary>
		private static void DrawMinimized(SpriteBatch sb, GameMatch match, int width, int screenW, int screenH)
		{
			// The strip shares the board's Position, so restoring puts the full window back near
			// where the strip was dragged.
			var r = Place(_board, Math.Min(width, 360), StripH, screenW, screenH, 0);
			Window(sb, r, 18);

			match.Game.DrawIcon(sb, new Rectangle(r.X + 9, r.Y + 8, 24, 24), Color.White);

			var status = Status(match, match.Board as IGameHud);
			var color = match.MyTurn
				? Color.Lerp(MusicPlayerWindow.AccentColor, Color.White,
					0.3f * GameArt.Pulse(1))
				: Color.White;

			MusicDrawing.RawText(sb, status, r.X + StripH, r.Y + 11, color, 0.72f, r.Width - 80);

			if (MusicDrawing.TextButton(sb, "games:restore", new Rectangle(r.Right - 34, r.Y + 9, 24, 22),
				"+", MusicPlayerWindow.PanelColor, "Show the board", enabled: true))
				_minimized = false;

			// The handle leaves the last StripH pixels out, where the restore button sits at Right
			// - 34.
			Drag(_board, new Rectangle(r.X, r.Y, r.Width - StripH, r.Height), screenW, screenH);
		}

		// ---- copy ---------------------------------------------------------------------------

		private static string Status(GameMatch match, IGameHud hud)
		{
			var note = hud?.Note;

			switch (match.State)
			{
				case MatchState.Joining:
					return L10n.F("Joining {0}'s game...", match.OpponentName);

				case MatchState.Abandoned:
					return L10n.F("{0} left the game.", match.OpponentName);

				case MatchState.Over:
					var winner = match.Result;
					var text = winner == 2 ? L10n.T("Draw!")
						: winner == match.MySeat ? L10n.T("You win!")
						: L10n.F("{0} wins.", match.OpponentName);

					// The game's note goes in front of the result only when the result was not
					// forced.
					if (match.ForcedResult < 0 && !string.IsNullOrEmpty(note))
						text = $"{note}  ·  {text}";

					if (match.TheyWantRematch && !match.IWantRematch)
						text += " " + L10n.T("Rematch?");

					return text;

				default:
					// Real time needs no take-turns line - both can move at once.
					if (match.Game.RealTime)
						return note ?? L10n.T("Playing");

					var seat = hud != null ? $" ({hud.SeatName(match.MySeat)})" : "";
					var status = match.MyTurn
						? L10n.T("Your turn") + seat
						: match.VsBot ? L10n.F("{0} is thinking", match.OpponentName)
							: L10n.F("{0}'s turn", match.OpponentName);

					if (!string.IsNullOrEmpty(note))
						status = $"{status}  ·  {note}";

					return status;
			}
		}
	}
}
