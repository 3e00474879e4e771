/*
 * Runs a Breakout game whose arena, walls, bricks, paddle and balls are real tiles in the world,
 * kept in step by diffing. Each frame Update sends the queued tile changes, advances a small state
 * machine (Building, Over, Ready, Playing, Cleared) and then calls Sync, which compares Desired
 * for every cell with the _placed copy and queues only the differences through the shared
 * WorldBlocks queue. Play moves the paddle and sweeps each ball through the brick grid in _hp and
 * _color, where HitBrick, Destroy and Explode score bricks and Drop spawns falling prize items
 * that Apply turns into timed powers. All state is static, so there is one field at a time;
 * StartAt must run first, and Sync does nothing until every earlier queued change has gone out.
 * DrawWorld paints the score, powers, banner and prize icons over the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.Drawing;
using Terraria.ID;

namespace IxbeLia.Games
{
    /// <summary>Breakout built from blocks in the world, played with the arrow keys</summary>
    public static class BreakoutArt
    {
        /// <summary>
        /// The play area in blocks; the walls sit one block outside it, so the whole build spans 34
        /// by 28 cells. Each brick covers two blocks, so 16 brick columns fill the 32 block width.
        /// </summary>
        public const int Width = 32, Height = 26;
        /// <summary>
        /// BrickTop is the y of the first brick row inside the field and PaddleRow the y of the
        /// paddle; the bottom wall is at y == Height, two rows below the paddle.
        /// </summary>
        private const int BrickColumns = 16, MaxBrickRows = 10, BrickTop = 2, PaddleRow = 24;
        private const int NormalPaddle = 6, WidePaddle = 10, NarrowPaddle = 4;
        private const int MaxBalls = 6, MaxLives = 5, MaxPrizes = 3;
        /// <summary>
        /// At the 0.05 second frame cap the paddle moves at most 1.5 blocks in one frame.
        /// </summary>
        private const double PaddleSpeed = 30;        // blocks per second
        /// <summary>
        /// In blocks per second; a prize from the top brick row (y 2.5) reaches the catch zone at y
        /// 23.4 in about 3.5 seconds.
        /// </summary>
        private const double PrizeFallSpeed = 6;

        // Gemspark tiles for the brick colours, and the item each placed tile uses
        private static readonly ushort[] Gems = { 266, 268, 263, 265, 264, 262 };
        /// <summary>
        /// Maps each tile type the game places to the item passed along with the placement. Its
        /// keys also act as the set of field kinds that Stop and StartAt treat as part of a field,
        /// and every value Desired returns other than -1 must be a key, or the lookup in Sync
        /// throws.
        /// </summary>
        private static readonly Dictionary<ushort, short> ItemOf = new Dictionary<ushort, short>
        {
            [266] = 1974, [268] = 1976, [263] = 1971, [265] = 1973, [264] = 1972, [262] = 1970,
            [267] = 1975, [385] = 3234,
            [46] = 143, [45] = 141, [350] = 2860, [76] = 214
        };
        private static readonly Color[] GemColors = { new Color(255, 90, 110), new Color(255, 170, 70), new Color(255, 230, 90), new Color(110, 235, 130), new Color(100, 160, 255), new Color(200, 120, 255) };

        /// <summary>
        /// Indexed [brick column, row within the wall]; only rows below _brickRows belong to the
        /// current level.
        /// </summary>
        private static readonly int[,] _hp = new int[BrickColumns, MaxBrickRows];     // 0 empty, 1 normal, 2 double, -1 indestructible
        /// <summary>
        /// An index into Gems for each brick, read only while that brick's hp is 1.
        /// </summary>
        private static readonly int[,] _color = new int[BrickColumns, MaxBrickRows];
        /// <summary>
        /// What this code believes each cell of the field and its walls holds, as tile type + 1 so
        /// that 0 means empty. Indexed [col + 1, row + 1] because the walls sit at -1.
        /// </summary>
        private static readonly int[,] _placed = new int[Width + 2, Height + 2];
        private static readonly List<Ball> _balls = new List<Ball>();
        private static readonly List<Prize> _prizes = new List<Prize>();
        /// <summary>
        /// Pending tile placements and removals; its Count reaching zero gates Sync, the end of
        /// Building and the first launch.
        /// </summary>
        private static readonly WorldBlocks _blocks = new WorldBlocks();
        private static readonly Random _rng = new Random();
        private enum Power { Wide, Narrow, Multi, Slow, Life, Fire, Sticky, Coins, Bomb }
        /// <summary>
        /// Building lasts until the queue drains; Over also serves as the wait for the first
        /// keypress.
        /// </summary>
        private enum State { Off, Building, Ready, Playing, Cleared, Over }
        // Item 1291 is the Life crystal
        private sealed class PowerInfo { public Power Power; public int Item; public string Name; public Color Color; public int Weight; }
        /// <summary>
        /// Weight gives relative odds for Drop, 80 in all, so Wide comes 14 times in 80. Item is
        /// the world item that stands in for the falling prize. Drop walks this array in order;
        /// Apply looks entries up by Power.
        /// </summary>
        private static readonly PowerInfo[] Powers =
        {
            new PowerInfo { Power = Power.Wide, Item = 4009, Name = "Wide paddle", Color = new Color(120, 230, 120), Weight = 14 },
            new PowerInfo { Power = Power.Multi, Item = 4286, Name = "Multiball", Color = new Color(255, 110, 140), Weight = 12 },
            new PowerInfo { Power = Power.Slow, Item = 4283, Name = "Slow ball", Color = new Color(255, 230, 110), Weight = 10 },
            new PowerInfo { Power = Power.Fire, Item = 318, Name = "Fireball", Color = new Color(255, 140, 60), Weight = 8 },
            new PowerInfo { Power = Power.Sticky, Item = 23, Name = "Sticky paddle", Color = new Color(110, 190, 255), Weight = 8 },
            new PowerInfo { Power = Power.Bomb, Item = 166, Name = "Bomb ball", Color = new Color(255, 120, 90), Weight = 7 },
            new PowerInfo { Power = Power.Coins, Item = 73, Name = "Bonus", Color = new Color(255, 215, 90), Weight = 10 },
            new PowerInfo { Power = Power.Life, Item = 1291, Name = "Extra life", Color = new Color(255, 100, 120), Weight = 4 },
            new PowerInfo { Power = Power.Narrow, Item = 4291, Name = "Small paddle", Color = new Color(220, 220, 120), Weight = 7 }
        };

        /// <summary>
        /// X and Y are in blocks relative to the field and VX, VY in blocks per second; a Stuck
        /// ball rides the paddle at StuckOffset from its left end.
        /// </summary>
        private sealed class Ball { public double X, Y, VX, VY; public bool Stuck; public double StuckOffset, StuckSince; }
        /// <summary>
        /// X and Y are in field blocks; Index is the world item slot that follows the prize, -1
        /// while unknown; Born is the spawn time.
        /// </summary>
        private sealed class Prize { public Power Power; public int Item, Index = -1; public double X, Y, Born; }
        private static State _state = State.Off;
        private static Rectangle _field;            // the arena at .breakout (x,y); the walls lie one block around it
        private static int _brickRows;              // the rows built for the current level
        /// <summary>
        /// Kept fractional so slow moves add up; PaddleLeft rounds it to a block.
        /// </summary>
        private static double _paddleX;              // left end, in blocks
        private static int _paddleW = NormalPaddle; // the paddle's current width
        private static int _level, _lives, _score, _hits;
        private static double _wide, _narrow, _slow, _fire, _sticky;   // seconds left, 0 when over
        private static bool _bomb;
        /// <summary>
        /// _last is the time of the previous Update, used for dt; _stateAt is when the current
        /// state began.
        /// </summary>
        private static double _last, _stateAt;
        private static bool _newBest;
        private static string _banner;
        private static Color _bannerColor;
        private static double _bannerAt;
        /// <summary>
        /// Last frame's keyboard, so a press counts only on the frame its key goes down.
        /// </summary>
        private static KeyboardState _prevKeys;

        public static bool Active { get { return _state != State.Off; } }
        private static double Now { get { return GameArt.Now; } }
        /// <summary>
        /// Counts bricks with hp above 0, so metal bricks (-1) never keep a level open.
        /// </summary>
        private static int LeftCount { get { int n = 0; foreach (int h in _hp) if (h > 0) n++; return n; } }
        private static double Speed
        {
            get
            {
                // Level 1 with no hits gives 9; level 5 after 100 hits gives 9 + 3.6 + 3 = 15.6
                // blocks per second.
                double s = 9 + (_level - 1) * 0.9 + Math.Min(3, _hits * 0.04);
                // The cap of 18 is reached by level 11 even with no hits.
                s = Math.Min(18, s);
                // Slow cuts speed to 62%, so 15.6 becomes about 9.7.
                return _slow > 0 ? s * 0.62 : s;
            }
        }

        internal static void Command(CommandContext command)
        {
            string rest = command.Rest.Trim().ToLowerInvariant();
            if (Main.gameMenu)
                return;
            // An empty argument stops a running game; "stop" and "off" keep the blocks, "clear"
            // and "remove" take them away.
            if (rest == "stop" || rest == "off" || (rest.Length == 0 && Active))
                Stop(false);
            else if (rest == "clear" || rest == "remove")
                Stop(true);
            else
                StartAt(Main.MouseWorld.ToTileCoordinates());
        }

        /// <summary>Starts the field above the local player</summary>
        public static void StartNearYou()
        {
            if (Main.gameMenu)
                return;
            Point here = Main.LocalPlayer.Center.ToTileCoordinates();
            // The field is 26 rows high and centred here, so its bottom wall lies four blocks
            // above the player's centre tile.
            StartAt(new Point(here.X, here.Y - 18));
        }

        /// <summary>
        /// Restarting over a running field first queues its removal, then lays out the new one;
        /// nothing is placed until those removals have gone out, because Sync waits for an empty
        /// queue.
        /// </summary>
        private static void StartAt(Point center)
        {
            Rectangle old = Rectangle.Empty;
            if (Active)
            {
                old = _field;
                Stop(true);
            }
            // The centre becomes the top-left corner by going 16 left and 13 up, half of Width and
            // Height.
            Rectangle field = new Rectangle(center.X - 16, center.Y - 13, Width, Height);
            // Both corners are checked with the walls included and a 10 block margin.
            if (!WorldGen.InWorld(field.X - 1, field.Y - 1, 10) || !WorldGen.InWorld(field.Right, field.Bottom, 10))
            {
                ClientChat.Error("Too close to the edge of the world.");
                return;
            }
            _field = field;
            // The removals that Stop queued for an earlier field are kept so they still go out.
            if (old.Width == 0)
                _blocks.Clear();
            _balls.Clear();
            _prizes.Clear();
            Array.Clear(_hp, 0, _hp.Length);
            _brickRows = 0;
            _lives = 3;
            // Level 0 makes DrawWorld show the title instead of a level until NewGame runs.
            _level = 0;
            _score = 0;
            // Filling _placed from the world lets Sync change only the cells that differ.
            ReadWorld();
            // Cells of the earlier field that are queued for removal count as empty.
            if (old.Width > 0)
                for (int row = -1; row <= Height; row++)
                    for (int col = -1; col <= Width; col++)
                    {
                        // A field-kind tile inside the old field or its walls is about to be
                        // removed by the queue, so marking it empty makes Sync place the wanted
                        // tile there later instead of trusting a block that will vanish.
                        int x = _field.X + col, y = _field.Y + row, was = _placed[col + 1, row + 1];
                        if (was > 0 && x >= old.X - 1 && x <= old.Right && y >= old.Y - 1 && y <= old.Bottom && ItemOf.ContainsKey((ushort)(was - 1)))
                            _placed[col + 1, row + 1] = 0;
                    }
            // During Building, Desired asks only for the walls.
            _state = State.Building;
            _stateAt = Now;
            // This only queues changes when the queue is empty, that is when no earlier field was
            // removed; otherwise a later Update's Sync builds it once the removals finish.
            Sync();
            // The count is the number of changes Sync has just queued.
            ClientChat.Info(L10n.F("Breakout: building the field ({0} blocks). Left and Right move the paddle, Up launches the ball. .breakout stops, .breakout clear removes it.", _blocks.Count));
        }

        /// <summary>
        /// Records type + 1, or 0 for an empty cell, for the field and its walls.
        /// </summary>
        private static void ReadWorld()
        {
            for (int row = -1; row <= Height; row++)
                for (int col = -1; col <= Width; col++)
                {
                    Tile t = Main.tile[_field.X + col, _field.Y + row];
                    _placed[col + 1, row + 1] = t != null && t.active() ? t.type + 1 : 0;
                }
        }

        private static void Stop(bool remove)
        {
            // A game in progress is ended first so its score is submitted; Building and Over have
            // nothing to submit.
            if (_state == State.Playing || _state == State.Ready || _state == State.Cleared)
                GameOver();
            ClearPrizes();
            // Pending placements and removals are dropped; only removals queued below remain.
            _blocks.Clear();
            if (remove && _field.Width > 0)
            {
                // Reads the world, so only blocks of the field's kinds are removed
                for (int row = -1; row <= Height; row++)
                    for (int col = -1; col <= Width; col++)
                    {
                        int x = _field.X + col, y = _field.Y + row;
                        Tile t = Main.tile[x, y];
                        if (t != null && t.active() && ItemOf.ContainsKey(t.type))
                            _blocks.Remove(x, y);
                    }
                // An empty field makes Sync and DrawWorld skip all work.
                _field = Rectangle.Empty;
                ClientChat.Info(L10n.F("Breakout: removing it ({0} blocks).", _blocks.Count));
            }
            else
            {
                // _field is kept here, so a later clear still knows which area to remove.
                ClientChat.Info("Breakout: stopped. The blocks stay (.breakout clear removes them).");
            }
            _state = State.Off;
            _balls.Clear();
        }

        /// <summary>
        /// Called on a keypress from Over: three lives, level 1, a new wall and a ball resting on
        /// the paddle in Ready.
        /// </summary>
        private static void NewGame()
        {
            ClearPrizes();
            _level = 1;
            _lives = 3;
            _score = 0;
            _newBest = false;
            ResetPowers();
            Generate(_level);
            ResetBall();
            _state = State.Ready;
            _stateAt = Now;
            Banner(L10n.F("Level {0}", _level), new Color(140, 220, 255));
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        private static void GameOver()
        {
            _state = State.Over;
            _stateAt = Now;
            ClearPrizes();
            _balls.Clear();
            // A score of 0 is never submitted; Submit's result decides whether it is a new best.
            _newBest = _score > 0 && Scores.Submit(GameScores.Breakout, _score);
            if (_newBest)
                SoundEngine.PlaySound(SoundID.AchievementComplete);
            else
                SoundEngine.PlaySound(SoundID.PlayerKilled);
            Banner(_newBest ? "New best!" : "Game over", _newBest ? new Color(255, 215, 90) : new Color(255, 110, 110));
            ClientChat.Info(L10n.F("Breakout: game over, {0} points, level {1}. An arrow key plays again.", _score.ToString("N0"), _level));
        }

        private static void ResetPowers()
        {
            _wide = _narrow = _slow = _fire = _sticky = 0;
            // The bomb is a one-shot flag rather than a timer.
            _bomb = false;
            _paddleW = NormalPaddle;
        }

        private static void ResetBall()
        {
            _balls.Clear();
            // Centres the paddle: (32 - 6) / 2 = 13.
            _paddleX = (Width - _paddleW) / 2.0;
            // The ball sits half a block above the paddle row at the paddle's centre and stays
            // Stuck until launched.
            _balls.Add(new Ball { X = _paddleX + _paddleW / 2.0, Y = PaddleRow - 0.5, Stuck = true, StuckOffset = _paddleW / 2.0, StuckSince = Now });
        }

        private static void Banner(string text, Color color)
        {
            _banner = L10n.T(text);
            _bannerColor = color;
            _bannerAt = Now;
        }

        /// <summary>Builds a level's wall: a mirrored pattern, colour bands, and tougher bricks as the levels go up</summary>
        private static void Generate(int level)
        {
            // Each new level also resets _hits, so the speed bonus from hits starts over.
            Array.Clear(_hp, 0, _hp.Length);
            _hits = 0;
            // Level 1 gets 5 or 6 rows, level 6 gets 8 or 9, and from level 10 the cap of 10
            // holds.
            int rows = Math.Min(MaxBrickRows, 5 + level / 2 + _rng.Next(2));
            _brickRows = rows;
            bool[,] shape = new bool[BrickColumns, rows];
            // Any pattern 0 to 7 may come up on later levels, including the solid wall.
            int pattern = level == 1 ? 0 : _rng.Next(8);      // level 1 is a plain solid wall
            int half = BrickColumns / 2;
            // Up to 20 tries; if all are too thin the last shape is kept, and the fallback at the
            // end covers a wall with nothing breakable.
            for (int tries = 0; tries < 20; tries++)
            {
                Array.Clear(shape, 0, shape.Length);
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < half; c++)
                        shape[c, r] = Shape(pattern, c, r, rows, half);
                int bricks = 0;
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < half; c++)
                    {
                        shape[BrickColumns - 1 - c, r] = shape[c, r];
                        // Counted twice for the mirror, so 24 means at least 12 bricks in the left
                        // half.
                        bricks += shape[c, r] ? 2 : 0;
                    }
                if (bricks >= 24)
                    break;
                pattern = _rng.Next(8);                       // too thin to be a wall: build something else
            }
            // colourBy picks one of four banding schemes and colourShift rotates which gem starts
            // the bands.
            int colourBy = _rng.Next(4), colourShift = _rng.Next(Gems.Length);
            // Level 2 has a 0.12 chance of double bricks, level 8 and up 0.3; metal starts at
            // level 3 with 0.06 and caps at 0.1 from level 7.
            double doubleChance = level < 2 ? 0 : Math.Min(0.3, 0.06 + 0.03 * level);
            double metalChance = level < 3 ? 0 : Math.Min(0.1, 0.03 + 0.01 * level);
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < BrickColumns; c++)
                    if (shape[c, r])
                    {
                        // Distance in brick columns from the nearer side, so bands are symmetric
                        // like the shape.
                        int from = Math.Min(c, BrickColumns - 1 - c);
                        int band;
                        switch (colourBy)
                        {
                            case 0: band = r; break;
                            case 1: band = from / 2; break;
                            case 2: band = r / 2 + from / 3; break;
                            default: band = Math.Abs(r - rows / 2) + from / 4; break;     // a diamond, colour bands
                        }
                        // For example band 7 with shift 2 gives 9 % 6 = 3.
                        _color[c, r] = (band + colourShift) % Gems.Length;
                        _hp[c, r] = 1;
                    }
            // Some of the bricks are tougher; metal ones only where nothing is below them and no other metal is beside them
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < half; c++)
                    if (shape[c, r])
                    {
                        double roll = _rng.NextDouble();
                        // True for the last row or where the brick below is empty.
                        bool topRow = r + 1 >= rows || !shape[c, r + 1];
                        // Column half - 1 is beside the mirror line, so metal there would touch
                        // its own mirrored copy.
                        bool openEnds = (c > 0 && _hp[c - 1, r] < 0) || (c < half - 1 && _hp[c + 1, r] < 0) || c == half - 1;
                        // One roll decides both kinds: at level 4, below 0.07 gives metal where
                        // allowed, and anything below 0.07 + 0.18 = 0.25 that is not metal becomes
                        // a double.
                        if (roll < metalChance && topRow && !openEnds)
                            _hp[c, r] = -1;
                        else if (roll < metalChance + doubleChance)
                            _hp[c, r] = 2;
                        // Copied to the mirror column so both halves match.
                        _hp[BrickColumns - 1 - c, r] = _hp[c, r];
                    }
            // With no breakable brick, Play would find LeftCount 0 and clear the level at once, so
            // the top row becomes plain bricks of the first gem.
            if (LeftCount == 0)
                for (int c = 0; c < BrickColumns; c++)
                {
                    _hp[c, 0] = 1;
                    _color[c, 0] = 0;
                }
        }

        private static bool Shape(int pattern, int c, int r, int rows, int half)
        {
            // Runs from 7.5 at column 0 to 0.5 at column 7, next to the mirror line.
            double fromCentre = half - 0.5 - c;
            switch (pattern)
            {
                case 0: return true;
                // Each cell is filled with chance 0.58.
                case 1: return _rng.NextDouble() < 0.58;
                // A triangle widening downward: row 0 keeps only column 7 (0.5 <= 0.6); row 3
                // keeps columns 5 to 7 (fromCentre at most 3.3).
                case 2: return fromCentre <= r * 0.9 + 0.6;
                // A diamond around the middle row, pointed toward the sides.
                case 3: return fromCentre / half + Math.Abs(r - (rows - 1) / 2.0) / (rows / 2.0) <= 1.05;
                case 4: return (c + r) % 2 == 0;
                case 5: return c % 3 != 1 || r % 3 == 0;
                case 6: return Math.Min(Math.Min(c, r), rows - 1 - r) % 2 == 0;
                // A wavy band about four rows thick whose phase moves with the level.
                default: return Math.Abs(Math.Sin((c + _level) * 0.7) * rows * 0.45 + rows * 0.5 - r) < 2.2;
            }
        }

        /// <summary>What the field, the paddle and the balls have to be right now</summary>
        private static int Desired(int x, int y)
        {
            // The bottom row covers x from -1 to Width, corners included.
            if (y == Height)
                return 76;                 // the bottom wall
            if (x < 0 || x >= Width || y < 0)
            {
                // The side and top walls, with one marker block up top for each life left
                if (y < 0 && x >= 1 && x <= 10 && (x - 1) % 2 == 0 && (x - 1) / 2 < _lives && _state != State.Building)
                    return 266;
                return 350;
            }
            if (_state == State.Building)
                return -1;
            // A ball wins over the paddle and bricks in its cell, so a ball inside a brick's cell
            // shows as the ball.
            foreach (Ball b in _balls)
                if ((int)Math.Floor(b.X) == x && (int)Math.Floor(b.Y) == y)
                    return 267;
            // The paddle is hidden while the game is over.
            if (y == PaddleRow && _state != State.Over && x >= PaddleLeft && x < PaddleLeft + _paddleW)
                return 385;
            int row = y - BrickTop;
            if (row >= 0 && row < _brickRows)
            {
                // x / 2 turns two blocks into one brick column.
                int hp = _hp[x / 2, row];
                if (hp < 0)
                    return 45;
                if (hp >= 2)
                    return 46;
                if (hp == 1)
                    return Gems[_color[x / 2, row]];
            }
            return -1;
        }

        /// <summary>
        /// Rounds and clamps the paddle to whole blocks, so _paddleX 12.6 draws from block 13.
        /// </summary>
        private static int PaddleLeft { get { return Math.Max(0, Math.Min(Width - _paddleW, (int)Math.Round(_paddleX))); } }

        private static void Sync()
        {
            // Only once every earlier change is placed; then each cell whose wanted tile differs is placed or removed
            if (_blocks.Count > 0 || _field.Width == 0)
                return;
            for (int row = -1; row <= Height; row++)
                for (int col = -1; col <= Width; col++)
                {
                    // Both sides use the +1 encoding, so an empty wish (-1) compares as 0.
                    int want = Desired(col, row) + 1, now = _placed[col + 1, row + 1];
                    if (want == now)
                        continue;
                    int x = _field.X + col, y = _field.Y + row;
                    if (want == 0)
                        _blocks.Remove(x, y);
                    else
                        _blocks.Place(x, y, want - 1, ItemOf[(ushort)(want - 1)]);
                    // Recorded as soon as it is queued, so the next Sync sees no difference while
                    // the queue works through it.
                    _placed[col + 1, row + 1] = want;
                }
        }

        /// <summary>Called once a frame</summary>
        public static void Update()
        {
            // Leaving for the menu drops the game and its queue without removing any blocks.
            if (Main.gameMenu)
            {
                if (_state != State.Off)
                {
                    _state = State.Off;
                    _blocks.Clear();
                    _balls.Clear();
                    _prizes.Clear();
                    _field = Rectangle.Empty;
                }
                return;
            }
            // Queued changes go out every frame, even while Off, so the removals queued by Stop
            // still reach the world.
            _blocks.Send();
            if (_state == State.Off)
                return;

            double now = Now;
            // A one-second hitch, or an old _last after a restart, moves the game as if only 0.05
            // seconds had passed.
            double dt = Math.Min(0.05, Math.Max(0, now - _last));
            _last = now;

            // Keys read as all up without focus or while typing in chat, editing a sign or a
            // chest.
            KeyboardState keys = Main.hasFocus && !Main.drawingPlayerChat && !Main.editSign && !Main.editChest ? Main.keyState : default(KeyboardState);
            bool left = keys.IsKeyDown(Keys.Left), right = keys.IsKeyDown(Keys.Right);
            // True only on the frame Up goes down, so holding it launches once.
            bool up = keys.IsKeyDown(Keys.Up) && !_prevKeys.IsKeyDown(Keys.Up);
            // Any arrow key newly pressed counts as a press, which starts a game from Over.
            bool press = (left && !_prevKeys.IsKeyDown(Keys.Left)) || (right && !_prevKeys.IsKeyDown(Keys.Right))
                || up || (keys.IsKeyDown(Keys.Down) && !_prevKeys.IsKeyDown(Keys.Down));
            _prevKeys = keys;

            switch (_state)
            {
                case State.Building:
                    // The queue has drained, so the field and walls are in place.
                    if (_blocks.Count == 0)
                    {
                        ClientChat.Info("Breakout: ready! An arrow key starts.");
                        _state = State.Over;      // waiting for the first press, nothing is dropping yet
                        _stateAt = now - 10;      // so the first press counts at once
                        Banner("Ready", new Color(140, 220, 255));
                    }
                    break;

                case State.Over:
                    // Waits a second after the game ends so the keys that lost do not restart at
                    // once.
                    if (press && now - _stateAt > 1)
                        NewGame();
                    break;

                case State.Cleared:
                    // While the queue reports Frozen, the paddle and the balls wait.
                    if (!_blocks.Frozen)
                        MovePaddle(left, right, dt);
                    // After 1.8 seconds the next level's wall replaces the cleared one.
                    if (now - _stateAt > 1.8)
                    {
                        _level++;
                        Generate(_level);
                        ResetBall();
                        _state = State.Ready;
                        _stateAt = now;
                        Banner(L10n.F("Level {0}", _level), new Color(140, 220, 255));
                    }
                    break;

                // Covers Ready and Playing.
                default:
                    if (!_blocks.Frozen)
                        Play(left, right, up, dt);
                    break;
            }
            UpdatePrizes(dt);
            // Runs after the game step so the tiles show the state just computed.
            Sync();
        }

        private static void MovePaddle(bool left, bool right, double dt)
        {
            // Apply zeroes one of the two size timers when it sets the other, so Wide and Small
            // are not active together.
            int width = _wide > 0 ? WidePaddle : _narrow > 0 ? NarrowPaddle : NormalPaddle;
            if (width != _paddleW)
            {
                // Keeps the centre: going from 6 to 10 moves the left end 2 blocks left; the clamp
                // below may then shift it.
                _paddleX += (_paddleW - width) / 2.0;
                _paddleW = width;
            }
            // Both keys held cancel out.
            int dir = (right ? 1 : 0) - (left ? 1 : 0);
            _paddleX = Math.Max(0, Math.Min(Width - _paddleW, _paddleX + dir * PaddleSpeed * dt));
        }

        private static void Play(bool left, bool right, bool up, double dt)
        {
            // Timers only run here, during Ready and Playing.
            _wide = Math.Max(0, _wide - dt);
            _narrow = Math.Max(0, _narrow - dt);
            _slow = Math.Max(0, _slow - dt);
            _fire = Math.Max(0, _fire - dt);
            _sticky = Math.Max(0, _sticky - dt);
            MovePaddle(left, right, dt);

            if (_state == State.Ready)
            {
                // The first ball waits on the paddle, and only Up sends it
                Ball b = _balls[0];
                b.X = _paddleX + _paddleW / 2.0;
                b.Y = PaddleRow - 0.5;
                // The first launch waits for the queue so the wall is in place before play.
                if (up && _blocks.Count == 0)
                {
                    // Up to 0.35 radians, about 20 degrees, either side of straight up.
                    double a = (_rng.NextDouble() * 2 - 1) * 0.35;
                    b.Stuck = false;
                    b.VX = Speed * Math.Sin(a);
                    b.VY = -Speed * Math.Cos(a);
                    _state = State.Playing;
                    SoundEngine.PlaySound(SoundID.Item1);
                }
                return;
            }

            foreach (Ball b in _balls.ToList())
            {
                if (b.Stuck)
                {
                    // A sticky paddle: the ball waits where it landed and Up, or 2.5 seconds on it, lets it go
                    b.X = _paddleX + Math.Min(_paddleW - 0.5, Math.Max(0.5, b.StuckOffset));
                    b.Y = PaddleRow - 0.5;
                    if (up || Now - b.StuckSince > 2.5)
                    {
                        b.Stuck = false;
                        Launch(b);
                    }
                }
                else
                {
                    Move(b, dt);
                }
            }
            // A ball that reaches the bottom wall's row is lost.
            _balls.RemoveAll(b => b.Y >= Height);

            // Losing the last ball is checked before clearing, so it costs a life even if the last
            // brick fell in the same frame.
            if (_balls.Count == 0)
                LoseLife();
            else if (LeftCount == 0)
                LevelClear();
        }

        private static void Launch(Ball b)
        {
            // The hit point across the paddle runs from -1 at its left end to 1 at its right,
            // times 1.1 radians: a hit at the left end leaves about 63 degrees to the left, the
            // centre almost straight up, plus a jitter of up to 0.03.
            double angle = Math.Max(-1, Math.Min(1, (b.X - (_paddleX + _paddleW / 2.0)) / (_paddleW / 2.0))) * 1.1 + (_rng.NextDouble() - 0.5) * 0.06;
            b.VX = Speed * Math.Sin(angle);
            b.VY = -Speed * Math.Cos(angle);
        }

        /// <summary>Keeps the speed constant and the ball from going too flat, then moves it</summary>
        private static void Move(Ball b, double dt)
        {
            // Renormalising each frame keeps every ball at the current Speed, so Slow and level
            // changes apply to balls in flight.
            double speed = Speed;
            double magnitude = Math.Sqrt(b.VX * b.VX + b.VY * b.VY);
            if (magnitude > 0.001)
            {
                b.VX *= speed / magnitude;
                b.VY *= speed / magnitude;
            }
            // At speed 9 the vertical part is kept at least 2.7, leaving a horizontal part of
            // sqrt(81 - 7.29), about 8.59.
            if (Math.Abs(b.VY) < speed * 0.3)
            {
                // A ball with no vertical motion is sent upward.
                b.VY = Math.Sign(b.VY == 0 ? -1 : b.VY) * speed * 0.3;
                b.VX = Math.Sign(b.VX) * Math.Sqrt(Math.Max(0, speed * speed - b.VY * b.VY));
            }

            // Swept in quarter-block slices, so the ball cannot tunnel through a brick or the paddle
            double step = speed * dt;
            // At speed 9 and dt 0.05 the step is 0.45 blocks, so two slices.
            int slices = Math.Max(1, (int)Math.Ceiling(step / 0.25));
            double sub = dt / slices;
            for (int i = 0; i < slices; i++)
            {
                double nx = b.X + b.VX * sub;
                int cx = (int)Math.Floor(nx), cy = (int)Math.Floor(b.Y);
                // Side walls reflect only the horizontal motion; the ball stays where it was for
                // this slice.
                if (cx < 0 || cx >= Width)
                {
                    b.VX = -b.VX;
                    Tick(0f);
                }
                else if (HitBrick(cx, cy))
                {
                    b.VX = -b.VX;
                }
                else
                {
                    b.X = nx;
                }

                double ny = b.Y + b.VY * sub;
                // X moves first and Y second from the new X, so each axis reflects on its own and
                // a corner can flip both.
                cx = (int)Math.Floor(b.X);
                cy = (int)Math.Floor(ny);
                if (cy < 0)
                {
                    b.VY = -b.VY;
                    Tick(0.1f);
                }
                else if (b.VY > 0 && b.Y < PaddleRow && cy == PaddleRow && cx >= PaddleLeft && cx < PaddleLeft + _paddleW)
                {
                    // Set just above the paddle row so the next slice does not catch it again.
                    b.Y = PaddleRow - 0.01;
                    if (_sticky > 0)
                    {
                        b.Stuck = true;
                        b.StuckOffset = b.X - _paddleX;
                        b.StuckSince = Now;
                        SoundEngine.PlaySound(SoundID.NPCHit1);
                        return;                        // held, nothing else to move this frame
                    }
                    // The new direction comes from where on the paddle the ball landed.
                    Launch(b);
                    // The left edge gives -0.6 and the right edge 0.6.
                    Main.musicPitch = (float)(b.X / Width * 1.2 - 0.6);   // pitched by where on the field it hit
                    SoundEngine.PlaySound(SoundID.Item35);
                }
                else if (HitBrick(cx, cy))
                {
                    b.VY = -b.VY;
                }
                else
                {
                    b.Y = ny;
                }
                // Stops sweeping once the ball is below the field; Play then removes it.
                if (b.Y >= Height)
                    return;
            }
        }

        private static void Tick(float pitch) { SoundEngine.PlaySound(SoundID.MenuTick, -1, -1, 1, 0.6f, pitch); }

        /// <summary>A fireball goes through every brick in its way; metal stops any ball</summary>
        private static bool HitBrick(int cx, int cy)
        {
            int row = cy - BrickTop;
            if (cx < 0 || cx >= Width || row < 0 || row >= _brickRows)
                return false;
            int col = cx / 2;
            int hp = _hp[col, row];
            if (hp == 0)
                return false;
            _hits++;
            if (hp < 0)
            {
                SoundEngine.PlaySound(SoundID.Tink);
                return true;                       // metal always stops the ball
            }
            if (_bomb)
            {
                // The bomb is spent on the first breakable brick it meets.
                _bomb = false;
                Explode(col, row);
                return _fire <= 0;                 // bounces unless it is also a fireball
            }
            if (_fire > 0)
            {
                Destroy(col, row);
                return false;                      // the fireball carries on through
            }
            if (hp >= 2)
            {
                // A double brick loses one point of hp for 5 points per level and drops no prize.
                _hp[col, row] = hp - 1;
                _score += 5 * _level;
                SoundEngine.PlaySound(SoundID.Tink);
                return true;
            }
            Destroy(col, row);
            return true;
        }

        /// <summary>Higher rows are worth more</summary>
        private static void Destroy(int c, int r)
        {
            if (_hp[c, r] <= 0)
                return;
            bool harder = _hp[c, r] >= 2;
            _hp[c, r] = 0;
            // Level 1 with 6 rows, top row: (10 + 12) * 5 / 5 = 22, or 42 for a double; level 3,
            // row 5 of 6: (10 + 2) * 7 / 5 = 16 with integer division.
            int points = (10 + 2 * (_brickRows - r) + (harder ? 20 : 0)) * (4 + _level) / 5;
            _score += points;
            // A 13% chance of a prize, and only while fewer than three are falling.
            if (_prizes.Count < MaxPrizes && _rng.NextDouble() < 0.13)
                Drop(c, r);
        }

        /// <summary>The bomb block's three-by-three</summary>
        private static void Explode(int c, int r)
        {
            for (int dr = -1; dr <= 1; dr++)
                for (int dc = -1; dc <= 1; dc++)
                {
                    int col = c + dc, row = r + dr;
                    if (col >= 0 && col < BrickColumns && row >= 0 && row < _brickRows && _hp[col, row] > 0)
                        Destroy(col, row);
                }
            // The world pixel position of the brick's middle, 16 pixels per block.
            Vector2 at = new Vector2((_field.X + c * 2 + 1) * 16f, (_field.Y + BrickTop + r) * 16f + 8);
            SoundEngine.PlaySound(SoundID.Item14, at);
            Effect(ParticleOrchestraType.Excalibur, at);
        }

        private static void LoseLife()
        {
            ClearPrizes();
            // Powers end with the lost ball, and the _lives-- below can reach 0 and end the game.
            ResetPowers();
            _lives--;
            if (_lives <= 0)
            {
                _lives = 0;
                GameOver();
                return;
            }
            SoundEngine.PlaySound(SoundID.PlayerHit);
            Banner(L10n.F("{0} left", _lives == 1 ? L10n.T("1 ball") : L10n.F("{0} balls", _lives)), new Color(255, 140, 140));
            ResetBall();
            _state = State.Ready;
            _stateAt = Now;
        }

        private static void LevelClear()
        {
            // Clearing level 2 with 3 lives adds 400 + 300 = 700.
            int bonus = 200 * _level + 100 * _lives;
            _score += bonus;
            ClearPrizes();
            _balls.Clear();
            ResetPowers();
            _state = State.Cleared;
            _stateAt = Now;
            Banner(L10n.F("Level {0} clear!  +{1}", _level, bonus), new Color(255, 215, 90));
            SoundEngine.PlaySound(SoundID.Item4);
            // A few particle bursts over the field
            for (int i = 0; i < 6; i++)
                Effect(i % 2 == 0 ? ParticleOrchestraType.StellarTune : ParticleOrchestraType.Keybrand,
                    new Vector2((_field.X + 3 + _rng.Next(Height)) * 16f, (_field.Y + BrickTop + _rng.Next(MaxBrickRows + 3)) * 16f));
        }

        /// <summary>A particle effect, broadcast or requested from the server; a failure is logged once</summary>
        private static void Effect(ParticleOrchestraType type, Vector2 at)
        {
            try
            {
                // Sends the particle request; an exception here is caught below so a failed effect
                // does not break play.
                ParticleOrchestrator.BroadcastOrRequestParticleSpawn(type, new ParticleOrchestraSettings
                {
                    PositionInWorld = at,
                    MovementVector = Vector2.Zero
                });
            }
            catch (Exception ex)
            {
                ClientLog.LogOnce(ex);
            }
        }

        /// <summary>
        /// Picks a power by weight; the extra life is left out once lives are at the maximum.
        /// </summary>
        private static void Drop(int c, int r)
        {
            int total = 0;
            foreach (PowerInfo p in Powers)
                total += p.Power == Power.Life && _lives >= MaxLives ? 0 : p.Weight;
            // A roll of 30 passes Wide (30 - 14 = 16) and Multiball (16 - 12 = 4) and lands on
            // Slow ball.
            int roll = _rng.Next(total);
            PowerInfo chosen = Powers[0];
            foreach (PowerInfo p in Powers)
            {
                int weight = p.Power == Power.Life && _lives >= MaxLives ? 0 : p.Weight;
                if (roll < weight)
                {
                    chosen = p;
                    break;
                }
                roll -= weight;
            }
            // Starts in the middle of the brick that broke.
            Prize prize = new Prize { Power = chosen.Power, Item = chosen.Item, X = c * 2 + 1, Y = BrickTop + r + 0.5, Born = Now };
            Vector2 at = World(prize);
            if (Main.netMode == NetmodeID.SinglePlayer)
            {
                // In single player the item's index is known at once
                int index = Item.NewItem(Main.LocalPlayer.GetItemSource_Misc(0), at, prize.Item, 1, 0, NewItemOwnership.None, Vector2.Zero, null, false);
                prize.Index = index >= 0 && index < Main.maxItems ? index : -1;
            }
            else
            {
                // In multiplayer the item appears later and Claim finds its slot by searching
                // nearby.
                ItemTools.SpawnItem(prize.Item, 1, 0, at, new Vector2(0f, 1f));
            }
            _prizes.Add(prize);
        }

        /// <summary>
        /// Converts field blocks to world pixels, 16 per block.
        /// </summary>
        private static Vector2 World(Prize p) { return new Vector2((float)((_field.X + p.X) * 16), (float)((_field.Y + p.Y) * 16)); }

        /// <summary>Prizes fall, get caught by the paddle, and are removed once they fall off the bottom</summary>
        private static void UpdatePrizes(double dt)
        {
            bool frozen = _blocks.Frozen;
            for (int i = _prizes.Count - 1; i >= 0; i--)
            {
                Prize p = _prizes[i];
                // Prizes fall only while Ready or Playing and the queue is not Frozen.
                if (!frozen && _state != State.Over && (_state == State.Playing || _state == State.Ready))
                    p.Y += PrizeFallSpeed * dt;
                // Searches for the item each frame while its slot is still unknown.
                if (p.Index < 0)
                    Claim(p);
                Vector2 at = World(p);
                if (p.Index >= 0)
                {
                    WorldItem item = Main.item[p.Index];
                    // The item is gone or its slot holds something else, so the prize stops
                    // following it.
                    if (!item.active || item.type != p.Item)
                    {
                        p.Index = -1;
                    }
                    else
                    {
                        // Kept on the prize's path and out of reach of any player
                        item.position = at - new Vector2(item.width / 2f, item.height / 2f);
                        item.velocity = new Vector2(0, 1.6f);
                        item.grabDelayPlayer = 255;
                        item.grabDelayTime = 30;
                        // In multiplayer the client that owns the item resends its position every
                        // fourth update.
                        if (Main.netMode == NetmodeID.MultiplayerClient && item.playerIndexTheItemIsReservedFor == Main.myPlayer && Main.GameUpdateCount % 4 == 0)
                            NetMessage.SendData(MessageID.SyncItem, -1, -1, null, p.Index);
                    }
                }

                int paddleLeft = PaddleLeft;
                // With the paddle's left end at 13 and width 6, X from 12.4 to 19.6 and Y from
                // 23.4 to 25 catch it, and only while Playing.
                bool caught = p.Y >= PaddleRow - 0.6 && p.Y <= PaddleRow + 1.0 && p.X >= paddleLeft - 0.6 && p.X <= paddleLeft + _paddleW + 0.6 && _state == State.Playing;
                if (caught)
                {
                    Apply(p);
                    RemoveItem(p);
                    _prizes.RemoveAt(i);
                }
                else if (p.Y > Height + 1 || (Now - p.Born > 2.0 && p.Index < 0 && Main.netMode == NetmodeID.SinglePlayer))
                {
                    // Fell past the paddle or sat unclaimed for too long
                    RemoveItem(p);
                    _prizes.RemoveAt(i);
                }
            }
        }

        /// <summary>Finds the dropped item near the prize that no other prize has claimed yet</summary>
        private static void Claim(Prize p)
        {
            if (Now - p.Born > 3.0)
                return;
            Vector2 at = World(p);
            for (int i = 0; i < Main.maxItems; i++)
            {
                WorldItem item = Main.item[i];
                if (item.active && item.type == p.Item && Vector2.Distance(item.Center, at) < 64f && !_prizes.Any(o => o.Index == i))
                {
                    p.Index = i;
                    return;
                }
            }
        }

        private static void RemoveItem(Prize p)
        {
            // Only an item still of the prize's type is removed; in multiplayer a message for the
            // slot goes out before it is cleared locally.
            if (p.Index >= 0)
            {
                WorldItem item = Main.item[p.Index];
                if (item.active && item.type == p.Item)
                {
                    if (Main.netMode == NetmodeID.MultiplayerClient)
                        NetMessage.SendData(151, -1, -1, null, p.Index);
                    item.TurnToAir();
                }
            }
            // The index is reset in every case.
            p.Index = -1;
        }

        private static void ClearPrizes()
        {
            foreach (Prize p in _prizes)
                RemoveItem(p);
            _prizes.Clear();
        }

        /// <summary>What each prize does once caught; the Bonus adds points scaled with the level</summary>
        private static void Apply(Prize p)
        {
            PowerInfo info = Powers.First(i => i.Power == p.Power);
            switch (p.Power)
            {
                // Wide and Small cancel each other.
                case Power.Wide: _wide = 15; _narrow = 0; break;
                case Power.Narrow: _narrow = 10; _wide = 0; break;
                case Power.Slow: _slow = 10; break;
                case Power.Fire: _fire = 8; break;
                case Power.Sticky: _sticky = 15; break;
                case Power.Bomb: _bomb = true; break;
                case Power.Life: _lives = Math.Min(MaxLives, _lives + 1); break;
                // At level 3 the bonus is 750 points.
                case Power.Coins: _score += 250 * _level; break;
                case Power.Multi:
                    // Each ball splits off one more to either side, turned from its own velocity
                    foreach (Ball b in _balls.ToList())
                        for (int side = -1; side <= 1 && _balls.Count < MaxBalls; side += 2)
                        {
                            // The angle is measured from straight up and turned 0.45 radians to
                            // each side.
                            double a = Math.Atan2(b.VX, -b.VY) + side * 0.45;
                            // The negative absolute value keeps each new ball moving upward.
                            _balls.Add(new Ball { X = b.X, Y = b.Y, VX = Speed * Math.Sin(a), VY = -Speed * Math.Abs(Math.Cos(a)), Stuck = false });
                        }
                    break;
            }

            Vector2 at = World(p);
            // Shows the power's name as floating text in its colour, using the last argument to
            // mark every power but Small.
            CombatText.NewText(new Rectangle((int)at.X - PaddleRow, (int)at.Y - PaddleRow, BrickColumns * 3, 16), info.Color, L10n.T(info.Name), p.Power != Power.Narrow);
            if (p.Power == Power.Narrow)
                SoundEngine.PlaySound(SoundID.Item16);
            else
                SoundEngine.PlaySound(SoundID.Grab);
            Effect(ParticleOrchestraType.PrincessWeapon, at);
        }

        // ------------------------------------------------------------------ Drawing

        /// <summary>Draws the fire glow, the falling prizes, the score, the active powers and the banner over the field</summary>
        public static void DrawWorld(SpriteBatch sb)
        {
            if (_state == State.Off || Main.gameMenu || _field.Width == 0)
                return;
            try
            {
                Vector2 at = new Vector2((_field.X - 1) * 16f, (_field.Y - 1) * 16f) - Main.screenPosition;  // the walls' top-left corner, one block out
                float width = (Width + 2) * 16f, height = (Height + 2) * 16f;
                // Skips drawing when the field is more than 200 pixels off screen.
                if (at.X > Main.screenWidth + 200 || at.Y > Main.screenHeight + 200 || at.X + width < -200 || at.Y + height < -200)
                    return;

                // Fireballs glow around the ball as it moves
                if (_fire > 0)
                    foreach (Ball b in _balls)
                    {
                        Vector2 p = new Vector2((float)((_field.X + b.X) * 16), (float)((_field.Y + b.Y) * 16)) - Main.screenPosition;
                        GameArt.Disc(sb, p, 54, 54, new Color(255, 140, 60) * 0.22f);
                        GameArt.Disc(sb, p, 26, 26, new Color(255, 140, 60) * 0.35f);
                    }

                foreach (Prize p in _prizes)
                {
                    // A prize draws its own icon only while no world item is following it.
                    if (p.Index >= 0 && Main.item[p.Index].active)
                        continue;  // the item itself is in the world now and is drawn there
                    Main.instance.LoadItem(p.Item);
                    Texture2D icon = TextureAssets.Item[p.Item].Value;
                    // Animated items draw their current frame.
                    Rectangle frame = Main.itemAnimations[p.Item] != null ? Main.itemAnimations[p.Item].GetFrame(icon) : icon.Bounds;
                    Vector2 pos = World(p) - Main.screenPosition;
                    GameArt.Disc(sb, pos, 36, 36, Color.White * 0.15f);
                    sb.Draw(icon, pos, frame, Color.White, 0, frame.Size() / 2f, 1f, SpriteEffects.None, 0f);
                }

                string best = _level > 0 ? L10n.F("Level {0}", _level) : "Breakout";
                Utils.DrawBorderString(sb, best, at + new Vector2(4, -26), new Color(140, 220, 255), 0.9f, 0f, 0f);
                string score = _score.ToString("N0");
                Vector2 size = FontAssets.MouseText.Value.MeasureString(score) * 1f;
                Utils.DrawBorderString(sb, score, at + new Vector2(width - 4 - size.X, -28), Color.White, 1f, 0f, 0f);
                // The shown best is the current score while it is higher than the saved one.
                int bestScore = Math.Max(Scores.Best(GameScores.Breakout), _score);
                if (bestScore > 0)
                {
                    string b = L10n.F("Best {0}", bestScore.ToString("N0"));
                    Vector2 bestSize = FontAssets.MouseText.Value.MeasureString(b) * 0.7f;
                    Utils.DrawBorderString(sb, b, at + new Vector2(width - 4 - bestSize.X, -44), new Color(255, 215, 90), 0.7f, 0f, 0f);
                }

                List<string> active = new List<string>();
                // Timers are rounded up, so 0.2 seconds left shows as 1.
                if (_wide > 0) active.Add(L10n.T("Wide") + " " + Math.Ceiling(_wide));
                if (_narrow > 0) active.Add(L10n.T("Small") + " " + Math.Ceiling(_narrow));
                if (_slow > 0) active.Add(L10n.T("Slow") + " " + Math.Ceiling(_slow));
                if (_fire > 0) active.Add(L10n.T("Fire") + " " + Math.Ceiling(_fire));
                if (_sticky > 0) active.Add(L10n.T("Sticky") + " " + Math.Ceiling(_sticky));
                if (_bomb) active.Add(L10n.T("Bomb"));
                if (active.Count > 0)
                    Utils.DrawBorderString(sb, string.Join("   ", active), at + new Vector2(4, height + 6), new Color(255, 230, 150), 0.75f, 0f, 0f);

                string banner = null;
                Color bannerColor = Color.White;
                double age = Now - _bannerAt;
                if (_banner != null && age < 2.2)
                {
                    banner = _banner;
                    // A banner lasts 2.2 seconds and fades over the last half second: at age 2.0
                    // its alpha is 0.4.
                    bannerColor = _bannerColor * (float)Math.Min(1, (2.2 - age) * 2);
                }
                else if (_state == State.Ready)
                {
                    // During Ready the prompt says building while the queue still has changes,
                    // matching the wait in Play.
                    banner = _blocks.Count > 0 ? L10n.T("Building...") : L10n.T("Up launches the ball");
                    bannerColor = Color.White * (0.6f + 0.4f * GameArt.Pulse(1.4));
                }
                else if (_state == State.Over && Now - _stateAt > 1.0)
                {
                    banner = L10n.T("An arrow key plays");
                    bannerColor = Color.White * (0.6f + 0.4f * GameArt.Pulse(1.4));
                }
                if (banner != null)
                {
                    // A new banner pops in over its first third of a second, then stays at 1.1
                    // times size.
                    float scale = (_banner != null && age < 2.2) ? 1.1f + 0.25f * GameArt.EaseBack(GameArt.Clamp01(age * 3)) : 1f;
                    Vector2 bsize = FontAssets.MouseText.Value.MeasureString(banner) * scale;
                    // Centred across the field and placed 62% of the way down.
                    Vector2 bpos = at + new Vector2(width / 2f - bsize.X / 2, height * 0.62f);
                    Utils.DrawBorderString(sb, banner, bpos, bannerColor, scale, 0f, 0f);
                }
            }
            catch (Exception ex)
            {
                ClientLog.LogOnce(ex);
            }
        }
    }
}
