/*
 * Runs a multi-line chat input editor on top of the game's chat text. Update reads the keys each
 * frame, edits Main.chatText through the Text property and sets the game's enter and escape flags,
 * while Draw lays out the box, paints it and handles the mouse. The text is split into units
 * (single characters, surrogate pairs or whole chat tags), and those into wrapped lines with
 * cached caret x positions; EnsureLayout rebuilds both only when the text or the wrap width
 * changes. The caret and the selection anchor are character indices kept on unit boundaries, and
 * SyncExternalChanges sends the caret to the end whenever the text was changed other than through
 * Text. All state is static, so OnClosed has to run between openings for Update's first-frame
 * reset to happen again.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IxbeLia.ChatImages;
using IxbeLia.Sharing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ReLogic.Content;
using ReLogic.Graphics;
using ReLogic.Localization.IME;
using ReLogic.OS;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.ID;
using Terraria.UI.Chat;

namespace IxbeLia.Community
{
    /// <summary>
    /// Replaces the small text input field with a multi-line box that grows upwards
    /// to three lines, lets lines wrap, has a scrollbar once the text is longer,
    /// and supports click-dragging to select text.
    /// </summary>
    public static class ChatBox
    {
        /// <summary>
        /// Lines shown at once; longer text scrolls and gets a scrollbar, and the box grows by
        /// LineHeight pixels for each visible line beyond the first.
        /// </summary>
        public const int MaxVisibleLines = 3;
        public const int LineHeight = 22;
        /// <summary>
        /// Cap in UTF-16 characters; ReplaceSelection trims inserts to stay within it, and the
        /// counter in Draw turns red once the length reaches it.
        /// </summary>
        public const int MaxLength = 2000;
        private const int ScrollbarWidth = 12;

        /// <summary>Chat tags, each treated as a single piece.</summary>
        private static readonly Regex _tagRegex = ChatManager.Regexes.Format;

        /// <summary>
        /// Wrap width the current lines were built for; -1 makes the first EnsureLayout rebuild.
        /// </summary>
        private static float _layoutWidth = -1f;

        /// <summary>Editable pieces. A colour tag counts as one piece both for the caret and for the editing keys.</summary>
        private static readonly List<Unit> _units = new List<Unit>();
        /// <summary>
        /// Wrapped lines over _units, rebuilt together with them; there is always at least one
        /// line, since BuildLines ends with a final AddLine even for empty text.
        /// </summary>
        private static readonly List<Line> _lines = new List<Line>();

        /// <summary>
        /// Caret as a character index into Text, from 0 to Text.Length, placed on unit boundaries
        /// by the keys and the mouse.
        /// </summary>
        private static int _caret;

        /// <summary>Anchor of the selection, or &lt; 0 for no selection.</summary>
        private static int _anchor = -1;
        /// <summary>
        /// Pixel x that Up and Down aim for, kept across several vertical moves so a short line in
        /// between doesn't pull the caret left; -1 means take it from the caret next time.
        /// </summary>
        private static float _preferredX = -1f;

        /// <summary>
        /// Text the current _units and _lines were built from.
        /// </summary>
        private static string _layoutText;
        /// <summary>
        /// Last text written through Text or accepted by a sync; a Text that differs means
        /// something else changed it.
        /// </summary>
        private static string _knownText = "";
        /// <summary>
        /// Index of the topmost line shown, kept in range by ClampScroll.
        /// </summary>
        private static int _scrollLine;
        /// <summary>
        /// Frame counter for the caret blink, reset to 0 on edits and moves so the caret shows
        /// right away.
        /// </summary>
        private static int _blink;
        /// <summary>
        /// True while a press that began in the text is held, so moving the mouse extends the
        /// selection.
        /// </summary>
        private static bool _draggingText;
        private static bool _draggingScrollbar;
        /// <summary>
        /// Distance from the thumb's top to the mouse when the drag began, so the thumb doesn't
        /// jump under the pointer.
        /// </summary>
        private static float _scrollbarGrabOffset;
        /// <summary>
        /// Caret and game tick of the last single click, compared with the next click to detect a
        /// double click on the same spot.
        /// </summary>
        private static int _lastClickCaret = -1;
        private static uint _lastClickTick;
        /// <summary>
        /// Keys from the previous Update, to tell a fresh Escape press from a held one.
        /// </summary>
        private static KeyboardState _previousKeys;
        /// <summary>
        /// False until the first Update after opening; OnClosed sets it back.
        /// </summary>
        private static bool _wasOpen;
        /// <summary>
        /// Both scrollbar textures are requested on the first DrawScrollbar.
        /// </summary>
        private static Asset<Texture2D> _scrollbarTexture;
        private static Asset<Texture2D> _scrollbarInnerTexture;

        /// <summary>Saved texts, the newest last. For Ctrl + Z.</summary>
        private static readonly List<KeyValuePair<string, int>> _undoStack = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// Frames each key has been held, for the key repeat in Pressed; an entry goes away as soon
        /// as its key is seen up.
        /// </summary>
        private static readonly Dictionary<Keys, int> _heldFrames = new Dictionary<Keys, int>();

        /// <summary>
        /// On only with the enhanced chat option and when no gamepad is in use.
        /// </summary>
        public static bool Enabled
        {
            get { return ChatTools.EnhancedChat && !PlayerInput.UsingGamepad; }
        }

        /// <summary>Extra height of the taller input box plus the strip of chat attachments.</summary>
        public static int ExtraHeight
        {
            get { return InputExtraHeight + ChatAttachments.StripHeight; }
        }

        /// <summary>Only the extra height of the taller input box, without the attachments.</summary>
        public static int InputExtraHeight
        {
            get
            {
                // No extra height while the box is off or the chat is closed.
                if (!Enabled || !Main.drawingPlayerChat)
                {
                    return 0;
                }

                // Example: three or more lines give (3 - 1) * 22 = 44 pixels above the normal box.
                return (VisibleLineCount - 1) * LineHeight;
            }
        }

        private static int VisibleLineCount
        {
            // Between 1 and MaxVisibleLines, so an empty text still takes one row.
            get { return Math.Max(1, Math.Min(MaxVisibleLines, _lines.Count)); }
        }

        private static bool HasScrollbar
        {
            get { return _lines.Count > MaxVisibleLines; }
        }

        private static int BoxWidth
        {
            get
            {
                // Wide screens get a box 300 pixels narrower than the screen; narrower ones use
                // the width of the text back texture.
                if (Main.screenWidth > 800)
                {
                    return Main.screenWidth - 300;
                }

                return TextureAssets.TextBack.Width();
            }
        }

        /// <summary>Where the text begins, right of where the prompt is.</summary>
        private static float TextLeft
        {
            // 78 is the box's left edge; 16 more make room for the scrollbar, which is drawn on
            // the left side of the box.
            get { return 78 + 10 + (HasScrollbar ? 16 : 0); }
        }

        private static float WrapWidth
        {
            // Box width minus margins and the attachment buttons. Example: a 1920 pixel screen
            // gives 1620 - 46 = 1574 pixels, less the buttons.
            get { return BoxWidth - 30f - 12f - 4f - ChatAttachments.ButtonsWidth; }
        }

        private static DynamicSpriteFont Font
        {
            get { return FontAssets.MouseText.Value; }
        }

        private static string Text
        {
            // A null chat text reads as empty, so no caller needs to check for null.
            get { return Main.chatText ?? ""; }
            // Changes made here are known, so the caret isn't moved to the end on the next sync.
            set
            {
                Main.chatText = value;
                _knownText = value;
            }
        }

        #region Layout

        /// <summary>
        /// Callers run this after edits and before any lookup into _units or _lines. Units are
        /// built first because BuildLines reads them, and nothing is rebuilt while the text and the
        /// width are unchanged.
        /// </summary>
        private static void EnsureLayout()
        {
            string text = Text;
            float width = WrapWidth;
            if (text == _layoutText && width == _layoutWidth)
            {
                return;
            }

            _layoutText = text;
            _layoutWidth = width;
            BuildUnits(text);
            BuildLines(text, width);
        }

        /// <summary>
        /// One caret stop: the caret can sit before or after a unit, never inside it.
        /// </summary>
        private struct Unit
        {
            /// <summary>Character inside the text, since a colour tag covers more than one.</summary>
            public int Start;

            /// <summary>Characters the unit covers in the text, counted in UTF-16.</summary>
            public int Length;

            /// <summary>The line ends right here. Counted in the text, not on the screen.</summary>
            public bool NewLine;
        }

        /// <summary>
        /// A run of units drawn on one row. Xs has one entry per caret spot from FirstUnit up to
        /// the end of the last drawn unit, so a line of n drawn units has n + 1 entries.
        /// </summary>
        private struct Line
        {
            /// <summary>First unit the line shows.</summary>
            public int FirstUnit;

            /// <summary>Up to here. A soft wrap begins the next line with the same unit.</summary>
            public int EndUnit;

            /// <summary>A carriage return at the end sits on no unit of its own.</summary>
            public bool HardBreak;

            /// <summary>x of the caret at each unit boundary of the line, starting with 0 before the first unit.</summary>
            public float[] Xs;
        }

        /// <summary>
        /// Walks the text once, taking a whole regex match as one unit when it starts at the
        /// current index, and otherwise one character or a surrogate pair. The inner loop skips any
        /// match that begins before the index, so a match is only used when it starts exactly on a
        /// unit boundary. A lone high surrogate at the very end becomes a unit of length 1.
        /// </summary>
        private static void BuildUnits(string text)
        {
            _units.Clear();
            int i = 0;
            Match tag = _tagRegex.Match(text);
            while (i < text.Length)
            {
                while (tag.Success && tag.Index < i)
                {
                    tag = tag.NextMatch();
                }

                if (tag.Success && tag.Index == i)
                {
                    // A tag is one unit, so the caret, Backspace and Delete never land inside it.
                    _units.Add(new Unit { Start = i, Length = tag.Length });
                    i += tag.Length;
                    tag = tag.NextMatch();
                    continue;
                }

                // Example: an emoji stored as a surrogate pair gives one unit of length 2, so a
                // single Backspace removes both halves.
                int length = char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? 2 : 1;
                // A newline is a unit of its own and flagged, so BuildLines can end a line on it.
                _units.Add(new Unit { Start = i, Length = length, NewLine = text[i] == '\n' });
                i += length;
            }
        }

        /// <summary>
        /// Pixel width of text from start up to end, measured through ChatManager, the same class
        /// Draw uses to draw the lines; an empty or reversed range is 0.
        /// </summary>
        private static float Measure(string text, int start, int end)
        {
            if (end <= start)
            {
                return 0f;
            }

            return ChatManager.GetStringSize(Font, text.Substring(start, end - start), Vector2.One).X;
        }

        /// <summary>
        /// Greedy wrap: the line grows one unit at a time until its width measured from the line's
        /// start passes width, then breaks after the last space or, with no space, before the
        /// overflowing unit. A newline unit ends a hard-break line that includes it.
        /// </summary>
        private static void BuildLines(string text, float width)
        {
            _lines.Clear();

            int first = 0;
            int last = 0;
            while (last < _units.Count)
            {
                Unit unit = _units[last];
                if (unit.NewLine)
                {
                    AddLine(text, first, last + 1, true);
                    first = last + 1;
                    last++;
                    continue;
                }

                // The overflowing unit stays on this line when it is the line's first unit, since
                // a single unit can't be split, or when it is a space, which may hang past the
                // edge.
                if (Measure(text, _units[first].Start, unit.Start + unit.Length) > width && last > first && text[unit.Start] != ' ')
                {
                    // Back to the last space, so words stay together.
                    // A space still fits onto the line, so the caret can rest right after it.
                    int cut = last;
                    // Searches down to first + 1 only, so a space as the line's first unit never
                    // leaves an empty line. Example: in "hello world" overflowing at 'r', the
                    // space at unit 5 gives cut 6, so "hello " stays and "world" starts the next
                    // line.
                    for (int i = last - 1; i > first; i--)
                    {
                        if (text[_units[i].Start] == ' ')
                        {
                            cut = i + 1;
                            break;
                        }
                    }

                    // Without a space, cut stays at last and the overflowing unit starts the next
                    // line.
                    AddLine(text, first, cut, false);
                    first = cut;
                    last = cut;
                    continue;
                }

                last++;
            }

            // The final line may be empty: an empty text, or one ending in a newline, still gets a
            // row for the caret.
            AddLine(text, first, _units.Count, false);
        }

        /// <summary>
        /// Xs[k] is the width from the line's first unit through its k-th unit, measured as one
        /// string so tags count as they are drawn; Xs[0] stays 0. A hard break leaves the newline
        /// out of Xs.
        /// </summary>
        private static void AddLine(string text, int first, int end, bool hardBreak)
        {
            // The carriage return draws nothing, so neither does a width for it.
            int measureEnd = hardBreak ? end - 1 : end;
            var xs = new float[measureEnd - first + 1];
            if (measureEnd > first)
            {
                int start = _units[first].Start;
                for (int i = first; i < measureEnd; i++)
                {
                    xs[i - first + 1] = Measure(text, start, _units[i].Start + _units[i].Length);
                }
            }

            _lines.Add(new Line { FirstUnit = first, EndUnit = end, HardBreak = hardBreak, Xs = xs });
        }

        /// <summary>
        /// Linear scan for the first unit that starts at or after charIndex; an index inside a tag
        /// maps to the next unit, and one past the last unit maps to _units.Count, the end.
        /// </summary>
        private static int UnitIndexOfChar(int charIndex)
        {
            for (int i = 0; i < _units.Count; i++)
            {
                if (_units[i].Start >= charIndex)
                {
                    return i;
                }
            }

            return _units.Count;
        }

        private static int CharOfUnit(int unitIndex)
        {
            // Start character of a unit; _units.Count and beyond mean the end of the text, and
            // negatives clamp to the first unit.
            return unitIndex >= _units.Count ? Text.Length : _units[Math.Max(0, unitIndex)].Start;
        }

        /// <summary>
        /// Last line whose first unit is at or before unitIndex. A soft-wrap line's EndUnit is the
        /// next line's FirstUnit, so a caret on that boundary shows at the start of the lower line.
        /// </summary>
        private static int LineOfUnit(int unitIndex)
        {
            for (int i = _lines.Count - 1; i >= 0; i--)
            {
                if (_lines[i].FirstUnit <= unitIndex)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>After the end and before the carriage return aren't the same spot.</summary>
        private static int LineCaretMax(Line line)
        {
            // Example: a line "ab\n" over units 0 to 2 has EndUnit 3, but the caret goes no
            // further than unit 2, before the newline.
            return line.HardBreak ? line.EndUnit - 1 : line.EndUnit;
        }

        /// <summary>
        /// Reads the caret's x from the cached Xs of its line; the clamp puts an index past the
        /// last drawn unit at the line's right end.
        /// </summary>
        private static float CaretX(int unitIndex, out int lineIndex)
        {
            lineIndex = LineOfUnit(unitIndex);
            Line line = _lines[lineIndex];
            int local = Utils.Clamp(unitIndex - line.FirstUnit, 0, line.Xs.Length - 1);
            return line.Xs[local];
        }

        /// <summary>The unit nearest to x on the given line.</summary>
        private static int UnitAtX(int lineIndex, float x)
        {
            // An out-of-range line index is clamped to the nearest line.
            Line line = _lines[Utils.Clamp(lineIndex, 0, _lines.Count - 1)];
            int best = 0;
            float bestDistance = float.MaxValue;
            // On a tie the earlier spot wins, since only a strictly closer one replaces it.
            for (int i = 0; i < line.Xs.Length; i++)
            {
                float distance = Math.Abs(line.Xs[i] - x);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }

            int unit = line.FirstUnit + best;
            // The spot after the last piece of a soft wrap line is the start of the next one.
            if (!line.HardBreak && unit == line.EndUnit && lineIndex < _lines.Count - 1 && unit > line.FirstUnit)
            {
                unit--;
            }

            return unit;
        }

        #endregion

        #region Editing

        private static bool HasSelection
        {
            // An anchor equal to the caret counts as no selection.
            get { return _anchor >= 0 && _anchor != _caret; }
        }

        private static int SelectionStart
        {
            get { return Math.Min(_anchor, _caret); }
        }

        private static int SelectionEnd
        {
            get { return Math.Max(_anchor, _caret); }
        }

        /// <summary>Saved before the next change, so it can be undone.</summary>
        private static void PushUndo()
        {
            string text = Text;
            // Skips a copy of the newest entry, so pushes without a change in between add nothing.
            if (_undoStack.Count > 0 && _undoStack[_undoStack.Count - 1].Key == text)
            {
                return;
            }

            _undoStack.Add(new KeyValuePair<string, int>(text, _caret));
            // Keeps at most 100 steps, dropping the oldest.
            if (_undoStack.Count > 100)
            {
                _undoStack.RemoveAt(0);
            }
        }

        /// <summary>Replaces the selection, or inserts at the caret when there is none.</summary>
        private static void ReplaceSelection(string insert)
        {
            string text = Text;
            int start = HasSelection ? SelectionStart : _caret;
            int end = HasSelection ? SelectionEnd : _caret;

            // All kinds of line breaks become plain newlines.
            insert = insert.Replace("\r\n", "\n").Replace("\r", "\n");

            // Room left once the selection is removed. Example: 1990 characters with 5 selected
            // leave 2000 - 1985 = 15, so a 20 character paste is cut to its first 15.
            int room = MaxLength - (text.Length - (end - start));
            if (insert.Length > room)
            {
                insert = insert.Substring(0, Math.Max(0, room));
            }

            // Returns only when there is nothing to insert and nothing selected; an empty insert
            // over a selection still deletes it.
            if (insert.Length == 0 && start == end)
            {
                return;
            }

            // Writing through Text also updates _knownText, so the next sync keeps the caret here.
            Text = text.Substring(0, start) + insert + text.Substring(end);
            _caret = start + insert.Length;
            _anchor = -1;
            _preferredX = -1f;
        }

        /// <summary>
        /// Removes the text from start up to end, drops the selection and puts the caret at start;
        /// an empty or reversed range changes nothing.
        /// </summary>
        private static void DeleteRange(int start, int end)
        {
            if (end <= start)
            {
                return;
            }

            string text = Text;
            Text = text.Substring(0, start) + text.Substring(end);
            _caret = start;
            _anchor = -1;
            _preferredX = -1f;
        }

        /// <summary>
        /// Puts text in at the caret from outside the box.
        /// Resyncs first, so it counts from where the caret is rather than the start or the end.
        /// </summary>
        public static void InsertExternal(string insert)
        {
            SyncExternalChanges();
            PushUndo();
            ReplaceSelection(insert);
            // Restarts the blink so the caret shows at once after the insert.
            _blink = 0;
        }

        /// <summary>The caret and the selection follow texts that are filled in from outside.</summary>
        private static void SyncExternalChanges()
        {
            // Text not written through Text sends the caret to the end and drops the selection;
            // the clamp then covers text that shrank, and an anchor past the end is dropped.
            string text = Text;
            if (text != _knownText)
            {
                _knownText = text;
                _caret = text.Length;
                _anchor = -1;
            }

            _caret = Utils.Clamp(_caret, 0, text.Length);
            if (_anchor > text.Length)
            {
                _anchor = -1;
            }
        }

        /// <summary>
        /// Start of the unit before the one at or after charIndex. Example: with a tag covering
        /// characters 0 to 7 and the caret at 8, the result is 0, so the whole tag is stepped over.
        /// </summary>
        private static int PreviousBoundary(int charIndex)
        {
            int unit = UnitIndexOfChar(charIndex);
            return CharOfUnit(Math.Max(0, unit - 1));
        }

        /// <summary>
        /// Start of the unit after the one at or after charIndex, or the end of the text.
        /// </summary>
        private static int NextBoundary(int charIndex)
        {
            int unit = UnitIndexOfChar(charIndex);
            return unit >= _units.Count ? Text.Length : CharOfUnit(unit + 1);
        }

        private static bool IsWordChar(char c)
        {
            // ']' counts as a word character, so a unit ending in ']' joins the word next to it
            // when stepping by words or selecting a word.
            return char.IsLetterOrDigit(c) || c == '_' || c == ']';
        }

        /// <summary>
        /// Skips the non-word characters left of the index, then the word itself, stepping by units
        /// so tags and surrogate pairs stay whole. Example: the caret at the end of "go now  "
        /// lands before 'n'.
        /// </summary>
        private static int PreviousWord(int charIndex)
        {
            string text = Text;
            int i = charIndex;
            while (i > 0 && !IsWordChar(text[i - 1]))
            {
                i = PreviousBoundary(i);
            }

            while (i > 0 && IsWordChar(text[i - 1]))
            {
                i = PreviousBoundary(i);
            }

            return i;
        }

        /// <summary>
        /// Moves past the rest of the current word and then the gap after it, so the caret lands at
        /// the start of the next word or at the end of the text.
        /// </summary>
        private static int NextWord(int charIndex)
        {
            string text = Text;
            int i = charIndex;
            while (i < text.Length && IsWordChar(text[i]))
            {
                i = NextBoundary(i);
            }

            while (i < text.Length && !IsWordChar(text[i]))
            {
                i = NextBoundary(i);
            }

            return i;
        }

        /// <summary>
        /// With extend, the old caret becomes the anchor unless one is already set; without it the
        /// selection is dropped. The new caret is clamped to the text.
        /// </summary>
        private static void MoveCaret(int newCaret, bool extend)
        {
            if (extend)
            {
                if (_anchor < 0)
                {
                    _anchor = _caret;
                }
            }
            else
            {
                _anchor = -1;
            }

            _caret = Utils.Clamp(newCaret, 0, Text.Length);
            _blink = 0;
        }

        /// <summary>
        /// Grows outward from charIndex over word characters; on a spot between two non-word
        /// characters both ends stay put and nothing ends up selected.
        /// </summary>
        private static void SelectWordAt(int charIndex)
        {
            string text = Text;
            int start = charIndex;
            int end = charIndex;
            while (start > 0 && IsWordChar(text[start - 1]))
            {
                start = PreviousBoundary(start);
            }

            while (end < text.Length && IsWordChar(text[end]))
            {
                end = NextBoundary(end);
            }

            _anchor = start;
            _caret = end;
        }

        /// <summary>Scrolls so the line with the caret is shown.</summary>
        private static void EnsureCaretVisible()
        {
            EnsureLayout();
            int line = LineOfUnit(UnitIndexOfChar(_caret));
            if (line < _scrollLine)
            {
                _scrollLine = line;
            }
            else if (line >= _scrollLine + MaxVisibleLines)
            {
                _scrollLine = line - MaxVisibleLines + 1;
            }

            ClampScroll();
        }

        private static void ClampScroll()
        {
            // The top line ranges from 0 to the line count minus MaxVisibleLines, so the last page
            // is always full.
            _scrollLine = Utils.Clamp(_scrollLine, 0, Math.Max(0, _lines.Count - MaxVisibleLines));
        }

        /// <summary>
        /// Key repeat for each key: true on the first frame held, then from the 28th frame on every
        /// second frame. Each call counts one frame, so each key should be checked once per frame.
        /// </summary>
        private static bool Pressed(KeyboardState keys, Keys key)
        {
            if (!keys.IsKeyDown(key))
            {
                // A new hold must count from nothing again.
                _heldFrames.Remove(key);
                return false;
            }

            _heldFrames.TryGetValue(key, out int frames);
            _heldFrames[key] = frames + 1;
            // Example: a held key is reported on calls 1, 29, 31, 33 and so on.
            return frames == 0 || (frames >= 28 && frames % 2 == 0);
        }

        #endregion

        #region Update

        /// <summary>
        /// Input step for each frame while the box is open. On the first frame after opening it
        /// resets undo, scroll and caret; then it handles the editing keys, Tab completion and
        /// typed characters and sets the game's enter and escape flags. After any change to the
        /// text it applies the emoji replacement, plays a tick and scrolls to the caret.
        /// </summary>
        public static void Update()
        {
            if (!_wasOpen)
            {
                _wasOpen = true;
                _undoStack.Clear();
                _scrollLine = 0;
                _anchor = -1;
                _caret = Text.Length;
                _knownText = Text;
                // Starting from the current keys means a key already down when the box opens isn't
                // a fresh press.
                _previousKeys = Main.keyState;
            }

            // Enter and Escape are read here, so Enter still sends the text and Escape leaves the rest alone.
            Main.inputTextEnter = false;
            Main.inputTextEscape = false;

            // Without input focus, this frame's typed characters are dropped rather than kept for
            // later.
            if (!FocusHelper.AllowInputProcessing)
            {
                Main.keyCount = 0;
                return;
            }

            SyncExternalChanges();
            EnsureLayout();

            // Kept to tell, after all input, whether the text changed this frame.
            string before = Text;
            KeyboardState keys = Main.keyState;
            bool control = keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl);
            bool shift = keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift);
            // AltGr is reported by Windows as Ctrl + Alt together. Don't steal it from text.
            bool alt = keys.IsKeyDown(Keys.LeftAlt) || keys.IsKeyDown(Keys.RightAlt);

            // While an IME composition is in progress, the editing keys and Tab are left to the
            // IME.
            bool composing = Main.imeCompositionActive;

            if (!composing)
            {
                HandleEditingKeys(keys, control, shift, alt);

                if (!control && !alt && Pressed(keys, Keys.Tab) && CommandAutocomplete.Tab(shift))
                {
                    // When completion changed the text, the resync moves the caret to its end.
                    SyncExternalChanges();
                }
            }

            // With Ctrl held, and no AltGr, typed characters are shortcuts rather than text.
            if (!control || alt)
            {
                // keyInt holds this frame's character codes and keyString the matching strings,
                // keyCount entries in all.
                for (int i = 0; i < Main.keyCount; i++)
                {
                    int c = Main.keyInt[i];
                    // 13 is a carriage return: Shift+Enter adds a line break, Enter alone sends.
                    if (c == 13)
                    {
                        if (shift)
                        {
                            PushUndo();
                            ReplaceSelection("\n");
                        }
                        else
                        {
                            Main.inputTextEnter = true;
                        }
                    }
                    else if (c == 27)
                    {
                        // 27 is Escape.
                        Main.inputTextEscape = true;
                    }
                    else if (c >= 32 && c != 127)
                    {
                        // One undo step per word and per paste, not for every key.
                        if (_undoStack.Count == 0 || Main.keyString[i] == " " || HasSelection)
                        {
                            PushUndo();
                        }

                        // A pushed step holds the text from before the character, so undo takes
                        // back the whole run typed since the last space.
                        ReplaceSelection(Main.keyString[i]);
                    }
                }
            }

            // Escape pressed this frame.
            if (!composing && keys.IsKeyDown(Keys.Escape) && !_previousKeys.IsKeyDown(Keys.Escape))
            {
                Main.inputTextEscape = true;
            }

            // Clears the frame's typed characters and moves the game's keyboard states one frame
            // on.
            Main.keyCount = 0;
            Main.oldInputText = Main.inputText;
            Main.inputText = keys;
            _previousKeys = keys;

            // Refreshed from the IME service after input, so the escape check below and next
            // frame's composing check see the current composition.
            Main.imeCompositionActive = !string.IsNullOrEmpty(Platform.Get<IImeService>().CompositionString);

            if (Text != before)
            {
                // Emoji codes become image tags; the caret moves by the change in length.
                string withEmojis = Text;
                string replacedEmojis = ChatEmojis.Replace(withEmojis);
                if (replacedEmojis != withEmojis)
                {
                    Text = replacedEmojis;
                    _knownText = replacedEmojis;
                    // Example: a 7 character code becoming a 12 character tag moves the caret 5 to
                    // the right; the clamp keeps it inside the new text.
                    _caret = Utils.Clamp(_caret + replacedEmojis.Length - withEmojis.Length, 0, replacedEmojis.Length);
                    _anchor = -1;
                }

                // The same click Terraria gives its own box.
                SoundEngine.PlaySound(SoundID.MenuTick);
                _blink = 0;
                EnsureCaretVisible();
            }

            // Escape closes the chat unless it was meant for an IME composition.
            if (Main.inputTextEscape && !Main.imeCompositionActive)
            {
                Main.drawingPlayerChat = false;
            }
        }

        /// <summary>
        /// Handles edits first, then rebuilds the layout, then moves the caret, so movement works
        /// on lines built from the edited text. The local text is read once at the start and is
        /// only used by the Ctrl shortcuts.
        /// </summary>
        private static void HandleEditingKeys(KeyboardState keys, bool control, bool shift, bool alt)
        {
            string text = Text;

            // Ctrl without Alt, so AltGr combinations stay text.
            if (control && !alt)
            {
                if (Pressed(keys, Keys.A))
                {
                    _anchor = 0;
                    _caret = text.Length;
                }

                if (Pressed(keys, Keys.C) || (Pressed(keys, Keys.Insert) && !shift))
                {
                    // Copy takes the selection, or the whole text when nothing is selected.
                    Platform.Get<IClipboard>().Value = HasSelection
                        ? text.Substring(SelectionStart, SelectionEnd - SelectionStart)
                        : text;
                }

                if (Pressed(keys, Keys.X))
                {
                    PushUndo();
                    Platform.Get<IClipboard>().Value = HasSelection
                        ? text.Substring(SelectionStart, SelectionEnd - SelectionStart)
                        : text;
                    if (HasSelection)
                    {
                        DeleteRange(SelectionStart, SelectionEnd);
                    }
                    else
                    {
                        // Without a selection Ctrl+X cuts the whole text.
                        Text = "";
                        _caret = 0;
                    }
                }

                // Paste is offered to the two other paste handlers first; clipboard text is
                // inserted only when neither takes it, and a missing value inserts nothing.
                if (Pressed(keys, Keys.V) && !ShareChat.TryPaste() && !ChatAttachments.TryPaste())
                {
                    PushUndo();
                    ReplaceSelection(Platform.Get<IClipboard>().MultiLineValue ?? "");
                }

                if (Pressed(keys, Keys.Z) && _undoStack.Count > 0)
                {
                    KeyValuePair<string, int> previous = _undoStack[_undoStack.Count - 1];
                    _undoStack.RemoveAt(_undoStack.Count - 1);
                    Text = previous.Key;
                    // Restores the text and caret saved by the newest PushUndo, dropping that
                    // entry.
                    _caret = Utils.Clamp(previous.Value, 0, previous.Key.Length);
                    _anchor = -1;
                }
            }
            else
            {
                // Shortcut keys still held after Ctrl is released start a new hold next time.
                _heldFrames.Remove(Keys.A);
                _heldFrames.Remove(Keys.C);
                _heldFrames.Remove(Keys.X);
                _heldFrames.Remove(Keys.V);
                _heldFrames.Remove(Keys.Z);
            }

            // Shift+Insert pastes the same way as Ctrl+V.
            if (shift && !control && Pressed(keys, Keys.Insert) && !ShareChat.TryPaste() && !ChatAttachments.TryPaste())
            {
                PushUndo();
                ReplaceSelection(Platform.Get<IClipboard>().MultiLineValue ?? "");
            }

            if (Pressed(keys, Keys.Back))
            {
                PushUndo();
                if (HasSelection)
                {
                    DeleteRange(SelectionStart, SelectionEnd);
                }
                else if (_caret > 0)
                {
                    // Ctrl+Backspace deletes back to the start of the previous word, otherwise one
                    // unit.
                    DeleteRange(control ? PreviousWord(_caret) : PreviousBoundary(_caret), _caret);
                }
            }

            if (Pressed(keys, Keys.Delete))
            {
                PushUndo();
                if (HasSelection)
                {
                    // Shift + Delete cuts.
                    if (shift)
                    {
                        Platform.Get<IClipboard>().Value = Text.Substring(SelectionStart, SelectionEnd - SelectionStart);
                    }

                    DeleteRange(SelectionStart, SelectionEnd);
                }
                else if (_caret < Text.Length)
                {
                    // Ctrl+Delete deletes up to the start of the next word, otherwise one unit.
                    DeleteRange(_caret, control ? NextWord(_caret) : NextBoundary(_caret));
                }
            }

            // Edits above may have changed the text, so lines are rebuilt before caret positions
            // are looked up.
            EnsureLayout();

            if (Pressed(keys, Keys.Left))
            {
                // Left with a selection and no Shift collapses to the selection's start instead of
                // moving.
                if (HasSelection && !shift)
                {
                    MoveCaret(SelectionStart, false);
                }
                else
                {
                    MoveCaret(control ? PreviousWord(_caret) : PreviousBoundary(_caret), shift);
                }

                _preferredX = -1f;
                EnsureCaretVisible();
            }

            if (Pressed(keys, Keys.Right))
            {
                // Right with a selection and no Shift collapses to the selection's end.
                if (HasSelection && !shift)
                {
                    MoveCaret(SelectionEnd, false);
                }
                else
                {
                    MoveCaret(control ? NextWord(_caret) : NextBoundary(_caret), shift);
                }

                _preferredX = -1f;
                EnsureCaretVisible();
            }

            // Read after Left and Right, so Home, End and the vertical keys start from the moved
            // caret.
            int unit = UnitIndexOfChar(_caret);
            int line = LineOfUnit(unit);

            if (Pressed(keys, Keys.Home))
            {
                // Home goes to the start of the caret's row as wrapped on screen; Ctrl+Home goes
                // to the start of the text.
                MoveCaret(control ? 0 : CharOfUnit(_lines[line].FirstUnit), shift);
                _preferredX = -1f;
                EnsureCaretVisible();
            }

            if (Pressed(keys, Keys.End))
            {
                int endUnit = LineCaretMax(_lines[line]);
                // A soft wrap's EndUnit belongs to the following line, so step back onto this one.
                if (!_lines[line].HardBreak && line < _lines.Count - 1 && endUnit > _lines[line].FirstUnit)
                {
                    endUnit--;
                }

                // Ctrl+End goes to the end of the text, otherwise to the end of the caret's row.
                MoveCaret(control ? Text.Length : CharOfUnit(endUnit), shift);
                _preferredX = -1f;
                EnsureCaretVisible();
            }

            bool up = Pressed(keys, Keys.Up);
            bool down = Pressed(keys, Keys.Down);

            // Shift+Up and Shift+Down go to TypedHistory.Step instead of moving or selecting.
            if ((up || down) && shift)
            {
                TypedHistory.Step(up ? -1 : 1);
            }
            else if (up || down)
            {
                int target = line + (up ? -1 : 1);
                if (target < 0 || target >= _lines.Count)
                {
                    // No line above or below this one: scroll the chat history instead.
                    Main.chatMonitor.Offset(up ? 1 : -1);
                }
                else
                {
                    // The first vertical move records the caret's x; later ones reuse it, since
                    // MoveCaret leaves _preferredX alone and it is set again after the move.
                    if (_preferredX < 0f)
                    {
                        _preferredX = CaretX(unit, out _);
                    }

                    float x = _preferredX;
                    MoveCaret(CharOfUnit(UnitAtX(target, x)), shift);
                    _preferredX = x;
                    EnsureCaretVisible();
                }
            }

            // The page keys scroll the chat history five steps and leave the input box alone.
            if (Pressed(keys, Keys.PageUp))
            {
                Main.chatMonitor.Offset(5);
            }

            if (Pressed(keys, Keys.PageDown))
            {
                Main.chatMonitor.Offset(-5);
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the box grown upwards by the extra lines and runs the mouse handling before
        /// anything else is drawn, so a click shows in the same frame. Then, for each visible line,
        /// it draws the selection and the text, and on the caret's line the IME composition or the
        /// autocomplete ghost and the blinking caret.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            SyncExternalChanges();
            EnsureLayout();
            ClampScroll();

            int visibleLines = VisibleLineCount;
            int boxHeight = TextureAssets.TextBack.Height() + ((visibleLines - 1) * LineHeight);
            // The bottom stays 36 pixels above the screen's bottom edge and extra rows push the
            // top up. Example: three rows put the top 36 + 44 = 80 pixels above the bottom.
            int boxTop = Main.screenHeight - 36 - ((visibleLines - 1) * LineHeight);
            int boxLeft = 78;
            int boxWidth = BoxWidth;

            Utils.DrawSplicedPanel(spriteBatch, TextureAssets.TextBack.Value, boxLeft, boxTop, boxWidth, boxHeight, 10, 10, 10, 10, new Color(100, 100, 100, 100));
            var box = new Rectangle(boxLeft, boxTop, boxWidth, boxHeight);

            float textLeft = TextLeft;
            float textTop = boxTop + 6;
            // Mouse handling can move the caret and scroll, so the caret and selection are read
            // after it.
            HandleMouse(box, textLeft, textTop, boxTop, boxHeight);

            string text = Text;
            int caretUnit = UnitIndexOfChar(_caret);
            int caretLine = LineOfUnit(caretUnit);
            // Selection ends as unit indices, to compare with each line's unit range.
            int selStart = HasSelection ? UnitIndexOfChar(SelectionStart) : -1;
            int selEnd = HasSelection ? UnitIndexOfChar(SelectionEnd) : -1;
            Texture2D pixel = TextureAssets.MagicPixel.Value;

            for (int row = 0; row < visibleLines; row++)
            {
                int lineIndex = _scrollLine + row;
                if (lineIndex >= _lines.Count)
                {
                    break;
                }

                Line line = _lines[lineIndex];
                float y = textTop + (row * LineHeight);
                int lineContentEnd = line.HardBreak ? line.EndUnit - 1 : line.EndUnit;

                if (HasSelection)
                {
                    int from = Math.Max(selStart, line.FirstUnit);
                    int to = Math.Min(selEnd, lineContentEnd);
                    // Draws when the selection covers drawn units on this line, or when it spans
                    // this line's newline, so even an empty line shows as selected.
                    if (to > from || (line.HardBreak && selStart <= lineContentEnd && selEnd > lineContentEnd))
                    {
                        float x0 = line.Xs[Utils.Clamp(from - line.FirstUnit, 0, line.Xs.Length - 1)];
                        float x1 = line.Xs[Utils.Clamp(to - line.FirstUnit, 0, line.Xs.Length - 1)];
                        if (line.HardBreak && selEnd > lineContentEnd)
                        {
                            // 6 pixels past the text stand for the selected newline.
                            x1 += 6f;
                        }

                        // At least 2 pixels wide, so a selected empty line still shows.
                        spriteBatch.Draw(pixel, new Rectangle((int)(textLeft + x0), (int)y - 2, Math.Max(2, (int)(x1 - x0)), LineHeight), new Color(70, 130, 255) * 0.5f);
                    }
                }

                if (lineContentEnd > line.FirstUnit)
                {
                    int firstChar = _units[line.FirstUnit].Start;
                    int lastChar = _units[lineContentEnd - 1].Start + _units[lineContentEnd - 1].Length;
                    // Each row's slice is parsed and drawn on its own; wrapping never splits a
                    // unit, so every tag in the slice is whole.
                    TextSnippet[] snippets = ChatManager.ParseMessage(text.Substring(firstChar, lastChar - firstChar), Color.White).ToArray();

                    ChatManager.DrawColorCodedStringWithShadow(spriteBatch, Font, snippets, new Vector2(textLeft, y), 0f, Vector2.Zero, Vector2.One, out int hover);
                    // Hover effects of the snippets run only while no text is being selected with
                    // the mouse.
                    if (hover > -1 && !PlayerInput.IgnoreMouseInterface && !_draggingText)
                    {
                        snippets[hover].OnHover();
                    }
                }

                if (lineIndex == caretLine)
                {
                    float caretX = textLeft + CaretX(caretUnit, out _);

                    // The IME window sits at the caret instead of the left edge.
                    Main.instance.SetIMEPanelAnchor(new Vector2(caretX + 10f, y - 6f), 0f);

                    // The composition in progress.
                    string composition = Platform.Get<IImeService>().CompositionString;
                    if (!string.IsNullOrEmpty(composition))
                    {
                        ChatManager.DrawColorCodedStringWithShadow(spriteBatch, Font, composition, new Vector2(caretX, y), Main.imeCompositionStringColor, 0f, Vector2.Zero, Vector2.One);
                        // The caret is drawn after the composition.
                        caretX += Font.MeasureString(composition).X;
                    }
                    else if (_caret == text.Length && !HasSelection)
                    {
                        // What the next Tab inserts, greyed out after the text.
                        CommandAutocomplete.DrawGhost(spriteBatch, new Vector2(caretX, y));
                    }

                    // Blink cycle of 40 frames, with the caret shown for the first 22.
                    if (_blink % 40 < 22)
                    {
                        spriteBatch.Draw(pixel, new Rectangle((int)caretX, (int)y - 1, 2, 18), Color.White);
                    }
                }
            }

            _blink++;

            if (HasScrollbar)
            {
                DrawScrollbar(spriteBatch, ScrollbarRect(boxTop, boxHeight), ThumbRect(boxTop, boxHeight));
            }

            // Character count once the text gets long, red at the limit.
            if (text.Length >= 200)
            {
                // Shown from 200 characters on, right-aligned just above the box.
                string count = text.Length + "/" + ChatBox.MaxLength;
                Vector2 size = FontAssets.ItemStack.Value.MeasureString(count) * 0.8f;
                Color color = text.Length >= ChatBox.MaxLength ? new Color(255, 120, 120) : new Color(180, 180, 180);
                Utils.DrawBorderStringFourWay(spriteBatch, FontAssets.ItemStack.Value, count, boxLeft + boxWidth - size.X - 10f, boxTop - size.Y - 2f, color, Color.Black, Vector2.Zero, 0.8f);
            }
        }

        #region Scrollbar

        private static Rectangle ScrollbarRect(int boxTop, int boxHeight)
        {
            // The track sits at the box's left, 5 pixels in from its top and bottom.
            return new Rectangle(84, boxTop + 5, ScrollbarWidth, boxHeight - 10);
        }

        /// <summary>
        /// The thumb's height is the track height times the share of lines visible, at least 10
        /// pixels, and its top moves in step with _scrollLine. Example: 6 lines in a 56 pixel track
        /// give a 28 pixel thumb, whose top is 28 pixels down at _scrollLine 3.
        /// </summary>
        private static Rectangle ThumbRect(int boxTop, int boxHeight)
        {
            Rectangle track = ScrollbarRect(boxTop, boxHeight);
            int maxScroll = Math.Max(1, _lines.Count - MaxVisibleLines);
            int height = Math.Max(ScrollbarWidth - 2, track.Height * MaxVisibleLines / Math.Max(1, _lines.Count));
            int top = track.Y + ((track.Height - height) * _scrollLine / maxScroll);
            return new Rectangle(track.X, top, track.Width, height);
        }

        private static void DrawScrollbar(SpriteBatch spriteBatch, Rectangle track, Rectangle thumb)
        {
            // Textures are requested on first use.
            if (_scrollbarTexture == null)
            {
                _scrollbarTexture = Main.Assets.Request<Texture2D>("Images/UI/Scrollbar", AssetRequestMode.ImmediateLoad);
                _scrollbarInnerTexture = Main.Assets.Request<Texture2D>("Images/UI/ScrollbarInner", AssetRequestMode.ImmediateLoad);
            }

            DrawBar(spriteBatch, _scrollbarTexture.Value, new Rectangle(track.X - 2, track.Y - 2, track.Width + 4, track.Height + 4), Color.White);
            // The thumb is fully opaque while dragged or hovered, otherwise slightly faded.
            bool highlighted = _draggingScrollbar || thumb.Contains(Main.mouseX, Main.mouseY);
            DrawBar(spriteBatch, _scrollbarInnerTexture.Value, new Rectangle(thumb.X + 1, thumb.Y, thumb.Width - 2, thumb.Height), Color.White * (highlighted ? 1f : 0.85f));
        }

        /// <summary>The top and bottom caps keep their size, the middle fills the box.</summary>
        private static void DrawBar(SpriteBatch spriteBatch, Texture2D texture, Rectangle dimensions, Color color)
        {
            spriteBatch.Draw(texture, new Rectangle(dimensions.X, dimensions.Y - 6, dimensions.Width, 6), new Rectangle(0, 0, texture.Width, 6), color);
            // The middle stretches a 4 pixel band of the texture over the whole height; the caps
            // are drawn outside the rectangle, 6 pixels above and below.
            spriteBatch.Draw(texture, new Rectangle(dimensions.X, dimensions.Y, dimensions.Width, dimensions.Height), new Rectangle(0, 6, texture.Width, 4), color);
            spriteBatch.Draw(texture, new Rectangle(dimensions.X, dimensions.Y + dimensions.Height, dimensions.Width, 6), new Rectangle(0, texture.Height - 6, texture.Width, 6), color);
        }

        #endregion

        /// <summary>
        /// Mouse input for the box, run from Draw. Releasing the button ends any drag, the wheel
        /// scrolls lines, a press on the scrollbar starts a thumb drag, and a press in the text
        /// moves the caret or, on a double click, selects a word. Holding the button drags a
        /// selection that scrolls past the box's edges.
        /// </summary>
        private static void HandleMouse(Rectangle box, float textLeft, float textTop, int boxTop, int boxHeight)
        {
            bool inside = box.Contains(Main.mouseX, Main.mouseY);

            if (!Main.mouseLeft)
            {
                _draggingText = false;
                _draggingScrollbar = false;
            }

            if (PlayerInput.IgnoreMouseInterface)
            {
                return;
            }

            // Keeps clicks in the box or during a drag from reaching the world.
            if (inside || _draggingText || _draggingScrollbar)
            {
                Main.LocalPlayer.mouseInterface = true;
            }

            if (inside && PlayerInput.ScrollWheelDeltaForUI != 0 && HasScrollbar)
            {
                // Wheel up scrolls toward earlier lines; both wheel deltas are zeroed so nothing
                // else scrolls with it.
                _scrollLine -= Math.Sign(PlayerInput.ScrollWheelDeltaForUI);
                ClampScroll();
                PlayerInput.ScrollWheelDeltaForUI = 0;
                PlayerInput.ScrollWheelDelta = 0;
            }

            if (HasScrollbar)
            {
                Rectangle track = ScrollbarRect(boxTop, boxHeight);
                Rectangle thumb = ThumbRect(boxTop, boxHeight);
                // The grab area is the track plus 3 pixels around it.
                Rectangle grab = new Rectangle(track.X - 3, track.Y - 3, track.Width + 6, track.Height + 6);

                if (Main.mouseLeft && Main.mouseLeftRelease && grab.Contains(Main.mouseX, Main.mouseY))
                {
                    _draggingScrollbar = true;
                    // Grabbing the thumb keeps the offset at which it was grabbed; clicking the
                    // track centres the thumb on the mouse.
                    _scrollbarGrabOffset = thumb.Contains(Main.mouseX, Main.mouseY) ? Main.mouseY - thumb.Y : thumb.Height / 2f;
                    // Clearing mouseLeftRelease keeps the same press from also starting a text
                    // click.
                    Main.mouseLeftRelease = false;
                }

                if (_draggingScrollbar)
                {
                    float maxTravel = Math.Max(1, track.Height - ThumbRect(boxTop, boxHeight).Height);
                    float value = MathHelper.Clamp((Main.mouseY - _scrollbarGrabOffset - track.Y) / maxTravel, 0f, 1f);
                    // Maps 0 to 1 of thumb travel onto 0 to the line count minus MaxVisibleLines.
                    // Example: 6 lines at 0.5 give round(1.5) = 2.
                    _scrollLine = (int)Math.Round(value * (_lines.Count - MaxVisibleLines));
                    ClampScroll();
                    // A scrollbar drag skips the text selection for this frame.
                    return;
                }
            }

            if (Main.mouseLeft && Main.mouseLeftRelease && inside)
            {
                int caret = HitTest(textLeft, textTop);
                bool extend = Main.keyState.IsKeyDown(Keys.LeftShift) || Main.keyState.IsKeyDown(Keys.RightShift);
                uint tick = Main.GameUpdateCount;

                // The same caret spot within 25 ticks and without Shift is a double click; the
                // last click is then forgotten, so a third click starts over.
                if (!extend && caret == _lastClickCaret && tick - _lastClickTick < 25)
                {
                    SelectWordAt(caret);
                    _lastClickCaret = -1;
                }
                else
                {
                    MoveCaret(caret, extend);
                    if (!extend)
                    {
                        // A plain click anchors at the caret, which counts as no selection until
                        // the drag moves the caret.
                        _anchor = caret;
                    }

                    _draggingText = true;
                    _lastClickCaret = caret;
                    _lastClickTick = tick;
                }

                _preferredX = -1f;
                Main.mouseLeftRelease = false;
            }
            else if (_draggingText && Main.mouseLeft)
            {
                // The drag scrolls when it goes past either edge of the box.
                if (Main.mouseY < boxTop && Main.GameUpdateCount % 4 == 0)
                {
                    // Scrolls one line every 4 ticks while the mouse is above the box, and the
                    // same way down below it.
                    _scrollLine--;
                }
                else if (Main.mouseY > boxTop + boxHeight && Main.GameUpdateCount % 4 == 0)
                {
                    _scrollLine++;
                }

                ClampScroll();
                // Only the caret follows the mouse; the anchor stays where the press began.
                _caret = HitTest(textLeft, textTop);
                _blink = 0;
            }

            // A click that was released without moving leaves no empty anchor behind.
            if (!_draggingText && _anchor == _caret)
            {
                _anchor = -1;
            }
        }

        /// <summary>The spot under the mouse; past either end it snaps to the first or last line.</summary>
        private static int HitTest(float textLeft, float textTop)
        {
            // Example: 30 pixels below textTop gives floor(32 / 22) = row 1; the clamp then keeps
            // the row on a visible line.
            int row = (int)Math.Floor((Main.mouseY - textTop + 2f) / LineHeight);
            row = Utils.Clamp(row, 0, VisibleLineCount - 1);
            return CharOfUnit(UnitAtX(Utils.Clamp(_scrollLine + row, 0, _lines.Count - 1), Main.mouseX - textLeft));
        }

        #endregion

        /// <summary>Resets the state, so the next opening starts fresh.</summary>
        public static void OnClosed()
        {
            // The next Update then runs its first-frame reset, which is where the caret, the
            // scroll and the undo stack are reset.
            _wasOpen = false;
            _draggingText = false;
            _draggingScrollbar = false;
            _heldFrames.Clear();
        }
    }
}
