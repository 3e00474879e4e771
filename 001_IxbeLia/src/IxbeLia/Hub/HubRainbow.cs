using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Items;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameContent;
using Terraria.ID;
using FileShare = IxbeLia.Sharing.FileShare;

namespace IxbeLia.Hub
{
	// The rainbow font page: draw your own rainbow character, set it, and use it. The rainbows are the
	// game's own (projectile 251), one per thing drawn: a straight line is a chain of rainbows along it,
	// a curve comes out as one. Every stroke can be moved, bent, resized, mirrored, copied; everything
	// is undoable and shows up in the code, and your font saves all by itself the moment you change it.
	static class HubRainbow
	{
		// The editing area: 200 units a side, so a letter fills it; one pixel a step, with the snap off
		const float Half = 100f;      // units from the middle to the edge of the area
		const float Grid = 5f;        // the grid the snap uses
		const int RainbowProjectile = 251;

		static RainbowGlyph _glyph;        // what's being edited
		static int _loadedVersion = -1;    // so we reload only when something else changed the font

		static Tool _tool = Tool.Pencil;
		static View _view = View.Game;
		static bool _snap = true;
		static char _char = 'A';

		// what's done, and what comes back with the other key
		static readonly List<RainbowGlyph> _undo = new List<RainbowGlyph>();
		static readonly List<RainbowGlyph> _redo = new List<RainbowGlyph>();

		// what's selected, by index of where it is
		static readonly HashSet<int> _sel = new HashSet<int>();
		static List<RainbowShape> _copied = new List<RainbowShape>();

		// the mouse's hold, on the editing area
		static bool _wasDown, _dragging;
		static Vector2 _dragStart;                         // where the hold began (units)
		static Dictionary<int, RainbowShape> _dragOriginals; // the strokes as they were, when you grabbed
		static List<RainbowGlyph> _redoKept = new List<RainbowGlyph>(); // what redo held, when you grabbed
		static int _handle = -2;           // which thing of the selected stroke: -1 the stroke, -2 nothing, else an index
		static bool _boxing;

		// the arc's second hold: after the two ends come the bend, by moving to it
		static bool _bending;
		static Vector2 _arcA, _arcB;

		// the pencil, fitted as it's held
		static List<Vector2> _ink;
		static List<RainbowShape> _inkShapes = new List<RainbowShape>();

		// the font, as text
		static string _newChar = "";
		static bool _codeOpen;
		static HubTextArea _code;
		static string _codeShown;        // the code as it is right now, to tell yours apart from the keys'
		static string _codeError;        // why the code isn't applied, if it isn't
		static bool _codeDirty;          // the code isn't applied yet

		// what the code is coloured up as
		static readonly Color TagColor = new Color(110, 170, 255);
		static readonly Color AttributeColor = new Color(255, 214, 110);
		static readonly Color ValueColor = new Color(140, 230, 140);
		static readonly Color NumberColor = new Color(255, 160, 120);
		static readonly Color MarkColor = new Color(150, 150, 175);

		// the keys as they were last frame, for the shortcuts
		static KeyboardState _oldKeys;

		// the pencil lets the hand slip a little and still comes out a straight line or a circle
		const float LineTolerance = 2.5f;   // units
		const float ArcTolerance = 3f;      // units

		static HubTheme Theme => HubTheme.Current;

		enum Tool
		{
			Select,     // choose the strokes: click one, box several (shift adds), then drag them
			Pencil,     // draw freely: while you draw it becomes the lines and arcs closest to your hand
			Line,       // drag from one end to the other
			Arc,        // drag end to end, then bend it by moving to it (click when it's right)
			Circle,     // drag from the middle out
			Dot,        // one rainbow: click, or drag to give it a direction
			Erase       // click a stroke, or drag across them
		}

		enum View
		{
			Game,       // the rainbows themselves, as they'll look in the world
			Strokes,    // the shapes, as you decided them
			Both        // the rainbows with the strokes over them, to see exactly what's what
		}

		#region Drawing

		public static int Draw(SpriteBatch sb, int x, int y, int width)
		{
			int startY = y;

			Load();

			y = Header(sb, x, y, width);
			y = Toolbar(sb, x, y, width);

			// The editing area takes the square it's best off with, beside the settings; the text you
			// can try it with is under it.
			int side = Math.Max(260, Math.Min(360, width / 3));
			int columnHeight = ClientHub.PageViewHeight - 46 - 44 - 16;
			// A width of 1000 gives a side of 333, so the area is at most 655 wide, then capped by
			// the height and by 440.
			int area = Math.Max(220, Math.Min(440, Math.Min(width - side - 12, columnHeight)));

			Rectangle canvas = new Rectangle(x, y, area, area);
			Canvas(sb, canvas);

			int under = TryRow(sb, x, canvas.Bottom + 8, area);

			int sideX = canvas.Right + 12;
			int sideWidth = x + width - sideX;
			int scrolled = _codeOpen
				? Code(sb, sideX, y, sideWidth, under - y)
				: Side(sb, sideX, y, sideWidth);

			y = Math.Max(under, scrolled) + 12;
			y = DrawCharacters(sb, x, y, width);

			return y + 8 - startY;
		}

		#endregion Drawing

		#region Shelf

		static void Load()
		{
			// Reload only when a different letter (or a different font) is being edited: while you are
			// working on this one, what's here is ahead of the font, not behind it.
			if (_glyph != null && _glyph.Char == _char && (_loadedVersion == RainbowFont.Version || _codeDirty))
				return;

			// Undo, redo and the picking belong to one letter. A reload of the same letter keeps
			// them.
			if (_glyph == null || _glyph.Char != _char)
			{
				_undo.Clear();
				_redo.Clear();
				_sel.Clear();
				_bending = _dragging = false;
				_ink = null;
				_codeDirty = false;
			}

			RainbowGlyph found = RainbowFont.Get(_char)?.Clone();

			if (found == null)
			{
				found = new RainbowGlyph();
				found.Char = _char;
			}

			_glyph = found;
			// A kept picking only holds strokes the letter still has.
			_sel.RemoveWhere(i => i >= _glyph.Shapes.Count);
			// Set again, so the glyph being edited always carries the letter chosen, whatever the
			// font gave back.
			_glyph.Char = _char;
			_loadedVersion = RainbowFont.Version;
		}

		static int Header(SpriteBatch sb, int x, int y, int width)
		{
			Rectangle row = new Rectangle(x, y, width, 44);
			HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);

			HubIcon.Item(ItemID.RainbowGun).Draw(sb, new Rectangle(row.X + 10, row.Y + 8, 28, 28), Color.White, 1.5f, 0f);
			HubKit.Text(sb, "Rainbow Font Maker", row.X + 46, row.Y + 13, Color.White, 0.85f);

			// The sharing buttons, from the right.
			int buttonX = row.Right - 8;

			// Laid out from the right, so the first in the list is the rightmost button.
			foreach ((string caption, int item, string tip, Action go) in new (string, int, string, Action)[]
			{
				("Export", ItemID.Book, "Saves the whole font (yours and the built-in letters) as a RainbowLetters XML file.", ExportFile),
				("Import", ItemID.Book, "Adds the letters of a RainbowLetters XML file to yours.", ImportFile),
				("Copy", ItemID.Paintbrush, "Copies the whole font as text, to paste anywhere (or in a friend's Paste).", () => CopyText(RainbowFont.Export(), "The rainbow font is copied.")),
				("Paste", ItemID.Paintbrush, "Adds the letters from text you copied (RainbowLetters XML).", PasteText),
				("Send font", ItemID.RainbowRod, "Sends your letters in the chat (the whole font when you have none of your own): whoever gets them picks which to add.", SendFont),
				("Send letter", ItemID.RainbowRod, "Sends this letter in the chat: whoever gets it can add it to their font.", SendLetter)
			})
			{
				int w = (int)HubKit.Measure(L10n.T(caption), 0.76f) + 44;
				Rectangle r = new Rectangle(buttonX - w, row.Y + 7, w, 30);

				if (HubKit.Button(sb, "rbf:" + caption, r, caption, Theme.Slot, tip, true, HubIcon.Item(item)))
					go();

				buttonX = r.X - 6;
			}

			return row.Bottom + 10;
		}

