using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;
using Point = Microsoft.Xna.Framework.Point;

namespace IxbeLia.Games
{
	/// <summary>
	/// One Tetris playing field — 10×20 with rotation, hold, a four-piece preview,
	/// soft- and hard-drop scoring and per-line rewards.  It can be played on its own
	/// or next to a friend's.
	///
	/// With a friend connected, a clear of two or more lines sends rising junk lines
	/// to them (<see cref="SendGarbage"/>).
	/// </summary>
	public sealed class TetrisField
	{
		/// <summary>
		/// Grid rows run from 0 to Rows + Hidden - 1, so pieces can spawn and turn in the two rows
		/// above the visible field.
		/// </summary>
		public const int Cols = 10, Rows = 20, Hidden = 2;
		/// <summary>A cell's kind by the colour it is drawn in: the pieces I, O, T, S, Z, J and L, then garbage.</summary>
		public enum Kind { Cyan = 1, Yellow, Purple, Green, Red, Blue, Orange, Gray }

		// Block tile per piece kind; 8 is garbage.
		private static readonly ushort[] Tiles = { 0, 267, 263, 262, 265, 266, 264, 268, 38 };
		// Per piece: trail glow and fallback colour.
		private static readonly Color[] Glow =
			{
				Color.White, new Color(200, 240, 255), new Color(255, 220, 90),
				new Color(205, 120, 255), new Color(110, 235, 120), new Color(255, 90, 90),
				new Color(90, 150, 255), new Color(255, 160, 60), new Color(150, 150, 160)
			};

		// Cells relative to the piece's bounding box (4 wide for I, 2 for O, 3 for the rest).
		private static readonly int[][] Shapes =
			{
				null,
				new[] {0, 1, 1, 1, 2, 1, 3, 1}, // I
				new[] {0, 0, 1, 0, 0, 1, 1, 1}, // O
				new[] {1, 0, 0, 1, 1, 1, 2, 1}, // T
				new[] {1, 0, 2, 0, 0, 1, 1, 1}, // S
				new[] {0, 0, 1, 0, 1, 1, 2, 1}, // Z
				new[] {0, 0, 0, 1, 1, 1, 2, 1}, // J
				new[] {2, 0, 0, 1, 1, 1, 2, 1}, // L
			};
		// Bounding-box side of each piece.
		private static readonly int[] BoxSize = { 0, 4, 2, 3, 3, 3, 3, 3 };
		private static readonly Point[][][] Rotations = BuildRotations();

		/// <summary>
		/// Index 0 is the spawn shape, and each later index is a quarter turn clockwise. A cell (x,
		/// y) in an n-wide box goes to (n - 1 - y, x). For example, the T's cell (1, 0) with n = 3
		/// becomes (2, 1).
		/// </summary>
		private static Point[][][] BuildRotations()
		{
			var all = new Point[8][][];
			for (int kind = 1; kind <= 7; kind++)
			{
				all[kind] = new Point[4][];
				int n = BoxSize[kind];
				var shape = new Point[4];
				for (int i = 0; i < 4; i++)
					shape[i] = new Point(Shapes[kind][i * 2], Shapes[kind][i * 2 + 1]);
				for (int r = 0; r < 4; r++)
				{
					// The current shape is stored before it is turned, so rotation r is the spawn
					// shape turned r times.
					all[kind][r] = shape;
					if (kind == 2) continue; // O never changes
					shape = shape
						.Select(c => kind == 2 ? c : new Point(n - 1 - c.Y, c.X)) // rotate clockwise
						.ToArray();
				}
			}
			return all;
		}

