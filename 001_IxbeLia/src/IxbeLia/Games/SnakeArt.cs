/*
 * Runs a snake game whose walls, snake and fruit exist as blocks in the world, queued through one
 * shared WorldBlocks instance that Update flushes every frame. Command picks a field centred on
 * the mouse cursor, and Build queues the clearing of its inside and a frame around it. A small
 * state machine then moves from Building to Over to Playing and back to Over, with Update reading
 * arrow-key presses, buffering turns and calling Step at a pace set by Snake.Speed. Step and
 * NewGame keep _body and the placed blocks matching, and each game over submits the score through
 * Scores.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Terraria.ID;
using IxbeLia.Core;
using IxbeLia.Languages;

namespace IxbeLia.Games
{
    /// <summary>
    /// Snake, drawn as blocks in the world rather than on the screen: the whole play
    /// field is built out of blocks (a frame for the walls, snake blocks for the snake,
    /// a fruit block for the fruit). Arrow keys steer, exactly like single-player snake,
    /// and the snake runs on its own at the chosen speed. Control it with the
    /// <c>.snakeart</c> command.
    /// </summary>
    public static class SnakeArt
    {
        /// <summary>
        /// Tile types with their matching item ids, passed in pairs to WorldBlocks.Place; removal
        /// in Stop recognises the snake-art blocks by these three tile types alone.
        /// </summary>
        private const ushort FrameTile = 267;
        private const short FrameItem = 1975;
        private const ushort BodyTile = 265;
        private const short BodyItem = 1973;
        private const ushort FruitTile = 266;
        private const short FruitItem = 1974;

        /// <summary>
        /// Off means idle; Building waits for the frame to be placed; Over waits for an arrow key;
        /// Playing steps the snake.
        /// </summary>
        private enum State { Off, Building, Playing, Over }
        private static State _state = State.Off;

        private static Rectangle _field;             // tile rectangle inside the frame
        private static readonly List<Point> _body = new List<Point>();   // head first
        /// <summary>
        /// Arrow-key directions waiting to be applied, oldest first; Update caps the queue at
        /// three, and Step consumes entries until it finds one that is not a reversal.
        /// </summary>
        private static readonly List<Point> _turns = new List<Point>();
        private static Point _dir;
        /// <summary>
        /// (-1, -1) means no fruit is on the field, both before the first game and after the snake
        /// has filled every cell.
        /// </summary>
        private static Point _fruit = new Point(-1, -1);
        private static int _grow;
        private static int _score;
        /// <summary>
        /// Both times are in the units of GameArt.Now: the earliest time of the next step, and when
        /// the last game ended.
        /// </summary>
        private static double _nextStep;
        private static double _overAt;

        private static readonly Random _rng = new Random();
        private static readonly WorldBlocks _ops = new WorldBlocks();

        public static bool Active { get { return _state != State.Off; } }
        private static double Now { get { return GameArt.Now; } }

        private static double BaseStep
        {
            // Step interval: Speed 0 gives 0.30, Speed 2 gives 0.14, and any other value gives
            // 0.20.
            get { return Snake.Speed == 0 ? 0.30 : Snake.Speed == 2 ? 0.14 : 0.20; }
        }

        internal static void Command(CommandContext command)
        {
            // Words are lower-cased and split on spaces, so "  STOP " and "stop" both match the
            // keywords below.
            var args = command.Rest.Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (Main.gameMenu) return;

            if (args.Length > 0 && (args[0] == "stop" || args[0] == "off"))
            {
                Stop(false);
                return;
            }
            if (args.Length > 0 && (args[0] == "clear" || args[0] == "remove"))
            {
                Stop(true);
                return;
            }
            // A bare command toggles: it stops a running game but keeps the blocks, and it starts
            // a new field when nothing is active.
            if (Active && args.Length == 0)
            {
                Stop(false);
                return;
            }

            int width = 30, height = 16;
            int parsedWidth, parsedHeight;
            if (args.Length >= 2 && int.TryParse(args[0], out parsedWidth) && int.TryParse(args[1], out parsedHeight))
            {
                // The size is used only when both numbers parse, and it is clamped to 10..80 by
                // 6..50; "200 3" becomes 80 by 6.
                width = Math.Max(10, Math.Min(80, parsedWidth));
                height = Math.Max(6, Math.Min(50, parsedHeight));
            }

            // An existing field is cleared before the new one is built, so its queued removals go
            // out ahead of the new frame.
            if (Active) Stop(true);
            Point cursor = Main.MouseWorld.ToTileCoordinates();
            // For a cursor at tile (1000, 300) and the default 30 by 16, the inside spans x
            // 985..1014 and y 292..307, with the frame one tile further out on each side.
            var field = new Rectangle(cursor.X - width / 2, cursor.Y - height / 2, width, height);
            // Both corners of the frame, including the top-left frame corner one tile outside the
            // field, must lie at least 10 tiles inside the world.
            if (!WorldGen.InWorld(field.X - 1, field.Y - 1, 10) || !WorldGen.InWorld(field.Right, field.Bottom, 10))
            {
                ClientChat.Error("Too close to the edge of the world.");
                return;
            }
            _field = field;
            Build();
            ClientChat.Info(L10n.F("Snake art: building a {0}x{1} field at the cursor ({2} blocks). Arrow keys play; .snakeart stops, .snakeart clear removes it.", width, height, _ops.Count));
        }

        // ---- Construction -------------------------------------------------------

        private static void Build()
        {
            // Removals a stop queued still go out first, so frame blocks among them are placed again.
            bool removing = _ops.Count > 0;
            _body.Clear();
            _fruit = new Point(-1, -1);
            // Every active tile inside the field is queued for removal, so the snake moves through
            // empty cells.
            for (int y = _field.Y; y < _field.Bottom; y++)
                for (int x = _field.X; x < _field.Right; x++)
                    if (Main.tile[x, y] != null && Main.tile[x, y].active())
                        _ops.Remove(x, y);
            // The top and bottom rows run from X-1 to Right and so include the corners; the side
            // columns below cover only the inside rows, so no corner is queued twice.
            for (int x = _field.X - 1; x <= _field.Right; x++) { Frame(x, _field.Y - 1, removing); Frame(x, _field.Bottom, removing); }
            for (int y = _field.Y; y < _field.Bottom; y++) { Frame(_field.X - 1, y, removing); Frame(_field.Right, y, removing); }
            _state = State.Building;
        }

        private static void Frame(int x, int y, bool removing)
        {
            Tile t = Main.tile[x, y];
            // Frame blocks already in place are left untouched, unless removals are still queued.
            if (!removing && t != null && t.active() && t.type == FrameTile) return;
            if (t != null && t.active()) _ops.Remove(x, y);
            _ops.Place(x, y, FrameTile, FrameItem);
        }

        private static void Stop(bool remove)
        {
            // Stopping a running game counts as a game over, so its score is still submitted.
            if (_state == State.Playing) GameOver();
            // Queued work that has not been sent yet is dropped, including any unfinished build.
            _ops.Clear();
            // The Width check makes a second clear do nothing, because a clear empties _field
            // below.
            if (remove && _field.Width > 0)
            {
                // The scan covers the frame ring as well as the inside, and it only removes tiles
                // of the three snake-art types.
                for (int y = _field.Y - 1; y <= _field.Bottom; y++)
                    for (int x = _field.X - 1; x <= _field.Right; x++)
                    {
                        Tile t = Main.tile[x, y];
                        if (t != null && t.active() && (t.type == FrameTile || t.type == BodyTile || t.type == FruitTile))
                            _ops.Remove(x, y);
                    }
                _field = Rectangle.Empty;
                ClientChat.Info(L10n.F("Snake art: removing it ({0} blocks).", _ops.Count));
            }
            else ClientChat.Info("Snake art: stopped. The blocks stay (.snakeart clear removes them).");
            _state = State.Off;
            _body.Clear();
        }

        // ---- Play ---------------------------------------------------------------

        private static void NewGame()
        {
            // Blocks of the previous snake and fruit are queued for removal before the new snake
            // is laid out.
            foreach (Point point in _body) _ops.Remove(point.X, point.Y);
            if (_fruit.X >= 0) _ops.Remove(_fruit.X, _fruit.Y);
            _body.Clear();
            _turns.Clear();
            _dir = new Point(1, 0);
            // The snake starts on the middle row with its head at X+5 and its tail at X+2, facing
            // right; the minimum width of 10 keeps it inside.
            int cy = _field.Y + _field.Height / 2;
            for (int i = 0; i < 4; i++)
            {
                var point = new Point(_field.X + 5 - i, cy);
                _body.Add(point);
                _ops.Place(point.X, point.Y, BodyTile, BodyItem);
            }
            _grow = 0;
            _score = 0;
            _fruit = new Point(-1, -1);
            PlaceFruit();
            _state = State.Playing;
            // The first step is delayed by 0.6 beyond the usual interval so the player can react.
            _nextStep = Now + 0.6;
        }

        private static void PlaceFruit()
        {
            var free = new List<Point>();
            for (int y = _field.Y; y < _field.Bottom; y++)
                for (int x = _field.X; x < _field.Right; x++)
                {
                    var point = new Point(x, y);
                    // Cells taken by the body are excluded; when called from Step the new head is
                    // already in _body, so the fruit never lands under the snake.
                    if (!_body.Contains(point)) free.Add(point);
                }
            if (free.Count == 0) { _fruit = new Point(-1, -1); return; }
            _fruit = free[_rng.Next(free.Count)];
            _ops.Place(_fruit.X, _fruit.Y, FruitTile, FruitItem);
        }

        private static void Step()
        {
            // Queued reversals of the current direction are dropped, and at most one valid turn is
            // applied per step.
            while (_turns.Count > 0)
            {
                Point turn = _turns[0];
                _turns.RemoveAt(0);
                if (turn.X != -_dir.X || turn.Y != -_dir.Y) { _dir = turn; break; }
            }
            Point head = new Point(_body[0].X + _dir.X, _body[0].Y + _dir.Y);
            if (!_field.Contains(head))
            {
                if (Snake.Walls == 1) { GameOver(); return; }
                // The wrap adds the size before taking the remainder again so negative offsets
                // wrap too; with width 30, a head at X-1 gives (-1 % 30 + 30) % 30 = 29, the
                // rightmost column.
                head = new Point(_field.X + ((head.X - _field.X) % _field.Width + _field.Width) % _field.Width,
                                 _field.Y + ((head.Y - _field.Y) % _field.Height + _field.Height) % _field.Height);
            }
            bool tailMoves = _grow == 0 && head != _fruit;
            // Entering the cell the tail occupies is allowed only when the tail leaves it this
            // same step, which does not happen when the snake eats or grows.
            if (_body.IndexOf(head) >= 0 && (!tailMoves || head != _body[_body.Count - 1])) { GameOver(); return; }

            if (head == _fruit)
            {
                // The fruit block is queued for removal before the body block is placed on the
                // same cell.
                _ops.Remove(head.X, head.Y);
                // Each fruit is worth more at higher speeds and with solid walls: Speed 2 with
                // Walls 1 gives 10 + 10 + 5 = 25.
                int points = 10 + 5 * Snake.Speed + (Snake.Walls == 1 ? 5 : 0);
                _score += points;
                SoundEngine.PlaySound(SoundID.Item2);
                CombatText.NewText(new Rectangle(head.X * 16, head.Y * 16, 16, 16),
                    new Color(255, 120, 140), "+" + points);
            }
            // When the head lands on fruit the tail stays put, so the snake grows by one;
            // otherwise the tail cell is dropped and its block removed.
            if (_grow > 0 && head != _fruit) _grow--;
            else if (head != _fruit)
            {
                Point tail = _body[_body.Count - 1];
                _body.RemoveAt(_body.Count - 1);
                _ops.Remove(tail.X, tail.Y);
            }
            _body.Insert(0, head);
            _ops.Place(head.X, head.Y, BodyTile, BodyItem);
            if (head == _fruit)
            {
                PlaceFruit();
                if (_fruit.X < 0) GameOver();   // the snake fills the field: a win, too
            }
        }

        private static void GameOver()
        {
            _state = State.Over;
            _overAt = Now;
            // Submit's result chooses the sound: the achievement sound when it returns true,
            // otherwise the death sound.
            if (Scores.Submit(5, _score)) SoundEngine.PlaySound(SoundID.AchievementComplete);
            else SoundEngine.PlaySound(SoundID.PlayerKilled, -1, -1, 1, 1f);
            ClientChat.Info(L10n.F("Snake art: game over, {0} points, length {1}. An arrow key plays again.", _score, _body.Count));
        }

        /// <summary>The direction the snake should turn towards, if an arrow key was just pressed.</summary>
        private static Point? KeyTurn(KeyboardState keys)
        {
            // A key counts only on the frame it goes down, compared against the previous frame's
            // state; when several go down together, Up wins, then Down, Left and Right.
            bool Pressed(Keys k) { return keys.IsKeyDown(k) && !_prevKeys.IsKeyDown(k); }
            if (Pressed(Keys.Up)) return new Point(0, -1);
            if (Pressed(Keys.Down)) return new Point(0, 1);
            if (Pressed(Keys.Left)) return new Point(-1, 0);
            if (Pressed(Keys.Right)) return new Point(1, 0);
            return null;
        }

        private static KeyboardState _prevKeys;

        public static void Update()
        {
            if (Main.gameMenu)
            {
                // Back in the menu everything is reset and queued blocks are dropped without being
                // sent.
                _state = State.Off;
                _ops.Clear();
                _body.Clear();
                _field = Rectangle.Empty;
                return;
            }
            // Queued block operations are sent every frame in any state, so a clear keeps going
            // out after the game is Off.
            _ops.Send();
            if (_state == State.Off) return;
            KeyboardState keys = Main.keyState;
            // No keys while chatting or editing a sign or chest.
            Point? turn = Main.hasFocus && !Main.drawingPlayerChat && !Main.editSign && !Main.editChest ? KeyTurn(keys) : (Point?)null;
            // The key state is stored even when input is ignored, so a key held during chat does
            // not count as a press afterwards.
            _prevKeys = keys;

            if (_state == State.Building)
            {
                // _overAt is set well in the past so the first arrow key starts a game at once,
                // without the one-unit wait after a game over.
                if (_ops.Count == 0) { ClientChat.Info("Snake art: ready! Arrow keys to play."); _state = State.Over; _overAt = Now - 10; }
                return;
            }
            if (_state == State.Over)
            {
                // After a game over, the one-unit wait keeps a key press meant for steering from
                // starting a new game straight away.
                if (turn.HasValue && Now - _overAt > 1.0) NewGame();
                return;
            }
            if (turn.HasValue && _turns.Count < 3)
            {
                Point previous = _turns.Count > 0 ? _turns[_turns.Count - 1] : _dir;
                // A turn is compared with the last queued direction, so quick Up then Left from a
                // rightward snake queues both, while a second Up or a reversal is dropped.
                if (turn.Value != previous && (turn.Value.X != -previous.X || turn.Value.Y != -previous.Y))
                    _turns.Add(turn.Value);
            }
            // While the block queue is frozen the next step keeps moving forward, so the snake
            // does not jump ahead once it resumes.
            if (_ops.Frozen) { _nextStep = Now + BaseStep; return; }
            // A step runs only after every queued block operation has gone out, so the world does
            // not lag behind _body.
            if (Now >= _nextStep && _ops.Count == 0) { _nextStep = Now + BaseStep; Step(); }
        }
    }
}