		// The letters there are, yours too (the built-in ones can be changed and left), and a field to
		// make a new one.
		static int DrawCharacters(SpriteBatch sb, int x, int y, int width)
		{
			HubKit.Text(sb, "Characters", x, y + 6, Theme.Muted, 0.72f);

			int newWidth = Math.Min(220, width / 3);
			_newChar = HubKit.Field(sb, "rbf:new", new Rectangle(x + width - newWidth - 80, y, newWidth, 30), _newChar, "New symbol: type one...", 1);

			bool addable = !string.IsNullOrEmpty(_newChar) && !char.IsWhiteSpace(_newChar[0]);

			if (HubKit.Button(sb, "rbf:add", new Rectangle(x + width - 74, y, 74, 30), "Add", new Color(60, 140, 80), "Makes a letter for it (or opens the one there is).", addable))
			{
				_char = _newChar[0];
				_newChar = "";
				_codeDirty = false;
				Load();
			}

			HubKit.RawText(sb, L10n.T("Green dot: yours."), x + 90, y + 8, Theme.Muted * 0.8f, 0.6f, width - newWidth - 180);

			y += 38;

			List<char> all = RainbowFont.Characters;

			// Keeps a cell for a letter just opened that the font has nothing for yet.
			if (!all.Contains(_char))
				all.Add(_char);

			// Cells are 50 pixels apart (46 drawn, 4 of gap): a 496-pixel width holds 10 to a row.
			int per = Math.Max(1, (width + 4) / 50);

			for (int n = 0; n < all.Count; n++)
			{
				char c = all[n];
				Rectangle cell = new Rectangle(x + n % per * 50, y + n / per * 50, 46, 46);
				bool current = c == _char;
				bool hover = HubInput.In(cell);

				HubKit.Box(sb, cell, (current ? Color.Lerp(Theme.Slot, Theme.Accent, 0.45f) : hover ? Theme.CardHover : Theme.Card) * HubPrefs.Opacity);

				// A mark for the ones that are yours; the rest are the game's own and won't be taken from you.
				RainbowGlyph picture = c == _char ? _glyph : RainbowFont.Get(c);

				if (picture != null && picture.Shapes.Count > 0)
					DrawStrokes(sb, picture.Shapes, new Vector2(cell.Center.X, cell.Y + 17), 0.13f, 1.2f);

				string label = c.ToString();

				HubKit.RawText(sb, label, cell.Center.X - HubKit.Measure(label, 0.72f) / 2f, cell.Bottom - 19, Color.White, 0.72f);

				if (RainbowFont.IsMine(c))
					HubKit.Fill(sb, new Rectangle(cell.Right - 8, cell.Y + 4, 5, 5), Theme.On);

				if (hover)
				{
					if (HubInput.Hover("rbf:char:" + (int)c, "'" + c + "'  " + (RainbowFont.IsMine(c) ? L10n.T("yours") : L10n.T("built-in"))))
					{
						_char = c;
						_codeDirty = false;
						Load();
						HubInput.Consume();
					}
				}
			}

			// The rows are rounded up: 11 letters at 10 to a row take two rows.
			return y + (all.Count + per - 1) / per * 50;
		}

		static int Toolbar(SpriteBatch sb, int x, int y, int width)
		{
			(Tool tool, int item, string tip)[] tools =
			{
				(Tool.Select, ItemID.Wrench, "Select: click or box strokes (Shift adds).\nDrag to move them; a lone stroke's handles reshape it.\nArrows nudge, Delete removes, Ctrl+D duplicates,\nCtrl+C / Ctrl+V copy and paste, Ctrl+A picks all."),
				(Tool.Pencil, ItemID.Paintbrush, "Pencil: draw freely.\nWhile you draw it becomes the lines and arcs closest to your hand."),
				(Tool.Line, ItemID.Ruler, "Line: drag from one end to the other."),
				(Tool.Arc, ItemID.Sickle, "Arc: drag from one end to the other,\nthen move the mouse to bend it and click."),
				(Tool.Circle, ItemID.BandofRegeneration, "Circle: drag from the middle out."),
				(Tool.Dot, ItemID.FallenStar, "Dot: click to place one rainbow (drag to aim it)."),
				(Tool.Erase, ItemID.PaintScraper, "Erase: click a stroke, or drag across strokes, to take them out.")
			};

			int atX = x;

			foreach ((Tool tool, int item, string tip) in tools)
			{
				if (HubKit.IconButton(sb, "rbf:tool:" + tool, new Rectangle(atX, y, 36, 36), HubIcon.Item(item), tip, _tool == tool))
				{
					_tool = tool;
					// Changing tool ends whatever the old one had under way.
					Cancel();
				}

				atX += 40;
			}

			atX += 10;

			if (HubKit.IconButton(sb, "rbf:snap", new Rectangle(atX, y, 36, 36), HubIcon.Item(ItemID.WireCutter), "Snap to the grid (every " + (int)Grid + " units): " + (_snap ? "on" : "off") + ".", _snap))
				_snap = !_snap;

			atX += 40;

			string showing = _view == View.Game ? "View: as in the game (the real rainbows). Click: strokes."
				: _view == View.Strokes ? "View: strokes only. Click: both."
				: "View: the rainbows with the strokes over them. Click: as in the game.";

			if (HubKit.IconButton(sb, "rbf:view", new Rectangle(atX, y, 36, 36), HubIcon.Item(_view == View.Strokes ? ItemID.Ruler : ItemID.RainbowRod), showing, _view != View.Strokes))
				_view = (View)(((int)_view + 1) % 3);

			atX += 40;

			if (HubKit.IconButton(sb, "rbf:code", new Rectangle(atX, y, 36, 36), HubIcon.Item(ItemID.Book), _codeOpen ? "Back to the actions." : "Code: the letter as XML, colored,\nbeside the canvas, which shows it live.", _codeOpen))
			{
				_codeOpen = !_codeOpen;

				// Code that isn't applied isn't kept: the saved letter is read again, and the area refilled.
				if (_codeDirty)
				{
					_loadedVersion = -1;
					_codeShown = null;
				}

				_codeDirty = false;
			}

			// Undo and redo, at the right.
			int buttonX = x + width;

			if (HubKit.Button(sb, "rbf:redo", new Rectangle(buttonX - 80, y + 3, 80, 30), "Redo", Theme.Slot, "Ctrl+Y", _redo.Count > 0))
				Redo();

			if (HubKit.Button(sb, "rbf:undo", new Rectangle(buttonX - 166, y + 3, 80, 30), "Undo", Theme.Slot, "Ctrl+Z", _undo.Count > 0))
				Undo();

			return y + 46;
		}

		// The side of the picture: what it is, and what can be done with it.
		static int Side(SpriteBatch sb, int x, int y, int width)
		{
			bool mine = RainbowFont.IsMine(_char);
			int rainbows = RainbowFont.Points(_glyph, false).Count;

			Rectangle card = new Rectangle(x, y, width, 104);
			HubKit.Box(sb, card, Theme.Card * HubPrefs.Opacity);
			HubKit.Text(sb, "'" + _char + "'", card.X + 12, card.Y + 8, Color.White, 1.1f);
			HubKit.Chip(sb, _codeDirty ? "Not applied" : mine ? "Yours" : RainbowFont.HasBuiltIn(_char) ? "Built-in" : "New", card.X + 58, card.Y + 10, _codeDirty ? new Color(170, 120, 40) : mine ? new Color(60, 140, 80) : Theme.Slot, Color.White, 0.66f, false);
			HubKit.RawText(sb, _glyph.Shapes.Count + " " + L10n.T("strokes") + ", " + rainbows + " " + L10n.T("rainbows"), card.X + 12, card.Y + 38, Theme.Muted, 0.66f, width - 24);
			HubKit.RawText(sb, Describe(), card.X + 12, card.Y + 58, new Color(150, 200, 255), 0.62f, width - 24);
			HubKit.RawText(sb, Hint(), card.X + 12, card.Y + 78, new Color(255, 214, 110), 0.62f, width - 24);

			y = card.Bottom + 8;

			int half = (width - 6) / 2;
			bool any = _glyph.Shapes.Count > 0;
			string what = _sel.Count > 0 ? "the selected strokes" : "the whole letter";

			if (HubKit.Button(sb, "rbf:mirrorx", new Rectangle(x, y, half, 30), "Flip sideways", Theme.Slot, "Mirrors " + what + " left to right.", any))
				Edit(() => Mirror(true));

			if (HubKit.Button(sb, "rbf:mirrory", new Rectangle(x + half + 6, y, half, 30), "Flip up-down", Theme.Slot, "Mirrors " + what + " upside down.", any))
				Edit(() => Mirror(false));

			y += 36;

			// Centered Sideways. The up-down middle isn't touched, and the width (how close the letter
			// that follows comes) stays.
			if (HubKit.Button(sb, "rbf:center", new Rectangle(x, y, half, 30), "Center", Theme.Slot, "Moves the letter to the middle, sideways (up and down stays).", any))
				Edit(CenterSideways);

			bool picked = _sel.Count > 0;

			if (HubKit.Button(sb, "rbf:clear", new Rectangle(x + half + 6, y, half, 30), picked ? "Delete" : "Clear", new Color(150, 58, 58), picked ? "Takes out the selected strokes (Delete)." : "Takes every stroke out (Undo brings them back).", any))
			{
				if (picked)
					DeleteSelected();
				else
					Edit(() => _glyph.Shapes.Clear());
			}

			y += 36;

			// How close the next letter comes. Somewhere between the width of a thin letter and a full cap.
			HubKit.RawText(sb, L10n.T("Width in text") + ": " + (int)_glyph.Advance, x, y + 7, Color.White, 0.7f, width - 70);

			if (HubKit.Button(sb, "rbf:narrow", new Rectangle(x + width - 64, y, 30, 30), "-", Theme.Slot, "Narrower (the next letter comes closer)."))
				Edit(() => _glyph.Advance = Math.Max(20f, _glyph.Advance - 10f));

			if (HubKit.Button(sb, "rbf:wider", new Rectangle(x + width - 30, y, 30, 30), "+", Theme.Slot, "Wider."))
				Edit(() => _glyph.Advance = Math.Min(400f, _glyph.Advance + 10f));

			y += 36;

			if (RainbowFont.HasBuiltIn(_char) && mine)
			{
				if (HubKit.Button(sb, "rbf:reset", new Rectangle(x, y, width, 30), "Back to the built-in one", Theme.Slot, "Drops your version of this letter."))
				{
					RainbowFont.Forget(_char);
					_undo.Clear();
					_redo.Clear();
					_codeDirty = false;
					Load();
				}

				y += 36;
			}
			else if (!RainbowFont.HasBuiltIn(_char) && mine)
			{
				if (HubKit.Button(sb, "rbf:remove", new Rectangle(x, y, width, 30), "Remove this symbol", new Color(150, 58, 58), "Drops this letter from your font."))
				{
					RainbowFont.Forget(_char);
					_char = 'A';
					_codeDirty = false;
					Load();
				}

				y += 36;
			}

			// Writes it in the world with the real rainbows, over you.
			bool inWorld = !Main.gameMenu;

			// Not while the code is unapplied, so the world always gets the saved letter and not
			// the half-typed one.
			if (HubKit.Button(sb, "rbf:drawone", new Rectangle(x, y, width, 30), "Write it in the world", new Color(150, 60, 160), inWorld ? "Writes this letter over you with real rainbows." : "Join a world first.", inWorld && any && !RainbowText.Drawing && !_codeDirty, HubIcon.Item(ItemID.RainbowGun)))
				RainbowText.Draw(_char.ToString());

			return y + 36;
		}