		// Frames per row of fall, per level.
		private static readonly int[] Gravity = { 30, 25, 21, 17, 14, 11, 9, 7, 6, 5, 4, 4, 3, 3, 2, 2, 2, 1 };
		// Per speed setting: scale on the fall frames, and lines per level.
		private static readonly double[] SpeedScale = { 1.7, 1.3, 1.0 };
		private static readonly int[] SpeedLines = { 10, 8, 6 };
		private int LinesPerLevel { get { return SpeedLines[_speed]; } }
		private static readonly int[] LinePoints = { 0, 100, 300, 500, 800 };
		// Garbage sent for clearing 1/2/3/4 lines at once: 0/1/2/4.
		private static readonly int[] Attack = { 0, 0, 1, 2, 4 };
		private readonly int _speed;

		// Grid rows 0 and 1 are a hidden buffer; visible rows are 2..21.  0 means empty,
		// 8 is garbage, 1-7 are piece kinds.
		private readonly int[,] _grid = new int[22, 10];
		private readonly Random _random = new Random();
		private readonly List<int> _bag = new List<int>();
		private readonly List<int> _next = new List<int>();
		private readonly List<int> _clearing = new List<int>();

		/// <summary>
		/// _kind 0 means no piece is in play. That holds during a line-clear flash and after
		/// top-out, and Step and drawing skip the piece while it does.
		/// </summary>
		private int _kind, _rot, _x, _y;
		/// <summary>
		/// _lowest is the deepest row the piece has reached. Reaching a new depth resets the lock
		/// timer and the free-move count.
		/// </summary>
		private int _fall, _lockTicks, _lockMoves, _lowest;
		private double _clearAt;
		private int _dasDir, _dasTicks, _softTicks;

		public int Score { get; private set; }
		public int Lines { get; private set; }
		public int Level { get; private set; } = 1;
		public int Hold { get; private set; }
		public bool CanHold { get; private set; }
		public IReadOnlyList<int> Next { get { return _next; } }
		public bool Started { get; private set; }
		public bool Over { get; private set; }
		public double OverAt { get; private set; }
		public int PendingGarbage { get; private set; }
		/// <summary>Called with the number of junk lines a line clear sends.</summary>
		public Action<int> SendGarbage;
		/// <summary>Set when a piece locks into the stack.</summary>
		public bool Locked;

		private sealed class Particle
		{
			public Vector2 At, Speed;
			public int Kind;
			public double Born;
			public float Spin;
		}

		private sealed class Popup
		{
			public string Text;
			public Color Color;
			public double Born;
			public float Scale;
		}

		private readonly List<Particle> _particles = new List<Particle>();
		private readonly List<Popup> _popups = new List<Popup>();
		private double _shakeAt = -10.0;
		// The piece's last drop, drawn as light down its columns.
		private int _trailKind;
		private Point[] _trailCells;
		private int _trailFrom;
		private double _trailAt = -10.0;
		private double _garbageAt = -10.0;

		public TetrisField(int speed = 1)
		{
			// The speed indexes SpeedScale and SpeedLines, so it is clamped to 0..2.
			_speed = Math.Max(0, Math.Min(2, speed));
		}

		public void Start()
		{
			Array.Clear(_grid, 0, _grid.Length);
			_bag.Clear();
			_next.Clear();
			_clearing.Clear();
			_particles.Clear();
			_popups.Clear();
			Hold = 0;
			Score = 0;
			Lines = 0;
			Level = 1;
			PendingGarbage = 0;
			Over = false;
			Started = true;
			Spawn(Take());
		}

		/// <summary>Seven-bag randomiser with a short preview.</summary>
		private int Take()
		{
			// The preview is refilled to four before one is taken. Each bag is a shuffle of kinds
			// 1-7, so every run of seven draws from a fresh bag holds each kind once.
			while (_next.Count < 4)
			{
				if (_bag.Count == 0)
					_bag.AddRange(Enumerable.Range(1, 7).OrderBy(_ => _random.Next()));
				_next.Add(_bag[0]);
				_bag.RemoveAt(0);
			}
			int kind = _next[0];
			_next.RemoveAt(0);
			return kind;
		}

