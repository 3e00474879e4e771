/*
 * Runs a Pong match whose table is built from real tiles placed around a rectangle chosen near the
 * players. The host (seat 0, or no lobby match) chooses the field, advances ball physics in Tick
 * and sends field, score and end messages as byte arrays. The guest's Apply reads those messages,
 * and the guest only moves its own paddle, which the host finds by scanning that tile column.
 * Update flushes the WorldBlocks queue, moves the players onto the ledges once the table is ready,
 * and, when the queue is empty, rewrites the tiles from Desired (host) or from the guest paddle.
 * All state is static, so instances share a single table: Reset sets it up and Clear takes it
 * down.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Movement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.Drawing;
using Terraria.ID;
using Terraria.UI.Chat;

namespace IxbeLia.Games
{
    /// <summary>
    /// Classic Pong, built out of actual blocks in the world so everybody nearby sees it.
    ///
    /// The host places the table between the two players, with a ledge on either side to stand on,
    /// runs the ball and their own paddle and sends the score. The guest only moves their own
    /// paddle, which the host reads back off the world. Against the computer the host moves the
    /// second paddle as well.
    /// </summary>
    internal sealed class PingPong : IGameBoard, IGameHud, IRealtimeBoard
    { 
        /// <summary>
        /// Used as the target whenever the match's TurnSeconds is outside 3..21.
        /// </summary>
        [Setting("PongPoints")] public static int Points = 7;
        /// <summary>
        /// MoveBot treats values of 0 or below as Easy, 1 as Normal and anything higher as Hard,
        /// which adds prediction.
        /// </summary>
        [Setting("PongBot")] public static int Bot = 1;

        /// <summary>
        /// This option sits in the game's TurnTime slot, so the chosen points reach the match as
        /// TurnSeconds and Target reads them back from there.
        /// </summary>
        public static readonly GameOption PointsOption = new GameOption
        {
            Name = "Points", Hint = "Points to win a game.",
            Labels = new[] { "5 points", "7 points", "11 points" },
            Values = new[] { 5, 7, 11 },
            Get = () => Points, Set = v => Points = v,
        };

        /// <summary>How good the computer is when something else has been chosen.</summary>
        public static readonly GameOption BotOption = new GameOption
        {
            Name = "Computer", Hint = "How well the computer plays.",
            Labels = new[] { "Easy", "Normal", "Hard" },
            Values = new[] { 0, 1, 2 },
            Get = () => Bot, Set = v => Bot = v,
        };

        /// <summary>
        /// Create returns a new object, but every field is static, so all instances share the same
        /// table and match state.
        /// </summary>
        public static readonly PipeGame Game = new PipeGame
        {
            Id = 4, Name = "Ping Pong", Icon = ItemID.DiamondGemsparkBlock,
            Description = "Retro Pong against a player, built with real blocks in the world, so "
                + "everyone around sees it. You both stand beside the table; Up and Down move your "
                + "paddle.",
            Create = () => new PingPong(),
            ScoreBoard = 10, TurnTime = PointsOption, BotLevel = BotOption,
            RealTime = true, Windowless = true,
            Command = ".pingpong",
        };

        /// <summary>The item that goes with each tile the table is built from.</summary>
        private static readonly Dictionary<ushort, short> ItemOf = new Dictionary<ushort, short>
        {
            [TileID.DiamondGemspark] = ItemID.DiamondGemsparkBlock,
            [TileID.SapphireGemspark] = ItemID.SapphireGemsparkBlock,
            [TileID.RubyGemspark] = ItemID.RubyGemsparkBlock,
            [TileID.SilverBrick] = ItemID.SilverBrick,
            [TileID.MartianConduitPlating] = 2860,
            [TileID.HellstoneBrick] = ItemID.HellstoneBrick,
        };

        // Gemspark blocks for the ball and the paddles, silver brick for the net, conduit plating
        // for the walls and hellstone brick for the goals.
        private const ushort BallTile = TileID.DiamondGemspark;
        private const ushort HostTile = TileID.SapphireGemspark;
        private const ushort GuestTile = TileID.RubyGemspark;
        private const ushort NetTile = TileID.SilverBrick;
        private const ushort WallTile = TileID.MartianConduitPlating;
        private const ushort GoalTile = TileID.HellstoneBrick;

        /// <summary>
        /// Size of the playfield in tiles. The wall rows sit at y = -1 and y = Height, and the goal
        /// columns at x = -1 and x = Width, just outside it.
        /// </summary>
        public const int Width = 48;
        public const int Height = 22;
        private const int PaddleSize = 5;
        /// <summary>
        /// Paddle columns inside the field. The ball meets the host paddle at x = HostColumn + 1
        /// and the guest paddle at x = GuestColumn.
        /// </summary>
        private const int HostColumn = 1;
        private const int GuestColumn = 46;
        /// <summary>
        /// Each ledge is 6 tiles wide: x -7..-2 on the left and Width+1..Width+6 on the right (see
        /// OnLedge).
        /// </summary>
        private const int Ledge = 7;

        /// <summary>Blocks a second a paddle moves.</summary>
        private const double PaddleSpeed = 22;

        private static readonly Color HostColor = new Color(110, 165, 255);
        private static readonly Color GuestColor = new Color(255, 100, 120);

        /// <summary>The largest angle, in radians, the ball leaves a paddle at.</summary>
        private const double MaxBounce = 1.0;

        /// <summary>
        /// These type bytes go in move[0]. Field messages are 9 bytes (type, X and Y as Int32),
        /// score messages 3 bytes, and end messages 2 bytes.
        /// </summary>
        private const byte FieldMessage = 1;
        private const byte ScoreMessage = 2;
        private const byte EndMessage = 3;

        /// <summary>A tile the table leaves as it is.</summary>
        private const int Skip = -2;

        /// <summary>
        /// Queue of tile placements and removals. A non-zero Count means work is pending, and
        /// Frozen pauses the host's game.
        /// </summary>
        private static readonly WorldBlocks _blocks = new WorldBlocks();
        private static readonly System.Random _rng = new System.Random();

        /// <summary>
        /// Top-left of the playfield in world tile coordinates. A width of 0 means there is no
        /// table.
        /// </summary>
        private static Rectangle _field;
        private static bool _host;
        /// <summary>
        /// Set from ChooseField until a full sync has been queued and drained. While it is set,
        /// Desired empties the whole interior.
        /// </summary>
        private static bool _building;
        /// <summary>
        /// Becomes true after the first host sync pass, so building cannot end before at least one
        /// full pass has been queued.
        /// </summary>
        private static bool _synced;
        /// <summary>
        /// Tells Tick to send the field position and a zero score once to the opponent.
        /// </summary>
        private static bool _sendField;
        /// <summary>
        /// Game time at which to move the local player beside the table; -1 means no move is
        /// pending.
        /// </summary>
        private static double _teleportAt = -1;

        /// <summary>
        /// Top row of each paddle as a fractional tile, kept within 0..Height-PaddleSize by Clamp.
        /// </summary>
        private static double _hostPaddle;
        private static double _guestPaddle;

        /// <summary>
        /// Ball position in field tiles and velocity in tiles per second. A zero X velocity means
        /// the ball is waiting for a serve.
        /// </summary>
        private static double _ballX, _ballY;
        private static double _ballVX, _ballVY;
        private static double _serveAt;
        /// <summary>
        /// _serveTo is the seat the next serve travels toward. _hits counts paddle hits since the
        /// last point and drives Speed.
        /// </summary>
        private static int _serveTo;
        private static int _hits;

        private static int _score0, _score1;
        /// <summary>
        /// Game time of the previous Tick, used to work out dt.
        /// </summary>
        private static double _last;
        private static double _startedAt;
        private static string _banner;
        private static Color _bannerColor;
        /// <summary>
        /// Starts well in the past so no banner is shown before the first one is set.
        /// </summary>
        private static double _bannerAt = -10;
        /// <summary>
        /// -1 while the game is running, otherwise the winning seat.
        /// </summary>
        private static int _result = -1;
        private static bool _toldResult;

        public int Turn { get { return 0; } }
        public int Result { get { return _result; } }

        /// <summary>
        /// Only the lobby match whose board is a PingPong counts, so another game's match reads as
        /// no match.
        /// </summary>
        private static GameMatch Match
        {
            get { return GameLobby.Match != null && GameLobby.Match.Board is PingPong ? GameLobby.Match : null; }
        }

        private static bool Live { get { return Match != null && Match.State == MatchState.Playing; } }
        private static bool VsBot { get { return Match != null && Match.VsBot; } }

        private static int Target
        {
            get
            {
                // TurnSeconds carries the points option. For example, 11 gives 11, while 0 or 30
                // falls back to Points.
                int limit = Match != null ? Match.TurnSeconds : 0;
                return limit >= 3 && limit <= 21 ? limit : Points;
            }
        }

        /// <summary>
        /// The ball starts at 14 tiles per second and gains 0.7 per hit. After 22 hits it is at
        /// 29.4; from 23 hits it is capped at 30.
        /// </summary>
        private static double Speed { get { return Math.Min(30, 14 + _hits * 0.7); } }

        public void Reset(int firstSeat)
        {
            var match = GameLobby.Match;
            // With no lobby match, this side acts as host.
            _host = match == null || match.MySeat == 0;
            _score0 = _score1 = 0;
            _hits = 0;
            _result = -1;
            _toldResult = false;
            // Both paddles start centred: (22 - 5) / 2 = 8.5.
            _hostPaddle = _guestPaddle = (Height - PaddleSize) / 2.0;
            // The first serve heads toward the seat other than firstSeat.
            _serveTo = firstSeat == 0 ? 1 : 0;
            _startedAt = GameArt.Now;
            Center();
            Banner(L10n.F("First to {0}", Target), Color.White);
            if (_host)
            {
                // A rematch reuses the table that is already there.
                if (match != null && match.Round > 0 && _field.Width > 0)
                {
                    // The table is already built, so there is no build phase and the players are
                    // moved at once.
                    _building = false;
                    _synced = true;
                    _teleportAt = GameArt.Now;
                }
                else if (!ChooseField(match)) return;
                _sendField = true;
            }
            else
            {
                // The guest drops queued tile work. On a rematch with a known field it moves to
                // the table at once; otherwise it waits for a field message.
                _blocks.Clear();
                if (_field.Width > 0 && match != null && match.Round > 0)
                    _teleportAt = GameArt.Now;
            }
        }

        /// <summary>Puts the ball back in the middle and waits a moment before the next serve.</summary>
        private static void Center()
        {
            _ballX = Width / 2.0;
            _ballY = Height / 2.0;
            _ballVX = _ballVY = 0;
            _serveAt = GameArt.Now + 1.8;
        }

        private static void Banner(string text, Color color)
        {
            _banner = text;
            _bannerColor = color;
            _bannerAt = GameArt.Now;
        }

        // ------------------------------------------------------------------------------- Setup

        private static bool ChooseField(GameMatch match)
        {
            // Tile under the local player's feet.
            var me = Main.LocalPlayer.Bottom.ToTileCoordinates();
            var pad = me;
            int floor = me.Y;
            if (match != null && !match.VsBot && match.Opponent >= 0 && match.Opponent < 255 && Main.player[match.Opponent].active)
            {
                var them = Main.player[match.Opponent].Bottom.ToTileCoordinates();
                // The table is centred between the two players. Its floor is the higher of their
                // two standing rows, since Y grows downward.
                pad = new Point((me.X + them.X) / 2, (me.Y + them.Y) / 2);
                floor = Math.Min(me.Y, them.Y);
            }
            // The bottom wall row lands at floor - 1. For example, floor 300 gives box.Y 277, and
            // the wall row (y = Height) is at 299.
            var box = new Rectangle(pad.X - Width / 2, floor - (Height + 1), Width, Height);
            // Both outer corners, ledges and wall rows included, must lie inside the world with a
            // 10-tile margin.
            if (!WorldGen.InWorld(box.X - Ledge - 1, box.Y - 2, 10)
                || !WorldGen.InWorld(box.Right + Ledge + 1, box.Bottom + 1, 10))
            {
                ClientChat.Error("Ping Pong: too close to the edge of the world for the table.");
                return false;
            }
            // Queued work is kept when the same box is chosen again, and dropped when the table
            // moves.
            if (box != _field)
            {
                _blocks.Clear();
                _field = box;
            }
            // Starts the build. No teleport happens until Update sees the build finished.
            _building = true;
            _synced = false;
            _teleportAt = -1;
            return true;
        }

        // --------------------------------------------------------------------------- The game

        public bool Apply(int seat, byte[] move)
        {
            // Empty or unknown messages return false. The three known types return true even when
            // they are ignored because this side is host or the message is too short.
            if (move == null || move.Length == 0)
                return false;
            switch (move[0])
            {
                case FieldMessage:
                    if (move.Length >= 9 && !_host)
                    {
                        // The X and Y are read back in BitConverter's byte order, matching how
                        // Tick packs them.
                        var field = new Rectangle(BitConverter.ToInt32(move, 1), BitConverter.ToInt32(move, 5), Width, Height);
                        // Uses the same world-bounds check as ChooseField, so a field off the map
                        // is ignored.
                        if (WorldGen.InWorld(field.X - Ledge - 1, field.Y - 2, 10) && WorldGen.InWorld(field.Right + Ledge + 1, field.Bottom + 1, 10))
                        {
                            bool moved = field != _field;
                            _field = field;
                            // The guest moves after 1.2 s, but only when the field changed or no
                            // move is already pending.
                            if (moved || _teleportAt < 0)
                                _teleportAt = GameArt.Now + 1.2;
                        }
                    }
                    return true;

                case ScoreMessage:
                    if (move.Length >= 3 && !_host)
                    {
                        // The banner goes to whichever side's score rose, with the host side
                        // checked first. The scores are then copied as sent.
                        if (move[1] > _score0)
                        {
                            Banner(L10n.F("Point for {0}", Name(0)), HostColor);
                            SoundEngine.PlaySound(SoundID.Item4);
                        }
                        else if (move[2] > _score1)
                        {
                            Banner(L10n.F("Point for {0}", Name(1)), GuestColor);
                            SoundEngine.PlaySound(SoundID.Item4);
                        }
                        _score0 = move[1];
                        _score1 = move[2];
                    }
                    return true;

                case EndMessage:
                    // Only 0 or 1 is accepted as a winner.
                    if (move.Length >= 2 && !_host && move[1] <= 1)
                    {
                        _result = move[1];
                        TellResult();
                    }
                    return true;
            }
            return false;
        }

        private static string Name(int seat)
        {
            var match = Match;
            // The local seat shows the local player's name and the other seat shows the
            // opponent's; an empty name falls back to the colour name.
            string fromTable = match == null || seat == match.MySeat ? Main.LocalPlayer.name : match.OpponentName;
            return !string.IsNullOrEmpty(fromTable) ? fromTable : L10n.T(seat == 0 ? "Blue" : "Red");
        }

        private static void TellResult()
        {
            // Runs once per game; _toldResult is cleared only by Reset.
            if (_toldResult || _result < 0)
                return;
            _toldResult = true;
            Banner(L10n.F("{0} wins!", Name(_result)), _result == 0 ? HostColor : GuestColor);
            // The winner's score comes first: Max gives it and Min the loser's.
            ClientChat.Info(L10n.F("Ping Pong: {0} wins {1} to {2}. {3} again for a rematch, {3} leave to stop, {3} clear removes the table.",
                Name(_result), Math.Max(_score0, _score1), Math.Min(_score0, _score1), Game.Command));
        }

        public List<byte[]> Tick(int mySeat, bool input)
        {
            var send = new List<byte[]>();
            double now = GameArt.Now;
            // dt is kept within 0..0.05 s, so after a stall the game advances at most 50 ms in one
            // tick.
            double dt = Math.Min(0.05, Math.Max(0, now - _last));
            _last = now;

            // Keys are ignored while the game is unfocused or the chat, a sign or a chest is being
            // edited. An empty KeyboardState reads every key as up.
            var keys = Main.hasFocus && !Main.drawingPlayerChat && !Main.editSign && !Main.editChest
                ? Main.keyState : new KeyboardState();
            // Down is +1 and Up is -1 because rows grow downward; pressing both cancels out.
            int move = (keys.IsKeyDown(Keys.Down) ? 1 : 0) - (keys.IsKeyDown(Keys.Up) ? 1 : 0);

            if (_host)
            {
                // Sent once per Reset and only in a player match, together with a zero score so
                // the guest starts at 0-0.
                if (_sendField && _field.Width > 0 && !VsBot)
                {
                    _sendField = false;
                    var hello = new byte[9];
                    hello[0] = FieldMessage;
                    Array.Copy(BitConverter.GetBytes(_field.X), 0, hello, 1, 4);
                    Array.Copy(BitConverter.GetBytes(_field.Y), 0, hello, 5, 4);
                    send.Add(hello);
                    send.Add(new byte[] { ScoreMessage, 0, 0 });
                }
                // While paused, the next serve is pushed to at least 1.2 s after play resumes.
                if (_building || _blocks.Frozen || _result >= 0)
                {
                    _serveAt = Math.Max(_serveAt, now + 1.2);
                    return send;
                }
                // For example, holding Down for a 0.05 s tick moves the paddle 22 * 0.05 = 1.1
                // rows.
                _hostPaddle = Clamp(_hostPaddle + move * PaddleSpeed * dt);
                if (VsBot)
                    MoveBot(dt);
                Step(dt, send);
                return send;
            }

            // The guest only moves their own paddle.
            if (_field.Width > 0)
                _guestPaddle = Clamp(_guestPaddle + move * PaddleSpeed * dt);
            return send;
        }

        private static double Clamp(double top)
        {
            // Keeps a paddle top within 0..17 so all five rows stay inside the field.
            return Math.Max(0, Math.Min(Height - PaddleSize, top));
        }

        // -------------------------------------------------------------------- The computer

        private static void MoveBot(double dt)
        {
            // Paddle speed in tiles per second for Easy, Normal and Hard.
            double speed = Bot <= 0 ? 8 : Bot == 1 ? 12.5 : 18;
            double aim = Height / 2.0;
            // The computer tracks the ball only while it is heading toward the guest column;
            // otherwise it drifts back to the middle.
            if (_ballVX > 0)
            {
                aim = _ballY;
                if (Bot >= 2)
                {
                    // Hard predicts the row where the ball arrives, then folds it into the field
                    // as if it bounced off the walls. With span 44, a prediction of 30 becomes 14,
                    // and -5 becomes 39 and then 5.
                    var arrives = (GuestColumn - _ballX) / _ballVX;
                    double where = _ballY + _ballVY * arrives;
                    const double span = Height * 2.0;
                    where = ((where % span) + span) % span;
                    aim = where > Height ? span - where : where;
                }
            }
            // This value is the paddle's centre row. The 0.4 dead zone stops the paddle twitching
            // around its aim, and each move is limited to speed * dt without passing the aim.
            double top = _guestPaddle + PaddleSize / 2.0;
            double gap = aim - top;
            if (Math.Abs(gap) > 0.4)
                _guestPaddle = Clamp(_guestPaddle + Math.Sign(gap) * Math.Min(Math.Abs(gap), speed * dt));
        }

        // ----------------------------------------------------------------------------- Physics

        private static void Step(double dt, List<byte[]> send)
        {
            double now = GameArt.Now;
            if (_ballVX == 0)
            {
                if (now < _serveAt)
                    return;
                // Serves go towards the player who lost the last point, at a small random angle.
                double drift = (_rng.NextDouble() * 2 - 1) * MaxBounce * 0.5;
                // Seat 0 defends the left side, so a serve to seat 0 travels toward negative X.
                _ballVX = (_serveTo == 0 ? -1 : 1) * Speed * Math.Cos(drift);
                _ballVY = Speed * Math.Sin(drift);
                SoundEngine.PlaySound(SoundID.Item1);
            }

            var guest = GuestPaddle();
            // The move is split so that each substep covers at most 0.25 tiles and the ball cannot
            // skip past a one-tile paddle column. For example, 20 tiles/s over 0.05 s gives 1 tile
            // and 4 substeps.
            double distance = Speed * dt;
            int substeps = Math.Max(1, (int)Math.Ceiling(distance / 0.25));
            double step = dt / substeps;

            for (int i = 0; i < substeps; i++)
            {
                double nextX = _ballX + _ballVX * step;
                double nextY = _ballY + _ballVY * step;

                // Hitting the top or bottom flips the vertical velocity, and the ball keeps its
                // old row for that substep.
                if (nextY < 0 || nextY >= Height)
                {
                    _ballVY = -_ballVY;
                    nextY = _ballY;
                    SoundEngine.PlaySound(12, -1, -1, 1, 0.7f, 0.3f);
                }

                int row = (int)Math.Floor(nextY);

                // Checked only when the ball crosses the host paddle face while moving left. The
                // hit window, rows top-1..top+5, reaches one row past each end of the five-row
                // paddle.
                if (_ballVX < 0 && _ballX >= HostColumn + 1 && nextX < HostColumn + 1)
                {
                    int top = (int)Math.Round(_hostPaddle);
                    if (row >= top - 1 && row <= top + PaddleSize)
                    {
                        Bounce(nextY, top + PaddleSize / 2.0, 1);
                        nextX = HostColumn + 1;
                    }
                }
                else if (_ballVX > 0 && _ballX < GuestColumn && nextX >= GuestColumn && guest.Item1 >= 0)
                {
                    if (row >= guest.Item1 - 1 && row <= guest.Item2 + 1)
                    {
                        Bounce(nextY, (guest.Item1 + guest.Item2 + 1) / 2.0, -1);
                        // The ball is placed just short of the guest column so the next substep
                        // does not count a second crossing.
                        nextX = GuestColumn - 0.001;
                    }
                }

                _ballX = nextX;
                _ballY = nextY;

                // Leaving the left side is a point for seat 1, and leaving the right side a point
                // for seat 0.
                if (_ballX < 0 || _ballX >= Width)
                {
                    Scored(_ballX < 0 ? 1 : 0, send);
                    return;
                }
            }
        }

        /// <summary>The angle the ball leaves at follows where on the paddle it landed.</summary>
        private static void Bounce(double y, double center, double sign)
        {
            _hits++;
            // The offset is the distance from the paddle centre divided by 3 and clamped to ±1.
            // Landing 2 rows below the centre gives 0.667, so the ball leaves at about 0.667 rad
            // plus a random ±0.04.
            double offset = Math.Max(-1, Math.Min(1, (y - center) / ((PaddleSize + 1) / 2.0)));
            double angle = offset * MaxBounce + (_rng.NextDouble() - 0.5) * 0.08;
            _ballVX = sign * Speed * Math.Cos(angle);
            _ballVY = Speed * Math.Sin(angle);
            Main.musicPitch = (float)(offset * 0.4);
            SoundEngine.PlaySound(SoundID.Item35);
        }

        private static void Scored(int seat, List<byte[]> send)
        {
            // seat is the scorer, so the next serve goes to the other seat.
            if (seat == 0) _score0++; else _score1++;
            _serveTo = 1 - seat;
            _hits = 0;
            Banner(L10n.F("Point for {0}", Name(seat)), seat == 0 ? HostColor : GuestColor);
            SoundEngine.PlaySound(SoundID.Item4);

            // A little stardust in the goal the point was scored in.
            var at = new Vector2((_field.X + (seat == 0 ? Width - 3 : 3)) * 16, (_field.Y + Height / 2.0f) * 16);
            try
            {
                // A failed particle spawn is logged once and the point still counts.
                ParticleOrchestrator.BroadcastOrRequestParticleSpawn(seat == 0 ? ParticleOrchestraType.StardustPunch : ParticleOrchestraType.Keybrand,
                    new ParticleOrchestraSettings { PositionInWorld = at, MovementVector = Vector2.Zero });
            }
            catch (Exception ex) { ClientLog.LogOnce(ex); }

            // The scores fit in a byte because Target is at most 21.
            send.Add(new[] { ScoreMessage, (byte)_score0, (byte)_score1 });
            Center();
            if (_score0 >= Target || _score1 >= Target)
            {
                // Only one point is added per call, so the side that just reached Target is the
                // winner.
                _result = _score0 < Target ? 1 : 0;
                // Moves the ball outside the field so Desired stops drawing it (it requires _ballX
                // >= 0).
                _ballX = -100;
                send.Add(new[] { EndMessage, (byte)_result });
                TellResult();
            }
        }

        /// <summary>The guest's paddle is read off the world, so that what a game decides on is what everybody is looking at.</summary>
        private static Tuple<int, int> GuestPaddle()
        {
            // Against the computer, the guest paddle comes straight from its state rather than
            // from the world.
            if (VsBot)
            {
                int top = (int)Math.Round(_guestPaddle);
                return new Tuple<int, int>(top, top + PaddleSize - 1);
            }
            // Finds the longest vertical run of guest tiles in the guest column, with ties going
            // to the first run. The loop runs to Height so that a run reaching the bottom row is
            // still closed. Returns (-1, -1) when there is none.
            int first = -1, last = -1, run = -1;
            for (int y = 0; y <= Height; y++)
            {
                bool block = y < Height && WorldType(GuestColumn, y) == GuestTile;
                if (block && run < 0)
                    run = y;
                else if (!block && run >= 0)
                {
                    if (first < 0 || y - run > last - first + 1)
                    {
                        first = run;
                        last = y - 1;
                    }
                    run = -1;
                }
            }
            return new Tuple<int, int>(first, last);
        }

        private static int WorldType(int x, int y)
        {
            var spot = Main.tile[_field.X + x, _field.Y + y];
            // -1 means the tile is missing or inactive.
            return spot == null || !spot.active() ? -1 : spot.type;
        }

        // ----------------------------------------------------------------------- World builds

        public static void Update()
        {
            // At the menu the table is forgotten and pending work dropped; no tiles are removed.
            if (Main.gameMenu)
            {
                if (_field.Width > 0)
                {
                    _field = Rectangle.Empty;
                    _blocks.Clear();
                }
                return;
            }

            // Queued tile changes are sent before anything else.
            _blocks.Send();
            if (_field.Width == 0 || Match == null)
                return;

            if (_host)
            {
                // Building ends only once a full sync pass has been queued and the queue has
                // drained.
                if (_building && _synced && _blocks.Count == 0)
                {
                    _building = false;
                    // The players are moved to the table once it is built.
                    _teleportAt = GameArt.Now;
                }
            }
            // Waits until building is over. The host lands 4 tiles left of the field and the guest
            // 3 tiles right of it, on the ledge row, each facing the table.
            if (_teleportAt >= 0 && GameArt.Now >= _teleportAt && !_building)
            {
                _teleportAt = -1;
                bool host = _host;
                Movement.TeleportTools.TeleportToTile(_field.X + (host ? -4 : Width + 3), _field.Y + Height);
                Main.LocalPlayer.direction = host ? 1 : -1;
                SoundEngine.PlaySound(SoundID.Item6);
            }
            // No new sync pass runs while the last one's changes are pending, so each pass
            // compares against the world after the previous one was applied.
            if (_blocks.Count > 0)
                return;
            if (_host)
            {
                SyncHost();
                _synced = true;
            }
            else
                SyncGuest();
        }

        /// <summary>The ledges either side of the table that the players stand on.</summary>
        private static bool OnLedge(int x)
        {
            // Left ledge is x -7..-2 and right ledge is x Width+1..Width+6; the column between
            // each ledge and the wall is left alone.
            return (x >= -Ledge && x <= -2) || (x >= Width + 1 && x <= Width + Ledge - 1);
        }

        /// <summary>What the table should be made of at a tile, or Skip where it has no opinion.</summary>
        private static int Desired(int x, int y)
        {
            // Outside the wall columns only the ledges matter: the ledge row at y = Height becomes
            // wall, the three rows above it are cleared, and everything higher is left as it is.
            if (x < -1 || x > Width)
            {
                if (!OnLedge(x))
                    return Skip;
                if (y == Height)
                    return WallTile;
                // Three rows over the ledge are kept clear to stand in.
                return y < Height - 3 || y >= Height ? Skip : -1;
            }
            // The wall rows at y -1 and Height span x -1..Width, corners included.
            if (y < 0 || y >= Height)
                return WallTile;
            // The goal columns are x = -1 and x = Width.
            if (x < 0 || x >= Width)
                return GoalTile;
            if (_building)
                return -1;
            // The ball is drawn ahead of the paddles and net, and only while the match is playing.
            if (Live && (int)Math.Floor(_ballX) == x && (int)Math.Floor(_ballY) == y && _ballX >= 0)
                return BallTile;
            if (x == HostColumn)
            {
                int top = (int)Math.Round(_hostPaddle);
                if (y < top || y >= top + PaddleSize)
                    return -1;
                return HostTile;
            }
            if (x == GuestColumn)
            {
                int top = (int)Math.Round(_guestPaddle);
                // In a player match the host leaves the guest column empty, because the guest
                // places those tiles itself.
                if (!VsBot || y < top || y >= top + PaddleSize)
                    return -1;
                return GuestTile;
            }
            // A dotted net down the middle.
            if (x == Width / 2 && y % 2 == 0)
                return NetTile;
            return -1;
        }

        private static void SyncHost()
        {
            // A live player match has finished building and includes a guest, so the guest paddle
            // column is handled separately below.
            bool live = !VsBot && !_building;
            // Scans rows -1..Height and columns -7..Width+6, which covers the walls, goals and
            // both ledges.
            for (int y = -1; y <= Height; y++)
            {
                for (int x = -Ledge; x <= Width + Ledge - 1; x++)
                {
                    int want = Desired(x, y);
                    if (want == Skip)
                        continue;
                    int have = WorldType(x, y);
                    if (live && x == GuestColumn && y >= 0 && y < Height)
                    {
                        // The guest builds their own paddle, so here only the ball is placed or
                        // taken away.
                        if (want == BallTile && have < 0)
                            Place(x, y, BallTile);
                        else if (want != BallTile && have == BallTile)
                            _blocks.Remove(_field.X + x, _field.Y + y);
                    }
                    else if (want != have)
                    {
                        if (want < 0)
                            _blocks.Remove(_field.X + x, _field.Y + y);
                        else
                            Place(x, y, (ushort)want);
                    }
                }
            }
        }

        private static void SyncGuest()
        {
            int top = (int)Math.Round(_guestPaddle);
            // The guest paddle is shown only while the match is playing or over; at other times
            // its tiles are removed.
            bool shown = Match != null && (Match.State == MatchState.Playing || Match.State == MatchState.Over);
            for (int y = 0; y < Height; y++)
            {
                bool want = shown && y >= top && y < top + PaddleSize;
                int have = WorldType(GuestColumn, y);
                if (want && have != GuestTile)
                    Place(GuestColumn, y, GuestTile);
                else if (!want && have == GuestTile)
                    _blocks.Remove(_field.X + GuestColumn, _field.Y + y);
            }
        }

        private static void Place(int x, int y, ushort type)
        {
            // Every tile type the table places has an entry in ItemOf, so the lookup finds its
            // item.
            _blocks.Place(_field.X + x, _field.Y + y, type, ItemOf[type]);
        }

        /// <summary>
        /// Takes the table down: leaves the match and removes every block of the table's kinds
        /// in its area, ledges included.
        /// </summary>
        public static void Clear()
        {
            if (_field.Width == 0)
            {
                ClientChat.Error("Ping Pong: there's no table of yours here.");
                return;
            }
            var area = _field;
            // Leaves the lobby before touching tiles, so Match becomes null and Update stops
            // syncing.
            GameLobby.CancelInvite(true);
            GameLobby.LeaveMatch();
            _blocks.Clear();
            int removed = 0;
            // Removes any tile of a table kind within the area, ledges included, whether or not
            // this table placed it.
            for (int y = -1; y <= Height; y++)
                for (int x = -Ledge; x <= Width + Ledge - 1; x++)
                {
                    int have = WorldType(x, y);
                    if (have >= 0 && ItemOf.ContainsKey((ushort)have))
                    {
                        _blocks.Remove(area.X + x, area.Y + y);
                        removed++;
                    }
                }
            ClientChat.Info(L10n.F("Ping Pong: removing the table ({0} blocks).", removed));
            // With the field emptied, Update and DrawWorld do nothing until a new table is chosen.
            _field = Rectangle.Empty;
            _building = false;
            _host = false;
        }

        // ------------------------------------------------------------------------- Drawing

        public static void DrawWorld(SpriteBatch sb)
        {
            if (_field.Width == 0 || Main.gameMenu || Match == null)
                return;
            try
            {
                // Screen position of the box including the walls, at 16 pixels per tile.
                var origin = new Vector2((_field.X - 1) * 16, (_field.Y - 1) * 16) - Main.screenPosition;
                float boxWidth = (Width + 2) * 16f;
                float boxHeight = (Height + 2) * 16f;
                // Skips drawing when the box is more than 300 pixels off screen.
                if (origin.X > Main.screenWidth + 300 || origin.Y > Main.screenHeight + 300
                    || origin.X + boxWidth < -300 || origin.Y + boxHeight < -300)
                    return;

                var font = FontAssets.DeathText.Value;
                // age falls from 1 to 0 over the 0.5 s after a banner appears, shrinking the score
                // scale from 1.05 to 0.9.
                float age = GameArt.Clamp01(1 - (GameArt.Now - _bannerAt) / 0.5);
                float pop = 0.9f + 0.15f * age;

                string left = _score0.ToString();
                string right = _score1.ToString();
                var size = font.MeasureString(left) * pop;
                float centre = origin.X + boxWidth / 2;
                float top = origin.Y - size.Y - 6;
                // The scores sit on either side of the centre with a 22-pixel gap for the dash.
                Utils.DrawBorderStringBig(sb, left, new Vector2(centre - 22 - size.X, top), HostColor, pop, 0, 0);
                Utils.DrawBorderStringBig(sb, right, new Vector2(centre + 22, top), GuestColor, pop, 0, 0);

                var dash = font.MeasureString("-") * 0.7f;
                Utils.DrawBorderStringBig(sb, "-", new Vector2(centre - dash.X / 2, top + size.Y * 0.18f), Color.White * 0.7f, 0.7f, 0, 0);

                Utils.DrawBorderString(sb, Name(0), origin + new Vector2(6, -24), HostColor, 0.95f, 0, 0);
                string rightName = Name(1);
                var rightSize = FontAssets.MouseText.Value.MeasureString(rightName) * 0.95f;
                Utils.DrawBorderString(sb, rightName, origin + new Vector2(boxWidth - 6 - rightSize.X, -24), GuestColor, 0.95f, 0, 0);

                string target = L10n.F("First to {0}", Target);
                var targetSize = FontAssets.MouseText.Value.MeasureString(target) * 0.7f;
                Utils.DrawBorderString(sb, target, new Vector2(centre - targetSize.X / 2, origin.Y + boxHeight + 6), Color.White * 0.75f, 0.7f, 0, 0);

                string mark = null;
                Color markColor = Color.White;
                // Priority order: the result, then a banner younger than 2 s that fades over its
                // last half second (at 1.75 s, alpha is 0.5), then the controls hint during the
                // first 9 s before any hit.
                double shown = GameArt.Now - _bannerAt;
                if (_result >= 0)
                {
                    mark = L10n.F("{0} wins!", Name(_result));
                    markColor = _result == 0 ? HostColor : GuestColor;
                }
                else if (_banner != null && shown < 2)
                {
                    mark = _banner;
                    markColor = _bannerColor * (float)Math.Min(1, (2 - shown) * 2);
                }
                else if (GameArt.Now - _startedAt < 9 && _hits == 0)
                {
                    mark = L10n.T("Up and Down move your paddle");
                    markColor = Color.White * (0.55f + 0.45f * GameArt.Pulse(1.4));
                }
                if (mark != null)
                {
                    const float scale = 1;
                    var wordSize = FontAssets.MouseText.Value.MeasureString(mark) * scale;
                    Utils.DrawBorderString(sb, mark, new Vector2(centre - wordSize.X / 2, origin.Y + boxHeight * 0.7f), markColor, scale, 0, 0);
                }
            }
            catch (Exception e) { ClientLog.LogOnce(e); }
        }

        // ------------------------------------------------------------ Panels (around the table)

        public byte[] Draw(SpriteBatch sb, Rectangle area, int mySeat, bool canMove) { return null; }
        /// <summary>
        /// Windowless game: the panel members return nothing, and Think returns null because
        /// MoveBot plays the computer inside Tick.
        /// </summary>
        public Func<byte[]> Think(int level) { return null; }
        public string SeatName(int seat) { return L10n.T(seat == 0 ? "Blue" : "Red"); }
        public void DrawSeat(SpriteBatch sb, Rectangle area, int seat) { }
        public void DrawSeatExtras(SpriteBatch sb, Rectangle area, int seat) { }
        public int SideWidth { get { return 0; } }
        public void DrawSide(SpriteBatch sb, Rectangle area) { }
        public string Note { get { return null; } }
    }
}