		// A try, for a string of letters.
		static string _try = "";

		static int TryRow(SpriteBatch sb, int x, int y, int width)
		{
			bool inMenu = !Main.gameMenu;
			int buttonWidth = 150;

			_try = HubKit.Field(sb, "rbf:try", new Rectangle(x, y, width - buttonWidth - 6, 30), _try, "Try some text...", 60, HubIcon.Item(ItemID.RainbowGun));

			if (HubKit.Button(sb, "rbf:drawtext", new Rectangle(x + width - buttonWidth, y, buttonWidth, 30), "Write it", new Color(150, 60, 160), inMenu ? "Writes the text over you, with your letters (.rainbow)." : "Join a world first.", inMenu && _try.Trim().Length > 0 && !RainbowText.Drawing, HubIcon.Item(ItemID.RainbowGun)))
				RainbowText.Draw(_try);

			return y + 36;
		}

		static string Describe()
		{
			string N(float v) => ((int)Math.Round(v)).ToString();
			string Deg(float r) => ((int)Math.Round(r * 180f / Math.PI)).ToString() + "°";

			if (_sel.Count == 0)
				return L10n.T("Nothing selected.");

			if (_sel.Count > 1)
				return _sel.Count + " " + L10n.T("strokes selected.");

			RainbowShape s = _glyph.Shapes[_sel.First()];

			switch (s.Kind)
			{
				case RainbowShape.ShapeKind.Line:
					return L10n.T("Line") + " " + N(s.A.X) + "," + N(s.A.Y) + " → " + N(s.B.X) + "," + N(s.B.Y);
				case RainbowShape.ShapeKind.Arc:
					return L10n.T("Arc") + " " + N(s.A.X) + "," + N(s.A.Y) + "  r " + N(s.Radius) + "  " + Deg(s.Start) + " → " + Deg(s.End);
				default:
					return L10n.T("rainbow::Dot") + " " + N(s.A.X) + "," + N(s.A.Y) + "  " + Deg(s.Start);
			}
		}

		static string Hint()
		{
			if (_bending)
				return L10n.T("Move to bend the arc, click to place it.");

			switch (_tool)
			{
				case Tool.Select:
					return L10n.T("Click or box strokes; drag to move.");
				case Tool.Pencil:
					return L10n.T("Draw: it becomes lines and arcs.");
				case Tool.Line:
					return L10n.T("Drag to draw a line.");
				case Tool.Arc:
					return L10n.T("Drag end to end, then bend.");
				case Tool.Circle:
					return L10n.T("Drag from the middle out.");
				case Tool.Dot:
					return L10n.T("Click for a dot (drag to aim).");
				default:
					return L10n.T("Click or drag across to erase.");
			}
		}

		// Screen pixels per unit, the editing area's middle, and the way between the two.

		static float PixelsPerUnit(Rectangle canvas) { return canvas.Width / (Half * 2f); }

		static Vector2 Middle(Rectangle canvas) { return new Vector2(canvas.Center.X, canvas.Center.Y); }

		static Vector2 ToScreen(Rectangle canvas, Vector2 unit) { return Middle(canvas) + unit * PixelsPerUnit(canvas); }

		static Vector2 ToUnits(Rectangle canvas, Point mouse, bool snap)
		{
			// On a 400-pixel area (2 pixels per unit), a mouse 30 pixels right of the middle is 15
			// units.
			Vector2 u = (new Vector2(mouse.X, mouse.Y) - Middle(canvas)) / PixelsPerUnit(canvas);
			return snap ? Snap(u) : u;
		}

		static Vector2 Snap(Vector2 u)
		{
			// Math.Round rounds half to even: 7.4 goes to 5 and 8 to 10, while 12.5 lands on 10
			// and 17.5 on 20.
			return new Vector2((float)Math.Round(u.X / Grid) * Grid, (float)Math.Round(u.Y / Grid) * Grid);
		}

		static void Canvas(SpriteBatch sb, Rectangle canvas)
		{
			HubKit.Fill(sb, canvas, new Color(12, 14, 30));

			float ppu = PixelsPerUnit(canvas);
			Vector2 middle = Middle(canvas);

			// The grid: a line every ten units, and a stronger one every fifty.
			for (int u = -(int)Half; u <= (int)Half; u += 10)
			{
				Color line = u % 50 == 0 ? new Color(50, 58, 104) : new Color(24, 28, 54);
				HubKit.Fill(sb, new Rectangle((int)(middle.X + u * ppu), canvas.Y, 1, canvas.Height), line);
				HubKit.Fill(sb, new Rectangle(canvas.X, (int)(middle.Y + u * ppu), canvas.Width, 1), line);
			}

			// Top and bottom of the line, and where the next letter comes: the guides a letter is drawn against.
			foreach (float y in new[] { -60f, 60f })
			{
				int guide = (int)(middle.Y + y * ppu);

				for (int s = canvas.X; s < canvas.Right; s += 8)
					HubKit.Fill(sb, new Rectangle(s, guide, 4, 1), new Color(255, 214, 110) * 0.45f);
			}

			foreach (float x in new[] { -_glyph.Advance / 2f, _glyph.Advance / 2f })
			{
				int guide = (int)(middle.X + x * ppu);

				// An advance guide off the area isn't drawn.
				if (guide > canvas.X && guide < canvas.Right)
					for (int s = canvas.Y; s < canvas.Bottom; s += 8)
						HubKit.Fill(sb, new Rectangle(guide, s, 1, 4), new Color(120, 230, 210) * 0.4f);
			}

			HubKit.RawText(sb, L10n.T("top"), canvas.X + 4, middle.Y - 60f * ppu - 16f, new Color(255, 214, 110) * 0.7f, 0.55f);
			HubKit.RawText(sb, L10n.T("bottom"), canvas.X + 4, middle.Y + 60f * ppu + 2f, new Color(255, 214, 110) * 0.7f, 0.55f);

			Interact(canvas);

			// What is there, drawn the way it'd be asked for in the world, and over it the shapes in the
			// thin lines you decided them by (or the other way around, shapes only).
			if (_view != View.Strokes)
				Rainbows(sb, canvas, _glyph.Shapes, 1f);

			if (_view != View.Game)
				DrawStrokes(sb, _glyph.Shapes, middle, ppu, 2f, null);

			// What's selected: a white line around it.
			foreach (int i in _sel)
			{
				if (i >= 0 && i < _glyph.Shapes.Count)
					Stroke(sb, _glyph.Shapes[i], middle, ppu, Color.White, _view == View.Game ? 1.5f : 3f);
			}

			// The stroke being made, in white over the rest, and the pencil's own line under the lines it's becoming.
			List<RainbowShape> ghost = Ghosts(canvas);

			if (ghost.Count > 0)
			{
				if (_view != View.Strokes)
					Rainbows(sb, canvas, ghost, 0.9f);

				foreach (RainbowShape s in ghost)
					Stroke(sb, s, middle, ppu, Color.White * (_view == View.Strokes ? 0.9f : 0.45f), _view == View.Strokes ? 2f : 1f);
			}

			if (_ink != null && _ink.Count > 1)
			{
				for (int i = 1; i < _ink.Count; i++)
					Segment(sb, ToScreen(canvas, _ink[i - 1]), ToScreen(canvas, _ink[i]), Color.White * 0.3f, 1f);
			}

			// The box being dragged, to pick the strokes with.
			if (_boxing)
			{
				Rectangle box = Box(canvas);
				HubKit.Fill(sb, box, new Color(120, 170, 255) * 0.12f);
				Outline(sb, box, new Color(150, 200, 255) * 0.8f);
			}

			// The handles of the one stroke picked, where its pieces can be caught so that the stroke
			// changes shape rather than moves.
			if (_tool == Tool.Select && _sel.Count == 1)
			{
				int i = _sel.First();

				if (i < _glyph.Shapes.Count)
				{
					foreach (Vector2 h in Handles(_glyph.Shapes[i]))
					{
						Vector2 on = ToScreen(canvas, h);
						HubKit.Fill(sb, new Rectangle((int)on.X - 5, (int)on.Y - 5, 10, 10), Color.White);
						HubKit.Fill(sb, new Rectangle((int)on.X - 3, (int)on.Y - 3, 6, 6), new Color(73, 94, 171));
					}
				}
			}

			// Where the mouse is, in units: a help for drawing a letter by eye.
			if (HubInput.In(canvas))
			{
				Vector2 u = ToUnits(canvas, HubInput.Mouse, _snap);
				HubKit.RawText(sb, (int)u.X + ", " + (int)u.Y, canvas.Right - 64, canvas.Bottom - 18, Color.White * 0.6f, 0.55f);
			}

			Outline(sb, canvas, Theme.Slot);
		}