		private void Spawn(int kind)
		{
			_kind = kind;
			_rot = 0;
			_x = kind == 2 ? 4 : 3; // O sits on columns 4-5
			_y = 0;
			_fall = 0;
			_lockTicks = _lockMoves = 0;
			_lowest = 0;
			CanHold = true;
			// A new piece that overlaps the stack ends the game at once.
			if (Collides(_kind, _rot, _x, _y)) TopOut();
		}

		private bool Collides(int kind, int rot, int x, int y)
		{
			foreach (var c in Rotations[kind][rot])
			{
				// Walls, floor, top and the stack.
				int col = x + c.X, row = y + c.Y;
				if (col < 0 || col >= Cols || row < 0 || row >= Rows + Hidden) return true;
				if (_grid[row, col] != 0) return true;
			}
			return false;
		}

		private bool Move(int dx, int dy)
		{
			if (Collides(_kind, _rot, _x + dx, _y + dy)) return false;
			_x += dx;
			_y += dy;
			// Only sideways moves count toward lock-delay credit. Gravity and soft drops do not.
			if (dx != 0) Touched();
			return true;
		}

		private void Rotate(int dir)
		{
			if (_kind == 2) return;
			// The +4 keeps the index non-negative when turning left: (0 - 1 + 4) % 4 = 3.
			int to = (_rot + dir + 4) % 4;
			// Kick: on the spot, then sideways, then one row down.
			foreach (var kick in new[] { new[] { 0, 0 }, new[] { -1, 0 }, new[] { 1, 0 }, new[] { -2, 0 }, new[] { 2, 0 }, new[] { 0, 1 } })
			{
				// The first kick that fits wins, so turning in place is preferred, then small and
				// larger sideways shifts, and only then a one-row drop.
				if (Collides(_kind, to, _x + kick[0], _y + kick[1])) continue;
				_rot = to;
				_x += kick[0];
				_y += kick[1];
				Touched();
				SoundEngine.PlaySound(SoundID.MenuTick);
				return;
			}
		}

		/// <summary>Moving or turning off a resting surface buys time, up to a cap.</summary>
		private void Touched()
		{
			// Credit applies only while the piece rests (_lockTicks > 0). Each move gives back 15
			// of the 30 ticks, at most four times per depth. For example, 20 ticks drops to 5.
			if (_lockTicks > 0 && _lockMoves < 4)
			{
				_lockTicks = Math.Max(0, _lockTicks - 15);
				_lockMoves++;
			}
		}

		private int DropDistance()
		{
			int drop = 0;
			while (!Collides(_kind, _rot, _x, _y + drop + 1)) drop++;
			return drop;
		}

		private void HardDrop()
		{
			int drop = DropDistance();
			// The cells before they land, for the trail.
			_trailCells = Rotations[_kind][_rot].Select(c => new Point(_x + c.X, _y + c.Y)).ToArray();
			_trailFrom = drop;
			_trailKind = _kind;
			_trailAt = GameArt.Now;
			_y += drop;
			// A hard drop scores 2 per row fallen, and a soft drop scores 1.
			Score += drop * 2;
			_shakeAt = GameArt.Now;
			Lock();
		}

		private void HoldPiece()
		{
			if (!CanHold) return;
			int was = Hold;
			Hold = _kind;
			Spawn(was != 0 ? was : Take());
			// This must come after Spawn, which sets CanHold back to true. It allows one hold per
			// piece until the next lock.
			CanHold = false;
			SoundEngine.PlaySound(SoundID.MenuTick);
		}

