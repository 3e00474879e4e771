/*
 * Runs a real-time two-player tetris match in which each side plays its own TetrisField and swaps
 * small byte messages through the match. Tick steps the local field and turns its SendGarbage
 * callback into Garbage events. It also flags the well as changed when a piece locks, and sends a
 * Lost event and a rate-limited Well snapshot carrying score and lines. Apply takes the rival's
 * events: garbage goes into the local field, snapshots are kept for drawing, and Lost settles
 * Result. Draw lays out hold, next and stats, the local well with its garbage bar, and a half-size
 * rival well, and hands keyboard focus to the board on a click.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameContent;
using Terraria.GameInput;
using IxbeLia.Languages;
using IxbeLia.Music;

namespace IxbeLia.Games
{
    /// <summary>
    /// Tetris Versus: two players, two separate fields at the same time. Clearing 2+ lines sends garbage rows up into the other field; dying ends it.
    /// </summary>
    internal sealed class TetrisBattle : IGameBoard, IGameHud, IRealtimeBoard
    {
        /// <summary>
        /// First byte of each message. Garbage is followed by one line-count byte; Well by 40
        /// snapshot bytes, a 4-byte score and a 2-byte line count; Lost by nothing.
        /// </summary>
        const byte Garbage = 1, Well = 2, Lost = 3;

        TetrisField _field = new TetrisField(1);
        byte[] _theirWell;
        int _theirScore, _theirLines;
        bool _theyLost; // they topped out
        int _sent, _received;
        KeyboardState _prevKeys;
        bool _wellPending; double _wellSentAt;
        bool _input; // written by Tick, read by Draw — this frame's view
        double _endedAt; // set only when the game is genuinely over

        /// <summary>
        /// -1 while the match runs; otherwise the winning seat.
        /// </summary>
        public int Result { get; private set; } = -1;

        /// <summary>The running match's board, or null.</summary>
        public static TetrisBattle Active => GameLobby.Match?.State == MatchState.Playing ? GameLobby.Match.Board as TetrisBattle : null;

        /// <summary>The player's current level.</summary>
        public int Level => _field.Level;

        public int Turn => 0;

        public void Reset(int firstSeat)
        {
            // The well's speed is the host's pick (TurnTime is this game's speed option) and comes in over the match.
            _field = new TetrisField(GameLobby.Match?.TurnSeconds ?? Tetris.Speed);
            _field.Start();
            _theirWell = null; _theirScore = 0; _theirLines = 0; _theyLost = false;
            // _wellPending starts true, so the first Tick sends a snapshot for the rival to draw.
            _sent = 0; _received = 0; _wellPending = true; Result = -1;
            TetrisMusic.Restart(); // the music starts with the match and restarts on rematch.
        }

        public bool Apply(int seat, byte[] move)
        {
            if (move == null || move.Length == 0) return false;
            switch (move[0])
            {
                case Garbage:
                    // Garbage that arrives after the result is set is dropped, but the message is
                    // still accepted.
                    if (move.Length >= 2 && Result == -1) { _field.AddGarbage(move[1]); _received += move[1]; }
                    return true;
                case Well:
                    // A shorter Well message is accepted but changes nothing. The well is read
                    // from offsets 1..40, the score from 41..44 and the lines from 45..46.
                    if (move.Length >= 1 + 40 + 6)
                    {
                        _theirWell = new byte[40];
                        Array.Copy(move, 1, _theirWell, 0, _theirWell.Length);
                        _theirScore = BitConverter.ToInt32(move, 1 + 40);
                        _theirLines = BitConverter.ToUInt16(move, 1 + 44);
                    }
                    return true;
                case Lost:
                    // The seat that sent Lost loses, so Lost from seat 0 sets Result to 1. Only
                    // the first result counts.
                    if (Result == -1) { _theyLost = true; Result = 1 - seat; _endedAt = GameArt.Now; }
                    return true;
            }
            return false;
        }

        public List<byte[]> Tick(int mySeat, bool input)
        {
            List<byte[]> events = new List<byte[]>();
            _input = input;
            KeyboardState keys = Main.keyState;
            if (Result == -1)
            {
                // The callback adds to this Tick's events list and is cleared after Step, so the
                // field reports garbage only during this step.
                _field.SendGarbage = lines => { _sent += lines; events.Add(new[] { Garbage, (byte)lines }); };
                _field.Step(keys, _prevKeys, input);
                _field.SendGarbage = null;
                // Locked is reset here, so each lock triggers exactly one snapshot request.
                if (_field.Locked) { _field.Locked = false; _wellPending = true; } // a locked piece changed the well: send it.
                // A local top-out gives the win to the other seat, sends Lost and forces a final
                // snapshot.
                if (_field.Over) { Result = 1 - mySeat; _endedAt = GameArt.Now; _wellPending = true; events.Add(new[] { Lost }); }
            }
            // The well snapshot goes out when pending, at most every 0.6 s.
            if (_wellPending && GameArt.Now - _wellSentAt > 0.6)
            {
                _wellPending = false; _wellSentAt = GameArt.Now;
                List<byte> w = new List<byte> { Well };
                w.AddRange(_field.Snapshot());
                w.AddRange(BitConverter.GetBytes(_field.Score));
                // The line count is capped at 65535 so it fits the two bytes Apply reads.
                w.AddRange(BitConverter.GetBytes((ushort)Math.Min(_field.Lines, ushort.MaxValue)));
                events.Add(w.ToArray());
            }
            // Kept even after the match ends, so Step sees the right previous keys next time.
            _prevKeys = keys;
            return events;
        }

        /// <summary>
        /// The rival is always a player, so there is no computer move.
        /// </summary>
        public System.Func<byte[]> Think(int level) => () => null;

        public byte[] Draw(SpriteBatch sb, Rectangle area, int mySeat, bool canMove)
        {
            // Sizes follow the area height less a 12-pixel margin: a height of 460 gives 22-pixel
            // cells, a 220×440 well and 11-pixel rival cells.
            int cell = (area.Height - 12) / 20;
            int fieldW = cell * 10, fieldH = cell * 20;
            int small = Math.Max(6, cell / 2);
            int sideW = 86;
            int theirW = small * 10;
            // Side column, gap, 8-pixel garbage bar, gap, well, gap, rival well; at height 460
            // that is 450 pixels, centred and never left of the area.
            int total = sideW + 6 + 8 + 6 + fieldW + 14 + theirW;
            int left = area.X + Math.Max(0, (area.Width - total) / 2);
            int top = area.Y + 6;

            Rectangle hold = new Rectangle(left, top, sideW, 70);
            Tetris.Box(sb, hold, "tetris::Hold");
            // The held piece is drawn dimmed while CanHold is false.
            TetrisField.MiniPiece(sb, _field.Hold, new Rectangle(hold.X + 4, hold.Y + 22, hold.Width - 8, hold.Height - 26), 14, _field.CanHold ? 1f : 0.4f);
            Rectangle next = new Rectangle(left, hold.Bottom + 8, sideW, 120);
            Tetris.Box(sb, next, "Next");
            // Up to two next pieces; the first is drawn larger and fully opaque.
            for (int i = 0; i < Math.Min(2, _field.Next.Count); i++)
                TetrisField.MiniPiece(sb, _field.Next[i], new Rectangle(next.X + 4, next.Y + 24 + i * 46, next.Width - 8, 42), i == 0 ? 15 : 11, i == 0 ? 1f : 0.75f);

            Rectangle stats = new Rectangle(left, next.Bottom + 8, sideW, 110);
            MusicDrawing.Box(sb, stats, MusicPlayerWindow.PanelDarkColor * 0.9f);
            MusicDrawing.Text(sb, "Score", stats.X + 8, stats.Y + 5, MusicPlayerWindow.MutedColor, 0.56f, 0f);
            MusicDrawing.RawText(sb, _field.Score.ToString("N0"), stats.X + 8, stats.Y + 18, Color.White, 0.78f, sideW - 12);
            MusicDrawing.Text(sb, "tetris::Sent", stats.X + 8, stats.Y + 42, MusicPlayerWindow.MutedColor, 0.56f, 0f);
            MusicDrawing.RawText(sb, _sent.ToString(), stats.X + 8, stats.Y + 55, new Color(255, 150, 130), 0.78f, 0f);
            MusicDrawing.Text(sb, "Level", stats.X + 8, stats.Y + 78, MusicPlayerWindow.MutedColor, 0.56f, 0f);
            MusicDrawing.RawText(sb, _field.Level.ToString(), stats.X + 46, stats.Y + 76, new Color(140, 220, 255), 0.72f, 0f);

            int barX = left + sideW + 6;
            Rectangle my = new Rectangle(barX + 8 + 6, top, fieldW, fieldH);
            _field.DrawGarbageBar(sb, new Rectangle(barX, top, 8, fieldH), cell);
            // The frame takes the player's favourite colour while this board has input.
            GameOverlay.MenuPanel(sb, new Rectangle(my.X - 5, my.Y - 5, my.Width + 10, my.Height + 10), new Color(14, 16, 34), _input ? Main.OurFavoriteColor * 0.8f : Color.Black);
            _field.DrawWell(sb, my, cell);

            Rectangle t = new Rectangle(my.Right + 14, top + 26, theirW, small * 20);
            MusicDrawing.Text(sb, "Rival", t.X, top + 2, MusicPlayerWindow.MutedColor, 0.62f, 0f);
            GameOverlay.MenuPanel(sb, new Rectangle(t.X - 4, t.Y - 4, t.Width + 8, t.Height + 8), new Color(14, 16, 34), Color.Black);
            TetrisField.DrawSnapshot(sb, _theirWell, t, small, _theyLost);
            MusicDrawing.RawText(sb, _theirScore.ToString("N0"), t.X, t.Bottom + 8, Color.White, 0.7f, theirW);
            MusicDrawing.RawText(sb, Languages.L10n.F("{0} lines", _theirLines), t.X, t.Bottom + 26, MusicPlayerWindow.MutedColor, 0.58f, theirW);
            if (_theyLost) Stamp(sb, t, "K.O.", new Color(255, 214, 80));

            if (_field.Over) Stamp(sb, my, Languages.L10n.T("Topped out"), new Color(255, 120, 120));
            else if (Result == -1 && !_input) { MusicDrawing.Fill(sb, new Rectangle(my.X, my.Center.Y - 22, my.Width, 44), Color.Black * 0.6f); Tetris.Centered(sb, Languages.L10n.T("Click here for the keys"), my, my.Center.Y - 9, MusicPlayerWindow.AccentColor, 0.66f); }
            // While the match runs with input, the game is told text is being typed, so the usual
            // controls stay off the keys.
            if (Result == -1 && _input) { Main.chatRelease = false; PlayerInput.WritingText = true; }
            // A click anywhere in the area is consumed here and moves keyboard focus to the board.
            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(area))
            {
                MusicPlayerWindow.Clicked = false;
                GameOverlay.FocusBoard();
            }
            return null;
        }

        static void Stamp(SpriteBatch sb, Rectangle r, string text, Color color)
        {
            MusicDrawing.Fill(sb, r, Color.Black * 0.45f);
            // Scale is capped at 0.6 and shrinks for narrow areas: the 110-pixel rival well gets
            // 0.5.
            float scale = Math.Min(0.6f, r.Width / 220f);
            string line = MusicDrawing.FitBig(text, r.Width - 8, scale);
            Vector2 size = FontAssets.DeathText.Value.MeasureString(line) * scale;
            Utils.DrawBorderStringBig(sb, line, new Vector2(r.Center.X - size.X / 2f, r.Center.Y - size.Y / 2f), color, scale);
        }

        public string SeatName(int seat) => "";

        public void DrawSeat(SpriteBatch sb, Rectangle area, int seat) { }

        public void DrawSeatExtras(SpriteBatch sb, Rectangle area, int seat) { }

        public int SideWidth => 0;

        public void DrawSide(SpriteBatch sb, Rectangle area) { }

        public string Note
        {
            get
            {
                // The result comes first, then incoming garbage, then the sent and received
                // counts.
                if (Result != -1) return _theyLost ? Languages.L10n.T("They topped out") : Languages.L10n.T("You topped out");
                if (_field.PendingGarbage > 0) return Languages.L10n.F("{0} garbage lines coming!", _field.PendingGarbage);
                return Languages.L10n.F("Sent {0} · got {1}", _sent, _received);
            }
        }

        /// <summary>
        /// TurnTime carries this game's speed option, which Reset reads back through TurnSeconds.
        /// </summary>
        public static readonly PipeGame Game = new PipeGame
        {
            Id = 3, Name = "Tetris Versus", Description = "Tetris against a player, at the same time: clear 2, 3 or 4 lines to push gray garbage up under them. Last one standing wins.", Icon = 1974, Create = () => new TetrisBattle(),
            ScoreBoard = 4, TurnTime = Tetris.SpeedOption, BoardSizes = new[] { 400, 460, 540 },
            RealTime = true, // no turns — both wells move in real time.
        };
    }
}
