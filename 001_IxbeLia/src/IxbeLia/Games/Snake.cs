/*
 * Runs a Snake round in a floating, draggable window. Open registers the draw surface once and
 * builds a board if none exists, and Update does nothing until that has happened. Each frame
 * Update turns key presses into buffered turns and state changes, then calls Step on a fixed
 * timer. Step moves the head-first body, handles eating, growth, the bonus item and death. Draw
 * reads the same static state to paint the field, eases the snake between _prev and _body, and
 * also handles clicks and focus. A finished round's score goes to Scores under key 5.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ReLogic.Content;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.ID;
using IxbeLia.Core;
using IxbeLia.Identity;
using IxbeLia.Languages;
using IxbeLia.Music;

namespace IxbeLia.Games {
    /// <summary>
    /// Snake in a window. Eat fruit, grow, and don't run into yourself. With solid walls the
    /// edge ends the game as well; otherwise you come out the other side. Arrows / WASD turn,
    /// P pauses, Space or Enter (or the button) starts again.
    ///
    /// Every fifth fruit brings a bonus item that stays a few seconds and is worth more the
    /// sooner it is taken.
    ///
    /// The snake and the walls are drawn with the game's own tile sprites, the fruit with its
    /// item sprites. Every size is worked out from the cell size picked with GameOverlay.Size.
    /// </summary>
    public static class Snake {
        /// <summary>
        /// Board size in cells. Wrapping, free-cell search and the count of wall bricks are all
        /// derived from these.
        /// </summary>
        public const int Cols = 22;
        public const int Rows = 16;

        /// <summary>
        /// Each setting is read live. A change mid-round alters FruitPoints and FastestStep at
        /// once, but _stepEvery only picks up a new StartStep at the next Reset.
        /// </summary>
        [Setting("SnakeSpeed", Min = 0, Max = 2)] public static int Speed = 1;
        [Setting("SnakeWalls", Min = 0, Max = 1)] public static int Walls = 1;
        [Setting("SnakeSkin", Min = 0, Max = 3)] public static int Skin = 0;

        /// <summary>
        /// Values hold the setting number for each label. DrawHeader shows Current for this option
        /// and WallsOption.
        /// </summary>
        public static readonly GameOption SpeedOption = new GameOption {
            Name = "Speed",
            Hint = "How fast the snake goes at the start. Faster games give more points a fruit.",
            Labels = new[] { "Slow", "Normal", "Fast" },
            Values = new[] { 0, 1, 2 },
            Get = () => Speed, Set = v => Speed = v,
        };
        /// <summary>
        /// Walls is read in Step for edge handling and in DrawField for the wall tile and its tint.
        /// </summary>
        public static readonly GameOption WallsOption = new GameOption {
            Name = "Walls",
            Hint = "Solid: touching the edge ends the game (more points a fruit). Wrap: you come out the other side.",
            Labels = new[] { "Wrap", "Solid" },
            Values = new[] { 0, 1 },
            Get = () => Walls, Set = v => Walls = v,
        };
        /// <summary>
        /// Skin indexes Skins and SkinGlow, so both need an entry for each value from 0 to 3.
        /// </summary>
        public static readonly GameOption SkinOption = new GameOption {
            Name = "snake::Skin",
            Hint = "What the snake is made of. Only the look changes.",
            Labels = new[] { "Jungle", "Rainbow", "Candy", "Hellstone" },
            Values = new[] { 0, 1, 2, 3 },
            Get = () => Skin, Set = v => Skin = v,
        };

        // Terraria tiles, one per skin.
        static readonly ushort[] Skins = { 346, 148, 145, 76 };
        /// <summary>
        /// Colour of the Length figure in the side panel, one per skin.
        /// </summary>
        static readonly Color[] SkinGlow = {
            new Color(120, 230, 90), new Color(255, 255, 255), new Color(255, 120, 130), new Color(255, 140, 60),
        };

        /// <summary>
        /// _foodKind indexes both this array and Juice, so the two must keep the same length; both
        /// have 17 entries.
        /// </summary>
        static readonly short[] Fruits = {
            4009, 4282, 4283, 4284, 4285, 4286, 4287, 4288, 4289,
            4290, 4291, 4292, 4293, 4294, 4295, 4296, 4297,
        };

        // The colour of each fruit's juice: its glow on the field and the burst when it is eaten.
        static readonly Color[] Juice = {
            new Color(230, 50, 50), new Color(250, 170, 80), new Color(250, 220, 80),
            new Color(120, 60, 160), new Color(240, 90, 50), new Color(220, 30, 60),
            new Color(240, 240, 230), new Color(240, 60, 140), new Color(90, 60, 170),
            new Color(250, 130, 110), new Color(250, 240, 90), new Color(250, 180, 60),
            new Color(250, 170, 130), new Color(250, 210, 70), new Color(150, 60, 170),
            new Color(230, 60, 80), new Color(250, 230, 90),
        };

        /// <summary>
        /// The bonus lasts BonusTime seconds. The same span scales BonusPoints and the timer bar
        /// under the item.
        /// </summary>
        const short BonusItem = 1291;
        const double BonusTime = 7.0;

        /// <summary>
        /// Idle comes before the first start; Playing and Paused form a round; Over comes after
        /// Finish, until NewGame.
        /// </summary>
        enum State { Idle, Playing, Paused, Over }

        static State _state;
        /// <summary>
        /// Index 0 is the head. Step inserts at the front and removes from the back.
        /// </summary>
        static readonly List<Point> _body = new List<Point>();          // head first
        /// <summary>
        /// _prev[i] is where _body[i] stood one step ago. DrawSnake lerps between the two.
        /// </summary>
        static readonly List<Point> _prev = new List<Point>();          // last step, to ease between them
        static Point _dir = new Point(1, 0);
        /// <summary>
        /// At most three entries. Step uses one per move, so quick double presses still register on
        /// consecutive steps.
        /// </summary>
        static readonly List<Point> _turns = new List<Point>();         // buffered presses, rest have not happened yet
        static Point _food;
        static int _foodKind;
        /// <summary>
        /// Time the current fruit appeared, used for its 0.3 s pop-in.
        /// </summary>
        static double _foodAt;
        /// <summary>
        /// (-1, -1) means no bonus on the board. Code tests X &lt; 0 for this.
        /// </summary>
        static Point _bonus = new Point(-1, -1);
        static double _bonusUntil;
        /// <summary>
        /// While above zero, a step keeps the tail and counts this down by one.
        /// </summary>
        static int _grow;          // pieces still to add to the tail
        static int _eaten;
        static int _score;
        /// <summary>
        /// Seconds per move. Set from StartStep and shortened by 3% per fruit down to FastestStep.
        /// </summary>
        static double _stepEvery;
        /// <summary>
        /// Absolute time of the next move. It is reset on resume so paused time is not replayed.
        /// </summary>
        static double _nextStep;
        static double _overAt;
        /// <summary>
        /// Starts far in the past so no shake shows before the first game over.
        /// </summary>
        static double _shakeAt = -10;
        static bool _newBest;
        static readonly Random _rng = new Random();

        // Juice that moves over a moment; forgotten when it has had its time.
        struct Spark { public Vector2 At, Speed; public Color Color; public double Born; }
        /// <summary>
        /// Positions and speeds are in cells, so they scale with CellSize.
        /// </summary>
        static readonly List<Spark> _sparks = new List<Spark>();
        struct Popup { public Vector2 At; public string Text; public Color Color; public double Born; }
        /// <summary>
        /// Floating "+points" labels. They rise and fade over 0.9 s and are removed while drawing.
        /// </summary>
        static readonly List<Popup> _popups = new List<Popup>();

        /// <summary>
        /// Slow, Normal and Fast start at 0.16, 0.12 and 0.085 seconds per move.
        /// </summary>
        static double StartStep { get { return Speed == 0 ? 0.16 : Speed == 2 ? 0.085 : 0.12; } }
        /// <summary>
        /// Lower bound for _stepEvery. On Normal, 0.12 × 0.97ⁿ drops below 0.065 at n = 21, so the
        /// speed caps from the 21st fruit.
        /// </summary>
        static double FastestStep { get { return Speed == 0 ? 0.09 : Speed == 2 ? 0.050 : 0.065; } }
        /// <summary>
        /// For example, Fast with solid walls gives 10 + 10 + 5 = 25, and Slow with wrapping gives
        /// 10.
        /// </summary>
        static int FruitPoints { get { return 10 + Speed * 5 + (Walls == 1 ? 5 : 0); } }
        /// <summary>
        /// The multiplier runs from 5 to 2 as the time left falls. With 3.5 of 7 s left,
        /// Math.Round(1.5) is 2, so Normal with wrapping pays 15 × 4 = 60. Taken at once, it pays
        /// 15 × 5 = 75.
        /// </summary>
        static int BonusPoints { get { return FruitPoints * (2 + (int)Math.Round(3 * GameArt.Clamp01((_bonusUntil - GameArt.Now) / BonusTime))); } }

        /// <summary>
        /// Width of the side panel in pixels.
        /// </summary>
        const int Side = 132;
        /// <summary>
        /// Header height. It is also reused as the stat box height and as the play button's offset
        /// from the overlay's bottom.
        /// </summary>
        const int HeaderH = 46;

        /// <summary>
        /// The layer name both registers the surface and brings it to the front.
        /// </summary>
        static readonly GameOverlay.Panel _panel = new GameOverlay.Panel { Layer = "games:snake" };
        /// <summary>
        /// Keeps Ensure from adding the surface more than once.
        /// </summary>
        static bool _registered;
        static bool _open;
        static bool _minimized;
        static bool _focused;
        /// <summary>
        /// Last frame's keys. Comparing against them turns held keys into single presses.
        /// </summary>
        static KeyboardState _prevKeys;
        /// <summary>
        /// Last frame's left mouse button, so only a fresh click outside the window drops focus.
        /// </summary>
        static bool _prevMouse;

        public static bool IsOpen { get { return _open; } }
        /// <summary>How many pieces the snake has.</summary>
        public static int Length { get { return _body.Count; } }

        /// <summary>
        /// Only a closed-to-open change counts a play. Reset runs only on an empty body, so
        /// reopening after Close shows the last board and its game-over screen.
        /// </summary>
        public static void Open() {
            if (Main.gameMenu) return;
            Ensure();
            if (!_open) GamePlays.Count(GamePlays.Snake);
            _open = true; _minimized = false;
            if (_body.Count == 0) Reset();
            MusicPlayerWindow.BringSurfaceToFront(_panel.Layer);
        }

        /// <summary>
        /// A running or paused round goes through Finish, so its score is submitted before the
        /// window hides.
        /// </summary>
        public static void Close() {
            if (_state == State.Playing || _state == State.Paused) Finish();
            _open = false; _focused = false;
        }

        /// <summary>
        /// Shown also hides the window on the main menu. Draw is passed as the per-frame callback.
        /// </summary>
        static void Ensure() {
            if (_registered) return;
            _registered = true;
            MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface {
                Layer = _panel.Layer, Shown = () => _open && !Main.gameMenu,
                ScreenRect = () => _panel.ScreenRect, Draw = Draw,
            });
        }

        /// <summary>A fresh snake at the start of a round: four pieces, moving right, one fruit.</summary>
        static void Reset() {
            // Everything is cleared, effects included. _state is left for the caller to set.
            _body.Clear();
            _prev.Clear();
            _turns.Clear();
            _sparks.Clear();
            _popups.Clear();
            _dir = new Point(1, 0);
            // Four pieces at x = 8, 7, 6, 5 on row 8, with the head on the right to match the
            // starting direction.
            for (var i = 0; i < 4; i++) _body.Add(new Point(8 - i, Rows / 2));
            // A copy of the body, so the first frames draw no easing.
            _prev.AddRange(_body);
            _grow = 0;
            _eaten = 0;
            _score = 0;
            _bonus = new Point(-1, -1);
            _stepEvery = StartStep;
            // Placed after the body exists, so FreeCell avoids the snake.
            PlaceFood();
        }

        /// <summary>
        /// Takes focus so Update's typing check passes and the round is not paused straight away.
        /// </summary>
        static void NewGame() {
            Reset();
            _newBest = false;
            _state = State.Playing;
            _focused = true;
            _nextStep = GameArt.Now + _stepEvery;
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        /// <summary>
        /// The guard keeps a second call from submitting the same score again. Submit's result
        /// decides the sound and the "New best" line.
        /// </summary>
        static void Finish() {
            if (_state == State.Over) return;
            _state = State.Over;
            _overAt = GameArt.Now;
            _shakeAt = GameArt.Now;
            _newBest = Scores.Submit(5, _score);
            if (_newBest) SoundEngine.PlaySound(SoundID.AchievementComplete);
            else SoundEngine.PlaySound(SoundID.PlayerKilled);
        }

        /// <summary>
        /// Is the cell taken? The one you are about to move into does not count as taken while
        /// the last piece is still moving out of it.
        /// </summary>
        static bool Occupied(Point p, bool tailMoves) {
            // Leaving out the last piece lets the head move into the cell the tail is leaving in
            // the same step. This only applies when the snake is not growing.
            var count = tailMoves ? _body.Count - 1 : _body.Count;
            for (var i = 0; i < count; i++) if (_body[i] == p) return true;
            return false;
        }

        /// <summary>A cell nothing is on, or none when the board is full.</summary>
        static Point? FreeCell() {
            // Collects every empty cell out of 22 × 16 = 352, then picks one uniformly. Food and
            // bonus cells count as taken.
            var free = new List<Point>();
            for (var y = 0; y < Rows; y++)
                for (var x = 0; x < Cols; x++) {
                    var p = new Point(x, y);
                    if (!Occupied(p, false) && p != _food && p != _bonus) free.Add(p);
                }
            // Null tells PlaceFood and the bonus spawn that the board is full.
            return free.Count == 0 ? (Point?)null : free[_rng.Next(free.Count)];
        }

        static void PlaceFood() {
            var at = FreeCell();
            // With no free cell the food goes to (-1, -1). Step sees this and ends the round, and
            // DrawField skips it.
            _food = at ?? new Point(-1, -1);
            _foodKind = _rng.Next(Fruits.Length);
            _foodAt = GameArt.Now;
        }

        /// <summary>One move. Between two of these the body just sits where it is.</summary>
        static void Step() {
            // Takes the oldest buffered turn. A turn that would reverse the current direction is
            // dropped and the next one is tried.
            while (_turns.Count > 0) {
                var want = _turns[0];
                _turns.RemoveAt(0);
                if (want.X == -_dir.X && want.Y == -_dir.Y) continue;
                _dir = want;
                break;
            }
            var head = new Point(_body[0].X + _dir.X, _body[0].Y + _dir.Y);
            // Wrap example: x = -1 gives (-1 + 22) % 22 = 21, and x = 22 gives 44 % 22 = 0.
            if (head.X < 0 || head.X >= Cols || head.Y < 0 || head.Y >= Rows) {
                if (Walls == 1) { Finish(); return; }
                head.X = (head.X + Cols) % Cols;
                head.Y = (head.Y + Rows) % Rows;   // wrap: come out the other side
            }
            // The tail only frees its cell when no growth is pending, so tailMoves follows _grow.
            if (Occupied(head, _grow == 0)) { Finish(); return; }

            // The body, one cell closer to where it was, for next frame to glide between.
            _prev.Clear();
            // Builds Count + 1 entries: each old position, plus the old tail again. After the
            // insert, new body[i] eases from old body[i]. A piece added by growth sits at the old
            // tail and does not move.
            for (var i = 0; i <= _body.Count; i++) _prev.Add(_body[Math.Min(i, _body.Count - 1)]);

            _body.Insert(0, head);
            if (_grow > 0) _grow--;
            else {
                // Not growing, so the tail and its extra _prev entry go, keeping both lists the
                // same length.
                _body.RemoveAt(_body.Count - 1);
                _prev.RemoveAt(_prev.Count - 1);
            }

            if (head == _food) {
                // Must come after the head insert, because Eat places its effects at _body[0].
                Eat(FruitPoints, Juice[_foodKind]);
                _eaten++;
                _stepEvery = Math.Max(FastestStep, _stepEvery * 0.97);
                PlaceFood();
                // A bonus spawns only when none is on the board. If one is still there on a fifth
                // fruit, that chance is skipped.
                if (_eaten % 5 == 0 && _bonus.X < 0) {        // one, after every fifth fruit
                    var at = FreeCell();
                    if (at != null) { _bonus = at.Value; _bonusUntil = GameArt.Now + BonusTime; }
                }
                // Food at (-1, -1) means the snake fills the board, so the round ends.
                if (_food.X < 0) Finish();
            } else if (head == _bonus) {
                // BonusPoints is read before _bonus is cleared, while _bonusUntil still holds the
                // time left.
                Eat(BonusPoints, new Color(255, 90, 120));
                // Eat already added one, so the bonus grows the snake by three pieces in total.
                _grow += 2;
                _bonus = new Point(-1, -1);
                SoundEngine.PlaySound(SoundID.Item4);
            }
        }

        /// <summary>
        /// Adds points and one piece of growth, then spawns 12 sparks and a label at the head's
        /// cell centre, in cell units.
        /// </summary>
        static void Eat(int points, Color juice) {
            _score += points;
            _grow++;
            SoundEngine.PlaySound(SoundID.Item2);
            // Burst of juice where it happened, and the number it is worth.
            var at = new Vector2(_body[0].X + 0.5f, _body[0].Y + 0.5f);
            for (var i = 0; i < 12; i++) {
                var a = _rng.NextDouble() * Math.PI * 2;
                // Spark speed from 1.5 to 4 cells per second in a random direction.
                var v = 1.5f + (float)_rng.NextDouble() * 2.5f;
                _sparks.Add(new Spark { At = at, Speed = new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * v, Color = juice, Born = GameArt.Now });
            }
            _popups.Add(new Popup { At = at, Text = "+" + points, Color = Color.Lerp(juice, Color.White, 0.4f), Born = GameArt.Now });
        }

        /// <summary>
        /// Returns one fresh press per frame. If several arrive together, up wins over down, then
        /// left, then right.
        /// </summary>
        static Point? KeyTurn(KeyboardState keys) {
            bool Pressed(Keys a, Keys b) { return keys.IsKeyDown(a) && !_prevKeys.IsKeyDown(a) || keys.IsKeyDown(b) && !_prevKeys.IsKeyDown(b); }
            if (Pressed(Keys.Up, Keys.W)) return new Point(0, -1);
            if (Pressed(Keys.Down, Keys.S)) return new Point(0, 1);
            if (Pressed(Keys.Left, Keys.A)) return new Point(-1, 0);
            if (Pressed(Keys.Right, Keys.D)) return new Point(1, 0);
            return null;
        }

        /// <summary>
        /// Per-frame logic. Steps are timed by GameArt.Now, not by frame count, and _prevKeys is
        /// stored last so presses stay edge-detected.
        /// </summary>
        public static void Update() {
            if (!_open) return;
            // Going back to the main menu closes the window and sets Idle without calling Finish,
            // so no score is submitted for that round.
            if (Main.gameMenu) { _open = false; _state = State.Idle; return; }
            var clicked = Main.mouseLeft;
            // A fresh click outside the window drops focus. The next check then pauses a running
            // round.
            if (clicked && !_prevMouse && !_panel.ScreenRect.Contains(Main.mouseX, Main.mouseY)) _focused = false;
            _prevMouse = clicked;
            var keys = Main.keyState;
            // The game reads keys only when its window has focus and the game window is active,
            // and no chat, sign, chest edit or minimized state takes the keyboard.
            var typing = _focused && Main.hasFocus && !Main.drawingPlayerChat && !Main.editSign && !Main.editChest && !_minimized;
            var now = GameArt.Now;

            // A running round pauses as soon as input is no longer the game's.
            if (_state == State.Playing && !typing) _state = State.Paused;
            else {
                if (typing && keys.IsKeyDown(Keys.P) && !_prevKeys.IsKeyDown(Keys.P) && (_state == State.Playing || _state == State.Paused))
                    { _state = _state == State.Playing ? State.Paused : State.Playing; _nextStep = now + _stepEvery; }
                // Space or Enter starts, or starts again a moment after the end.
                if (typing && (_state == State.Idle || _state == State.Over && now - _overAt > 1.2)
                    && (keys.IsKeyDown(Keys.Enter) && !_prevKeys.IsKeyDown(Keys.Enter)
                        || keys.IsKeyDown(Keys.Space) && !_prevKeys.IsKeyDown(Keys.Space))) NewGame();
            }

            if (_state == State.Playing) {
                var turn = KeyTurn(keys);
                // Each turn is checked against the last buffered direction, or _dir if none.
                // Repeats and reversals are not queued.
                if (turn != null && _turns.Count < 3) {
                    var ahead = _turns.Count > 0 ? _turns[_turns.Count - 1] : _dir;
                    if (turn.Value != ahead && !(turn.Value.X == -ahead.X && turn.Value.Y == -ahead.Y)) _turns.Add(turn.Value);
                }
                // The bonus disappears once its time is up, even if the snake is next to it.
                if (_bonus.X >= 0 && now > _bonusUntil) _bonus = new Point(-1, -1);
                var catchUp = 0;                            // don't replay a long wait all at once
                // At most three steps per frame, so a stall is not replayed all at once. The state
                // check stops stepping once Step has called Finish.
                while (_state == State.Playing && now >= _nextStep && catchUp++ < 3) { Step(); _nextStep += _stepEvery; }
                // Any backlog left is dropped. For example, a 1 s stall at 0.12 s per step runs 3
                // steps, not 8, then waits a normal step.
                if (now > _nextStep) _nextStep = now + _stepEvery;
            }
            _prevKeys = keys;
        }

        /// <summary>
        /// GameOverlay.Size values 0, 1 and 2 give 18, 22 and 26 pixel cells.
        /// </summary>
        static int CellSize { get { return GameOverlay.Size == 0 ? 18 : GameOverlay.Size == 2 ? 26 : 22; } }

        /// <summary>
        /// Everything is sized from the cell. At 22 px: border 11, field 484 × 352, window 664 wide
        /// and 458 tall. Draw also handles clicks and focus.
        /// </summary>
        static void Draw(SpriteBatch sb, int screenW, int screenH) {
            var cell = CellSize;
            var border = cell / 2;
            var fieldW = Cols * cell;
            var fieldH = Rows * cell;
            var width = 12 + border + fieldW + border + 12 + Side + 12;
            // Minimized, only a 300 × 40 tab with the score and a restore button is drawn.
            if (_minimized) {
                var tab = GameOverlay.Place(_panel, 300, 40, screenW, screenH);
                GameOverlay.Window(sb, tab, 18);
                DrawIcon(sb, new Rectangle(tab.X + 10, tab.Y + 9, Cols, Cols));
                MusicDrawing.RawText(sb, "Snake  ·  " + _score.ToString("N0"), tab.X + 40, tab.Y + 11, Color.White, 0.74f, tab.Width - 80);
                if (MusicDrawing.TextButton(sb, "snake:restore", new Rectangle(tab.Right - 34, tab.Y + 9, 24, Cols), "+", MusicPlayerWindow.PanelColor, "Show", true)) _minimized = false;
                GameOverlay.Drag(_panel, new Rectangle(tab.X, tab.Y, tab.Width - 40, tab.Height), screenW, screenH);
                return;
            }
            var height = HeaderH + border + fieldH + border + 12 + 26;
            var r = GameOverlay.Place(_panel, width, height, screenW, screenH);
            GameOverlay.Window(sb, r, HeaderH);
            GameOverlay.Grip(sb, r);
            // When the header's close button ended things this frame, the rest is skipped.
            if (DrawHeader(sb, r)) return;

            // At game over the field shakes, fading out over 0.3 seconds.
            var hit = 1 - GameArt.Clamp01((GameArt.Now - _shakeAt) / 0.30);
            var shake = hit > 0 ? (int)(Math.Sin(GameArt.Now * 70) * 4 * hit) : 0;
            var field = new Rectangle(r.X + 12 + border + shake, r.Y + HeaderH + border, fieldW, fieldH);
            DrawField(sb, field, cell, border);

            var side = new Rectangle(field.Right + border + 12 - shake, r.Y + HeaderH, Side, fieldH + border * 2);
            DrawSide(sb, side);
            DrawOverlay(sb, field);

            // While playing, the keys belong to the game and not to chat.
            if (_focused && _state == State.Playing) {
                // Set each frame while a round runs, so movement keys are not taken by chat or
                // other input handling.
                PlayerInput.WritingText = true;
                Main.chatRelease = false;
            }
            var tip = L10n.T("Arrows/WASD turn · P pause · Space start");
            var tipW = Math.Min(MusicDrawing.Measure(tip, 0.6f), r.Width - 24);
            MusicDrawing.RawText(sb, tip, r.X + (r.Width - tipW) / 2, field.Bottom + border + 10, MusicPlayerWindow.MutedColor * 0.85f, 0.6f, r.Width - 24);

            // A click on the field takes the click for itself, focuses the game and resumes a
            // pause with a full step's wait.
            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(field)) {
                MusicPlayerWindow.Clicked = false;
                _focused = true;
                if (_state == State.Paused) { _state = State.Playing; _nextStep = GameArt.Now + _stepEvery; }
            }
            if (MusicPlayerWindow.Clicked && MusicPlayerWindow.MouseIn(r)) _focused = true;
            // The drag strip stops 76 px short of the right edge, leaving the minimize and close
            // buttons clickable.
            GameOverlay.Drag(_panel, new Rectangle(r.X, r.Y, r.Width - 76, 42), screenW, screenH);
        }

        // ---- the bits other screens draw ----

        public static void DrawIcon(SpriteBatch sb, Rectangle area) {
            // Splits the area into thirds. Three bricks form an L from bottom-left to the middle,
            // with a fruit in the top-right third.
            var part = area.Width / 3;
            GameArt.Sharp(sb);
            Brick(sb, Skins[Skin], new Rectangle(area.X, area.Y + part * 2, part, part), SkinTint(2, 3));
            Brick(sb, Skins[Skin], new Rectangle(area.X + part, area.Y + part * 2, part, part), SkinTint(1, 3));
            Brick(sb, Skins[Skin], new Rectangle(area.X + part, area.Y + part, part, part), SkinTint(0, 3));
            Item(sb, Fruits[0], new Rectangle(area.X + part * 2, area.Y, part, part), Color.White);
            GameArt.Smooth(sb);
        }

        // ---- the window ----

        /// <returns>True when the window closed itself this frame</returns>
        static bool DrawHeader(SpriteBatch sb, Rectangle r) {
            // The same icon as the minimized tab, at 30 px.
            DrawIcon(sb, new Rectangle(r.X + 12, r.Y + 8, 30, 30));
            MusicDrawing.RawText(sb, "Snake", r.X + 50, r.Y + 9, MusicPlayerWindow.AccentColor, 0.86f, 0);
            // Shows best, rank and entry count from the same key 5 that Finish submits to.
            var mine = Scores.Best(5);
            var rank = Scores.RankOf(5, ClientIdentity.Id);
            var total = Scores.Ranking(5).Count;
            var deal = SpeedOption.Current + " · " + WallsOption.Current;
            var line = mine > 0 ? L10n.F("Your best {0}  ·  #{1} of {2}", mine.ToString("N0"), rank, total) : L10n.T("No score yet: play a game!");
            MusicDrawing.RawText(sb, line + "  ·  " + deal, r.X + 50, r.Y + 28, MusicPlayerWindow.MutedColor, 0.64f, r.Width - 140);
            // Dropping focus here pauses a running round on the next Update.
            if (MusicDrawing.TextButton(sb, "snake:min", new Rectangle(r.Right - 66, r.Y + 11, 24, Cols), "-", MusicPlayerWindow.PanelColor, "Minimize", true)) { _minimized = true; _focused = false; }
            // Close may end the round, so true is returned and Draw stops for this frame.
            if (MusicDrawing.BareIcon(sb, "snake:close", new Rectangle(r.Right - 34, r.Y + 13, 17, 18), MusicDrawing.Tex("Images/MapDeath"), null, "Close", Color.White)) { Close(); return true; }
            return false;
        }

        /// <summary>A tile drawn as one block: the 16x16 frame at (162, 54) of its sheet, or a flat square if it can't be loaded.</summary>
        static void Brick(SpriteBatch sb, ushort tile, Rectangle r, Color color) {
            // The tile is loaded before its texture is read. Any exception draws a flat square in
            // the same tint.
            try {
                Main.instance.LoadTiles(tile);
                sb.Draw(TextureAssets.Tile[tile].Value, r, new Rectangle(162, 54, Rows, Rows), color);
            } catch { sb.Draw(TextureAssets.MagicPixel.Value, r, new Rectangle(0, 0, 1, 1), color); }
        }

        /// <summary>An item's sprite, scaled to fit the box and centred in it.</summary>
        static void Item(SpriteBatch sb, int type, Rectangle box, Color color, float rotation = 0) {
            // Animated items draw their current frame. Scaling by the smaller ratio fits the box
            // and keeps the shape, and errors draw nothing.
            try {
                Main.instance.LoadItem(type);
                var texture = TextureAssets.Item[type].Value;
                var frame = Main.itemAnimations[type] != null ? Main.itemAnimations[type].GetFrame(texture) : texture.Frame();
                var scale = Math.Min((float)box.Width / frame.Width, (float)box.Height / frame.Height);
                sb.Draw(texture, new Vector2(box.Center.X, box.Center.Y), frame, color, rotation, new Vector2(frame.Width, frame.Height) / 2, scale, SpriteEffects.None, 0);
            } catch { }
        }

        // The tint of each piece: a shifting rainbow for the rainbow skin, otherwise every
        // other piece a shade darker.
        static Color SkinTint(int i, int count) {
            // Hue steps 0.045 per piece and moves 0.25 per second. Pieces 0 and 10 are 0.45 apart
            // on the colour wheel.
            if (Skin == 1) return (Color)Main.hslToRgb((float)((i * 0.045 + GameArt.Now * 0.25) % 1), 0.9f, 0.62f);
            // Alternating white and light grey gives the body visible segments.
            return i % 2 == 0 ? Color.White : new Color(215, 215, 215);
        }

        static void DrawField(SpriteBatch sb, Rectangle field, int cell, int border) {
            // A square of size × cell centred on cell p, which may be fractional.
            Rectangle Cell(Vector2 p, float size) {
                var edge = cell * size;
                return new Rectangle((int)(field.X + (p.X + 0.5f) * cell - edge / 2),
                    (int)(field.Y + (p.Y + 0.5f) * cell - edge / 2), (int)edge, (int)edge);
            }
            var now = GameArt.Now;
            GameArt.Gradient(sb, field, new Color(38, 74, 40), new Color(24, 50, 30));
            // Shades every other cell, starting at x = y % 2, to make a checkerboard.
            for (var y = 0; y < Rows; y++)
                for (var x = y % 2; x < Cols; x += 2) MusicDrawing.Fill(sb, new Rectangle(field.X + x * cell, field.Y + y * cell, cell, cell), Color.Black * 0.09f);
            GameArt.Sharp(sb);
            // Solid walls use one tile at full strength. Wrapping uses another, dimmed to 55%.
            var wall = Walls == 1 ? (ushort)38 : (ushort)192;
            var tint = Walls == 1 ? Color.White : Color.White * 0.55f;
            // Bricks are half a cell, so each edge needs Cols × 2. Starting at -1 and ending at
            // Cols × 2 fills both corners.
            for (var i = -1; i <= Cols * 2; i++) {
                Brick(sb, wall, new Rectangle(field.X + i * border, field.Y - border, border, border), tint);
                Brick(sb, wall, new Rectangle(field.X + i * border, field.Bottom, border, border), tint);
            }
            for (var i = 0; i < Rows * 2; i++) {
                Brick(sb, wall, new Rectangle(field.X - border, field.Y + i * border, border, border), tint);
                Brick(sb, wall, new Rectangle(field.Right, field.Y + i * border, border, border), tint);
            }
            GameArt.Smooth(sb);

            // The fruit sits on its shadow and grows in with a little bounce when it turns up.
            if (_food.X >= 0 && _body.Count > 0) {
                // EaseBack over the first 0.3 s lets the fruit grow past full size and settle.
                var pop = GameArt.EaseBack(GameArt.Clamp01((now - _foodAt) / 0.3));
                var bob = new Vector2(_food.X, _food.Y - 0.08f * (float)Math.Sin(now * 4));
                // The shadow stays at the cell's own y while the fruit bobs above it.
                GameArt.Disc(sb, new Vector2(field.X + (bob.X + 0.5f) * cell, field.Y + (_food.Y + 0.85f) * cell), cell * 0.8f, cell * 0.3f, Color.Black * 0.35f);
                GameArt.Disc(sb, new Vector2(field.X + (bob.X + 0.5f) * cell, field.Y + (bob.Y + 0.5f) * cell), cell * 1.6f, cell * 1.6f, Juice[_foodKind] * 0.25f);
                GameArt.Sharp(sb);
                Item(sb, Fruits[_foodKind], Cell(bob, 0.95f * pop), Color.White);
                GameArt.Smooth(sb);
            }
            // The bonus item, with a pulsing glow and a bar for how much longer it stays about.
            if (_bonus.X >= 0) {
                var left = _bonusUntil - now;
                // Under 2 s left the item blinks, toggling every 1/8 s, four blinks a second.
                var flicker = left < 2 && (int)(now * 8) % 2 == 0;
                var fruit = new Vector2(_bonus.X, _bonus.Y);
                GameArt.Disc(sb, new Vector2(field.X + (fruit.X + 0.5f) * cell, field.Y + (_bonus.Y + 0.5f) * cell), cell * (1.8f + 0.30f * GameArt.Pulse(0.8)), cell * (1.8f + 0.30f * GameArt.Pulse(0.8)), new Color(255, 80, 110) * 0.35f);
                GameArt.Sharp(sb);
                Item(sb, BonusItem, Cell(fruit, 1.05f), Color.White * (flicker ? 0.35f : 1f));
                GameArt.Smooth(sb);
                var box = Cell(fruit, 1);
                // The bar shrinks from full width to nothing over BonusTime.
                var frac = GameArt.Clamp01(left / BonusTime);
                MusicDrawing.Fill(sb, new Rectangle(box.X, box.Bottom + 1, box.Width, 3), Color.Black * 0.5f);
                MusicDrawing.Fill(sb, new Rectangle(box.X, box.Bottom + 1, (int)(box.Width * frac), 3), new Color(255, 90, 120));
            }

            DrawSnake(sb, field, cell);

            // Runs backwards so RemoveAt does not skip entries. Sparks live 0.6 s, fall at 3
            // cells/s², and shrink and fade as they age.
            for (var i = _sparks.Count - 1; i >= 0; i--) {
                var s = _sparks[i];
                var age = (float)(now - s.Born);
                if (age > 0.6f) { _sparks.RemoveAt(i); continue; }
                var p = s.At + s.Speed * age + new Vector2(0, 3 * age * age);
                var size = Math.Max(2, (int)(cell * 0.22f * (1 - age / 0.6f)));
                MusicDrawing.Fill(sb, new Rectangle((int)(field.X + p.X * cell) - size / 2, (int)(field.Y + p.Y * cell) - size / 2, size, size), s.Color * (1 - age / 0.6f));
            }
            // Labels rise 1.2 cells per second from one cell above the eaten cell and fade out
            // over 0.9 s.
            for (var i = _popups.Count - 1; i >= 0; i--) {
                var pop = _popups[i];
                var age = (float)(now - pop.Born);
                if (age > 0.9f) { _popups.RemoveAt(i); continue; }
                var wide = MusicDrawing.Measure(pop.Text, 0.7f);
                MusicDrawing.RawText(sb, pop.Text, field.X + pop.At.X * cell - wide / 2, field.Y + (pop.At.Y - 1 - age * 1.2f) * cell, pop.Color * (1 - age / 0.9f), 0.7f, 0);
            }
        }

        static void DrawSnake(SpriteBatch sb, Rectangle field, int cell) {
            if (_body.Count == 0) return;
            var now = GameArt.Now;
            // Progress through the current step, from 0 to 1. With 0.12 s steps and 0.03 s left,
            // phase is 0.75. Outside Playing it is 1, so pieces sit on their cells.
            var phase = _state == State.Playing ? GameArt.Clamp01(1 - (_nextStep - now) / _stepEvery) : 1f;
            Vector2 Where(int i) {      // where a piece is right this frame
                var p = _body[i];
                var from = i < _prev.Count ? _prev[i] : p;
                // A jump of more than one cell can only be a wrap, so the piece is drawn at its
                // new cell instead of sliding across the board.
                if (Math.Abs(p.X - from.X) > 1 || Math.Abs(p.Y - from.Y) > 1) return new Vector2(p.X, p.Y);
                return Vector2.Lerp(new Vector2(from.X, from.Y), new Vector2(p.X, p.Y), phase);
            }
            Rectangle Box(Vector2 at, float size) {
                var edge = cell * size;
                return new Rectangle((int)Math.Round((double)(field.X + (at.X + 0.5f) * cell - edge / 2)),
                    (int)Math.Round((double)(field.Y + (at.Y + 0.5f) * cell - edge / 2)), (int)edge, (int)edge);
            }

            // Over 0.8 s after death, greying spreads from the head backwards. The 1.3 factor
            // greys the whole body by about 0.62 s.
            var dead = _state == State.Over ? GameArt.Clamp01((now - _overAt) / 0.8) : 0;
            var count = _body.Count;
            var tile = Skins[Skin];
            // All shadows are drawn before any brick so no shadow lies on top of a piece.
            for (var i = count - 1; i >= 0; i--) {                  // soft shadows, tail first so the head is in front
                var p = Where(i);
                GameArt.Disc(sb, new Vector2(field.X + (p.X + 0.5f) * cell + 2, field.Y + (p.Y + 0.5f) * cell + 4), cell * 1.1f, cell * 0.8f, Color.Black * 0.22f);
            }
            GameArt.Sharp(sb);
            for (var i = count - 1; i >= 0; i--) {
                var from = count - 1 - i;
                // Head 1.08. The last three pieces from the tail are 0.72, 0.80 and 0.88.
                // Everything else is 0.96.
                var scale = i == 0 ? 1.08f : from < 3 ? 0.72f + from * 0.08f : 0.96f;
                var tint = SkinTint(i, count);
                if (dead > 0 && i < dead * count * 1.3f) tint = Color.Lerp(tint, new Color(90, 90, 100), 0.75f);
                Brick(sb, tile, Box(Where(i), scale), tint);
            }
            GameArt.Smooth(sb);

            var head = Box(Where(0), 1.08f);
            var center = new Vector2(head.Center.X, head.Center.Y);
            var ahead = new Vector2(_dir.X, _dir.Y);
            // Perpendicular to the movement direction, so the eyes sit side by side whichever way
            // the head faces.
            var across = new Vector2(-_dir.Y, _dir.X);
            var gap = cell * 0.22f;
            var size = Math.Max(3, (int)(cell * 0.24f));
            for (var side = -1; side <= 1; side += 2) {
                var at = center + ahead * (cell * 0.12f) + across * (gap * side);
                var eye = new Rectangle((int)(at.X - size / 2f), (int)(at.Y - size / 2f), size, size);
                MusicDrawing.Fill(sb, eye, Color.White);
                // After game over each eye gets a black bar and no pupil.
                if (_state == State.Over) { MusicDrawing.Fill(sb, new Rectangle(eye.X, eye.Center.Y - 1, eye.Width, 2), Color.Black); continue; }
                var pupil = Math.Max(2, size / 2);
                var look = at + ahead * (size * 0.22f);
                MusicDrawing.Fill(sb, new Rectangle((int)(look.X - pupil / 2f), (int)(look.Y - pupil / 2f), pupil, pupil), Color.Black);
            }
            // The tongue shows for 0.22 s of every 1.4 s.
            if (_state != State.Over && now % 1.4 < 0.22) {      // a quick flick of the tongue now and then
                var mouth = center + ahead * (cell * 0.55f);
                var out_ = mouth + ahead * (cell * 0.35f);
                GameArt.Line(sb, mouth, out_, 2, new Color(230, 40, 60));
                GameArt.Line(sb, out_, out_ + (ahead + across) * (cell * 0.12f), 2, new Color(230, 40, 60));
                GameArt.Line(sb, out_, out_ + (ahead - across) * (cell * 0.12f), 2, new Color(230, 40, 60));
            }
        }

        // ---- side panel ----

        static int Stat(SpriteBatch sb, int x, int y, int width, string label, string value, Color color, float scale) {
            // Returns the y for the next box, 6 px below this one.
            var box = new Rectangle(x, y, width, HeaderH);
            MusicDrawing.Box(sb, box, MusicPlayerWindow.PanelDarkColor * 0.9f);
            MusicDrawing.Text(sb, label, box.X + 10, box.Y + 5, MusicPlayerWindow.MutedColor, 0.6f, 0);
            MusicDrawing.RawText(sb, value, box.X + 10, box.Y + 20, color, scale, width - 16);
            return box.Bottom + 6;
        }

        static void DrawSide(SpriteBatch sb, Rectangle area) {
            // Includes the live score, so Best rises during a round that beats it.
            var bestNow = Math.Max(Scores.Best(5), _score);
            var y = Stat(sb, area.X, area.Y, area.Width, "Score", _score.ToString("N0"), Color.White, 0.95f);
            y = Stat(sb, area.X, y, area.Width, "Length", _body.Count.ToString(), SkinGlow[Skin], 0.85f);
            y = Stat(sb, area.X, y, area.Width, "Best", bestNow > 0 ? bestNow.ToString("N0") : "-", MusicPlayerWindow.AccentColor, 0.85f);
            // The leaderboard list fills the height left under the three stats.
            Tetris.DrawTop(sb, 5, new Rectangle(area.X, y + 4, area.Width, area.Bottom - y - 4));
        }

        static void DrawOverlay(SpriteBatch sb, Rectangle field) {
            if (_state == State.Playing) return;
            // Paused and Idle dim at once. After game over the dim fades in from 0.6 to 1.0 s.
            MusicDrawing.Fill(sb, field, Color.Black * (_state == State.Over ? 0.35f * GameArt.Clamp01((GameArt.Now - _overAt - 0.6) / 0.4) : 0.45f));
            // The panel waits 0.9 s after death so the shake and greying play first.
            if (_state == State.Over && GameArt.Now - _overAt < 0.9) return;
            // Over 0.35 s the panel slides up 30 px with EaseBack.
            var pop = _state == State.Over ? GameArt.EaseBack(GameArt.Clamp01((GameArt.Now - _overAt - 0.9) / 0.35)) : 1f;
            var width = Math.Min(300, field.Width - 40);
            var panel = new Rectangle(field.Center.X - width / 2, field.Center.Y - 90 + (int)((1 - pop) * 30), width, 180);
            GameOverlay.Window(sb, panel, 30);
            var title = _state == State.Idle ? "Snake" : _state == State.Paused ? L10n.T("Paused") : L10n.T("Game over");
            Tetris.Title(sb, title, panel, _state == State.Over ? new Color(255, 140, 140) : MusicPlayerWindow.AccentColor);
            var y = panel.Y + 58;
            if (_state == State.Over) {
                Tetris.Centered(sb, L10n.F("{0}  ·  length {1}", _score.ToString("N0"), _body.Count), panel, y, Color.White, 0.9f);
                var rank = Scores.RankOf(5, ClientIdentity.Id);
                var total = Scores.Ranking(5).Count;
                var line = _newBest ? L10n.F("New best!  #{0} of {1}", rank, total) : L10n.F("Best {0}  ·  #{1} of {2}", Scores.Best(5).ToString("N0"), rank, total);
                Tetris.Centered(sb, line, panel, y + 26, _newBest ? new Color(255, 214, 80) : MusicPlayerWindow.MutedColor, 0.7f);
            } else Tetris.Centered(sb, _state == State.Paused ? L10n.T("Click the field or press P to go on.") : L10n.T("Eat the fruit, don't bite yourself."), panel, y + 8, MusicPlayerWindow.MutedColor, 0.66f);
            var label = _state == State.Paused ? "Continue" : _state == State.Over ? "Play again" : "Start";
            // Taking the click stops Draw's field-click check from seeing it too. Continue
            // resumes; the other labels start a new round.
            if (MusicDrawing.TextButton(sb, "snake:play", new Rectangle(panel.Center.X - 70, panel.Bottom - HeaderH, 140, 32), label, new Color(60, 140, 80), null, true)) {
                MusicPlayerWindow.Clicked = false;
                if (_state == State.Paused) { _state = State.Playing; _focused = true; _nextStep = GameArt.Now + _stepEvery; }
                else NewGame();
            }
        }

        /// <summary>
        /// A small moving picture of the game: the snake slides around a closed loop, with a
        /// fruit further along it to be headed for.
        /// </summary>
        public static void DrawPreview(SpriteBatch sb, Rectangle art, Action<SpriteBatch> sharp) {
            // Eight columns of c pixels, and as many rows as fit.
            var c = art.Width / 8;
            var rows = art.Height / c;
            MusicDrawing.Fill(sb, art, new Color(24, 50, 30));
            for (var r = 0; r < rows; r++)
                for (var col = r & 1; col < 8; col += 2) MusicDrawing.Fill(sb, new Rectangle(art.X + col * c, art.Y + r * c, c, c), new Color(38, 74, 40));
            // A rectangle loop around the inner cells.
            var route = new List<Point>();
            // Top, right, bottom and left edges one cell in. With 6 rows that is 6 + 2 + 5 + 2 =
            // 15 cells.
            for (var x = 1; x < 7; x++) route.Add(new Point(x, 1));
            for (var y = 2; y < rows - 1; y++) route.Add(new Point(6, y));
            for (var x = 5; x >= 1; x--) route.Add(new Point(x, rows - 2));
            for (var y = rows - 3; y >= 2; y--) route.Add(new Point(1, y));

            // Moves six cells per second. The fractional part is used as the slide between cells.
            var slide = GameArt.Now * 6;                       // cells travelled
            var index = (int)slide % route.Count;
            var phase = (float)(slide - Math.Floor(slide));
            const int length = 6;
            // The fruit stays nine cells ahead of the head, and its kind changes each full lap.
            var apple = route[(index + 9) % route.Count];
            sharp(sb);
            Item(sb, Fruits[(int)(slide / route.Count) % Fruits.Length], new Rectangle(art.X + apple.X * c + 2, art.Y + apple.Y * c + 2, c - 4, c - 4), Color.White);
            for (var s = length - 1; s >= 0; s--) {
                // Adding twice the route length keeps the index non-negative when index - s - 1
                // drops below zero.
                var ahead = route[(index - s + route.Count * 2) % route.Count];
                var behind = route[(index - s - 1 + route.Count * 2) % route.Count];
                var at = Vector2.Lerp(new Vector2(behind.X, behind.Y), new Vector2(ahead.X, ahead.Y), phase);
                // s = 0 is the head. The last two pieces are 4 px smaller, like a tapering tail.
                var size = s >= length - 2 ? c - 4 : c;
                Brick(sb, Skins[Skin], new Rectangle((int)(art.X + at.X * c) + (c - size) / 2, (int)(art.Y + at.Y * c) + (c - size) / 2, size, size), SkinTint(s, length));
            }
        }
    }
}