		private void Lock()
		{
			bool allHidden = true;
			foreach (var c in Rotations[_kind][_rot])
			{
				_grid[_y + c.Y, _x + c.X] = _kind;
				// Lock-out happens only when every cell landed in the hidden rows. A piece partly
				// above the field still counts.
				allHidden &= _y + c.Y < Hidden;
			}
			Locked = true;
			if (allHidden)
			{
				TopOut();
				return;
			}
			SoundEngine.PlaySound(SoundID.Dig);

			// Find full rows and let them flash.
			_clearing.Clear();
			for (int row = 0; row < Rows + Hidden; row++)
			{
				bool full = true;
				for (int col = 0; col < Cols && full; col++) full = _grid[row, col] != 0;
				if (full) _clearing.Add(row);
			}
			// Owed garbage rises only on a lock that clears nothing. A clear cancels it first.
			if (_clearing.Count == 0)
			{
				if (PendingGarbage > 0)
				{
					RaiseGarbage(PendingGarbage);
					PendingGarbage = 0;
					if (Over) return; // the rising stack topped out
				}
				Spawn(Take());
				return;
			}

			int count = _clearing.Count;
			// The clear is scored at the level before any level-up it causes. For example, a
			// triple at level 2 scores 500 × 2 = 1000.
			Score += LinePoints[Math.Min(4, count)] * Level;
			Lines += count;
			_clearAt = GameArt.Now;
			// Clearing _kind halts piece control until FinishClear spawns the next piece.
			_kind = 0;
			// Cleared lines first cancel the garbage owed to you - the rest goes to the
			// friend as rising junk lines.
			int owed = Attack[Math.Min(4, count)];
			// For example, a four-line clear owes 4. With 3 pending, 3 are cancelled and 1 is
			// sent.
			int cancel = Math.Min(owed, PendingGarbage);
			PendingGarbage -= cancel;
			owed -= cancel;
			// With no friend connected, the leftover attack is dropped.
			if (owed > 0 && SendGarbage != null)
			{
				SendGarbage(owed);
				AddPopup(L10n.F("+{0} sent!", owed), new Color(255, 140, 120), 0.6f);
			}

			foreach (int row in _clearing)
				for (int col = 0; col < Cols; col++)
					for (int i = 0; i < 2; i++)
						_particles.Add(new Particle
					{
						At = new Vector2(col + 0.5f, row - Hidden + 0.5f),
						Speed = new Vector2(((float)_random.NextDouble() * 2 - 1) * 5, -((float)_random.NextDouble() * 6 + 2)),
						Kind = _grid[row, col],
						Born = GameArt.Now,
						Spin = (float)_random.NextDouble() * 8 - 4,
					});
			if (count == 4)
			{
				AddPopup("TETRIS!", new Color(255, 214, 80), 1.1f);
				SoundEngine.PlaySound(SoundID.Item4);
			}
			else
			{
				AddPopup(count == 2 ? L10n.T("tetris::Double")
					: count == 1 ? L10n.T("Single") : L10n.T("Triple"), Color.White, 0.75f);
				SoundEngine.PlaySound(SoundID.Item37);
			}
			// For example, at speed 2 (6 lines per level), 13 lines gives level 3. Level is only
			// raised here, never lowered.
			int level = 1 + Lines / LinesPerLevel;
			if (level > Level)
			{
				Level = level;
				AddPopup(L10n.F("Level {0}", Level), new Color(140, 220, 255), 0.85f);
			}
		}

		/// <summary>After the clear animation the flashed rows go and gravity takes the rest.</summary>
		private void FinishClear()
		{
			// Rows go top first. Removing a row shifts only the rows above it, so rows still to be
			// removed below keep their index. In the other order, a shifted row would be removed
			// by mistake.
			foreach (int row in _clearing.OrderBy(r => r))
			{
				for (int r = row; r > 0; r--)
					for (int col = 0; col < Cols; col++)
						_grid[r, col] = _grid[r - 1, col];
				for (int col = 0; col < Cols; col++) _grid[0, col] = 0;
			}
			_clearing.Clear();
			Spawn(Take());
		}

		/// <summary>Lines arriving from the other side of a duel.</summary>
		public void AddGarbage(int lines)
		{
			if (Over || lines <= 0) return;
			// Banked garbage is capped at a full field.
			PendingGarbage = Math.Min(Rows, PendingGarbage + lines);
			SoundEngine.PlaySound(SoundID.Item10);
		}