		// The picture of a set of shapes on the editing area: the rainbows themselves, where they'd be.
		static void Rainbows(SpriteBatch sb, Rectangle canvas, List<RainbowShape> shapes, float alpha)
		{
			List<Vector4> dots = RainbowFont.Points(new RainbowGlyph { Shapes = shapes }, false);

			if (dots.Count <= 0)
				return;

			// The projectile's texture has to be loaded before TextureAssets hands back its image.
			Main.instance.LoadProjectile(RainbowProjectile);

			Texture2D texture = TextureAssets.Projectile[RainbowProjectile].Value;
			float ppu = PixelsPerUnit(canvas);

			Vector2 centre = new Vector2(texture.Width / 2f - 17f, 0f) * ppu;  // where the spawn point sits on the image
			Vector2 origin = new Vector2(texture.Width / 2f, 25f);      // where the image turns about
			Color lit = new Color(255, 255, 255, 0) * alpha;

			foreach (Vector4 d in dots)
			{
				// In each point, X and Y are where it is and Z and W its direction. The sprite is
				// turned from that direction, and flipped when it points right.
				float angle = (float)Math.Atan2(d.W, d.Z) - 1.57f;

				sb.Draw(texture, ToScreen(canvas, new Vector2(d.X, d.Y)) + centre, null, lit, angle, origin, 1.25f * ppu, d.Z > 0f ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
			}
		}

		// A set of shapes, each stroke its own colour unless one colour is given for all.
		static void DrawStrokes(SpriteBatch sb, List<RainbowShape> shapes, Vector2 middle, float ppu, float thickness, Color? color = null)
		{
			for (int n = 0; n < shapes.Count; n++)
				Stroke(sb, shapes[n], middle, ppu, color ?? Main.hslToRgb((float)n / Math.Max(1, shapes.Count) * 0.85f, 0.9f, 0.62f, 255), thickness);
		}

		// One of the shapes, drawn: a line as it is, an arc as the stretch of its circle, in thin lanes.
		static void Stroke(SpriteBatch sb, RainbowShape s, Vector2 middle, float ppu, Color c, float t)
		{
			switch (s.Kind)
			{
				case RainbowShape.ShapeKind.Line:
					Segment(sb, middle + s.A * ppu, middle + s.B * ppu, c, t);
					break;

				case RainbowShape.ShapeKind.Arc:
				{
					// About one segment for every 6 pixels along the arc, and never under 6. A
					// half circle of radius 50 at 2 pixels per unit takes about 52.
					int segments = Math.Max(6, (int)(Math.Abs(s.End - s.Start) * s.Radius * ppu / 6f));
					Vector2 last = middle + s.At(s.Start) * ppu;

					for (int n = 1; n <= segments; n++)
					{
						Vector2 on = middle + s.At(s.Start + (s.End - s.Start) * n / segments) * ppu;
						Segment(sb, last, on, c, t);
						last = on;
					}

					break;
				}

				default:
				{
					Vector2 at = middle + s.A * ppu;
					int size = (int)Math.Max(2, t + 1.5f);

					HubKit.Fill(sb, new Rectangle((int)at.X - size, (int)at.Y - size, size * 2, size * 2), c);
					Segment(sb, at, at + new Vector2((float)Math.Cos(s.Start), (float)Math.Sin(s.Start)) * 8f * ppu, c * 0.6f, Math.Max(1f, t - 1f));
					break;
				}
			}
		}

		// A straight line, drawn with the one-pixel texture stretched along it.
		static void Segment(SpriteBatch sb, Vector2 a, Vector2 b, Color c, float thickness)
		{
			Vector2 d = b - a;
			float length = d.Length();

			// Under half a pixel there's nothing to see, and the angle would be meaningless.
			if (length < 0.5f)
				return;

			// The origin (0, 0.5) centres the thickness on the line, not on one side of it.
			sb.Draw(TextureAssets.MagicPixel.Value, a, new Rectangle(0, 0, 1, 1), c, (float)Math.Atan2(d.Y, d.X), new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
		}

		static void Outline(SpriteBatch sb, Rectangle r, Color c)
		{
			HubKit.Fill(sb, new Rectangle(r.X, r.Y, r.Width, 1), c);
			HubKit.Fill(sb, new Rectangle(r.X, r.Bottom - 1, r.Width, 1), c);
			HubKit.Fill(sb, new Rectangle(r.X, r.Y, 1, r.Height), c);
			HubKit.Fill(sb, new Rectangle(r.Right - 1, r.Y, 1, r.Height), c);
		}

		static List<RainbowShape> Ghosts(Rectangle canvas)
		{
			Vector2 at = ToUnits(canvas, HubInput.Mouse, _snap);

			if (_bending)
			{
				RainbowShape arc = ArcThrough(_arcA, at, _arcB) ?? RainbowShape.Line(_arcA, _arcB);
				return new List<RainbowShape> { arc };
			}

			if (_ink != null)
				return _inkShapes;

			if (!_dragging)
				return new List<RainbowShape>();

			RainbowShape made = _tool switch
			{
				Tool.Line => RainbowShape.Line(_dragStart, at),
				Tool.Arc => RainbowShape.Line(_dragStart, at),
				Tool.Circle => RainbowShape.Arc(_dragStart, Vector2.Distance(_dragStart, at), 0f, MathHelper.TwoPi),
				Tool.Dot => RainbowShape.Dot(_dragStart, Vector2.Distance(_dragStart, at) > 3f ? (float)Math.Atan2(at.Y - _dragStart.Y, at.X - _dragStart.X) : 0f),
				_ => null
			};

			return made == null ? new List<RainbowShape>() : new List<RainbowShape> { made };
		}

		// The box a hold is dragged, where it's being dragged, to pick the strokes with.
		static Rectangle Box(Rectangle canvas)
		{
			Vector2 from = ToScreen(canvas, _dragStart);
			Vector2 to = new Vector2(HubInput.Mouse.X, HubInput.Mouse.Y);

			return new Rectangle((int)Math.Min(from.X, to.X), (int)Math.Min(from.Y, to.Y), (int)Math.Abs(from.X - to.X), (int)Math.Abs(from.Y - to.Y));
		}

		// Shift, to choose strokes without losing the ones chosen.
		static bool Shift => Main.keyState.IsKeyDown(Keys.LeftShift) || Main.keyState.IsKeyDown(Keys.RightShift);

		#endregion Shelf

		#region Interacting

		// The mouse, on the editing area: a hold, where it began, where it is now, and what tool is
		// in hand. The stroke is added once the hold has ended, so it shows up whole.
		static void Interact(Rectangle canvas)
		{
			bool over = HubInput.In(canvas);
			bool down = HubInput.Down;
			// A press only counts inside the area, but a release counts anywhere, so a hold let go
			// outside the area still ends.
			bool pressed = down && !_wasDown && over;
			bool released = !down && _wasDown;
			// Kept up to date before anything returns, so the next frame's press and release are
			// measured against this one.
			_wasDown = down;

			// The keyboard shortcuts, unless something else has the keyboard.
			Shortcuts();

			Vector2 at = ToUnits(canvas, HubInput.Mouse, _snap);
			// The point actually where it is, for when the snap would lose what's wanted: an end or a
			// corner already on it shouldn't have to be drawn two pixels off.
			Vector2 raw = ToUnits(canvas, HubInput.Mouse, snap: false);

			// Right click, or Escape, takes it back, whatever is under way.
			if ((_bending || _dragging || _ink != null || _boxing) && (HubInput.RightClicked || Main.keyState.IsKeyDown(Keys.Escape)))
			{
				Cancel();
				HubInput.Consume();
				return;
			}

			// The editing area takes the hand while it's over it, so the hold inside can't pull a
			// slider or a row over the same.
			if (over && (pressed || down))
				HubInput.Consume();

			// The arc asks for a third point: where the mouse has come to, once the ends are down.
			if (_bending)
			{
				if (pressed)
				{
					RainbowShape arc = ArcThrough(_arcA, at, _arcB) ?? RainbowShape.Line(_arcA, _arcB);

					Edit(() => _glyph.Shapes.Add(arc));
					_bending = false;
				}

				return;
			}

			switch (_tool)
			{
				case Tool.Select:
					SelectTool(canvas, pressed, down, released, at, raw);
					break;

				case Tool.Erase:
					EraseTool(canvas, pressed, down, released, raw);
					break;

				case Tool.Pencil:
					PencilTool(pressed, down, released, raw);
					break;

				default:
					if (pressed)
					{
						_dragging = true;
						_dragStart = at;
					}
					else if (_dragging && released)
					{
						_dragging = false;

						// Measured in snapped units. Under 2 units a line, arc or circle is taken
						// as a slip and nothing is added.
						float length = Vector2.Distance(_dragStart, at);
						Vector2 from = _dragStart;

						switch (_tool)
						{
							case Tool.Line:
								if (length >= 2f)
									Edit(() => _glyph.Shapes.Add(RainbowShape.Line(from, at)));
								break;

							case Tool.Arc:
								if (length >= 2f)
								{
									_arcA = from;
									_arcB = at;
									_bending = true;
								}
								break;

							case Tool.Circle:
								if (length >= 2f)
									Edit(() => _glyph.Shapes.Add(RainbowShape.Arc(from, length, 0f, MathHelper.TwoPi)));
								break;

							case Tool.Dot:
								// A dot dragged less than 3 units points at angle 0 (to the
								// right), the same as the preview in Ghosts.
								float direction = length > 3f ? (float)Math.Atan2(at.Y - from.Y, at.X - from.X) : 0f;
								Edit(() => _glyph.Shapes.Add(RainbowShape.Dot(from, direction)));
								break;
						}
					}

					break;
			}
		}

		// The selection tool: grabbing the middle moves, a handle reshapes a lone stroke, a box (of
		// the empty part) picks several, and a click on nothing clears the picking.
		static void SelectTool(Rectangle canvas, bool pressed, bool down, bool released, Vector2 at, Vector2 raw)
		{
			if (pressed)
			{
				_handle = -2;

				// A handle of the one stroke picked, so it bends/moves at that point.
				if (_sel.Count == 1)
				{
					int i = _sel.First();
					List<Vector2> handles = Handles(_glyph.Shapes[i]);
					// Seven screen pixels, in units: at 2 pixels per unit that is 3.5 units,
					// however big the area is drawn.
					float reach = 7f / PixelsPerUnit(canvas);

					for (int n = 0; n < handles.Count; n++)
					{
						// No break: when handles overlap, the last one in the list is the one
						// grabbed.
						if (Vector2.Distance(handles[n], raw) <= reach)
							_handle = n;
					}
				}

				if (_handle == -2)
				{
					int hit = HitTest(raw, canvas);

					if (hit >= 0)
					{
						if (Shift)
						{
							// Shift toggles the one clicked and starts no drag.
							if (!_sel.Remove(hit))
								_sel.Add(hit);

							return;
						}
						else
						{
							// Clicking a stroke already picked keeps the whole picking, so a group
							// can be dragged by any of its strokes.
							if (!_sel.Contains(hit))
							{
								_sel.Clear();
								_sel.Add(hit);
							}

							_handle = -1;   // the whole things that are picked, for moving them
						}
					}
					else
					{
						if (!Shift)
							_sel.Clear();

						_boxing = true;
						_dragStart = raw;
						return;
					}
				}

				// Taken before anything moves. The release takes it back off when nothing changed.
				_redoKept = _redo.ToList();
				Snapshot();   // a move or a reshape, undone in one go
				// Keyed by index and cloned, so Cancel and the release check can compare against
				// exactly how each stroke was.
				_dragOriginals = _sel.Where(i => i < _glyph.Shapes.Count).ToDictionary(i => i, i => _glyph.Shapes[i].Clone());
				_dragStart = at;
				_dragging = true;
			}
			else if (_boxing)
			{
				if (released)
				{
					_boxing = false;

					Vector2 from = _dragStart;
					Vector2 lo = new Vector2(Math.Min(from.X, raw.X), Math.Min(from.Y, raw.Y));
					Vector2 hi = new Vector2(Math.Max(from.X, raw.X), Math.Max(from.Y, raw.Y));

					// A box under 1 unit across picks nothing new. Without Shift the picking was
					// already cleared at the press.
					if ((hi - lo).Length() > 1f)
					{
						for (int i = 0; i < _glyph.Shapes.Count; i++)
						{
							// A stroke is picked when any one of its sample points is inside the
							// box, not only when all of it is.
							if (Samples(_glyph.Shapes[i]).Any(p => p.X >= lo.X && p.X <= hi.X && p.Y >= lo.Y && p.Y <= hi.Y))
								_sel.Add(i);
						}
					}
				}
			}
			else if (_dragging && down && _dragOriginals != null)
			{
				foreach (KeyValuePair<int, RainbowShape> original in _dragOriginals)
					_glyph.Shapes[original.Key] = Dragged(original.Value, _handle, at - _dragStart, at);
			}
			else if (_dragging && released)
			{
				_dragging = false;

				// Any stroke that ends different counts as a change. A click, or a drag brought
				// back to the start, leaves no undo step.
				if (_dragOriginals != null && _dragOriginals.Any(o => !Same(o.Value, _glyph.Shapes[o.Key])))
					Commit();
				else
				{
					_undo.RemoveAt(_undo.Count - 1);   // a click, or a move that came back: not a change
					_redo.AddRange(_redoKept);
				}

				_dragOriginals = null;
			}
		}

		// The erasing tool: it takes out what the hold touches, however often the mouse is taken
		// there: one snapshot for the whole of it.
		static void EraseTool(Rectangle canvas, bool pressed, bool down, bool released, Vector2 raw)
		{
			if (pressed)
			{
				Snapshot();
				_dragging = true;
			}

			// Takes at most one stroke a frame. A hold that lingers takes the next nearest on the
			// next frame.
			if (_dragging && down)
			{
				int hit = HitTest(raw, canvas);

				if (hit >= 0)
				{
					_glyph.Shapes.RemoveAt(hit);
					// Indices after the one taken out have shifted, so the old picking no longer
					// points at the same strokes.
					_sel.Clear();
				}
			}

			if (_dragging && released)
			{
				_dragging = false;

				// Only a hold that took something out is kept as a change.
				if (_undo.Count > 0 && _undo[_undo.Count - 1].Shapes.Count == _glyph.Shapes.Count)
					_undo.RemoveAt(_undo.Count - 1);
				else
					Commit();
			}
		}

		// The pencil: the hand's line, fitted into strokes as it's drawn, and added when let go.
		static void PencilTool(bool pressed, bool down, bool released, Vector2 raw)
		{
			if (pressed)
			{
				_ink = new List<Vector2> { raw };
				_inkShapes = new List<RainbowShape>();
				return;
			}

			if (_ink == null)
				return;

			if (down)
			{
				// A point is only taken once the hand has moved 1.5 units, which also limits how
				// often the costly fit is run again.
				if (Vector2.Distance(_ink[_ink.Count - 1], raw) >= 1.5f)
				{
					_ink.Add(raw);
					// Fitted again on every new point so the preview follows the hand. The result
					// on release is fitted once more, fresh.
					_inkShapes = Fit(_ink);
				}
			}
			else if (released)
			{
				List<RainbowShape> shapes = Fit(_ink);
				_ink = null;
				_inkShapes = new List<RainbowShape>();

				if (shapes.Count > 0)
					Edit(() => _glyph.Shapes.AddRange(shapes));
			}
		}

		// The same shape, in the same place.
		static bool Same(RainbowShape a, RainbowShape b) { return a.A == b.A && a.B == b.B && a.Radius == b.Radius && a.Start == b.Start && a.End == b.End; }

		// The picked stroke's pieces, where its hold grabs it at: both ends of a line, the middle,
		// the ends and the midpoint of an arc, the point of a dot.
		static List<Vector2> Handles(RainbowShape s)
		{
			switch (s.Kind)
			{
				case RainbowShape.ShapeKind.Line:
					return new List<Vector2> { s.A, s.B };

				case RainbowShape.ShapeKind.Arc:
					return new List<Vector2> { s.A, s.At(s.Start), s.At(s.End), s.At((s.Start + s.End) / 2f) };

				default:
					return new List<Vector2> { s.A };
			}
		}

		// The points along a shape, the ones a box has to hold to pick it.
		static IEnumerable<Vector2> Samples(RainbowShape s)
		{
			switch (s.Kind)
			{
				case RainbowShape.ShapeKind.Line:
					for (int i = 0; i <= 16; i++)
						yield return Vector2.Lerp(s.A, s.B, i / 16f);
					break;

				case RainbowShape.ShapeKind.Arc:
					for (int i = 0; i <= 32; i++)
						yield return s.At(s.Start + (s.End - s.Start) * i / 32f);
					break;

				default:
					yield return s.A;
					break;
			}
		}

		// A shape, dragged by one of its handles (or as a whole).
		static RainbowShape Dragged(RainbowShape original, int handle, Vector2 delta, Vector2 at)
		{
			RainbowShape o = original.Clone();

			// A whole-stroke move shifts A and B alike. For an arc A is its centre, so the arc
			// moves with it.
			if (handle == -1)
			{
				o.A += delta;
				o.B += delta;
				return o;
			}

			// The handle numbers follow the order Handles gives: an arc's 0 is the centre, 1 the
			// start, 2 the end and 3 the midpoint (which sets the radius).
			switch (o.Kind)
			{
				case RainbowShape.ShapeKind.Line:
					if (handle == 0) o.A = at; else o.B = at;
					break;

				case RainbowShape.ShapeKind.Arc:
					switch (handle)
					{
						case 0:
							// The centre moves by the snapped difference and not to the mouse, so
							// it keeps its offset from where it was grabbed.
							o.A = original.A + delta;
							break;
						case 1:
							// Keeps the start's winding, so dragging past the left side (±π) keeps
							// bending smoothly.
							o.Start = Unwrap((float)Math.Atan2(at.Y - o.A.Y, at.X - o.A.X), original.Start);
							break;
						case 2:
							o.End = Unwrap((float)Math.Atan2(at.Y - o.A.Y, at.X - o.A.X), original.End);
							break;
						default:
							// At least 1 unit, so dragging the midpoint onto the centre can't make
							// a zero or negative radius.
							o.Radius = Math.Max(1f, Vector2.Distance(o.A, at));
							break;
					}

					break;

				default:
					o.A = at;
					break;
			}

			return o;
		}

		// An angle brought near the one it was dragged from, so the arc doesn't jump the long way
		// round when the hold crosses the zero.
		static float Unwrap(float angle, float near)
		{
			while (angle - near > Math.PI) angle -= MathHelper.TwoPi;
			while (near - angle > Math.PI) angle += MathHelper.TwoPi;
			return angle;
		}

		// The nearest stroke to where the mouse is, within reach (the last one drawn wins a tie).
		static int HitTest(Vector2 at, Rectangle canvas)
		{
			// Eight pixels in units. The reach shrinks to each closer hit, so the nearest stroke
			// wins.
			float reach = 8f / PixelsPerUnit(canvas);
			int hit = -1;

			for (int i = _glyph.Shapes.Count - 1; i >= 0; i--)
			{
				float distance = Distance(_glyph.Shapes[i], at);

				// The list is walked from the back and only a strictly closer stroke replaces a
				// hit, so on a tie the later-drawn stroke, drawn on top, wins.
				if (distance < reach)
				{
					reach = distance;
					hit = i;
				}
			}

			return hit;
		}

		// How far a point is from a shape: to the stroke itself, lines and arcs alike.
		static float Distance(RainbowShape s, Vector2 p)
		{
			switch (s.Kind)
			{
				case RainbowShape.ShapeKind.Line:
				{
					Vector2 side = s.B - s.A;
					float t = side.LengthSquared() < 0.001f ? 0f : MathHelper.Clamp(Vector2.Dot(p - s.A, side) / side.LengthSquared(), 0f, 1f);
					return Vector2.Distance(p, s.A + side * t);
				}

				case RainbowShape.ShapeKind.Arc:
				{
					// Near enough for a click: the nearest of the points along the arc.
					float nearest = float.MaxValue;

					// 49 points round the arc, about every 7.5° of a half circle, close enough for
					// a click.
					for (int i = 0; i <= 48; i++)
						nearest = Math.Min(nearest, Vector2.Distance(p, s.At(s.Start + (s.End - s.Start) * i / 48f)));

					return nearest;
				}

				default:
					return Vector2.Distance(p, s.A);
			}
		}

		// The arc through three points: the end, the bend, the other end, going the way that passes
		// through the bend.
		static RainbowShape ArcThrough(Vector2 a, Vector2 middle, Vector2 b)
		{
			// Twice the cross product of the three points. It is zero when they lie in a line, and
			// it divides both centre coordinates below, so a near-zero value gives up before the
			// division blows up.
			float d = 2f * (a.X * (middle.Y - b.Y) + middle.X * (b.Y - a.Y) + b.X * (a.Y - middle.Y));

			// The three in a line: it's a line, not an arc.
			if (Math.Abs(d) < 0.5f)
				return null;

			float aa = a.LengthSquared(), mm = middle.LengthSquared(), bb = b.LengthSquared();
			// The circumcentre, the one point the same distance from all three. For the example
			// above the x numerator is -500 and d is -100, which puts the centre at x = 5.
			Vector2 c = new Vector2((aa * (middle.Y - b.Y) + mm * (b.Y - a.Y) + bb * (a.Y - middle.Y)) / d, (aa * (b.X - middle.X) + mm * (a.X - b.X) + bb * (middle.X - a.X)) / d);
			float r = Vector2.Distance(c, a);

			// As near to a line as to matter: a circle that big is one.
			if (r > 2000f)
				return null;

			float from = (float)Math.Atan2(a.Y - c.Y, a.X - c.X);
			float at = (float)Math.Atan2(middle.Y - c.Y, middle.X - c.X);
			float to = (float)Math.Atan2(b.Y - c.Y, b.X - c.X);

			// The bend has to lie on the arc: if going the short way round misses it, the arc goes
			// the other way.
			float span = ((to - from) % MathHelper.TwoPi + MathHelper.TwoPi) % MathHelper.TwoPi;
			float passed = ((at - from) % MathHelper.TwoPi + MathHelper.TwoPi) % MathHelper.TwoPi;
			// When the bend is past the span, the arc goes backwards by the rest of the turn: from
			// π with span π, end = π - (2π - π) = 0.
			float end = passed <= span ? from + span : from - (MathHelper.TwoPi - span);

			return RainbowShape.Arc(c, r, from, end);
		}

		#endregion Interacting

		#region The code

		static void Shortcuts()
		{
			KeyboardState keys = Main.keyState;

			bool Press(Keys k) => keys.IsKeyDown(k) && !_oldKeys.IsKeyDown(k);

			if (HubInput.Focus == null && !(_codeOpen && _code != null && _code.Focused))
			{
				bool ctrl = keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl);

				if (ctrl && Press(Keys.Z))
				{
					Undo();
				}
				else if (ctrl && Press(Keys.Y))
				{
					Redo();
				}
				else if (ctrl && Press(Keys.A))
				{
					_tool = Tool.Select;
					_sel.Clear();

					for (int i = 0; i < _glyph.Shapes.Count; i++)
						_sel.Add(i);
				}
				else if (ctrl && Press(Keys.C) && _sel.Count > 0)
				{
					_copied = _sel.Where(i => i < _glyph.Shapes.Count).Select(i => _glyph.Shapes[i].Clone()).ToList();
				}
				else if (ctrl && Press(Keys.V) && _copied.Count > 0)
				{
					Paste(_copied, Vector2.Zero);
				}
				else if (ctrl && Press(Keys.D) && _sel.Count > 0)
				{
					// Ctrl+D copies the picked strokes 10 units right and down, so the copy is
					// seen beside the original.
					Paste(_sel.Where(i => i < _glyph.Shapes.Count).Select(i => _glyph.Shapes[i]).ToList(), new Vector2(10f));
				}
				else if (Press(Keys.Delete) && _sel.Count > 0)
				{
					DeleteSelected();
				}
				else if (_sel.Count > 0 && _tool == Tool.Select)
				{
					// Nudge: the snap says how far, the way the hold does.

					float step = _snap ? Grid : 1f;
					// Only one direction a frame, checked left, right, up, then down.
					Vector2 nudge = Press(Keys.Left) ? new Vector2(-step, 0) : Press(Keys.Right) ? new Vector2(step, 0) : Press(Keys.Up) ? new Vector2(0, -step) : Press(Keys.Down) ? new Vector2(0, step) : Vector2.Zero;

					if (nudge != Vector2.Zero)
						Edit(() =>
						{
							foreach (int i in _sel.Where(i => i < _glyph.Shapes.Count))
							{
								// A and B are both moved, which for an arc moves its centre and
								// for a dot its point. A line moves as a whole.
								_glyph.Shapes[i].A += nudge;
								_glyph.Shapes[i].B += nudge;
							}
						});
				}
			}

			// Stored even while something else has the keyboard, so a key held during typing
			// doesn't fire once the focus leaves.
			_oldKeys = keys;
		}

		// The copies of some strokes, among what's already there, and what's picked after it.
		static void Paste(List<RainbowShape> shapes, Vector2 offset)
		{
			List<RainbowShape> copies = shapes.Select(s =>
			{
				RainbowShape copy = s.Clone();
				copy.A += offset;
				copy.B += offset;
				return copy;
			}).ToList();

			Edit(() => _glyph.Shapes.AddRange(copies));

			_sel.Clear();

			// The copies were added at the end, so the last copies.Count indices are the ones
			// picked.
			for (int i = _glyph.Shapes.Count - copies.Count; i < _glyph.Shapes.Count; i++)
				_sel.Add(i);

			_tool = Tool.Select;
		}

		// Takes the picked strokes out, from the back of the list towards the front, so that taking
		// one out doesn't move the rest.
		static void DeleteSelected()
		{
			// The highest index is taken out first, so the lower ones stay valid.
			List<int> gone = _sel.Where(i => i < _glyph.Shapes.Count).OrderByDescending(i => i).ToList();

			Edit(() =>
			{
				foreach (int i in gone)
					_glyph.Shapes.RemoveAt(i);
			});

			_sel.Clear();
		}

		// Takes whatever's in the making back, restoring the moved strokes as they were, so Escape
		// doesn't leave a move behind.
		static void Cancel()
		{
			_bending = _boxing = false;
			_ink = null;
			_inkShapes = new List<RainbowShape>();

			if (_dragging && _tool == Tool.Select && _dragOriginals != null)
			{
				foreach (KeyValuePair<int, RainbowShape> o in _dragOriginals)
					_glyph.Shapes[o.Key] = o.Value;

				if (_undo.Count > 0)
					_undo.RemoveAt(_undo.Count - 1);
			}

			_dragging = false;
			_dragOriginals = null;
		}

		// A freehand curve, made of the strokes closest to it: while you draw, not only after.
		static List<RainbowShape> Fit(List<Vector2> ink)
		{
			List<RainbowShape> shapes = new List<RainbowShape>();

			if (ink.Count == 0)
				return shapes;

			// How far the hand has been taken.
			float length = 0f;

			for (int i = 1; i < ink.Count; i++)
				length += Vector2.Distance(ink[i - 1], ink[i]);

			// A hold that hardly moved is taken as a click, which places one dot where it began.
			if (length < 3f)
			{
				shapes.Add(RainbowShape.Dot(_snap ? Snap(ink[0]) : ink[0], 0f));
				return shapes;
			}

			// Drawn all the way round and back to where it began: a circle.
			if (ink.Count >= 8 && Vector2.Distance(ink[0], ink[ink.Count - 1]) < Math.Max(6f, length * 0.08f) && CircleFit(ink, 0, ink.Count - 1, out Vector2 center, out float circleRadius, out float circleError) && circleError <= 4.5f && circleRadius > 3f)
			{
				shapes.Add(RainbowShape.Arc(Round(center), Round(circleRadius), 0f, MathHelper.TwoPi));
				return shapes;
			}

			Piece(ink, 0, ink.Count - 1, shapes, 0);
			return shapes;
		}

		// Lines and arcs, for a run of the curve: a straight line or an arc when it is one closely
		// enough, otherwise the best split into two, or else it's cut in two where it strays the
		// farthest, for as long as it takes (past twelve cuts, or for a short run, the rest is one
		// line).
		static void Piece(List<Vector2> ink, int from, int to, List<RainbowShape> shapes, int depth)
		{
			if (One(ink, from, to, out RainbowShape made, out _))
			{
				shapes.Add(made);
				return;
			}

			// The stop for the recursion: at twelve levels deep, or under six points, the run
			// becomes a plain line and is never left unfitted.
			if (to - from < 6 || depth > 12)
			{
				shapes.Add(LineOf(ink[from], ink[to]));
				return;
			}

			// Every "where to cut" is tried, and the two pieces that come out closest to the hand are
			// kept.
			int step = Math.Max(1, (to - from) / 48);
			int at = -1;
			float error = float.MaxValue;
			RainbowShape first = null, second = null;

			for (int mid = from + 3; mid <= to - 3; mid += step)
			{
				if (One(ink, from, mid, out RainbowShape a, out float aError) && One(ink, mid, to, out RainbowShape b, out float bError) && aError + bError < error)
				{
					error = aError + bError;
					at = mid;
					first = a;
					second = b;
				}
			}

			if (at >= 0)
			{
				shapes.Add(first);
				shapes.Add(second);
			}
			else
			{
				// Nothing fits two pieces either: the farthest point is where to cut it, and each half
				// is tried again.
				Vector2 a = ink[from], b = ink[to];
				// If no point is off the line at all, the cut still falls one past the start and
				// the run shrinks.
				int far = from + 1;
				float farError = 0f;

				for (int n = from + 1; n < to; n++)
				{
					float distance = DistanceToLine(ink[n], a, b);

					if (distance > farError)
					{
						farError = distance;
						far = n;
					}
				}

				// The shared point goes into both halves, so the pieces meet end to end.
				Piece(ink, from, far, shapes, depth + 1);
				Piece(ink, far, to, shapes, depth + 1);
			}
		}

		static RainbowShape LineOf(Vector2 a, Vector2 b) { return RainbowShape.Line(_snap ? Snap(a) : Round(a), _snap ? Snap(b) : Round(b)); }

		// The shape a run of the curve is asked for by, and how far from it the far point is.
		static bool One(List<Vector2> ink, int from, int to, out RainbowShape shape, out float error)
		{
			shape = null;
			error = 0f;

			Vector2 a = ink[from], b = ink[to];

			for (int n = from + 1; n < to; n++)
				error = Math.Max(error, DistanceToLine(ink[n], a, b));

			// Straight: the ends, snapped to the grid if it's on.
			if (error <= LineTolerance)
			{
				shape = LineOf(a, b);
				return true;
			}

			// An arc if the points all fit a circle closely enough, and it goes round far enough to be
			// one (a couple of steps round is a scribble) but not much more than once.
			if (to - from >= 5 && CircleFit(ink, from, to, out Vector2 center, out float radius, out float aError) && aError <= ArcTolerance && radius < 400f)
			{
				float sweep = Sweep(ink, from, to, center);

				// Under 0.25 rad (about 14°) of turning is a scribble and not an arc. Much over a
				// full turn is refused, and the run is split instead.
				if (Math.Abs(sweep) > 0.25f && Math.Abs(sweep) < Math.PI * 2 + 0.2)
				{
					float start = (float)Math.Atan2(a.Y - center.Y, a.X - center.X);

					shape = RainbowShape.Arc(Round(center), Round(radius), start, start + sweep);
					error = aError;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// To the nearest half unit: 3.3 becomes 3.5 and 3.2 becomes 3.
		/// </summary>
		static Vector2 Round(Vector2 v) { return new Vector2((float)Math.Round(v.X * 2f) / 2f, (float)Math.Round(v.Y * 2f) / 2f); }

		static float Round(float v) { return (float)Math.Round(v * 2f) / 2f; }

		static float DistanceToLine(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 side = b - a;
			float t = side.LengthSquared() < 0.001f ? 0f : MathHelper.Clamp(Vector2.Dot(p - a, side) / side.LengthSquared(), 0f, 1f);
			return Vector2.Distance(p, a + side * t);
		}

		// The circle closest to a run of points (least squares), and how far the farthest point is off it.
		static bool CircleFit(List<Vector2> ink, int from, int to, out Vector2 center, out float radius, out float error)
		{
			center = Vector2.Zero;
			radius = 0f;
			error = float.MaxValue;

			double sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0, sxz = 0, syz = 0, sz = 0;
			int count = to - from + 1;

			for (int i = from; i <= to; i++)
			{
				double px = ink[i].X, py = ink[i].Y;
				double z = px * px + py * py;

				sx += px;
				sy += py;
				sxx += px * px;
				syy += py * py;
				sxy += px * py;
				sxz += px * z;
				syz += py * z;
				sz += z;
			}

			// Determinant of the 3×3 normal equations for x² + y² + a·x + b·y + c = 0 fitted by
			// least squares. It is near zero when the points lie in a line (or are too few), and
			// then no circle is given.
			double det = sxx * (syy * count - sy * sy) - sxy * (sxy * count - sy * sx) + sx * (sxy * sy - syy * sx);

			if (Math.Abs(det) < 1e-9)
				return false;

			double ad = -sxz, bd = -syz, cd = -sz;
			// Cramer's rule: each unknown is its own determinant, with the right-hand side (-Σxz,
			// -Σyz, -Σz) swapped into its column, over det.
			double a = (ad * (syy * count - sy * sy) - sxy * (bd * count - sy * cd) + sx * (bd * sy - syy * cd)) / det;
			double b = (sxx * (bd * count - sy * cd) - ad * (sxy * count - sy * sx) + sx * (sxy * cd - bd * sx)) / det;
			double c2 = (sxx * (syy * cd - bd * sy) - sxy * (sxy * cd - bd * sx) + ad * (sxy * sy - syy * sx)) / det;

			// From x² + y² + a·x + b·y + c = 0, the centre is (-a/2, -b/2) and r² = cx² + cy² - c.
			// A non-positive r² has no real circle.
			double cx = -a / 2, cy = -b / 2;
			double r2 = cx * cx + cy * cy - c2;

			if (r2 <= 0)
				return false;

			center = new Vector2((float)cx, (float)cy);
			radius = (float)Math.Sqrt(r2);

			error = 0f;

			// The error is the largest radial miss of any point, not an average, so one stray
			// point is enough to fail the tolerances.
			for (int i = from; i <= to; i++)
				error = Math.Max(error, Math.Abs(Vector2.Distance(ink[i], center) - radius));

			return true;
		}

		// How far, and which way, a run of the curve goes round a middle it keeps to.
		static float Sweep(List<Vector2> ink, int from, int to, Vector2 center)
		{
			float amount = 0f;
			float last = (float)Math.Atan2(ink[from].Y - center.Y, ink[from].X - center.X);

			for (int i = from + 1; i <= to; i++)
			{
				float now = (float)Math.Atan2(ink[i].Y - center.Y, ink[i].X - center.X);
				float step = now - last;

				while (step > Math.PI) step -= MathHelper.TwoPi;
				while (step < -Math.PI) step += MathHelper.TwoPi;

				// Signed: positive one way round, negative the other, and it can pass 2π for a
				// loop drawn more than once.
				amount += step;
				last = now;
			}

			return amount;
		}

		// The letter as text, and as a text area to write it. The area is kept, so the focus and the
		// caret are where the hand left them, and the words are only put there when the letter has
		// changed some other way (so a letter you type yourself never gets pulled out from under you).
		// Applied, when what's there reads as a letter; otherwise a word why not, under the area.
		static int Code(SpriteBatch sb, int x, int y, int width, int height)
		{
			if (_code == null)
			{
				_code = new HubTextArea("rbf:codearea")
				{
					MaxLines = 18,
					MaxLength = 20000,
					Scale = 0.66f,
					Highlight = Highlight
				};
			}

			string shown = Xml(_glyph);

			// Keeps what's there while the hand is in it, even with a mistake in the middle: reload only
			// when the letter changes some other way than this.
			if (!_codeDirty && _codeShown != shown && !_code.Focused)
			{
				_code.SetText(shown);
				_codeShown = shown;
				_codeError = null;
			}

			HubKit.Text(sb, "Code", x, y, Theme.Muted, 0.72f);
			HubKit.RawText(sb, L10n.T("Enter applies. Shift+Enter: new line."), x + 50, y + 2, Theme.Muted * 0.8f, 0.6f, width - 50);

			y += 22;

			string typed = _code.Text;

			// Room for the rest: the row of actions and, above it, the word why it isn't applied.
			int fieldHeight = Math.Max(160, height - 22 - 42 - (_codeError != null ? 20 : 0));
			_code.MaxLines = Math.Max(6, (fieldHeight - 10) / 16);

			Rectangle area = new Rectangle(x, y, width, fieldHeight);

			if (_code.Focused)
				HubInput.InnerScroll = area;

			_code.Draw(sb, area);

			// The text changed this frame by typing. Each parse that works replaces the glyph
			// being edited, so the canvas shows it live before it is saved.
			if (_code.Text != typed)
			{
				_codeDirty = true;

				try
				{
					List<RainbowGlyph> many = RainbowFont.Parse(_code.Text);

					if (many.Count == 0)
					{
						_codeError = L10n.T("There's no <char> in it.");
					}
					else
					{
						RainbowGlyph one = many[0];
						// Only the first <char> is taken, and it is forced to the letter being
						// edited, whatever character the text names.
						one.Char = _char;
						_glyph = one;
						_sel.Clear();
						_codeError = null;
					}
				}
				catch (Exception ex)
				{
					_codeError = ex.Message;
				}
			}

			y += fieldHeight + 6;

			if (_codeError != null)
			{
				HubKit.RawText(sb, _codeError, x, y, Theme.Danger, 0.62f, width);
				y += 20;
			}

			int half = (width - 12) / 3;
			// Apply is only offered when there is unapplied text that parses.
			bool dirty = _codeDirty && _codeError == null;

			if (HubKit.Button(sb, "rbf:apply", new Rectangle(x, y, half, 30), "Apply", new Color(60, 140, 80), "Saves the letter as the code says (Enter).", dirty) || (_code.Submitted && dirty))
			{
				RainbowGlyph keep = _glyph;
				// The snapshot is of the letter as saved and not of the live-parsed one, so one
				// Undo goes back to before the typing.
				RainbowGlyph before = RainbowFont.Get(_char)?.Clone() ?? new RainbowGlyph { Char = _char };

				_glyph = before;
				Snapshot();
				_glyph = keep;

				_codeDirty = false;
				Commit();
				// Cleared so the next frame writes the saved form back into the area, with its own
				// formatting.
				_codeShown = null;
			}

			if (HubKit.Button(sb, "rbf:revert", new Rectangle(x + half + 6, y, half, 30), "Revert", Theme.Slot, "Back to the letter as it's saved.", _codeDirty))
			{
				_codeDirty = false;
				_codeShown = null;
				_codeError = null;
				// Makes the version check in Load fail, so it reads the saved letter again even
				// though the version hasn't moved.
				_loadedVersion = -1;
				Load();
			}

			if (HubKit.Button(sb, "rbf:copycode", new Rectangle(x + (half + 6) * 2, y, half, 30), "Copy", Theme.Slot, "Copies this letter's code.", true))
				CopyText(_code.Text, "This letter's code is copied.");

			return y + 36;
		}

		// One letter, as its XML, indented with two spaces.
		static string Xml(RainbowGlyph g)
		{
			return RainbowFont.Write(new[] { g }).Replace("\t", "  ").TrimEnd() + "\n";
		}

		// The letter's code, coloured: tag names, attribute names, values and the numbers in them.
		static Color[] Highlight(string text)
		{
			Color[] colors = new Color[text.Length];
			bool tag = false, inQuotes = false, name = false;

			for (int n = 0; n < text.Length; n++)
			{
				char c = text[n];
				Color color = Color.White;

				if (inQuotes)
				{
					// Inside quotes, digits, '.', '-' and ',' get the number colour. The closing
					// quote is reset to the value colour just after.
					color = char.IsDigit(c) || c == '.' || c == '-' || c == ',' ? NumberColor : ValueColor;

					if (c == '"')
					{
						inQuotes = false;
						color = ValueColor;
					}
				}
				else if (tag)
				{
					if (c == '>')
					{
						tag = false;
						color = MarkColor;
					}
					else if (c == '"')
					{
						inQuotes = true;
						color = ValueColor;
					}
					else if (c == '/' || c == '=')
					{
						color = MarkColor;
						name = false;
					}
					else if (char.IsWhiteSpace(c))
					{
						name = false;
					}
					else
					{
						// A word right after '<' or '</' is the tag name, and it stays so until
						// whitespace, '/' or '='. Any other word in a tag is an attribute.
						color = name || (n > 0 && (text[n - 1] == '<' || text[n - 1] == '/')) ? TagColor : AttributeColor;

						if (n > 0 && (text[n - 1] == '<' || text[n - 1] == '/'))
							name = true;
					}
				}
				else if (c == '<')
				{
					tag = true;
					name = false;
					color = MarkColor;
				}

				colors[n] = color;
			}

			return colors;
		}

		#endregion The code

		#region Keeping changes

		static void Snapshot()
		{
			_undo.Add(_glyph.Clone());

			// At most 200 steps are kept, and the oldest goes first.
			if (_undo.Count > 200)
				_undo.RemoveAt(0);

			// A new change makes what was undone unreachable.
			_redo.Clear();
		}

		// Changes the letter in one undoable step, and saves it.
		static void Edit(Action change)
		{
			Snapshot();
			change();
			Commit();
		}

		// Saves the letter: into the font (which writes it there), and what's seen from then on.
		static void Commit()
		{
			_codeDirty = false;
			// Saving bumps the font's version. Taking the new one here keeps Load from reloading
			// over what is being edited.
			RainbowFont.Set(_glyph);
			_loadedVersion = RainbowFont.Version;
		}

		static void Undo()
		{
			if (_undo.Count == 0)
				return;

			// The current letter is cloned before it is pushed. The restored one is owned by the
			// stack it leaves, so nothing is shared.
			_redo.Add(_glyph.Clone());
			_glyph = _undo[_undo.Count - 1];
			_undo.RemoveAt(_undo.Count - 1);
			_sel.Clear();
			// Undo and redo save at once, so the font always matches what's on the canvas.
			Commit();
		}

		static void Redo()
		{
			if (_redo.Count == 0)
				return;

			_undo.Add(_glyph.Clone());
			_glyph = _redo[_redo.Count - 1];
			_redo.RemoveAt(_redo.Count - 1);
			_sel.Clear();
			Commit();
		}

		// The picked strokes (or the whole letter) flipped over, along a line through the middle.
		static void Mirror(bool sideways)
		{
			// Out-of-range indices are skipped. The strokes are changed in place, inside the Edit
			// that snapshotted them.
			IEnumerable<RainbowShape> targets = _sel.Count > 0 ? _sel.Where(i => i < _glyph.Shapes.Count).Select(i => _glyph.Shapes[i]) : (IEnumerable<RainbowShape>)_glyph.Shapes;

			foreach (RainbowShape s in targets)
			{
				if (sideways)
				{
					s.A.X = -s.A.X;
					s.B.X = -s.B.X;

					// Mirrored sideways, an angle a becomes π - a.
					s.Start = MathHelper.Pi - s.Start;
					s.End = MathHelper.Pi - s.End;
				}
				else
				{
					s.A.Y = -s.A.Y;
					s.B.Y = -s.B.Y;
					s.Start = -s.Start;
					s.End = -s.End;
				}
			}
		}

		// Moves the letter to the middle of what's there, sideways (up and down stays as it is).
		static void CenterSideways()
		{
			List<Vector4> dots = RainbowFont.Points(_glyph, false);

			if (dots.Count == 0)
				return;

			// Shifted by whole units: a middle at 12.4 moves everything by -12, so it lands on 0.4
			// and not exactly 0.
			float shift = (float)Math.Round(-RainbowFont.Middle(dots).X);

			foreach (RainbowShape s in _glyph.Shapes)
			{
				s.A.X += shift;
				s.B.X += shift;
			}
		}

		// This letter, attached to the next chat message.
		static void SendLetter()
		{
			if (RainbowFont.Get(_char) == null)
			{
				ClientChat.Error("This letter has nothing drawn yet.");
				return;
			}

			if (FileShare.AttachRainbow(RainbowFont.Export(new[] { _char }), "Rainbow " + _char))
				ClientChat.Info(L10n.F("Rainbow letter {0} attached: send a message to share it.", _char));
		}

		// Your letters (or the whole font when none are yours), sent as one file: whoever gets it
		// picks the letters they want.
		static void SendFont()
		{
			List<char> mine = RainbowFont.Characters.Where(RainbowFont.IsMine).ToList();
			List<char> sending = mine.Count > 0 ? mine : RainbowFont.Characters;

			// The name lists at most 8 letters, with "..." for the rest.
			if (FileShare.AttachRainbow(RainbowFont.Export(sending), "Rainbow letters " + new string(sending.Take(8).ToArray()) + (sending.Count > 8 ? "..." : "")))
				ClientChat.Info(L10n.F("{0} rainbow letters attached: send a message to share them.", sending.Count));
		}

		// The whole font, in a file: yours and the built-in letters.
		static void ExportFile()
		{
			string source = RainbowFont.Export();

			Directory.CreateDirectory(RainbowFont.ExportFolder);

			ItemFiles.SaveDialog("Save the rainbow font", new[] { new FileFilter("Rainbow font (RainbowLetters XML)", new[] { ".xml" }), new FileFilter("All files", new[] { "*" }) }, "RainbowFont.xml", RainbowFont.ExportFolder, (path) =>
			{
				File.WriteAllText(path, source);

				string file = Path.GetFileName(path);
				return () => ClientChat.Info("Rainbow font saved: " + file);
			});
		}

		// Letters from a file like the one ExportFile writes: they're added to yours, never taken out.
		static void ImportFile()
		{
			Directory.CreateDirectory(RainbowFont.ExportFolder);

			ItemFiles.OpenDialog("Add letters from a rainbow font", new[] { new FileFilter("Rainbow font (RainbowLetters XML)", new[] { ".xml" }), new FileFilter("All files", new[] { "*" }) }, false, RainbowFont.ExportFolder, (files) =>
			{
				// The file is read here; the letters are added by what comes back.
				string source = File.ReadAllText(files[0]);
				return () => Imported(source);
			});
		}

		// The same, from the clipboard. Text without a <char> in it is refused.
		static void PasteText()
		{
			try
			{
				string source = Desktop.ClipboardText;

				// A case-insensitive check, so only text with a <char in it reaches the import.
				if (source.IndexOf("<char", StringComparison.OrdinalIgnoreCase) < 0)
				{
					ClientChat.Error("Copy a rainbow font (RainbowLetters XML) first.");
					return;
				}

				Imported(source);
			}
			catch (Exception ex)
			{
				ClientChat.Error("Could not paste: " + ex.Message);
			}
		}

		static void CopyText(string text, string done)
		{
			try
			{
				Desktop.ClipboardText = text;
				ClientChat.Info(done);
			}
			catch (Exception ex)
			{
				ClientChat.Error("Could not copy: " + ex.Message);
			}
		}

		// The letters added, and the active letter read again.
		static void Imported(string xml)
		{
			try
			{
				int added = RainbowFont.Import(xml);

				ClientChat.Info(added > 0 ? "Added " + added + " rainbow letters to yours." : "There were no rainbow letters in it.");

				_codeDirty = false;
				Load();
			}
			catch (Exception ex)
			{
				ClientChat.Error("That isn't a rainbow font (RainbowLetters XML): " + ex.Message);
			}
		}

		#endregion Keeping changes
	}
}
