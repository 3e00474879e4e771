/*
 * Renders and edits a multi-line text box each frame, and defines the colour palettes the box and
 * the rest of the hub draw with. Draw is the single per-frame entry point: it clears the per-frame
 * flags, word-wraps Text into the parallel _lineStarts/_lineEnds lists, handles mouse clicks,
 * drags and the wheel, and, if focused, runs Keyboard, which edits Text and is followed by a fresh
 * wrap. It then paints the box, the selection, the coloured text runs, the caret and a scroll
 * thumb. Any caret-to-line lookup (LineOf, IndexAt, Up/Down, Home/End) reads the line lists, so
 * Layout must run after each text change before them. Edits push (text, caret) snapshots onto an
 * undo list, and Up/Down on the first or last line can walk a list of remembered entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ReLogic.Graphics;
using ReLogic.OS;
using ReLogic.Localization.IME;
using Terraria;
using Terraria.GameContent;
using Terraria.GameInput;

namespace IxbeLia.Hub
{
    /// <summary>
    /// A multi-line text editor: selection, caret, word motion, undo, clipboard and keyboard handling.
    /// </summary>
    internal sealed class HubTextArea
    {
        /// <summary>
        /// All widths come from this font multiplied by Scale, so layout, hit testing and drawing
        /// agree only while Scale stays the same between them.
        /// </summary>
        static DynamicSpriteFont Font { get { return FontAssets.MouseText.Value; } }
        static HubTheme Theme { get { return HubTheme.Current; } }

        /// <summary>
        /// Undo snapshots pairing the text with the caret at that moment, newest last, capped at
        /// 100 by PushUndo.
        /// </summary>
        readonly List<KeyValuePair<string, int>> _undo = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Frames each key has been held down, read by Pressed for key repeat; a key's entry is
        /// removed as soon as it is up.
        /// </summary>
        readonly Dictionary<Keys, int> _held = new Dictionary<Keys, int>();
        /// <summary>
        /// Filled by Layout, one entry per visual line in both lists; an end is exclusive, and a
        /// wrapped line that broke at a space keeps that space, so its end equals the next line's
        /// start.
        /// </summary>
        readonly List<int> _lineStarts = new List<int>();
        readonly List<int> _lineEnds = new List<int>();

        public string Id;
        public string Text = "";
        /// <summary>
        /// Only Replace enforces this limit; SetText and undo restore text of any length.
        /// </summary>
        public int MaxLength = 4000;
        /// <summary>
        /// Caps only the height reported by Height; more lines than this still exist and scroll.
        /// </summary>
        public int MaxLines = 7;
        /// <summary>
        /// Set by a plain Enter and cleared at the start of each Draw, so callers must read it
        /// right after Draw in the same frame.
        /// </summary>
        public bool Submitted;
        /// <summary>Ctrl+V had nothing text-shaped to give.</summary>
        public bool PastedNothing;
        public float Scale = 0.78f;
        public string Placeholder = "";
        /// <summary>
        /// Returns one colour per character of the whole Text; a null or short array leaves the
        /// uncovered characters white.
        /// </summary>
        public Func<string, Color[]> Highlight;

        Color[] _colors;
        /// <summary>
        /// Compared by reference in Draw, so Highlight reruns whenever Text is a new string
        /// instance.
        /// </summary>
        string _colorsFor;

        int _caret;
        /// <summary>
        /// -1 means no selection; otherwise it is the fixed end of the selection, with _caret as
        /// the moving end.
        /// </summary>
        int _anchor = -1;
        /// <summary>
        /// Index of the first visible line; SetText sets int.MaxValue so the clamp in Draw lands on
        /// the last page.
        /// </summary>
        int _scrollLine;
        /// <summary>
        /// Draw counter for caret blinking; moves and edits reset it so the caret shows at once.
        /// </summary>
        int _blink;
        bool _dragging;
        uint _lastClick;
        int _lastClickCaret = -1;
        const int Pad = 10;

        public HubTextArea(string id) { Id = id; }

        /// <summary>Desired height for a given width, recomputed as text reflows.</summary>
        public int Height(int width)
        {
            // Same text width as Draw uses (Pad * 2 + 4 removed), so the reported height matches
            // what Draw will lay out.
            Layout(width - 20 - 4);
            // Example at Scale 0.78 with three wrapped lines: 3 * 20.28 = 60.84, truncated to 60,
            // plus 16 gives 76; empty text still counts as one line.
            return (int)(Math.Min(MaxLines, Math.Max(1, _lineStarts.Count)) * LineHeight) + Pad + 6;
        }

        public void SetText(string text)
        {
            // Null becomes empty, the caret goes to the end and any selection is dropped; no undo
            // snapshot is taken.
            Text = text ?? "";
            _caret = Text.Length;
            _anchor = -1;
            _scrollLine = int.MaxValue;
        }

        /// <summary>A prior line the up arrow will bring back (capped, newest last).</summary>
        public void Remember(string text)
        {
            // Blank entries and a repeat of the newest entry are skipped; past 200 the oldest is
            // dropped, and browsing restarts from the newest.
            text = (text ?? "").Trim();
            if (text.Length > 0 && (_history.Count == 0 || _history[_history.Count - 1] != text))
            {
                _history.Add(text);
                if (_history.Count > 200) _history.RemoveAt(0);
            }
            _historyAt = -1;
        }
        public bool HistoryEmpty { get { return _history.Count == 0; } }

        readonly List<string> _history = new List<string>();
        int _historyAt = -1;
        string _draft = "";

        /// <summary>
        /// One prior line each Up press while at the top of the text, back to what was being
        /// typed before. Down walks it forward again. Returns false if there is nothing to
        /// walk to, so an empty box keeps the movement the user asked for.
        /// </summary>
        bool History(bool up)
        {
            // _historyAt is -1 while editing the live draft and 0 for the newest entry; with
            // history [a, b, c], Up shows c, then b, and Down goes back to c and then the saved
            // draft.
            if (_history.Count == 0) return false;
            if (up)
            {
                // At the oldest entry Up is swallowed (true), so the caret does not move instead.
                if (_historyAt >= _history.Count - 1) return true;
                // The draft is saved only on the first step away from it, so walking back down
                // restores what was typed.
                if (_historyAt < 0) _draft = Text;
                _historyAt++;
                SetText(_history[_history.Count - 1 - _historyAt]);
                return true;
            }
            // Down while not browsing returns false, letting the caller move the caret normally.
            if (_historyAt < 0) return false;
            _historyAt--;
            SetText(_historyAt < 0 ? _draft : _history[_history.Count - 1 - _historyAt]);
            return true;
        }

        public bool Focused { get { return HubInput.Focus == Id; } }

        bool HasSelection { get { return _anchor >= 0 && _anchor != _caret; } }
        int SelStart { get { return Math.Min(_anchor, _caret); } }
        int SelEnd { get { return Math.Max(_anchor, _caret); } }

        #region Layout

        /// <summary>Greedy word wrap; no break opportunities only matters for a word longer than the box.</summary>
        void Layout(int width)
        {
            // Each hard line between newlines is split repeatedly at the widest prefix that fits.
            // Empty text yields one line (0, 0), and a trailing newline yields an empty last line
            // starting at Text.Length.
            _lineStarts.Clear();
            _lineEnds.Clear();
            string text = Text;
            int start = 0;
            while (true)
            {
                int newline = text.IndexOf('\n', start);
                int end = newline < 0 ? text.Length : newline;
                int line = start;
                while (true)
                {
                    int fit = Fit(text, line, end, width);
                    if (fit >= end) { _lineStarts.Add(line); _lineEnds.Add(end); break; }
                    // Searches backward for a space within [line, fit - 1]; the Max calls keep the
                    // start index and count valid when not even one character fits.
                    int wrap = text.LastIndexOf(' ', Math.Max(line, fit - 1), Math.Max(1, fit - line));
                    // A space at the line's own start is not used as a break, since that would
                    // leave an empty line; without a space the word is cut at fit, and at least
                    // one character is taken so the loop always advances.
                    int next = wrap > line ? wrap + 1 : Math.Max(line + 1, fit);
                    _lineStarts.Add(line); _lineEnds.Add(next);
                    line = next;
                }
                if (newline < 0) break;
                start = newline + 1;
            }
        }

        /// <summary>
        /// Binary search for the largest index in [from, to] whose prefix fits, assuming width
        /// grows with length; it returns from when not even one character fits.
        /// </summary>
        int Fit(string text, int from, int to, int width)
        {
            if (Measure(text, from, to) <= width) return to;
            int lo = from, hi = to;
            while (lo < hi)
            {
                // Rounding mid upward keeps lo = mid from looping forever when hi = lo + 1.
                int mid = (lo + hi + 1) / 2;
                if (Measure(text, from, mid) <= width) lo = mid; else hi = mid - 1;
            }
            return lo;
        }

        float Measure(string text, int from, int to)
        {
            // An empty or reversed range measures zero, which keeps callers' start-of-line offsets
            // at 0.
            return to <= from ? 0f : Font.MeasureString(text.Substring(from, to - from)).X * Scale;
        }

        int LineOf(int index)
        {
            // Returns the last line starting at or before index, so an index on a wrap boundary
            // belongs to the later line.
            for (int i = _lineStarts.Count - 1; i >= 0; i--) if (index >= _lineStarts[i]) return i;
            return 0;
        }

        /// <summary>
        /// Picks the character boundary on the line whose measured prefix width is nearest x, by a
        /// linear scan; an out-of-range line is clamped to the first or last line.
        /// </summary>
        int IndexAt(int line, float x)
        {
            line = Utils.Clamp(line, 0, _lineStarts.Count - 1);
            int from = _lineStarts[line], to = _lineEnds[line];
            // On a wrapped line that broke at a space, that space is excluded, so the caret lands
            // before it and not at the next line's start, which LineOf would assign to the next
            // line.
            if (to > from && to <= Text.Length && to > 0 && line < _lineStarts.Count - 1
                && _lineStarts[line + 1] == to && Text[to - 1] == ' ') to--;
            int best = from;
            float bestError = float.MaxValue;
            for (int i = from; i <= to; i++)
            {
                float error = Math.Abs(Measure(Text, from, i) - x);
                if (error < bestError) { bestError = error; best = i; }
            }
            return best;
        }

        #endregion

        #region Editing

        void PushUndo()
        {
            // Skipped when the text equals the newest snapshot, so pushes with no change between
            // them do not stack.
            if (_undo.Count == 0 || _undo[_undo.Count - 1].Key != Text)
            {
                _undo.Add(new KeyValuePair<string, int>(Text, _caret));
                if (_undo.Count > 100) _undo.RemoveAt(0);
            }
        }

        void Replace(string insert)
        {
            // Carriage returns are folded into '\n' because Layout breaks only on '\n'.
            insert = (insert ?? "").Replace("\r\n", "\n").Replace("\r", "\n");
            int from = HasSelection ? SelStart : _caret;
            int to = HasSelection ? SelEnd : _caret;
            // Room left after the selection is removed; with MaxLength 4000, Text 3998 long and 5
            // selected, room is 7. A negative room inserts nothing but still removes the
            // selection.
            int room = MaxLength - (Text.Length - (to - from));
            if (insert.Length > room) insert = insert.Substring(0, Math.Max(0, room));
            Text = Text.Substring(0, from) + insert + Text.Substring(to);
            _caret = from + insert.Length;
            _anchor = -1;
            _blink = 0;
        }

        void Delete(int start, int end)
        {
            start = Utils.Clamp(start, 0, Text.Length);
            end = Utils.Clamp(end, 0, Text.Length);
            // Bounds are clamped; an empty range leaves the text and caret alone but still clears
            // the selection.
            if (end > start) { Text = Text.Substring(0, start) + Text.Substring(end); _caret = start; }
            _anchor = -1;
        }

        static bool WordChar(char c) { return char.IsLetterOrDigit(c) || c == '_'; }

        /// <summary>
        /// Skips separators leftward, then word characters: from "foo bar|" it stops before "bar",
        /// and from "foo |" before "foo".
        /// </summary>
        int PrevWord(int i)
        {
            while (i > 0 && !WordChar(Text[i - 1])) i--;
            while (i > 0 && WordChar(Text[i - 1])) i--;
            return i;
        }

        int NextWord(int i)
        {
            while (i < Text.Length && !WordChar(Text[i])) i++;
            while (i < Text.Length && WordChar(Text[i])) i++;
            return i;
        }

        /// <summary>
        /// When extending, the anchor is set once at the caret's position before the first extended
        /// move; the target is clamped, so moving left from 0 stays at 0.
        /// </summary>
        void Move(int to, bool extend)
        {
            if (extend) { if (_anchor < 0) _anchor = _caret; }
            else _anchor = -1;
            _caret = Utils.Clamp(to, 0, Text.Length);
            _blink = 0;
        }

        bool Pressed(KeyboardState keys, Keys key)
        {
            if (!keys.IsKeyDown(key)) { _held.Remove(key); return false; }
            int frames; _held.TryGetValue(key, out frames);
            _held[key] = frames + 1;
            // True on the first frame down, then from the 28th held frame on every second frame.
            // Each call advances the key's count, so a key should be checked once per frame.
            return frames == 0 || (frames >= 28 && frames % 2 == 0);
        }

        /// <summary>
        /// Takes over the game's text input for this area, applies held-key edits and then
        /// the typed characters queued for this frame.
        /// </summary>
        void Keyboard(int width)
        {
            PlayerInput.WritingText = true;
            Main.CurrentInputTextTakerOverride = HubInput.TextMarker;
            Main.chatRelease = false;
            Main.instance.HandleIME();
            Main.inputTextEnter = false;
            Main.inputTextEscape = false;

            KeyboardState keys = Main.keyState;
            bool ctrl = keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl);
            bool shift = keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift);
            bool alt = keys.IsKeyDown(Keys.LeftAlt) || keys.IsKeyDown(Keys.RightAlt);
            // Edit keys are skipped while an IME composition is active.
            if (!Main.imeCompositionActive)
            EditKeys(keys, ctrl, shift, alt);

            // Typed characters are ignored while Ctrl is held without Alt, so shortcuts insert no
            // letters; Ctrl+Alt still types.
            if (!ctrl || alt)
            for (int i = 0; i < Main.keyCount; i++)
            {
                int key = Main.keyInt[i];
                // Character code 13 is Enter and 27 is Escape; Shift+Enter inserts a newline as
                // its own undo step, and plain Enter only raises Submitted.
                if (key == 13)
                {
                    if (shift) { PushUndo(); Replace("\n"); }
                    else Submitted = true;
                }
                else if (key == 27) HubInput.Focus = null;
                else if (key >= 32 && key != 127)
                {
                    // Vanilla's keyString is the text produced by the same event, so the
                    // keyboard layout and shift state need no second translation path.
                    // Only a space or a replaced selection starts a new undo unit.
                    if (_undo.Count == 0 || Main.keyString[i] == " " || HasSelection) PushUndo();
                    Replace(Main.keyString[i]);
                }
            }
            // Focus is dropped only on the frame Escape goes down; _escapeHeld is static, so every
            // text area shares it.
            if (!Main.imeCompositionActive && keys.IsKeyDown(Keys.Escape) && !_escapeHeld) HubInput.Focus = null;
            _escapeHeld = keys.IsKeyDown(Keys.Escape);
            // Zeroing the count consumes this frame's typed characters so nothing later reads them
            // again.
            Main.keyCount = 0;
            // Read from the IME service here, so the composition checks above use the previous
            // frame's state.
            Main.imeCompositionActive = !string.IsNullOrEmpty(Platform.Get<IImeService>().CompositionString);
        }

        /// <summary>Held-key edit motions with key repeat.</summary>
        void EditKeys(KeyboardState keys, bool ctrl, bool shift, bool alt)
        {
                if (ctrl && !alt)
                {

                    // Select all, with the caret at the end and the anchor at 0.
                    if (Pressed(keys, Keys.A)) { _anchor = 0; _caret = Text.Length; }
                    if (Pressed(keys, Keys.C) && HasSelection) Platform.Get<IClipboard>().Value = Text.Substring(SelStart, SelEnd - SelStart);
                    if (Pressed(keys, Keys.X) && HasSelection) { PushUndo(); Platform.Get<IClipboard>().Value = Text.Substring(SelStart, SelEnd - SelStart); Delete(SelStart, SelEnd); }
                    if (Pressed(keys, Keys.V))
                    {
                        // An empty or null clipboard raises PastedNothing for the caller to read
                        // after Draw.
                        string clipboard = Platform.Get<IClipboard>().MultiLineValue ?? "";
                        if (clipboard.Length > 0) { PushUndo(); Replace(clipboard); }
                        else PastedNothing = true;
                    }
                    // Restores the newest snapshot and removes it; there is no redo list, and the
                    // caret is clamped to the restored text.
                    if (Pressed(keys, Keys.Z) && _undo.Count > 0)
                    {
                        KeyValuePair<string, int> state = _undo[_undo.Count - 1];
                        _undo.RemoveAt(_undo.Count - 1);
                        Text = state.Key;
                        _caret = Utils.Clamp(state.Value, 0, Text.Length);
                        _anchor = -1;
                    }
                }

                if (Pressed(keys, Keys.Back))
                {
                    // A snapshot is pushed even when nothing ends up deleted; PushUndo's equality
                    // check keeps that from adding duplicates.
                    PushUndo();
                    if (HasSelection) Delete(SelStart, SelEnd);
                    else if (_caret > 0) Delete(ctrl ? PrevWord(_caret) : _caret - 1, _caret);
                }
                if (Pressed(keys, Keys.Delete))
                {
                    PushUndo();
                    if (HasSelection) Delete(SelStart, SelEnd);
                    else if (_caret < Text.Length)
                    {
                        // Ctrl deletes up to the end of the next word; the caret stays where it
                        // was.
                        int end = ctrl ? NextWord(_caret) : _caret + 1;
                        int caret = _caret;
                        Delete(caret, end); _caret = caret;
                    }
                }
                // With a selection and no Shift, Left and Right collapse it to that edge instead
                // of moving past it.
                if (Pressed(keys, Keys.Left)) Move(HasSelection && !shift ? SelStart : (ctrl ? PrevWord(_caret) : _caret - 1), shift);
                if (Pressed(keys, Keys.Right)) Move(HasSelection && !shift ? SelEnd : (ctrl ? NextWord(_caret) : _caret + 1), shift);
                if (Pressed(keys, Keys.Up) || Pressed(keys, Keys.Down))
                {
                    // Pressed does not say which arrow fired, so the direction is read from the
                    // key state, and Up wins if both are down.
                    bool up = keys.IsKeyDown(Keys.Up);
                    int line = LineOf(_caret);

                    // On the first or last visual line, without Shift or Ctrl, the arrow browses
                    // history; if History returns false, the caret moves as usual.
                    if ((up ? line == 0 : line == _lineStarts.Count - 1) && !shift && !ctrl && History(up))
                        return;
                    // The caret's pixel offset on its line is kept, so the move lands at the
                    // nearest column; above the first line goes to 0 and below the last to
                    // Text.Length.
                    float x = Measure(Text, _lineStarts[line], _caret);
                    int target = line + (up ? -1 : 1);
                    Move(target < 0 ? 0 : target >= _lineStarts.Count ? Text.Length : IndexAt(target, x), shift);
                }
                // Home goes to the start of the visual line, Ctrl+Home to the start of the text.
                if (Pressed(keys, Keys.Home)) Move(ctrl ? 0 : _lineStarts[LineOf(_caret)], shift);
                if (Pressed(keys, Keys.End))
                {
                    int line = LineOf(_caret);
                    int end = _lineEnds[line];
                    // As in IndexAt, End stops before a wrap's trailing space so the caret stays
                    // on this line.
                    if (line < _lineStarts.Count - 1 && end > _lineStarts[line] && _lineStarts[line + 1] == end && Text[end - 1] == ' ') end--;
                    Move(ctrl ? Text.Length : end, shift);
                }
        }
        static bool _escapeHeld;
        #endregion

        #region Drawing

        /// <summary>
        /// 26 pixels at scale 1, or 20.28 at the default 0.78.
        /// </summary>
        float LineHeight { get { return 26f * Scale; } }

        public void Draw(SpriteBatch sb, Rectangle r)
        {
            // Reset here so they report only this frame's input.
            Submitted = false;
            PastedNothing = false;

            int textWidth = r.Width - Pad * 2 - 4;
            Layout(textWidth);
            // A caret that outlived its text must not base layout, replacement, or drawing
            // on a position beyond the current string.
            _caret = Utils.Clamp(_caret, 0, Text.Length);
            // Row count rounded to nearest: with r.Height 76 at Scale 0.78, (76 - 16) / 20.28 =
            // 2.96, plus 0.5 gives 3.
            int visible = Math.Max(1, (int)((r.Height - Pad - 6) / LineHeight + 0.5f));
            float baseY = r.Y + 5 + 3;
            float x = r.X + Pad;

            bool focused = Focused;
            bool hover = HubInput.Visible(r) && HubInput.In(r);
            if (hover && HubInput.Clicked)
            {
                HubInput.SetFocus(Id);
                focused = true;
                // Truncation here, but Floor when dragging; the two differ only above the first
                // row, where IndexAt clamps the line anyway.
                int line = _scrollLine + (int)((HubInput.Mouse.Y - baseY) / LineHeight);
                int caret = IndexAt(line, HubInput.Mouse.X - x);
                bool shift = Main.keyState.IsKeyDown(Keys.LeftShift) || Main.keyState.IsKeyDown(Keys.RightShift);
                // Two presses on the same spot within 20 updates select the word under the
                // caret. Singles retain the anchor for later dragging.
                if (Main.GameUpdateCount - _lastClick < 20 && caret == _lastClickCaret)
                {
                    _anchor = PrevWordStart(caret);
                    _caret = NextWordEnd(caret);
                    _dragging = false;
                }
                else
                {
                    Move(caret, shift);
                    // A plain click anchors at the caret so a drag extends from there; a
                    // shift-click keeps the existing anchor.
                    if (!shift) _anchor = _caret;
                    _dragging = true;
                }
                _lastClick = Main.GameUpdateCount;
                _lastClickCaret = caret;
                HubInput.Consume();
            }
            // While the button stays down the caret follows the mouse; a release without movement
            // drops the empty selection.
            if (_dragging)
            {
                if (HubInput.Down)
                {
                    int line = _scrollLine + (int)Math.Floor((HubInput.Mouse.Y - baseY) / LineHeight);
                    _caret = IndexAt(line, HubInput.Mouse.X - x);
                    // Hovering above/below the visible lines scrolls as the selection grows.
                    if (HubInput.Mouse.Y < r.Y && _scrollLine > 0) _scrollLine--;
                    else if (HubInput.Mouse.Y > r.Bottom && _scrollLine < _lineStarts.Count - visible) _scrollLine++;
                }
                else { _dragging = false; if (_anchor == _caret) _anchor = -1; }
            }
            if (hover && HubInput.Wheel != 0)
            {
                // One line per wheel notch, clamped; the wheel is zeroed so nothing else scrolls
                // on it.
                _scrollLine = Utils.Clamp(_scrollLine - Math.Sign(HubInput.Wheel), 0, Math.Max(0, _lineStarts.Count - visible));
                HubInput.Wheel = 0;
            }

            if (focused)
            {
                string before = Text;
                Keyboard(textWidth);
                // Keyboard may change Text, and the caret line lookup below needs the new lines.
                if (Text != before) Layout(textWidth);
                // Keep the caret's line in view.
                int line = LineOf(_caret);
                if (line < _scrollLine) _scrollLine = line;
                else if (line >= _scrollLine + visible) _scrollLine = line - visible + 1;
            }
            // Final clamp, which also turns SetText's int.MaxValue into the last full page.
            _scrollLine = Utils.Clamp(_scrollLine, 0, Math.Max(0, _lineStarts.Count - visible));

            float hoverT = HubInput.Anim("field:" + Id, focused || hover, 0.2f);
            HubKit.Box(sb, r, Color.Lerp(Theme.Sidebar, Theme.CardHover, hoverT * 0.6f) * 0.98f);
            if (focused) HubKit.Fill(sb, new Rectangle(r.X + 8, r.Bottom - 4, r.Width - 16, 2), Theme.Accent * 0.8f);

            // The placeholder shows only while Text is empty, focused or not.
            if (Text.Length == 0)
                HubKit.Text(sb, Placeholder, x, baseY + 2, Theme.Muted * 0.9f, Scale, textWidth);

            Texture2D pixel = TextureAssets.MagicPixel.Value;
            for (int row = 0; row < visible && _scrollLine + row < _lineStarts.Count; row++)
            {
                int index = _scrollLine + row;
                int from = _lineStarts[index], to = _lineEnds[index];
                float rowY = baseY + row * LineHeight;

                // Only the part of the selection inside this row is filled; a minimum width of 2
                // keeps a tiny overlap visible.
                if (HasSelection && SelEnd > from && SelStart < to)
                {
                    int a = Math.Max(from, SelStart), b = Math.Min(to, SelEnd);
                    float start = x + Measure(Text, from, a);
                    float end = x + Measure(Text, from, b);
                    sb.Draw(pixel, new Rectangle((int)start, (int)rowY, Math.Max(2, (int)(end - start)), (int)LineHeight - 2),
                        Theme.Accent * 0.45f);
                }

                string line = Text.Substring(from, to - from).TrimEnd('\n');
                if (Highlight == null)
                    Font.DrawString(sb, line, new Vector2(x, rowY + 2), Color.White, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
                else
                {
                    // Every edit builds a new string, so the reference check reruns Highlight
                    // after each change and at most once per distinct Text.
                    if (!ReferenceEquals(_colorsFor, Text)) { _colors = Highlight(Text); _colorsFor = Text; }
                    int drawn = 0;
                    while (drawn < line.Length)
                    {
                        // Characters with the same colour are drawn as one run; positions past the
                        // colour array join whatever run they follow.
                        Color color = _colors != null && from + drawn < _colors.Length ? _colors[from + drawn] : Color.White;
                        int length = 1;
                        while (drawn + length < line.Length && (_colors == null
                               || from + drawn + length >= _colors.Length || _colors[from + drawn + length] == color)) length++;
                        float runX = x + Measure(Text, from, from + drawn);
                        // Each run is placed at its measured offset from the line start, so
                        // proportional glyph widths neither open gaps nor overlap.
                        Font.DrawString(sb, line.Substring(drawn, length), new Vector2(runX, rowY + 2), color, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
                        drawn += length;
                    }
                }
            }

            // The caret shows for 32 of every 60 draws, and only while focused and on a visible
            // line.
            if (focused && (_blink++ % 60) < 32)
            {
                int line = LineOf(_caret);
                if (line >= _scrollLine && line < _scrollLine + visible)
                {
                    float cx = x + Measure(Text, _lineStarts[line], _caret);
                    sb.Draw(pixel, new Rectangle((int)cx, (int)(baseY + (line - _scrollLine) * LineHeight + 2), 2, (int)LineHeight - 4), Color.White);
                }
            }

            // Slim scroll thumb when there is more text than fits.
            if (_lineStarts.Count > visible)
            {
                // Example: 10 lines with 3 visible and r.Height 76 give barH 68 and a thumb of 20;
                // fully scrolled (7 of 7), the thumb sits 48 pixels below r.Y + 4.
                float frac = (float)visible / _lineStarts.Count;
                int barH = r.Height - 8, thumb = Math.Max(Pad, (int)(barH * frac));
                int thumbY = r.Y + 4 + (int)((barH - thumb) * ((float)_scrollLine / Math.Max(1, _lineStarts.Count - visible)));
                sb.Draw(pixel, new Rectangle(r.Right - 6, thumbY, 3, thumb), Color.White * 0.35f);
            }
        }

        /// <summary>
        /// Used by the double click; unlike PrevWord and NextWord these expand over word characters
        /// only and never skip separators.
        /// </summary>
        int PrevWordStart(int i) { while (i > 0 && WordChar(Text[i - 1])) i--; return i; }
        int NextWordEnd(int i) { while (i < Text.Length && WordChar(Text[i])) i++; return i; }

        #endregion
    }

    /// <summary>
    /// Named colour palettes; Text, Muted, On, Off and Danger are the same for every palette, while
    /// the rest are set per entry.
    /// </summary>
    internal sealed class HubTheme
    {
        public static readonly HubTheme[] All = new[]
        {
            new HubTheme { Name = "Ocean", IconItem = 275,
                Window = new Color(33, 43, 79), Sidebar = new Color(26, 34, 66),
                Card = new Color(48, 62, 116), CardHover = new Color(66, 86, 154),
                Slot = new Color(63, 82, 151), Accent = new Color(255, 231, 69) },
            new HubTheme { Name = "Forest", IconItem = 27,
                Window = new Color(30, 52, 38), Sidebar = new Color(22, 40, 29),
                Card = new Color(44, 78, 52), CardHover = new Color(62, 106, 70),
                Slot = new Color(58, 104, 66), Accent = new Color(196, 240, 120) },
            new HubTheme { Name = "Crimson", IconItem = 880,
                Window = new Color(62, 26, 32), Sidebar = new Color(46, 18, 24),
                Card = new Color(92, 38, 46), CardHover = new Color(124, 52, 60),
                Slot = new Color(120, 46, 56), Accent = new Color(255, 170, 120) },
            new HubTheme { Name = "Hallow", IconItem = 501,
                Window = new Color(54, 40, 86), Sidebar = new Color(40, 30, 66),
                Card = new Color(78, 60, 122), CardHover = new Color(104, 82, 160),
                Slot = new Color(96, 74, 152), Accent = new Color(120, 240, 255) },
            new HubTheme { Name = "Dungeon", IconItem = 134,
                Window = new Color(30, 34, 46), Sidebar = new Color(22, 25, 34),
                Card = new Color(46, 52, 70), CardHover = new Color(64, 72, 96),
                Slot = new Color(58, 66, 92), Accent = new Color(150, 200, 255) },
            new HubTheme { Name = "Desert", IconItem = 169,
                Window = new Color(70, 52, 30), Sidebar = new Color(54, 40, 22),
                Card = new Color(100, 76, 44), CardHover = new Color(130, 100, 60),
                Slot = new Color(122, 94, 54), Accent = new Color(255, 214, 120) },
            new HubTheme { Name = "Underworld", IconItem = 174,
                Window = new Color(40, 22, 22), Sidebar = new Color(28, 14, 14),
                Card = new Color(66, 34, 30), CardHover = new Color(96, 48, 36),
                Slot = new Color(92, 44, 34), Accent = new Color(255, 140, 50) },
            new HubTheme { Name = "Shimmer", IconItem = 5349,
                Window = new Color(46, 40, 70), Sidebar = new Color(34, 30, 54),
                Card = new Color(70, 62, 104), CardHover = new Color(96, 86, 140),
                Slot = new Color(88, 80, 134), Accent = new Color(255, 190, 250) },
        };

        public static HubTheme Current
        {
            get
            {
                // Looked up by name on every access; an unknown or missing name falls back to the
                // first palette.
                foreach (HubTheme candidate in All) if (candidate.Name == HubPrefs.Theme) return candidate;
                return All[0];
            }
        }

        public string Name;
        public int IconItem;
        public Color Window, Sidebar, Card, CardHover, Slot;
        public Color Text = new Color(236, 239, 248), Muted = new Color(154, 167, 190);
        public Color On = new Color(110, 220, 120), Off = new Color(70, 78, 110), Danger = new Color(230, 90, 90);
        public Color Accent;
    }
}