		/// <summary>Push the whole field up and add a row with one hole for every owed line.</summary>
		private void RaiseGarbage(int lines)
		{
			// The cap keeps the shift and fill loops inside the 22-row grid.
			lines = Math.Min(lines, Rows + Hidden);
			// Blocks pushed off the top end the game.
			for (int row = 0; row < lines; row++)
				for (int col = 0; col < Cols; col++)
					if (_grid[row, col] != 0) TopOut();
			for (int row = 0; row < Rows + Hidden - lines; row++)
				for (int col = 0; col < Cols; col++)
					_grid[row, col] = _grid[row + lines, col];
			// All rows raised in one batch share the same hole column.
			int hole = _random.Next(Cols);
			for (int row = Rows + Hidden - lines; row < Rows + Hidden; row++)
				for (int col = 0; col < Cols; col++)
					_grid[row, col] = col == hole ? 0 : 8;
			_garbageAt = GameArt.Now;
			_shakeAt = GameArt.Now;
			SoundEngine.PlaySound(SoundID.Item14);
		}

		private void TopOut()
		{
			if (Over) return;
			Over = true;
			OverAt = GameArt.Now;
			_kind = 0;
		}

		private void AddPopup(string text, Color color, float scale)
		{
			_popups.Add(new Popup { Text = text, Color = color, Born = GameArt.Now, Scale = scale });
		}

		private static bool Down(KeyboardState keys, params Keys[] any) { return any.Any(keys.IsKeyDown); }
		private static bool Pressed(KeyboardState keys, KeyboardState before, params Keys[] any)
		{
			return any.Any(k => keys.IsKeyDown(k) && !before.IsKeyDown(k));
		}

		/// <summary>With <paramref name="input"/> false the keys are ignored while gravity and locking go on.</summary>
		public void Step(KeyboardState keys, KeyboardState before, bool input)
		{
			if (!Started || Over) return;
			if (_clearing.Count > 0)
			{
				// 0.32 s matches the flash length used in DrawWell.
				if (GameArt.Now - _clearAt > 0.32) FinishClear();
				return;
			}
			if (_kind == 0) return; // no piece in play

			if (input)
			{
				// The piece is locked, so nothing else may act on it this frame.
				if (Pressed(keys, before, Keys.Space)) { HardDrop(); return; }
				if (Pressed(keys, before, Keys.C, Keys.LeftShift, Keys.RightShift)) HoldPiece();
				// A hold can spawn into the stack and top out, which leaves no piece.
				if (_kind == 0) return;
				if (Pressed(keys, before, Keys.Up, Keys.W, Keys.X)) Rotate(1);
				if (Pressed(keys, before, Keys.Z, Keys.Q)) Rotate(-1);

				// DAS: one step on the first frame, then after ten frames one every other frame.
				int dir = (Down(keys, Keys.Left, Keys.A) ? -1 : 0) + (Down(keys, Keys.Right, Keys.D) ? 1 : 0);
				if (dir != _dasDir)
				{
					_dasDir = dir;
					_dasTicks = 0;
					if (dir != 0) Move(dir, 0);
				}
				else if (dir != 0 && ++_dasTicks >= Cols && (_dasTicks - Cols) % 2 == 0)
				{
					Move(dir, 0);
				}
				bool soft = Down(keys, Keys.Down, Keys.S);
				// A soft drop moves one row every second frame and restarts the gravity count.
				if (soft && ++_softTicks % 2 == 0 && Move(0, 1)) { Score += 1; _fall = 0; }
				if (!soft) _softTicks = 0;
			}

			// Frames per row = round(Gravity × scale), at least 1. Level 1 at speed 0 gives 30 ×
			// 1.7 = 51. Level 18 and above use the last entry: at speed 0, round(1.7) = 2.
			if (++_fall >= Math.Max(1, (int)Math.Round(Gravity[Math.Min(Level - 1, Gravity.Length - 1)] * SpeedScale[_speed])))
			{
				_fall = 0;
				Move(0, 1);
			}

			// Lock delay: a few free moves per resting spell, then it sets.
			if (_y > _lowest) { _lowest = _y; _lockTicks = 0; _lockMoves = 0; }
			// The piece locks after 30 frames of resting, minus any credit bought back.
			if (Collides(_kind, _rot, _x, _y + 1) && ++_lockTicks >= 30) Lock();
		}

		/// <summary>Visible rows (0-19, top first) of kind ids with the piece in it.</summary>
		public int[,] VisibleKinds()
		{
			var to = new int[Rows, Cols];
			for (int row = 0; row < Rows; row++)
				for (int col = 0; col < Cols; col++)
					to[row, col] = _grid[row + Hidden, col];
			// During a clear or after the game ends, only the stack is returned.
			if (!Over && _kind != 0 && _clearing.Count == 0)
				foreach (var c in Rotations[_kind][_rot])
				{
					int rv = _y + c.Y - Hidden;
					if (rv >= 0 && rv < Rows && _x + c.X >= 0 && _x + c.X < Cols) to[rv, _x + c.X] = _kind;
				}
			return to;
		}

		/// <summary>The block tile for a piece kind.</summary>
		public static ushort TileOf(int kind) { return Tiles[kind]; }

		/// <summary>Bit mask per visible row, two bytes each — the picture a spectator sees.</summary>
		public byte[] Snapshot()
		{
			// Two bytes per row, 40 bytes in all. The low byte holds columns 0-7 and the high byte
			// holds columns 8-9, with row 0 as the top visible row.
			var rows = new byte[Rows * 2];
			for (int row = 0; row < Rows; row++)
			{
				int bits = 0;
				for (int col = 0; col < Cols; col++) if (_grid[row + Hidden, col] != 0) bits |= 1 << col;
				rows[row * 2] = (byte)(bits & 0xff);
				rows[row * 2 + 1] = (byte)(bits >> 8);
			}
			return rows;
		}

		/// <summary>One tetromino block — drawn with its tile, or as a flat square of its colour if that fails.</summary>
		public static void Block(SpriteBatch sb, int kind, Rectangle r, float alpha)
		{
			// Kinds 1-8 are drawn, and anything else draws nothing.
			if (kind <= 0 || kind >= Tiles.Length) return;
			int tile = Tiles[kind];
			try
			{
				Main.instance.LoadTiles(tile);
				sb.Draw(TextureAssets.Tile[tile].Value, r, new Rectangle(162, 54, 16, 16), Color.White * alpha);
			}
			catch { sb.Draw(TextureAssets.MagicPixel.Value, r, new Rectangle(0, 0, 1, 1), Glow[kind] * alpha); }
		}

		/// <summary>A tetromino drawn small and centered in a preview area.</summary>
		public static void MiniPiece(SpriteBatch sb, int kind, Rectangle area, int cell, float alpha)
		{
			if (kind < 1 || kind > 7) return;
			var cells = Rotations[kind][0];
			int left = cells.Min(c => c.X), top = cells.Min(c => c.Y);
			int w = (cells.Max(c => c.X) - left + 1) * cell, h = (cells.Max(c => c.Y) - top + 1) * cell;
			int x0 = area.X + (area.Width - w) / 2, y0 = area.Y + (area.Height - h) / 2;
			GameArt.Sharp(sb);
			foreach (var c in cells)
				Block(sb, kind, new Rectangle(x0 + (c.X - left) * cell, y0 + (c.Y - top) * cell, cell, cell), alpha);
			GameArt.Smooth(sb);
		}

		/// <summary>The well's backdrop - a gradient with its grid faint over it.</summary>
		private static void Backdrop(SpriteBatch sb, Rectangle well, int cell)
		{
			GameArt.Gradient(sb, well, new Color(18, 20, 44), new Color(30, 26, 60));
			for (int col = 1; col < Cols; col++)
				MusicDrawing.Fill(sb, new Rectangle(well.X + col * cell, well.Y, 1, well.Height), Color.White * 0.04f);
			for (int row = 1; row < Rows; row++)
				MusicDrawing.Fill(sb, new Rectangle(well.X, well.Y + row * cell, well.Width, 1), Color.White * 0.04f);
		}

		/// <summary>A friend's field, dimly and without the piece in it; null before the first snapshot.</summary>
		public static void DrawSnapshot(SpriteBatch sb, byte[] rows, Rectangle well, int cell, bool out_)
		{
			Backdrop(sb, well, cell);
			if (rows == null) return;
			GameArt.Sharp(sb);
			for (int row = 0; row < Rows; row++)
			{
				// rows must hold at least 40 bytes, as Snapshot produces.
				int bits = rows[row * 2] | (rows[row * 2 + 1] << 8);
				for (int col = 0; col < Cols; col++)
					if ((bits & (1 << col)) != 0)
						Block(sb, out_ ? 8 : 6,
							new Rectangle(well.X + col * cell, well.Y + row * cell, cell, cell),
							out_ ? 0.5f : 0.9f);
			}
			GameArt.Smooth(sb);
		}

		public void DrawWell(SpriteBatch sb, Rectangle well, int cell)
		{
			// Rows here are grid rows, so the hidden rows fall above the well.
			Func<int, int, Rectangle> cellAt = (col, row) => new Rectangle(well.X + col * cell, well.Y + (row - Hidden) * cell, cell, cell);
			double now = GameArt.Now;
			// The field jolts when the piece lands or a stack rises.
			float shake = 1f - GameArt.Clamp01(((now - _shakeAt) / 0.18));
			well = new Rectangle(well.X, well.Y + (int)(shake * 3f), well.Width, well.Height);
			Backdrop(sb, well, cell);

			// The drop, where the piece fell from.
			float trail = 1f - GameArt.Clamp01((now - _trailAt) / 0.22);
			if (trail > 0f && _trailCells != null)
				foreach (var c in _trailCells)
				{
					// The trail is clipped to the visible rows.
					int top = Math.Max(Hidden, c.Y);
					int bottom = c.Y + _trailFrom;
					if (bottom >= top)
					{
						var col = cellAt(c.X, top);
						GameArt.Gradient(sb, new Rectangle(col.X + 2, col.Y, col.Width - 4, (bottom - top + 1) * cell),
							Color.Transparent, Glow[_trailKind] * 0.35f * trail);
					}
				}

			// When the game is lost the stack dims from the bottom up.
			bool out_ = Over;
			float drain = out_ ? GameArt.Clamp01((float)((now - OverAt) / 0.9f)) : 0f;

			GameArt.Sharp(sb);
			for (int row = Hidden; row < Rows + Hidden; row++)
			{
				bool flashing = _clearing.Contains(row);
				for (int col = 0; col < Cols; col++)
				{
					int kind = _grid[row, col];
					if (kind == 0) continue;
					var r = cellAt(col, row);
					if (flashing)
					{
						float t = GameArt.Clamp01((now - _clearAt) / 0.32);
						// The inset starts after 40% of the flash and grows to half a cell per
						// side, so the block shrinks to nothing by the end.
						int inset = (int)(cell * 0.5f * GameArt.EaseOut((Math.Max(0f, t - 0.4f)) / 0.6f));
						r.Inflate(-inset, -inset);
					}
					// The rows count from the bottom. After 0.45 s, the bottom 10 rows are dimmed,
					// and all 20 are dimmed at 0.9 s.
					bool drained = drain > 0f && (Rows + Hidden - 1 - row) < drain * Rows;
					Block(sb, kind, r, drained ? 0.35f : 1f);
				}
			}

			// Ghost, then the piece.
			if (!out_ && !Over && _kind != 0)
			{
				int drop = DropDistance();
				foreach (var c in Rotations[_kind][_rot])
				{
					// A ghost at drop 0 would sit under the piece, so it is skipped.
					if (_y + c.Y + drop < Hidden || drop <= 0) continue;
					Block(sb, _kind, cellAt(_x + c.X, _y + c.Y + drop), 0.22f);
				}
				foreach (var c in Rotations[_kind][_rot])
				{
					if (_y + c.Y < Hidden) continue; // its top cells are still off the top
					Block(sb, _kind, cellAt(_x + c.X, _y + c.Y), 1f);
				}
			}

			// Particles.
			for (int i = _particles.Count - 1; i >= 0; i--)
			{
				var p = _particles[i];
				float age = (float)(now - p.Born);
				if (age > 0.9f) { _particles.RemoveAt(i); continue; }
				// Positions are in cell units with visible row 0 at the top. They are turned into
				// pixels below.
				var pos = p.At + p.Speed * age + new Vector2(0, 14) * age * age; // gravity on the spray
				// The clamp keeps the index within Tiles.
				int tile = Tiles[Math.Max(1, Math.Min(8, p.Kind))];
				Main.instance.LoadTiles(tile);
				float size = cell * 0.45f * (1f - age / 0.9f);
				sb.Draw(TextureAssets.Tile[tile].Value,
					new Vector2(well.X + pos.X * cell, well.Y + pos.Y * cell),
					new Rectangle(162, 54, 16, 16), Color.White * (1f - age / 0.9f),
					p.Spin * age, new Vector2(8, 8), size / 16f, SpriteEffects.None, 0f);
			}
			GameArt.Smooth(sb);

			// The clear itself, drawn over the blocks being taken apart.
			foreach (int row in _clearing)
			{
				float t = GameArt.Clamp01((now - _clearAt) / 0.32);
				MusicDrawing.Fill(sb, new Rectangle(well.X, well.Y + (row - Hidden) * cell, well.Width, cell), Color.White * (0.7f * (1 - t)));
			}
			// Garbage at the bottom edge the instant it lands.
			float garbage = 1f - GameArt.Clamp01((float)((now - _garbageAt) / 0.4f));
			if (garbage > 0f)
				GameArt.Gradient(sb, new Rectangle(well.X, well.Bottom - well.Height / 3, well.Width, well.Height / 3),
					Color.Transparent, new Color(255, 70, 70) * 0.35f * garbage);

			for (int i = _popups.Count - 1; i >= 0; i--)
			{
				var p = _popups[i];
				float age = (float)(now - p.Born);
				if (age > 1.3f) { _popups.RemoveAt(i); continue; }
				// The size is scaled against a 22-pixel cell.
				float scale = p.Scale * GameArt.EaseBack(GameArt.Clamp01(age / 0.25f)) * 0.7f * (cell / 22f);
				float fade = 1f - GameArt.Clamp01((age - 0.9f) / 0.4f);
				var size = FontAssets.DeathText.Value.MeasureString(p.Text) * scale;
				// Older popups stack one line higher per entry, with the newest lowest.
				var at = new Vector2(well.Center.X - size.X / 2f, well.Y + well.Height * 0.38f - age * 30f + (i - (_popups.Count - 1)) * size.Y);
				Terraria.Utils.DrawBorderStringBig(sb, p.Text, at, p.Color * fade, scale,
					0f, 0f, -1);
			}
		}

		/// <summary>Junk owed to you by the other side: height = the debt, capped at the bar's height.</summary>
		public void DrawGarbageBar(SpriteBatch sb, Rectangle bar, int cell)
		{
			MusicDrawing.Fill(sb, bar, Color.Black * 0.4f);
			// Each pending line is drawn one cell tall.
			int height = Math.Min(bar.Height, PendingGarbage * cell);
			if (height > 0)
			{
				float pulse = 0.75f + 0.25f * GameArt.Pulse(0.6);
				MusicDrawing.Fill(sb, new Rectangle(bar.X, bar.Bottom - height, bar.Width, height),
					new Color(255, 80, 80) * pulse);
			}
		}
	}
}
