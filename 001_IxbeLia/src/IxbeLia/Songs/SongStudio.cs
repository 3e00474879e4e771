/*
 * Runs a piano-roll editor over a Song kept in static state. Open or New load a song into Working,
 * Begin resets the view and history, and Save or Close hand the song back to SongLibrary. Each
 * frame, Update handles focus, keyboard shortcuts, follow-scrolling and the loop points pushed to
 * SongPlayer. Draw is registered once as a MusicPlayerWindow surface; it lays out the header,
 * track list, editor lanes and status bar, and its draw methods also take mouse presses and run
 * gestures through the shared _drag state. Undoable edits call Snapshot before they change
 * Working, and the selection stores notes as Id values that pack tick and key into a long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Songs {
    // The piano roll: a grid of bars and beats, one row per note the instrument can play, with snap,
    // copy/paste, loop markers and a velocity lane. Nothing in it is simulated: it edits a Song and
    // hands it back, so it works in the menu exactly like it does in a world.
    public static class SongStudio {
        /// <summary>
        /// The song being edited; for a user song this is the library entry's own Song object, so
        /// edits land in it directly.
        /// </summary>
        public static Song Working { get; private set; }
        /// <summary>
        /// Library entry that Save writes back to; it is null for a new song or a copy of a
        /// built-in until the first Save fills it from SongLibrary.Add.
        /// </summary>
        public static SongEntry Target { get; private set; }
        /// <summary>
        /// Set by edits and cleared by Save and Begin; Close and ConfirmLeave save whenever it is
        /// set.
        /// </summary>
        public static bool Dirty { get; private set; }
        public static bool IsOpen => _open;
        /// <summary>
        /// True only while the studio is open and focus has not been dropped by a click outside or
        /// by Escape.
        /// </summary>
        public static bool Focused => _open && _focused;
        private static readonly GameOverlay.Panel _panel = new GameOverlay.Panel { Layer = "songs:studio" };
        /// <summary>
        /// Requested panel size in pixels; Draw clamps it to the screen and DrawResize changes it.
        /// </summary>
        private static int _width = 1060, _height = 640;
        /// <summary>
        /// Horizontal zoom in pixels per tick, used by TickAt and XOf.
        /// </summary>
        private static float _px = 6f;
        private static int _snap = 2;   // 0 bar, 1 beat, 2 1/2, 3 1/3, 4 1/4, 5 1/6, 6 1/8, 7 free
        private static readonly string[] SnapNames = { "Bar", "Beat", "1/2", "1/3", "1/4", "1/6", "1/8", "Free" };
        /// <summary>
        /// Selected notes of the current track as Id values; Id leaves out velocity, so a note
        /// stays selected when only its velocity changes.
        /// </summary>
        private static readonly HashSet<long> _selected = new HashSet<long>();
        /// <summary>
        /// Index into Working.Tracks; the Track property clamps it on every read.
        /// </summary>
        private static int _track = 0;
        /// <summary>
        /// Tick shown at the grid's left edge.
        /// </summary>
        private static double _scrollTick;
        /// <summary>
        /// Rows scrolled off the top of the grid, counted down from the instrument's highest key;
        /// it can be fractional.
        /// </summary>
        private static float _scrollRow;
        /// <summary>
        /// Loop region in ticks; -1 for both means none, and a region counts only when the end is
        /// greater than the start.
        /// </summary>
        private static int _loopStart = -1, _loopEnd = -1;
        /// <summary>
        /// _follow keeps the playhead in view, and _record makes played keys write notes.
        /// </summary>
        private static bool _loop, _follow = true, _record;
        /// <summary>
        /// Undo and redo stacks of whole-song clones, newest last; Snapshot caps undo at 80
        /// entries.
        /// </summary>
        private static readonly List<Song> _undo = new List<Song>(), _redo = new List<Song>();
        /// <summary>
        /// Copied notes with ticks relative to the earliest copied note; _clipboardInstrument lets
        /// Paste decide whether keys carry over unchanged.
        /// </summary>
        private static List<(int Tick, int Key, int Velocity)> _clipboard;
        private static SongInstrument _clipboardInstrument;
        private static string _title = "";
        private static bool _registered, _open, _focused;
        /// <summary>
        /// Current mouse gesture; the method that starts a gesture checks it again on later frames
        /// and sets it back to None when the button is released.
        /// </summary>
        private static Drag _drag;
        /// <summary>
        /// _dragFrom is the press point in screen pixels; _dragTick and _dragKey hold the grabbed
        /// note, or _dragKey holds the track index during Volume and Pan drags; _moveTicks and
        /// _moveKeys hold the offset previewed during a Move.
        /// </summary>
        private static Point _dragFrom;
        private static double _dragTick;
        private static int _dragKey;
        private static int _moveTicks, _moveKeys;
        /// <summary>
        /// Set when a Move drag began with Ctrl, so the original notes stay when the moved copies
        /// are dropped.
        /// </summary>
        private static bool _copyDrag;
        /// <summary>
        /// Rubber-band rectangle in screen pixels during a Box drag.
        /// </summary>
        private static Rectangle _box;
        /// <summary>
        /// Edit cursor in ticks: playback starts here, Ctrl+V pastes here, and recording writes
        /// here while stopped.
        /// </summary>
        private static double _cursor;
        /// <summary>
        /// Keyboard state from the previous frame, used by Pressed so a shortcut fires once per key
        /// press.
        /// </summary>
        private static KeyboardState _prevKeys;
        private static bool _prevMouse;
        /// <summary>
        /// Note grid rectangle from the last DrawEditor; Update, CenterRows and the coordinate
        /// helpers read it, so it is empty until the editor has drawn once.
        /// </summary>
        private static Rectangle _grid;
        /// <summary>
        /// Status-bar message shown until _toastUntil.
        /// </summary>
        private static string _toast;
        private static double _toastUntil;
        /// <summary>
        /// Last previewed key, so dragging a note across rows sounds each new pitch only once.
        /// </summary>
        private static int _lastKey = int.MinValue;
        /// <summary>
        /// Row height in pixels, recomputed by DrawEditor every frame.
        /// </summary>
        private static float _rowH = 18f;

        private static readonly Color Back = new Color(22, 26, 52);
        private static readonly Color Panel2 = new Color(30, 36, 70);
        private static readonly Color Gold = new Color(255, 214, 110);
        private static readonly Color Muted = new Color(150, 160, 195);

        private enum Drag { None, Move, Box, Erase, Velocity, Seek, Loop, Resize, Volume, Pan, Scroll }

        /// <summary>
        /// Clamps _track into range on every read, so a stale index left by deleting a track or by
        /// undo still yields a track; the result is null only when there is no song or the song has
        /// no tracks.
        /// </summary>
        private static SongTrack Track =>
            Working != null && Working.Tracks.Count != 0 ? Working.Tracks[Math.Max(0, Math.Min(Working.Tracks.Count - 1, _track))] : null;

        /// <summary>
        /// Registers the studio with MusicPlayerWindow the first time it opens; the surface's Shown
        /// and ScreenRect delegates read _open and the panel, so later opens need no second
        /// registration.
        /// </summary>
        private static void Ensure() {
            if (_registered) return;
            _registered = true;
            MusicPlayerWindow.AddSurface(new MusicPlayerWindow.FloatingSurface {
                Layer = _panel.Layer, Shown = () => _open, ScreenRect = () => _panel.ScreenRect, Draw = Draw
            });
        }

        /// <summary>
        /// A built-in song is cloned, retitled and given a null Target, so the first Save adds a
        /// separate copy and the built-in stays unchanged; a user song is edited in place. Unsaved
        /// work on the previous song is saved first through ConfirmLeave.
        /// </summary>
        public static void Open(SongEntry entry) {
            if (entry == null) return;
            if (!ConfirmLeave()) return;
            Target = entry.BuiltIn ? null : entry;
            Working = entry.BuiltIn ? entry.Song.Clone() : entry.Song;
            if (entry.BuiltIn) Working.Title = entry.Song.Title + " (my version)";
            Begin();
        }

        /// <summary>
        /// Starts an unsaved song at 120 BPM, 4 ticks per beat and 4 beats per bar, with a harp
        /// melody track and a drum track that each end after eight bars.
        /// </summary>
        public static void New() {
            if (!ConfirmLeave()) return;
            var song = new Song { Title = "New song", Bpm = 120, TicksPerBeat = 4, BeatsPerBar = 4 };
            song.Tracks.Add(new SongTrack { Name = "Melody", Instrument = SongInstrument.Harp, End = song.TicksPerBar * 8 });
            song.Tracks.Add(new SongTrack { Name = "Beat", Instrument = SongInstrument.Drums, End = song.TicksPerBar * 8 });
            Target = null;
            Working = song;
            Begin();
            // Begin clears Dirty, so it is set again here to mark the fresh song as unsaved.
            Dirty = true;
        }

        /// <summary>
        /// Saves pending edits to the song being left instead of asking; every path returns true,
        /// so callers go ahead in every case.
        /// </summary>
        private static bool ConfirmLeave() {
            if (!_open || !Dirty || Working == null) return true;
            Save();
            return true;
        }

        /// <summary>
        /// Resets the per-song view and history: track 0, scroll and cursor at tick 0, empty
        /// selection and stacks, and no loop.
        /// </summary>
        private static void Begin() {
            Ensure();
            _open = true;
            _focused = true;
            _track = 0;
            _scrollTick = 0;
            _cursor = 0;
            _selected.Clear();
            _undo.Clear();
            _redo.Clear();
            _title = Working.Title;
            _loop = false;
            _loopStart = _loopEnd = -1;
            Dirty = false;
            // Zoom is set so a beat spans about 22 pixels: with 4 ticks per beat, 22 / 4 = 5.5
            // pixels per tick, kept within 1.5 to 24.
            _px = Math.Max(1.5f, Math.Min(24f, 22f / Math.Max(1, Working.TicksPerBeat)));
            // CenterRows reads _grid from an earlier draw; on the first open its height is 0, so
            // the rows start at the top.
            CenterRows();
            MusicPlayerWindow.BringSurfaceToFront(_panel.Layer);
            SoundEngine.PlaySound(SoundID.MenuOpen);
        }

        /// <summary>
        /// Saves if needed, stops the player only when it is playing this Working with no library
        /// entry attached, and clears the loop points that Update pushed to SongPlayer.
        /// </summary>
        public static void Close() {
            if (!_open) return;
            if (Dirty) Save();
            if (SongPlayer.IsCurrent(Working) && SongPlayer.Entry == null) SongPlayer.Stop();
            SongPlayer.LoopStart = SongPlayer.LoopEnd = -1;
            _open = false;
            _focused = false;
            SoundEngine.PlaySound(SoundID.MenuClose);
        }

        /// <summary>
        /// A changed, non-blank title is applied first so that an existing library entry is renamed
        /// to match. An unsaved song is then added, and the returned entry becomes Target so later
        /// saves update it. On an exception the error is logged and shown in chat, and Dirty stays
        /// set.
        /// </summary>
        public static void Save() {
            if (Working == null) return;
            try {
                if (!string.IsNullOrWhiteSpace(_title) && _title.Trim() != Working.Title) {
                    Working.Title = _title.Trim();
                    if (Target != null) SongLibrary.Rename(Target, Working.Title);
                }
                if (Target == null) Target = SongLibrary.Add(Working);
                else SongLibrary.Save(Target);
                Dirty = false;
                Toast("Saved");
            } catch (Exception exception) {
                ClientLog.LogException(exception);
                ClientChat.Error("Could not save the song: " + exception.Message);
            }
        }

        /// <summary>
        /// DrawStatus shows the text while Main.GlobalTimeWrappedHourly is below the stored
        /// deadline, 1.6 past the current value.
        /// </summary>
        private static void Toast(string text) { _toast = text; _toastUntil = Main.GlobalTimeWrappedHourly + 1.6; }

        /// <summary>
        /// Shifts the tick left 8 bits and puts key + 128 in the low byte; keys from -128 to 127
        /// fit that byte. Tick 16 and key -12 give 4096 + 116 = 4212. Velocity is not part of the
        /// Id.
        /// </summary>
        private static long Id(SongNote n) => ((long)n.Tick << 8) | (uint)(n.Key + 128);

        /// <summary>
        /// Pushes a clone of the song taken before the edit, drops the oldest entry past 80 and
        /// clears redo, because a new edit ends the redo path. Callers run it before they change
        /// Working, so undo returns to the state before the change.
        /// </summary>
        private static void Snapshot() {
            _undo.Add(Working.Clone());
            if (_undo.Count > 80) _undo.RemoveAt(0);
            _redo.Clear();
            Dirty = true;
            Working.Touch();
        }

        /// <summary>
        /// Moves one step between the stacks: the current song goes onto the other stack, then the
        /// newest snapshot's tracks (cloned) and timing are copied into the existing Working
        /// object. Because the instance is kept, Working remains the same object as a user entry's
        /// Song. The title is not restored. An empty source stack leaves everything unchanged.
        /// </summary>
        private static void Restore(List<Song> from, List<Song> to) {
            if (from.Count == 0) return;
            to.Add(Working.Clone());
            var snapshot = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            Working.Tracks.Clear();
            foreach (var track in snapshot.Tracks) Working.Tracks.Add(track.Clone());
            Working.Bpm = snapshot.Bpm;
            Working.TicksPerBeat = snapshot.TicksPerBeat;
            Working.BeatsPerBar = snapshot.BeatsPerBar;
            _track = Math.Min(_track, Working.Tracks.Count - 1);
            _selected.Clear();
            Dirty = true;
            Working.Touch();
        }

        // ---------------------------------------------------------------- snapping

        private static int SnapTicks {
            // Converts the snap setting to ticks. With 4 ticks per beat, Beat gives 4 and 1/2
            // gives 2, while 1/3, 1/4, 1/6 and 1/8 all give 1, because integer division floors and
            // the result is held at 1 or more; Bar gives Working.TicksPerBar and Free gives 1.
            get {
                var beat = Math.Max(1, Working.TicksPerBeat);
                switch (_snap) {
                    case 0: return Working.TicksPerBar;
                    case 1: return beat;
                    case 2: return Math.Max(1, beat / 2);
                    case 3: return Math.Max(1, beat / 3);
                    case 4: return Math.Max(1, beat / 4);
                    case 5: return Math.Max(1, beat / 6);
                    case 6: return Math.Max(1, beat / 8);
                    default: return 1;
                }
            }
        }

        /// <summary>
        /// Floors to the snap grid, so a click places a note at the step it falls in: with step 2,
        /// tick 7.6 gives 6. Negative ticks become 0.
        /// </summary>
        private static int Snap(double tick) {
            var step = SnapTicks;
            return Math.Max(0, (int)Math.Floor(tick / step) * step);
        }

        /// <summary>
        /// Rounds to the nearest snap step, as drags and recorded timing do: with step 2, tick 7.6
        /// gives 8. Math.Round sends an exact half to the even step count.
        /// </summary>
        private static int SnapRound(double tick) {
            var step = SnapTicks;
            return Math.Max(0, (int)Math.Round(tick / step) * step);
        }

        // ---------------------------------------------------------------- editing

        private static void AddNote(SongTrack track, int tick, int key, int velocity) {
            // Scans the notes at this tick, starting at the index from FirstAtOrAfter, and skips
            // the add when the same key is already there, so a tick and key never hold two notes.
            // The list is sorted after appending because this scan stops at the first note with
            // another tick.
            for (var i = track.FirstAtOrAfter(tick); i < track.Notes.Count && track.Notes[i].Tick == tick; i++)
                if (track.Notes[i].Key == key) return;
            track.Notes.Add(new SongNote(tick, key, velocity));
            track.Sort();
            // The track end grows to cover at least one beat past the note: tick 30 with 4 ticks
            // per beat makes End at least 34.
            track.End = Math.Max(track.End, tick + Working.TicksPerBeat);
        }

        /// <summary>
        /// Removes the selected notes of the current track as one undo step.
        /// </summary>
        private static void DeleteSelected() {
            var track = Track;
            if (track == null || _selected.Count == 0) return;
            Snapshot();
            track.Notes.RemoveAll(n => _selected.Contains(Id(n)));
            _selected.Clear();
        }

        /// <summary>
        /// Clipboard ticks are stored relative to the earliest copied note, so notes at 8 and 12
        /// become 0 and 4. A cut copies first and then deletes, and the delete takes its own
        /// snapshot.
        /// </summary>
        private static void Copy(bool cut) {
            var track = Track;
            if (track == null || _selected.Count == 0) return;
            var notes = track.Notes.Where(n => _selected.Contains(Id(n))).ToList();
            var first = notes.Min(n => n.Tick);
            _clipboard = notes.Select(n => (n.Tick - first, n.Key, n.Velocity)).ToList();
            _clipboardInstrument = track.Instrument;
            Toast(L10n.F("Copied {0} notes", notes.Count));
            if (cut) DeleteSelected();
        }

        /// <summary>
        /// Pastes so that the earliest clipboard note lands on the given tick, and leaves only the
        /// pasted notes selected.
        /// </summary>
        private static void Paste(int at) {
            var track = Track;
            if (track == null || _clipboard == null || _clipboard.Count == 0) return;
            Snapshot();
            _selected.Clear();
            // Musical families paste as the same notes; percussion pastes onto whatever the track
            // has, clamped into its range.
            var sameFamily = Instruments.Melodic(track.Instrument) == Instruments.Melodic(_clipboardInstrument)
                             && (Instruments.Melodic(track.Instrument) || track.Instrument == _clipboardInstrument);
            foreach (var (t, key, velocity) in _clipboard) {
                var k = sameFamily ? key : Math.Max(Instruments.LowKey(track.Instrument), Math.Min(Instruments.HighKey(track.Instrument), key));
                // Keys that are within range but rejected by ValidKey are dropped.
                if (!Instruments.ValidKey(track.Instrument, k)) continue;
                var note = new SongNote(at + t, k, velocity);
                AddNote(track, note.Tick, note.Key, note.Velocity);
                // If AddNote skipped because a note already sits on that tick and key, the
                // existing note is selected instead, since it has the same Id.
                _selected.Add(Id(note));
            }
        }

        /// <summary>
        /// Moves the whole selection or nothing: if any note would go before tick 0 or onto an
        /// invalid key, nothing changes and no snapshot is taken. Originals are removed and
        /// re-added shifted, so a note that lands on an occupied tick and key merges with the note
        /// already there.
        /// </summary>
        private static void MoveSelection(int dt, int dk) {
            var track = Track;
            if (track == null || _selected.Count == 0) return;
            var moved = track.Notes.Where(n => _selected.Contains(Id(n))).ToList();
            if (moved.Any(n => n.Tick + dt < 0 || !Instruments.ValidKey(track.Instrument, n.Key + dk))) return;
            Snapshot();
            track.Notes.RemoveAll(n => _selected.Contains(Id(n)));
            _selected.Clear();
            foreach (var n in moved) {
                var note = new SongNote(n.Tick + dt, n.Key + dk, n.Velocity);
                AddNote(track, note.Tick, note.Key, note.Velocity);
                _selected.Add(Id(note));
            }
        }

        // ---------------------------------------------------------------- update

        public static void Update() {
            if (!_open) return;
            // If the song is gone while the open flag is still set, the studio closes without
            // saving.
            if (Working == null) { _open = false; return; }
            // Click away from the studio and it stops eating the keyboard.
            bool mouse = Main.mouseLeft || Main.mouseRight;
            // Only the press edge counts, tracked by _prevMouse; a press outside the panel drops
            // focus unless a surface is being dragged.
            if (mouse && !_prevMouse && !_panel.ScreenRect.Contains(Main.mouseX, Main.mouseY) && !MusicPlayerWindow.SurfaceDragging)
                _focused = false;
            _prevMouse = mouse;

            var keys = Main.keyState;
            // Shortcuts run only while focused and while nothing else takes typing: chat, a sign,
            // a chest, or a window text field.
            if (_focused && Main.hasFocus && !Main.drawingPlayerChat && !Main.editSign && !Main.editChest
                 && MusicPlayerWindow.FocusedField == null)
                HandleKeys(keys);
            // Stored every frame, even when keys were not handled, so a key already held when
            // focus returns does not count as a new press.
            _prevKeys = keys;

            // Follow mode moves the view once the playhead passes 85% of the visible width or
            // falls behind the left edge, and the playhead then sits at 15%. With 1100 pixels at
            // 5.5 pixels per tick, 200 ticks are visible, so position 171 from scroll 0 moves the
            // scroll to 141.
            if (_follow && SongPlayer.IsCurrent(Working) && !SongPlayer.Paused && _grid.Width > 0) {
                var visible = _grid.Width / _px;
                var position = SongPlayer.Position;
                if (position > _scrollTick + visible * 0.85 || position < _scrollTick)
                    _scrollTick = Math.Max(0, position - visible * 0.15);
            }

            // Loop points are pushed to SongPlayer every frame while this song is current; when
            // looping is off or the region is empty, they are reset to -1.
            if (_loop && SongPlayer.IsCurrent(Working) && _loopEnd > _loopStart) {
                SongPlayer.LoopStart = _loopStart;
                SongPlayer.LoopEnd = _loopEnd;
            } else if (SongPlayer.IsCurrent(Working)) {
                SongPlayer.LoopStart = SongPlayer.LoopEnd = -1;
            }
        }

        /// <summary>
        /// True only on the frame a key goes down, compared against _prevKeys.
        /// </summary>
        private static bool Pressed(KeyboardState keys, Keys key) => keys.IsKeyDown(key) && !_prevKeys.IsKeyDown(key);

        private static void HandleKeys(KeyboardState keys) {
            var ctrl = keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl);
            var shift = keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift);
            var track = Track;

            // With Ctrl held, only shortcuts run and the method returns, so Ctrl+Z or Ctrl+S never
            // also plays the Z or S note; Ctrl+Shift+Z redoes the same way Ctrl+Y does.
            if (ctrl) {
                if (Pressed(keys, Keys.Z)) { Restore(shift ? _redo : _undo, shift ? _undo : _redo); return; }
                if (Pressed(keys, Keys.Y)) { Restore(_redo, _undo); return; }
                if (Pressed(keys, Keys.S)) { Save(); return; }
                if (Pressed(keys, Keys.C)) { Copy(false); return; }
                if (Pressed(keys, Keys.X)) { Copy(true); return; }
                if (Pressed(keys, Keys.V)) { Paste(Snap(_cursor)); return; }
                // Ctrl+A selects every note of the current track.
                if (Pressed(keys, Keys.A) && track != null) {
                    _selected.Clear();
                    foreach (var n in track.Notes) _selected.Add(Id(n));
                    return;
                }
                // Ctrl+D places a copy of the selection right after it, one snap step past its
                // span: notes from tick 0 to 6 with step 2 give 6 + 2 = 8, so the copy starts at
                // tick 8. It also replaces the clipboard.
                if (Pressed(keys, Keys.D) && track != null && _selected.Count > 0) {
                    var notes = track.Notes.Where(n => _selected.Contains(Id(n))).ToList();
                    var end = notes.Max(n => n.Tick) - notes.Min(n => n.Tick) + SnapTicks;
                    Copy(false);
                    Paste(notes.Min(n => n.Tick) + end);
                    return;
                }
                return;
            }

            if (Pressed(keys, Keys.Space)) TogglePlay();
            // Home moves the cursor and the view back to the start, and the player too when this
            // song is current.
            if (Pressed(keys, Keys.Home)) { _cursor = 0; _scrollTick = 0; if (SongPlayer.IsCurrent(Working)) SongPlayer.Seek(0); }
            if (Pressed(keys, Keys.Delete) || Pressed(keys, Keys.Back)) DeleteSelected();
            // A first Escape clears the selection; a second one drops keyboard focus.
            if (Pressed(keys, Keys.Escape)) {
                if (_selected.Count > 0) _selected.Clear();
                else _focused = false;
            }
            // Arrow keys move the selection: Up and Down by one key, or 12 with Shift, and Left
            // and Right by one snap step.
            if (_selected.Count > 0) {
                if (Pressed(keys, Keys.Up)) MoveSelection(0, shift ? 12 : 1);
                if (Pressed(keys, Keys.Down)) MoveSelection(0, shift ? -12 : -1);
                if (Pressed(keys, Keys.Left)) MoveSelection(-SnapTicks, 0);
                if (Pressed(keys, Keys.Right)) MoveSelection(SnapTicks, 0);
            }
            if (track == null) return;

            // Play the instrument with the keyboard: two rows, one octave apart; while recording,
            // the notes are written into the track.
            if (Instruments.Melodic(track.Instrument)) {
                for (var i = 0; i < LowRow.Length; i++) if (Pressed(keys, LowRow[i])) Jam(track, -12 + i);
                for (var i = 0; i < HighRow.Length; i++) if (Pressed(keys, HighRow[i])) Jam(track, i);
            } else {
                var count = Instruments.KeyCount(track.Instrument);
                for (var i = 0; i < Math.Min(count, NumberRow.Length); i++) if (Pressed(keys, NumberRow[i])) Jam(track, i);
            }
        }

        /// <summary>
        /// Each array index is added to the row's base key, so Z is -12, S is -11 and X is -10; the
        /// high row does the same from Q at 0.
        /// </summary>
        private static readonly Keys[] LowRow = {
            Keys.Z, Keys.S, Keys.X, Keys.D, Keys.C, Keys.V, Keys.G, Keys.B, Keys.H, Keys.N, Keys.J, Keys.M,
            Keys.OemComma, Keys.L, Keys.OemPeriod, Keys.OemSemicolon, Keys.OemQuestion
        };
        private static readonly Keys[] HighRow = {
            Keys.Q, Keys.D2, Keys.W, Keys.D3, Keys.E, Keys.R, Keys.D5, Keys.T, Keys.D6, Keys.Y, Keys.D7, Keys.U,
            Keys.I, Keys.D9, Keys.O, Keys.D0, Keys.P
        };
        private static readonly Keys[] NumberRow = { Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6, Keys.D7, Keys.D8, Keys.D9, Keys.D0 };

        /// <summary>
        /// Every valid key is previewed, but it is written only while recording. While playing, the
        /// note goes to the player's position rounded to the grid. While stopped, it goes to the
        /// cursor floored to the grid, and the cursor then moves one step, so repeated keys write a
        /// run of notes. Each written note is its own undo step.
        /// </summary>
        private static void Jam(SongTrack track, int key) {
            if (!Instruments.ValidKey(track.Instrument, key)) return;
            SongPlayer.PreviewNote(track.Instrument, key, 100);
            _lastKey = key;
            if (!_record) return;
            var playing = SongPlayer.IsCurrent(Working) && !SongPlayer.Paused;
            var tick = playing ? SnapRound(SongPlayer.Position) : (int)Snap(_cursor);
            if (!playing) _cursor = tick + SnapTicks;
            Snapshot();
            AddNote(track, tick, key, 100);
        }

        /// <summary>
        /// Pausing moves the edit cursor to where playback stopped. Starting plays the saved entry
        /// when there is one, otherwise Working, from the cursor tick truncated to an integer.
        /// </summary>
        private static void TogglePlay() {
            if (SongPlayer.IsCurrent(Working)) {
                if (SongPlayer.Paused) SongPlayer.Resume();
                else { SongPlayer.Pause(); _cursor = SongPlayer.Position; }
            } else if (Target != null) SongPlayer.Play(Target, (int)_cursor);
            else SongPlayer.Play(Working, (int)_cursor);
        }

        // ---------------------------------------------------------------- the window

        private const int HeaderH = 52, TrackW = 214, RulerH = 24, KeysW = 58, VelocityH = 64, StatusH = 22, OverviewH = 18;

        /// <summary>
        /// The panel is at most the screen less 10 pixels but never below 720 by 440; on an
        /// 800-pixel-wide screen the width is min(1060, 790) = 790.
        /// </summary>
        private static void Draw(SpriteBatch sb, int screenW, int screenH) {
            int w = Math.Max(720, Math.Min(_width, screenW - 10));
            int h = Math.Max(440, Math.Min(_height, screenH - 10));
            var r = GameOverlay.Place(_panel, w, h, screenW, screenH);
            GameOverlay.Window(sb, r, HeaderH);
            GameOverlay.Grip(sb, r);

            try {
                // DrawHeader returns true after Close runs, and the rest of the window is skipped
                // for that frame.
                if (DrawHeader(sb, r)) return;
                var body = new Rectangle(r.X + 10, r.Y + HeaderH, r.Width - 20, r.Height - HeaderH - 10 - StatusH);
                DrawTracks(sb, new Rectangle(body.X, body.Y, TrackW, body.Height));
                var editor = new Rectangle(body.X + TrackW + 8, body.Y, body.Width - TrackW - 8, body.Height);
                DrawEditor(sb, editor);
                DrawStatus(sb, new Rectangle(r.X + 12, r.Bottom - StatusH - 6, r.Width - RulerH, StatusH));
                DrawResize(sb, r);
            } catch (Exception exception) {
                ClientLog.LogOnce(exception);
            }

            // While focused, the game's input is marked as text entry and chatRelease is cleared
            // every frame, so keys used here are handled as typing.
            if (_focused) {
                Terraria.GameInput.PlayerInput.WritingText = true;
                Main.chatRelease = false;
            }
            // A click anywhere inside the panel gives focus back.
            if ((MusicPlayerWindow.Clicked || MusicPlayerWindow.RightClicked) && MusicPlayerWindow.MouseIn(r)) _focused = true;
            // Only the header strip at the top left, 300 by 46 pixels, moves the panel.
            GameOverlay.Drag(_panel, new Rectangle(r.X, r.Y, 300, 46), screenW, screenH);
        }

        /// <summary>
        /// Ids get a "studio:" prefix so they do not clash with widgets on other surfaces.
        /// </summary>
        private static bool Button(SpriteBatch sb, string id, Rectangle r, string label, Color color, string tip, bool enabled = true)
            => MusicDrawing.TextButton(sb, "studio:" + id, r, label, color, tip, enabled);

        /// <summary>
        /// Drawn green when on and in the plain panel color when off.
        /// </summary>
        private static bool Toggle(SpriteBatch sb, string id, Rectangle r, string label, bool on, string tip)
            => MusicDrawing.TextButton(sb, "studio:" + id, r, label, on ? new Color(70, 130, 90) : Panel2, tip);

        /// <summary>
        /// Returns true only when the close icon was pressed, so Draw stops for that frame.
        /// </summary>
        private static bool DrawHeader(SpriteBatch sb, Rectangle r) {
            // The disc turns with time only while this song plays.
            SongArt.Disc(sb, Working, new Rectangle(r.X + 12, r.Y + 8, 36, 36),
                (SongPlayer.IsCurrent(Working) && !SongPlayer.Paused) ? (float)Main.GlobalTimeWrappedHourly : 0f, 1f);

            var field = new Rectangle(r.X + 56, r.Y + 10, 230, 30);
            var before = _title;
            _title = MusicDrawing.Field(sb, "studio:title", field, _title, "Song name", 60, multiline: false);
            // Editing the title marks the song unsaved, and the gold dot shows that state.
            if (_title != before) Dirty = true;
            if (Dirty) MusicDrawing.RawText(sb, "•", r.X + 290, r.Y + 12, Gold, 0.9f);

            var x = r.X + 304;
            var y = r.Y + 11;
            var playing = SongPlayer.IsCurrent(Working) && !SongPlayer.Paused;
            var play = new Rectangle(x, y, 34, 30);
            if (Button(sb, "play", play, "", playing ? new Color(70, 130, 90) : Panel2, playing ? "Pause (Space)" : "Play from the cursor (Space)")) TogglePlay();
            MusicDrawing.Icon(sb, MusicDrawing.Tex("Images/UI/IconPlayPause"), new Rectangle(0, playing ? 16 : 0, 16, 16),
                new Rectangle(play.X + 9, play.Y + 7, 16, 16), Color.White, 2f);
            x += 38;
            var stop = new Rectangle(x, y, 34, 30);
            if (Button(sb, "stop", stop, "", Panel2, "Stop and go back to the cursor") && SongPlayer.IsCurrent(Working)) SongPlayer.Stop();
            SongArt.StopGlyph(sb, new Rectangle(stop.X + 9, stop.Y + 7, 16, 16), SongArt.IconGreen);
            x += 42;

            if (Toggle(sb, "loop", new Rectangle(x, y, 52, 30), "Loop", _loop, "Repeats the green part of the ruler (drag on the ruler to mark it).")) {
                _loop = !_loop;
                // Turning the loop on with no valid region creates a four-bar one from the snapped
                // left edge of the view: with 16 ticks per bar and step 2, a view at tick 37 gives
                // 36 to 100.
                if (_loop && _loopEnd <= _loopStart) { _loopStart = (int)Snap(_scrollTick); _loopEnd = _loopStart + Working.TicksPerBar * 4; }
            }
            x += 56;
            if (Toggle(sb, "follow", new Rectangle(x, y, 60, 30), "Follow", _follow, "The view follows the music while it plays.")) _follow = !_follow;
            x += 64;
            if (MusicDrawing.TextButton(sb, "studio:rec", new Rectangle(x, y, 50, 30), "Rec", _record ? new Color(160, 50, 60) : Panel2,
                "Record: the keys you play (Z S X D C... and Q 2 W 3 E...) are written into the track. Stopped: each key goes at the cursor and moves it one step.")) _record = !_record;
            x += 58;

            MusicDrawing.RawText(sb, L10n.T("BPM"), x, y + 6, Muted, 0.65f);
            x += 34;
            // Each tempo click is an undo step; BPM is rounded first, then changed by 1, or by 10
            // with left Shift, and kept within 20 to 400.
            if (Button(sb, "bpm-", new Rectangle(x, y, 22, 30), "-", Panel2, "Slower (Shift: by 10)")) { Snapshot(); Working.Bpm = Math.Max(20, Math.Round(Working.Bpm) - (Main.keyState.IsKeyDown(Keys.LeftShift) ? 10 : 1)); }
            MusicDrawing.RawText(sb, Math.Round(Working.Bpm).ToString(), x + 26, y + 6, Color.White, 0.8f);
            if (Button(sb, "bpm+", new Rectangle(x + KeysW, y, 22, 30), "+", Panel2, "Faster (Shift: by 10)")) { Snapshot(); Working.Bpm = Math.Min(400, Math.Round(Working.Bpm) + (Main.keyState.IsKeyDown(Keys.LeftShift) ? 10 : 1)); }
            x += 88;

            // A click cycles forward and a right click cycles back, with wrap-around: from Bar a
            // right click gives (0 + 8 - 1) % 8 = 7, which is Free.
            if (Button(sb, "snap", new Rectangle(x, y, 74, 30), L10n.T("Grid") + " " + SnapNames[_snap], Panel2, "What notes snap to. Right click goes back."))
                _snap = (_snap + 1) % SnapNames.Length;
            if (MusicPlayerWindow.RightClicked && MusicPlayerWindow.MouseIn(new Rectangle(x, y, 74, 30)))
                _snap = (_snap + SnapNames.Length - 1) % SnapNames.Length;

            var right = r.Right - 12;
            if (MusicDrawing.BareIcon(sb, "studio:close", new Rectangle(right - OverviewH, r.Y + 16, 17, OverviewH), MusicDrawing.Tex("Images/MapDeath"),
                default(Rectangle?), "Close (saves your changes)")) { Close(); return true; }
            right -= 30;
            if (Button(sb, "save", new Rectangle(right - 60, y, 60, 30), "Save", Dirty ? new Color(60, 120, 80) : Panel2, "Saves it in your songs (Ctrl+S)."))
                Save();
            right -= 66;
            // Share is disabled in the main menu; it saves first so the shared song matches the
            // library copy.
            if (Button(sb, "share", new Rectangle(right - 64, y, 64, 30), "Share", new Color(90, 70, 150), "Sends this song in the chat.", !Main.gameMenu)) {
                Save();
                SongFiles.SendInChat(Working);
            }
            right -= 70;
            // Undo and redo are disabled while their stack is empty.
            if (Button(sb, "redo", new Rectangle(right - 30, y, 30, 30), ">", Panel2, "Redo (Ctrl+Y)", _redo.Count > 0)) Restore(_redo, _undo);
            right -= 34;
            if (Button(sb, "undo", new Rectangle(right - 30, y, 30, 30), "<", Panel2, "Undo (Ctrl+Z)", _undo.Count > 0)) Restore(_undo, _redo);
            return false;
        }

        // ---------------------------------------------------------------- track list

        private static void DrawTracks(SpriteBatch sb, Rectangle area) {
            // Draws the track rows with mute, solo, volume and pan, then the instrument picker and
            // track buttons, and handles clicks and drags on all of them.
            MusicDrawing.Box(sb, area, Back * 0.9f);
            var y = area.Y + 8;
            MusicDrawing.Text(sb, "Tracks", area.X + 10, y, Muted, 0.66f);
            y += 20;
            var height = 50;
            // The lowest 150 pixels are kept for the instrument picker and buttons; tracks that do
            // not fit are shown as a "+N" count.
            var bottom = area.Bottom - 150;
            for (var i = 0; i < Working.Tracks.Count; i++) {
                var track = Working.Tracks[i];
                var row = new Rectangle(area.X + 6, y, area.Width - 12, height);
                if (row.Bottom > bottom) { MusicDrawing.RawText(sb, "+" + (Working.Tracks.Count - i), area.X + 12, y + 2, Muted, 0.6f); break; }
                var selected = i == _track;
                var hovered = MusicPlayerWindow.MouseIn(row);
                var glow = Instruments.Color(track.Instrument);
                MusicDrawing.Box(sb, row, selected ? Color.Lerp(Panel2, glow, 0.22f) : (hovered ? Panel2 : Panel2 * 0.6f));
                // The left stripe brightens with SongPlayer.InstrumentGlow for this instrument and
                // is halved when the row is not selected.
                MusicDrawing.Fill(sb, new Rectangle(row.X + 2, row.Y + 6, 3, row.Height - 12), glow * (selected ? 1f : 0.5f) * (0.5f + 0.5f * SongPlayer.InstrumentGlow[(int)track.Instrument]));
                SongArt.Item(sb, Instruments.Item(track.Instrument), new Rectangle(row.X + 9, row.Y + 7, 26, 26), Color.White, 1f);
                MusicDrawing.RawText(sb, track.Title, row.X + 40, row.Y + 5, track.Muted ? Muted : Color.White, 0.72f, row.Width - 100);
                MusicDrawing.RawText(sb, L10n.F("{0} notes", track.Notes.Count) + (track.Loop ? "  ·  " + L10n.T("loop") : ""), row.X + 40, row.Y + 21, Muted, 0.56f, row.Width - 100);

                var ms = new Rectangle(row.Right - 52, row.Y + 5, 22, 18);
                var solo = new Rectangle(row.Right - 27, row.Y + 5, 22, 18);
                // M toggles mute and marks the song unsaved; S toggles solo.
                if (MusicDrawing.TextButton(sb, "studio:m" + i, ms, "M", track.Muted ? new Color(150, 60, 60) : Back, "Mute this track")) { track.Muted = !track.Muted; Dirty = true; }
                if (MusicDrawing.TextButton(sb, "studio:s" + i, solo, "S", track.Solo ? new Color(170, 140, 50) : Back, "Solo: only the soloed tracks play")) track.Solo = !track.Solo;

                var vol = new Rectangle(row.X + 40, row.Bottom - 12, row.Width - 100, 6);
                var pan = new Rectangle(row.Right - 52, row.Bottom - 12, 47, 6);
                MusicDrawing.Fill(sb, vol, Color.Black * 0.45f);
                // The volume fill is Volume times the bar width; the pan knob maps -1 to 1 onto
                // the bar, with 0 in the middle.
                MusicDrawing.Fill(sb, new Rectangle(vol.X, vol.Y, (int)(vol.Width * track.Volume), vol.Height), glow * 0.85f);
                MusicDrawing.Fill(sb, pan, Color.Black * 0.45f);
                var knob = pan.X + (int)((track.Pan + 1f) / 2f * pan.Width);
                MusicDrawing.Fill(sb, new Rectangle(pan.Center.X, pan.Y, 1, pan.Height), Muted * 0.5f);
                MusicDrawing.Fill(sb, new Rectangle(knob - 2, pan.Y - 2, 4, pan.Height + 4), Color.White);
                // The hit area reaches 4 pixels above and below the thin bar. A press starts a
                // Volume or Pan drag with one snapshot for the whole drag and clears Clicked, so
                // the row click further down does not also fire.
                if (MusicPlayerWindow.MouseIn(new Rectangle(vol.X, vol.Y - 4, vol.Width, vol.Height + 8))) {
                    MusicDrawing.Hover("studio:vol" + i, L10n.F("Volume {0}%", (int)(track.Volume * 100)));
                    if (MusicPlayerWindow.Clicked) { _drag = Drag.Volume; _dragKey = i; MusicPlayerWindow.Clicked = false; MusicPlayerWindow.StartSurfaceDrag(); Snapshot(); }
                }
                if (MusicPlayerWindow.MouseIn(new Rectangle(pan.X, pan.Y - 4, pan.Width, pan.Height + 8))) {
                    MusicDrawing.Hover("studio:pan" + i, L10n.F("Pan {0} (right click centers it)", track.Pan < -0.02f ? "L" + (int)(-track.Pan * 100) : track.Pan > 0.02f ? "R" + (int)(track.Pan * 100) : "C"));
                    if (MusicPlayerWindow.Clicked) { _drag = Drag.Pan; _dragKey = i; MusicPlayerWindow.Clicked = false; MusicPlayerWindow.StartSurfaceDrag(); Snapshot(); }
                    // A right click centers the pan and marks the song unsaved, without an undo
                    // step.
                    if (MusicPlayerWindow.RightClicked) { track.Pan = 0; Dirty = true; }
                }

                // Switching tracks clears the selection, because Ids refer to notes of a single
                // track.
                if (hovered && MusicPlayerWindow.Clicked) {
                    if (_track != i) { _track = i; _selected.Clear(); CenterRows(); }
                    MusicPlayerWindow.Clicked = false;
                }
                y = row.Bottom + 5;
            }

            // The dragged row is rebuilt from its index: rows start 28 pixels below the area top
            // and repeat every 55, which is 50 high plus a 5 gap, as in the loop above. Volume is
            // the mouse fraction across the bar, so 57 pixels into a 114-pixel bar gives 0.5; pan
            // maps the same fraction to -1 to 1.
            if (_drag == Drag.Volume || _drag == Drag.Pan) {
                // The drag ends on release, or when its track index is no longer in the list.
                if (!MusicPlayerWindow.MouseDown || _dragKey >= Working.Tracks.Count) { _drag = Drag.None; }
                else {
                    var track = Working.Tracks[_dragKey];
                    var row = new Rectangle(area.X + 6, area.Y + 28 + _dragKey * (height + 5), area.Width - 12, height);
                    if (_drag == Drag.Volume) {
                        var vol = new Rectangle(row.X + 40, row.Bottom - 12, row.Width - 100, 6);
                        track.Volume = MathHelper.Clamp((MusicPlayerWindow.MousePoint.X - vol.X) / (float)vol.Width, 0f, 1f);
                    } else {
                        var pan = new Rectangle(row.Right - 52, row.Bottom - 12, 47, 6);
                        track.Pan = MathHelper.Clamp((MusicPlayerWindow.MousePoint.X - pan.X) / (float)pan.Width * 2 - 1f, -1f, 1f);
                    }
                    Dirty = true;
                }
            }

            var instY = bottom + 6;
            var current = Track;
            MusicDrawing.Text(sb, "Instrument", area.X + 10, instY, Muted, 0.6f);
            instY += 18;
            // Cells are 40 pixels apart. Hovering a melodic instrument shows its names for keys
            // -12 and 12, and clicking a different instrument converts the current track.
            for (var i = 0; i < Instruments.All.Length; i++) {
                var inst = Instruments.All[i];
                var cell = new Rectangle(area.X + 8 + i * 40, instY, 36, 34);
                var on = current != null && current.Instrument == inst;
                MusicDrawing.Box(sb, cell, on ? Color.Lerp(Panel2, Instruments.Color(inst), 0.35f) : Panel2 * 0.7f);
                SongArt.Item(sb, Instruments.Item(inst), new Rectangle(cell.X + 5, cell.Y + 4, 26, 26), Color.White * (on ? 1f : 0.65f), 1f);
                if (MusicPlayerWindow.MouseIn(cell)) {
                    MusicDrawing.Hover("studio:inst" + i, Instruments.Name(inst) + (Instruments.Melodic(inst) ? "  " + Instruments.KeyName(inst, -12) + "-" + Instruments.KeyName(inst, 12) : ""));
                    if (MusicPlayerWindow.Clicked && current != null && !on) { MusicPlayerWindow.Clicked = false; ChangeInstrument(current, inst); }
                }
            }
            instY += 42;

            var half = (area.Width - 22) / 2;
            // The new track takes the current track's instrument (harp if there is none), ends at
            // the song's current length, and becomes the selected track.
            if (MusicDrawing.TextButton(sb, "studio:addtrack", new Rectangle(area.X + 8, instY, half, 26), "+ Track", new Color(60, 110, 80), "Adds a track (it starts with the instrument picked above).")) {
                Snapshot();
                Working.Tracks.Add(new SongTrack { Instrument = current != null ? current.Instrument : SongInstrument.Harp, End = Working.LengthTicks });
                _track = Working.Tracks.Count - 1;
                _selected.Clear();
                CenterRows();
            }
            // Disabled while only one track is left; afterwards the index points at the track now
            // in that slot, or at the last track.
            if (MusicDrawing.TextButton(sb, "studio:deltrack", new Rectangle(area.X + 14 + half, instY, half, 26), "Delete", new Color(130, 55, 55), "Deletes this track (Ctrl+Z brings it back).", Working.Tracks.Count > 1)) {
                Snapshot();
                Working.Tracks.RemoveAt(_track);
                _track = Math.Max(0, Math.Min(_track, Working.Tracks.Count - 1));
                _selected.Clear();
                CenterRows();
            }
            instY += 30;
            if (current != null) {
                if (MusicDrawing.TextButton(sb, "studio:looptrack", new Rectangle(area.X + 8, instY, half, 26), current.Loop ? "Loops" : "Plays once", current.Loop ? new Color(70, 110, 140) : Panel2, "Loops: this track repeats until the song ends (for beats).")) {
                    Snapshot();
                    current.Loop = !current.Loop;
                    // Turning looping on rounds the end up to a whole bar after the last note, at
                    // least one bar: with last tick 20 and 16 ticks per bar, ceil(21 / 16) = 2
                    // bars, so End is 32.
                    if (current.Loop) current.End = Math.Max(Working.TicksPerBar, (int)Math.Ceiling((current.LastTick + 1) / (double)Working.TicksPerBar) * Working.TicksPerBar);
                }
                var meters = new[] { "2/4", "3/4", "4/4", "6/8" };
                var values = new[] { 2, 3, 4, 6 };
                // The meter cycles through 2, 3, 4 and 6 beats per bar. A value outside the list
                // gives index -1, so the label shows it as N/4 and the next click sets 2. Six
                // beats are labeled 6/8, but only the beat count is stored.
                var index = Array.IndexOf(values, Working.BeatsPerBar);
                if (MusicDrawing.TextButton(sb, "studio:meter", new Rectangle(area.X + 14 + half, instY, half, 26), L10n.T("Bar") + " " + (index >= 0 ? meters[index] : Working.BeatsPerBar + "/4"), Panel2, "Beats in a bar (only the grid changes).")) {
                    Snapshot();
                    Working.BeatsPerBar = values[(index + 1) % values.Length];
                }
            }
        }

        /// <summary>
        /// Converts the notes of a track for a new instrument as one undo step.
        /// </summary>
        private static void ChangeInstrument(SongTrack track, SongInstrument inst) {
            Snapshot();
            // Melodic notes keep their pitch when one melodic instrument is swapped for another.
            var family = Instruments.Melodic(track.Instrument);
            var to = Instruments.Melodic(inst);
            if (family && to) {
                // Keys shift by the difference of base MIDI notes so pitches stay: a base of 60
                // going to 48 shifts keys by +12, and the result then goes through
                // SongFormat.Fold.
                var shift = Instruments.BaseMidi(track.Instrument) - Instruments.BaseMidi(inst);
                for (var i = 0; i < track.Notes.Count; i++) {
                    var n = track.Notes[i];
                    track.Notes[i] = new SongNote(n.Tick, SongFormat.Fold(n.Key + shift), n.Velocity);
                }
            } else if (family != to || track.Instrument != inst) {
                // This branch runs for a change between families or between two different
                // non-melodic instruments. Into a melodic instrument, keys go through
                // SongFormat.Fold; into a non-melodic one, they wrap around its range with a
                // positive modulo, so for keys 0 to 9, key 23 becomes 3 and key -3 becomes (-3 %
                // 10 + 10) % 10 = 7.
                var high = Instruments.HighKey(inst);
                var low = Instruments.LowKey(inst);
                for (var i = 0; i < track.Notes.Count; i++) {
                    var n = track.Notes[i];
                    // Going into or leaving the drum kit there is no pitch to keep, so each note is
                    // folded into the new instrument's own range.
                    var key = to ? SongFormat.Fold(n.Key) : ((n.Key % (high - low + 1)) + (high - low + 1)) % (high - low + 1) + low;
                    track.Notes[i] = new SongNote(n.Tick, key, n.Velocity);
                }
            }
            track.Instrument = inst;
            // The track is sorted again because keys changed, the selection is cleared because the
            // old Ids no longer match, and the rows are recentered for the new range.
            track.Sort();
            _selected.Clear();
            CenterRows();
        }

        /// <summary>
        /// Scrolls so the average note row sits mid-view, with rows counted down from HighKey: an
        /// average row of 12 with 20 rows visible starts the view at row 2, clamped to the track's
        /// rows. An empty track starts at the top.
        /// </summary>
        private static void CenterRows() {
            var track = Track;
            if (track == null) return;
            var count = Instruments.KeyCount(track.Instrument);
            _scrollRow = 0;
            if (track.Notes.Count > 0 && _grid.Height > 0) {
                var visible = (int)(_grid.Height / Math.Max(10f, _rowH));
                _scrollRow = (float)MathHelper.Clamp((float)(track.Notes.Average(n => Instruments.HighKey(track.Instrument) - n.Key) - visible / 2d), 0, Math.Max(0, count - visible));
            }
        }

        // ---------------------------------------------------------------- the roll

        private static double TickAt(int x) => _scrollTick + (x - _grid.X) / _px;
        /// <summary>
        /// TickAt and XOf convert between screen x and ticks using _scrollTick and _px, and are
        /// inverses apart from rounding: with the grid at x 300, scroll 10 and 5.5 pixels per tick,
        /// x 355 is tick 20.
        /// </summary>
        private static int XOf(double tick) => _grid.X + (int)Math.Round((tick - _scrollTick) * _px);
        /// <summary>
        /// Rows run down from HighKey at the top: 40 pixels below the grid top, with 18-pixel rows
        /// and _scrollRow 2, floor(2.22 + 2) = 4 gives HighKey - 4; YOf is the reverse.
        /// </summary>
        private static int KeyAt(int y, SongTrack t) => Instruments.HighKey(t.Instrument) - (int)Math.Floor((y - _grid.Y) / _rowH + _scrollRow);
        private static float YOf(int key, SongTrack t) => _grid.Y + (Instruments.HighKey(t.Instrument) - key - _scrollRow) * _rowH;

        /// <summary>
        /// Lays out the ruler, key column, grid, velocity lane and overview for the current track,
        /// and stores _grid for the other methods.
        /// </summary>
        private static void DrawEditor(SpriteBatch sb, Rectangle area) {
            var track = Track;
            if (track == null) return;
            var ruler = new Rectangle(area.X + KeysW, area.Y, area.Width - KeysW, RulerH);
            var keys = new Rectangle(area.X, area.Y + RulerH, KeysW, area.Height - RulerH - VelocityH - OverviewH - 12);
            _grid = new Rectangle(area.X + KeysW, area.Y + RulerH, area.Width - KeysW, keys.Height);
            var velocity = new Rectangle(_grid.X, _grid.Bottom + 6, _grid.Width, VelocityH);

            var rows = Instruments.KeyCount(track.Instrument);
            // Row height tries to fit every row in the grid but stays within 12 to 28 pixels: 360
            // pixels over 25 rows gives 14.4.
            _rowH = Math.Max(12f, Math.Min(28f, (float)_grid.Height / rows));
            var visible = _grid.Height / _rowH;
            _scrollRow = MathHelper.Clamp(_scrollRow, 0, Math.Max(0, rows - visible));

            // The wheel is handled before drawing, so this frame already shows the new scroll.
            HandleWheel(area, rows, visible);

            DrawRuler(sb, ruler);
            DrawKeys(sb, keys, track);
            MusicPlayerWindow.BeginClip(sb, _grid);
            DrawGrid(sb, track);
            DrawNotes(sb, track);
            DrawPlayhead(sb, _grid);
            MusicPlayerWindow.EndClip(sb);
            DrawVelocity(sb, velocity, track);
            DrawOverview(sb, new Rectangle(_grid.X, velocity.Bottom + 6, _grid.Width, OverviewH));
            // Grid input runs last: the ruler, keys, velocity lane and overview clear Clicked when
            // they take a press, so the grid does not also place a note.
            HandleGridMouse(track);
        }

        /// <summary>
        /// Takes the wheel delta so nothing else also scrolls. Ctrl zooms by 1.2 per notch, within
        /// 0.15 to 48 pixels per tick, and keeps the tick under the mouse in place. Shift, rows
        /// that all fit, or a mouse outside the keys and grid scroll time: a delta of 120 is 60
        /// pixels, 10 ticks at 6 pixels per tick, toward the start when positive. Otherwise rows
        /// scroll by 2 per notch.
        /// </summary>
        private static void HandleWheel(Rectangle area, int count, float visibleRows) {
            if (MusicPlayerWindow.WheelDelta == 0 || !MusicPlayerWindow.MouseIn(area)) return;
            var delta = MusicPlayerWindow.WheelDelta;
            MusicPlayerWindow.WheelDelta = 0;
            var keys = Main.keyState;
            var ctrl = keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl);
            var shift = keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift);
            if (ctrl) {
                var anchor = TickAt(MusicPlayerWindow.MousePoint.X);
                _px = MathHelper.Clamp(_px * (delta > 0 ? 1.2f : 1 / 1.2f), 0.15f, 48f);
                _scrollTick = Math.Max(0, anchor - (MusicPlayerWindow.MousePoint.X - _grid.X) / _px);
            } else if (shift || count <= visibleRows + 0.01f || !MusicPlayerWindow.MouseIn(new Rectangle(_grid.X - KeysW, _grid.Y, _grid.Width + KeysW, _grid.Height))) {
                _scrollTick = Math.Max(0, _scrollTick - (delta / 120d) * 60 / _px);
            } else {
                _scrollRow = MathHelper.Clamp(_scrollRow - (delta / 120f) * 2, 0, Math.Max(0, count - visibleRows));
            }
        }

        private static void DrawRuler(SpriteBatch sb, Rectangle ruler) {
            MusicDrawing.Fill(sb, ruler, Back);
            var bar = Working.TicksPerBar;
            var beat = Working.TicksPerBeat;
            var start = _scrollTick;
            var end = TickAt(ruler.Right);
            // Bar numbers are drawn every N bars so labels are at least 40 pixels apart: 16-tick
            // bars at 1.5 pixels per tick are 24 pixels wide, ceil(40 / 24) = 2, so every second
            // bar is labeled. Numbers start at 1.
            var every = Math.Max(1, (int)Math.Ceiling(40 / (bar * _px)));
            for (var t = (int)(start / bar); t * bar <= end; t++) {
                var x = XOf(t * bar);
                if (x < ruler.X) continue;
                MusicDrawing.Fill(sb, new Rectangle(x, ruler.Y + 10, 1, ruler.Height - 10), Muted * 0.7f);
                if (t % every == 0) MusicDrawing.RawText(sb, (t + 1).ToString(), x + 3, ruler.Y + 2, Muted, 0.6f);
                // Beat ticks are drawn only when beats are more than 8 pixels apart.
                if (beat * _px > 8)
                    for (var k = 1; k < Working.BeatsPerBar; k++) {
                        var x2 = XOf(t * bar + k * beat);
                        if (x2 > ruler.X && x2 < ruler.Right) MusicDrawing.Fill(sb, new Rectangle(x2, ruler.Bottom - 6, 1, 6), Muted * 0.4f);
                    }
            }
            if (_loopEnd > _loopStart) {
                var x1 = Math.Max(ruler.X, XOf(_loopStart));
                var x2 = Math.Min(ruler.Right, XOf(_loopEnd));
                // The loop strip is green while looping is on, and grey when a region is kept but
                // off.
                if (x2 > x1) MusicDrawing.Fill(sb, new Rectangle(x1, ruler.Y, x2 - x1, 6), (_loop ? new Color(90, 220, 130) : Muted) * 0.75f);
            }
            var cx = XOf(_cursor);
            // The cursor marker is six rows narrowing from 11 pixels to 1.
            if (cx >= ruler.X && cx <= ruler.Right)
                for (var i = 0; i < 6; i++) MusicDrawing.Fill(sb, new Rectangle(cx - 5 + i, ruler.Bottom - 7 + i, 11 - i * 2, 1), Gold);

            if (MusicPlayerWindow.MouseIn(ruler)) {
                MusicDrawing.Hover("studio:ruler", "Click: move the cursor. Drag: mark the loop.");
                // A press starts a Seek; moving more than 6 pixels sideways turns it into a Loop
                // drag, which marks the rounded span between the press and the mouse and turns
                // looping on only when the span is not empty.
                if (MusicPlayerWindow.Clicked) {
                    MusicPlayerWindow.Clicked = false;
                    MusicPlayerWindow.StartSurfaceDrag();
                    _drag = Drag.Seek;
                    _dragFrom = MusicPlayerWindow.MousePoint;
                    _dragTick = Math.Max(0, TickAt(MusicPlayerWindow.MousePoint.X));
                }
            }
            if (_drag == Drag.Seek || _drag == Drag.Loop) {
                var here = Math.Max(0, TickAt(MusicPlayerWindow.MousePoint.X));
                if (_drag == Drag.Seek && Math.Abs(MusicPlayerWindow.MousePoint.X - _dragFrom.X) > 6) _drag = Drag.Loop;
                if (_drag == Drag.Loop) {
                    _loopStart = SnapRound(Math.Min(_dragTick, here));
                    _loopEnd = SnapRound(Math.Max(_dragTick, here));
                    _loop = _loopEnd > _loopStart;
                }
                // Releasing a plain click moves the cursor there, raw in Free mode and rounded
                // otherwise, and seeks the player when this song is current.
                if (!MusicPlayerWindow.MouseDown) {
                    if (_drag == Drag.Seek) {
                        _cursor = _snap == 7 ? _dragTick : SnapRound(_dragTick);
                        if (SongPlayer.IsCurrent(Working)) SongPlayer.Seek(_cursor);
                    }
                    _drag = Drag.None;
                }
            }
        }

        /// <summary>
        /// Draws key rows from the highest key down, skipping rows outside the column; black keys
        /// are 16 pixels shorter.
        /// </summary>
        private static void DrawKeys(SpriteBatch sb, Rectangle keys, SongTrack track) {
            MusicDrawing.Fill(sb, keys, Back);
            MusicPlayerWindow.BeginClip(sb, keys);
            var high = Instruments.HighKey(track.Instrument);
            var low = Instruments.LowKey(track.Instrument);
            var mouse = MusicPlayerWindow.MousePoint;
            for (var key = high; key >= low; key--) {
                var y = YOf(key, track);
                var row = new Rectangle(keys.X, (int)y, keys.Width, (int)Math.Ceiling(_rowH));
                if (row.Bottom < keys.Y || row.Y > keys.Bottom) continue;
                var black = Instruments.IsBlackKey(track.Instrument, key);
                var slot = SongPlayer.Slot(track.Instrument, key);
                var lit = slot >= 0 && slot < SongPlayer.KeyGlow.Length ? SongPlayer.KeyGlow[slot] : (track.Instrument == SongInstrument.Drums || track.Instrument == SongInstrument.Guitar ? 0f : 0f);
                var color = black ? new Color(40, 45, 72) : new Color(112, 122, 165);
                // Non-melodic rows alternate two shades by even and odd key instead of black and
                // white.
                if (!Instruments.Melodic(track.Instrument)) color = key % 2 == 0 ? new Color(48, 56, 96) : new Color(40, 46, 82);
                var hovered = row.Contains(mouse) && MusicPlayerWindow.MouseIn(keys);
                // Rows are tinted by the player's glow for this key's slot, plus 0.25 on hover,
                // capped at full tint.
                color = Color.Lerp(color, Instruments.Color(track.Instrument), Math.Min(1f, lit * 0.9f + (hovered ? 0.25f : 0)));
                MusicDrawing.Fill(sb, new Rectangle(row.X, row.Y, row.Width - (black ? 16 : 0), row.Height - 1), color);
                // Melodic rows are named only on C, unless rows are at least 16 pixels high;
                // non-melodic rows are always named.
                if (Instruments.Melodic(track.Instrument) ? Instruments.IsC(track.Instrument, key) || _rowH >= 16 : true) {
                    var name = Instruments.KeyName(track.Instrument, key);
                    var ink = black || !Instruments.Melodic(track.Instrument) ? new Color(205, 212, 235) : Color.White;
                    MusicDrawing.RawText(sb, name, row.X + 4, row.Y + (row.Height - 16) / 2f + 1, ink, Math.Min(0.62f, _rowH / 26f), keys.Width - 6);
                }
                // Clicking a key previews it at velocity 100.
                if (hovered && MusicPlayerWindow.Clicked) {
                    MusicPlayerWindow.Clicked = false;
                    SongPlayer.PreviewNote(track.Instrument, key, 100);
                }
            }
            MusicPlayerWindow.EndClip(sb);
        }

        /// <summary>
        /// Fills the grid with row shading, grid lines, the end-of-song shade, the loop tint, faint
        /// notes from other tracks and the cursor line.
        /// </summary>
        private static void DrawGrid(SpriteBatch sb, SongTrack track) {
            MusicDrawing.Fill(sb, _grid, new Color(18, 21, 42));
            // Rows.
            var high = Instruments.HighKey(track.Instrument);
            var low = Instruments.LowKey(track.Instrument);
            for (var key = high; key >= low; key--) {
                var y = (int)YOf(key, track);
                if (y + _rowH < _grid.Y || y > _grid.Bottom) continue;
                var shade = Instruments.IsBlackKey(track.Instrument, key) ? new Color(15, 18, 36) : new Color(24, 28, 54);
                if (!Instruments.Melodic(track.Instrument)) shade = key % 2 == 0 ? new Color(24, 28, 54) : new Color(19, 22, 44);
                MusicDrawing.Fill(sb, new Rectangle(_grid.X, y, _grid.Width, (int)Math.Ceiling(_rowH)), shade);
                MusicDrawing.Fill(sb, new Rectangle(_grid.X, y, _grid.Width, 1), Color.Black * (Instruments.IsC(track.Instrument, key) ? 0.6f : 0.25f));
            }
            // Lines.
            var bar = Working.TicksPerBar;
            var beat = Working.TicksPerBeat;
            var step = SnapTicks;
            var start = _scrollTick;
            var end = TickAt(_grid.Right);
            // Three tiers of lines: snap lines only when at least 6 pixels apart, beat lines at 4
            // or more, bar lines always, drawn in that order so bar lines end up on top.
            if (step * _px >= 6)
                for (var t = (long)Math.Ceiling(start / step) * step; t <= end; t += step)
                    MusicDrawing.Fill(sb, new Rectangle(XOf(t), _grid.Y, 1, _grid.Height), new Color(34, 40, 74) * 0.6f);
            if (beat * _px >= 4)
                for (var t = (long)Math.Ceiling(start / beat) * beat; t <= end; t += beat)
                    MusicDrawing.Fill(sb, new Rectangle(XOf(t), _grid.Y, 1, _grid.Height), new Color(46, 54, 98) * 0.8f);
            for (var t = (long)Math.Ceiling(start / bar) * bar; t <= end; t += bar)
                MusicDrawing.Fill(sb, new Rectangle(XOf(t), _grid.Y, 1, _grid.Height), new Color(80, 92, 150) * 0.85f);

            // Past the end of the song the grid is darkened.
            var songEnd = XOf(Working.LengthTicks);
            // Everything past LengthTicks is shaded.
            if (songEnd < _grid.Right) MusicDrawing.Fill(sb, new Rectangle(Math.Max(_grid.X, songEnd), _grid.Y, _grid.Right - Math.Max(_grid.X, songEnd), _grid.Height), Color.Black * 0.25f);
            if (_loopEnd > _loopStart && _loop) {
                var x1 = Math.Max(_grid.X, XOf(_loopStart));
                var x2 = Math.Min(_grid.Right, XOf(_loopEnd));
                if (x2 > x1) MusicDrawing.Fill(sb, new Rectangle(x1, _grid.Y, x2 - x1, _grid.Height), new Color(90, 220, 130) * 0.05f);
            }
            // Other tracks show up as faint marks.
            foreach (var other in Working.Tracks) {
                if (other == track || other.Muted) continue;
                if (Instruments.Melodic(other.Instrument) != Instruments.Melodic(track.Instrument)) continue;
                if (!Instruments.Melodic(track.Instrument) && other.Instrument != track.Instrument) continue;
                var faint = Instruments.Color(other.Instrument) * 0.28f;
                for (var i = other.FirstAtOrAfter((int)Math.Floor(start)); i < other.Notes.Count && other.Notes[i].Tick <= end; i++) {
                    var n = other.Notes[i];
                    var key = Instruments.Melodic(track.Instrument) ? n.Key + Instruments.BaseMidi(other.Instrument) - Instruments.BaseMidi(track.Instrument) : n.Key;
                    if (!Instruments.ValidKey(track.Instrument, key)) continue;
                    var y = (int)YOf(key, track);
                    var x = XOf(n.Tick);
                    MusicDrawing.Fill(sb, new Rectangle(x, y + (int)(_rowH * 0.35f), Math.Max(3, NoteWidth(other, n)), Math.Max(2, (int)(_rowH * 0.3f))), faint);
                }
            }

            // Thin gold line at the edit cursor when it is in view.
            if (_cursor >= start && _cursor <= end) MusicDrawing.Fill(sb, new Rectangle(XOf(_cursor), _grid.Y, 1, _grid.Height), Gold * 0.55f);
        }

        /// <summary>
        /// Sound length is converted to ticks and held at 0.9 of a snap step or more, then scaled
        /// by zoom and clamped to 6 to 420 pixels: 300 ms at 125 ms per tick is 2.4 ticks, above
        /// the 1.8 from step 2, so the note is 14 pixels at 6 pixels per tick. The 420 cap is why
        /// note scans start 420 pixels left of a point.
        /// </summary>
        private static int NoteWidth(SongTrack track, SongNote n) {
            var ms = Instruments.SoundLengthMs(track.Instrument, n.Key);
            return (int)MathHelper.Clamp((float)(Math.Max(ms / Working.TickMs, SnapTicks * 0.9) * _px), 6, 420);
        }

        /// <summary>
        /// Note rectangle one pixel in from the row top, with height at least 4.
        /// </summary>
        private static Rectangle NoteRect(SongTrack track, SongNote n) {
            var x = XOf(n.Tick);
            var y = (int)YOf(n.Key, track);
            return new Rectangle(x, y + 1, NoteWidth(track, n), Math.Max(4, (int)_rowH - 2));
        }

        /// <summary>
        /// While a Move drag runs, selected notes are drawn at the dragged offset; the track itself
        /// changes only on release.
        /// </summary>
        private static void DrawNotes(SpriteBatch sb, SongTrack track) {
            var color = Instruments.Color(track.Instrument);
            // Drawing starts 420 pixels left of the grid so notes that begin off-screen but reach
            // into view still appear.
            var start = TickAt(_grid.X - 420);
            var end = TickAt(_grid.Right);
            var dt = _drag == Drag.Move ? _moveTicks : 0;
            var dk = _drag == Drag.Move ? _moveKeys : 0;
            var playing = SongPlayer.IsCurrent(Working) ? SongPlayer.Position : -1;
            for (var i = track.FirstAtOrAfter((int)Math.Max(0, Math.Floor(start))); i < track.Notes.Count && track.Notes[i].Tick <= end; i++) {
                var stored = track.Notes[i];
                var n = stored;
                var selected = _selected.Contains(Id(stored));
                if (selected && (dt != 0 || dk != 0)) n = new SongNote(stored.Tick + dt, stored.Key + dk, stored.Velocity);
                var r = NoteRect(track, n);
                // Velocity from 0 to 100 blends the fill from 55% color to full, and the left edge
                // brightens with it.
                var v = n.Velocity / 100f;
                // A note is lit while the playhead is within 60% of its sound length, at least 2
                // ticks.
                var played = playing >= n.Tick && playing < n.Tick + Math.Max(2, Instruments.SoundLengthMs(track.Instrument, n.Key) / Working.TickMs * 0.6);
                var fill = Color.Lerp(color * 0.55f, color, v);
                if (played) fill = Color.Lerp(fill, Color.White, 0.45f);
                MusicDrawing.Fill(sb, r, Color.Black * 0.55f);
                MusicDrawing.Fill(sb, new Rectangle(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2), fill);
                MusicDrawing.Fill(sb, new Rectangle(r.X + 1, r.Y + 1, r.Width - 2, 1), Color.White * 0.35f);
                MusicDrawing.Fill(sb, new Rectangle(r.X + 1, r.Y + 1, 2, r.Height - 2), Color.White * (0.25f + 0.4f * v));
                if (selected) {
                    MusicDrawing.Fill(sb, new Rectangle(r.X, r.Y, r.Width, 1), Gold);
                    MusicDrawing.Fill(sb, new Rectangle(r.X, r.Bottom - 1, r.Width, 1), Gold);
                    MusicDrawing.Fill(sb, new Rectangle(r.X, r.Y, 1, r.Height), Gold);
                    MusicDrawing.Fill(sb, new Rectangle(r.Right - 1, r.Y, 1, r.Height), Gold);
                }
                // The key name is drawn only when the note is at least 30 by 14 pixels and zoom is
                // above 3.
                if (r.Height >= 14 && r.Width >= 30 && _px > 3) MusicDrawing.RawText(sb, Instruments.KeyName(track.Instrument, n.Key), r.X + 5, r.Y + (r.Height - 16) / 2f + 2, Color.White, Math.Min(0.55f, r.Height / 28f));
            }
            if (_drag == Drag.Box) {
                MusicDrawing.Fill(sb, _box, Gold * 0.12f);
                MusicDrawing.Fill(sb, new Rectangle(_box.X, _box.Y, _box.Width, 1), Gold * 0.8f);
                MusicDrawing.Fill(sb, new Rectangle(_box.X, _box.Bottom, _box.Width, 1), Gold * 0.8f);
                MusicDrawing.Fill(sb, new Rectangle(_box.X, _box.Y, 1, _box.Height), Gold * 0.8f);
                MusicDrawing.Fill(sb, new Rectangle(_box.Right, _box.Y, 1, _box.Height), Gold * 0.8f);
            }
        }

        /// <summary>
        /// The playhead appears only while this song is current and inside the grid.
        /// </summary>
        private static void DrawPlayhead(SpriteBatch sb, Rectangle grid) {
            if (!SongPlayer.IsCurrent(Working)) return;
            var x = XOf(SongPlayer.Position);
            if (x < grid.X || x > grid.Right) return;
            MusicDrawing.Fill(sb, new Rectangle(x - 2, grid.Y, 5, grid.Height), Color.White * 0.1f);
            MusicDrawing.Fill(sb, new Rectangle(x, grid.Y, 1, grid.Height), Color.White * 0.9f);
        }

        /// <summary>
        /// Scans from 420 pixels left of the point up to its tick and returns the last hit in list
        /// order, which is the note drawn last and so on top.
        /// </summary>
        private static SongNote? NoteAt(SongTrack track, Point p) {
            var start = TickAt(p.X - 420);
            SongNote? found = null;
            for (var i = track.FirstAtOrAfter((int)Math.Max(0, Math.Floor(start))); i < track.Notes.Count && track.Notes[i].Tick <= TickAt(p.X); i++) {
                var r = NoteRect(track, track.Notes[i]);
                if (r.Contains(p)) found = track.Notes[i];
            }
            return found;
        }

        // ---------------------------------------------------------------- drawing and erasing

        private static void HandleGridMouse(SongTrack track) {
            // Handles grid presses when no gesture is active, then advances the active Move, Box
            // or Erase gesture.
            var mouse = MusicPlayerWindow.MousePoint;
            var inside = MusicPlayerWindow.MouseIn(_grid);
            var keys = Main.keyState;
            var shift = keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift);
            var ctrl = keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl);

            if (inside && _drag == Drag.None) {
                var under = NoteAt(track, mouse);
                var key = KeyAt(mouse.Y, track);
                if (under.HasValue) {
                    var n = under.Value;
                    // The tooltip's bar number is 1-based: tick 40 with 16 ticks per bar gives bar
                    // 3.
                    MusicDrawing.Hover("studio:note", Instruments.KeyName(track.Instrument, n.Key) + "  ·  " + L10n.F("bar {0}", (n.Tick / Working.TicksPerBar) + 1) + "  ·  " + L10n.F("velocity {0}", n.Velocity));
                } else if (Instruments.ValidKey(track.Instrument, key)) MusicDrawing.Hover("studio:grid", null);

                // Each press is handled in one way and the method returns, so the gesture starts
                // updating on the next frame.
                if (MusicPlayerWindow.Clicked) {
                    MusicPlayerWindow.Clicked = false;
                    MusicPlayerWindow.StartSurfaceDrag();
                    _dragFrom = mouse;
                    // Shift on empty space starts a box selection; Shift on a note toggles it in
                    // the selection without moving it.
                    if (shift && under == null) {
                        _drag = Drag.Box;
                        _box = new Rectangle(mouse.X, mouse.Y, 0, 0);
                    } else if (under.HasValue) {
                        var n = under.Value;
                        if (shift) {
                            if (!_selected.Remove(Id(n))) _selected.Add(Id(n));
                            _drag = Drag.None;
                        } else {
                            // A plain click keeps an existing selection when the note is already
                            // in it, so a group can be dragged together.
                            if (!_selected.Contains(Id(n))) { _selected.Clear(); _selected.Add(Id(n)); }
                            // With Ctrl, Copy and then Paste at the selection's earliest tick puts
                            // each pasted note back on its own tick and key, where AddNote finds
                            // it already present; this records an undo step and fills the
                            // clipboard, and the copy itself is made on release through _copyDrag.
                            if (ctrl) { Copy(false); Paste(track.Notes.Where(x => _selected.Contains(Id(x))).Min(x => x.Tick)); }
                            _copyDrag = ctrl;
                            _drag = Drag.Move;
                            _dragTick = n.Tick;
                            _dragKey = n.Key;
                            _moveTicks = _moveKeys = 0;
                            SongPlayer.PreviewNote(track.Instrument, n.Key, n.Velocity);
                            _lastKey = n.Key;
                        }
                    } else if (Instruments.ValidKey(track.Instrument, key)) {
                        // On an empty valid row, a note goes at the floored snap tick with the
                        // velocity of the single selected note, or 100 otherwise, and a Move
                        // starts at once so the new note can be dragged.
                        var tick = Snap(TickAt(mouse.X));
                        Snapshot();
                        var velocity = _selected.Count == 1 ? track.Notes.Where(n => _selected.Contains(Id(n))).Select(n => n.Velocity).DefaultIfEmpty(100).First() : 100;
                        AddNote(track, tick, key, velocity);
                        var added = new SongNote(tick, key, velocity);
                        _selected.Clear();
                        _selected.Add(Id(added));
                        _drag = Drag.Move;
                        _dragTick = tick;
                        _dragKey = key;
                        _moveTicks = _moveKeys = 0;
                        SongPlayer.PreviewNote(track.Instrument, key, velocity);
                        _lastKey = key;
                    }
                    return;
                }
                // A right press starts an Erase stroke with one snapshot for the whole stroke,
                // because EraseAt takes none.
                if (MusicPlayerWindow.RightClicked) {
                    _drag = Drag.Erase;
                    Snapshot();
                    EraseAt(track, mouse);
                    return;
                }
            }

            switch (_drag) {
                case Drag.Move: {
                    var tick = TickAt(mouse.X);
                    // Free mode uses the raw tick delta, rounded. Otherwise the grabbed note's new
                    // start is snapped: with step 2, a note grabbed at 8 and a mouse move of 2.7
                    // ticks give SnapRound(10.7) = 10, so dt is 2.
                    var dt = _snap == 7 ? (int)Math.Round(tick - TickAt(_dragFrom.X)) : SnapRound(_dragTick + (tick - TickAt(_dragFrom.X))) - (int)_dragTick;
                    var dk = KeyAt(mouse.Y, track) - KeyAt(_dragFrom.Y, track);
                    var moved = track.Notes.Where(n => _selected.Contains(Id(n))).ToList();
                    if (moved.Count > 0) {
                        // dt is limited so the earliest note stops at tick 0, and dk so the
                        // highest and lowest selected notes stay within the instrument's keys.
                        if (moved.Any(n => n.Tick + dt < 0)) dt = -moved.Min(n => n.Tick);
                        var top = moved.Max(n => n.Key);
                        var bottom = moved.Min(n => n.Key);
                        dk = Math.Max(Instruments.LowKey(track.Instrument) - bottom, Math.Min(Instruments.HighKey(track.Instrument) - top, dk));
                    }
                    // The new pitch is previewed at velocity 80 only when the key offset changes
                    // and the pitch differs from the last one heard.
                    if (dk != _moveKeys && moved.Count > 0) {
                        var pitch = _dragKey + dk;
                        if (Instruments.ValidKey(track.Instrument, pitch) && pitch != _lastKey) {
                            SongPlayer.PreviewNote(track.Instrument, pitch, 80);
                            _lastKey = pitch;
                        }
                    }
                    _moveTicks = dt;
                    _moveKeys = dk;
                    // On release a real move is committed as one undo step: originals are removed
                    // unless this is a copy-drag, and the shifted notes are added and selected,
                    // merging with any note already on the same tick and key.
                    if (!MusicPlayerWindow.MouseDown) {
                        _drag = Drag.None;
                        if ((dt != 0 || dk != 0) && moved.Count > 0) {
                            Snapshot();
                            if (!_copyDrag) track.Notes.RemoveAll(n => _selected.Contains(Id(n)));
                            _selected.Clear();
                            foreach (var n in moved) {
                                var note = new SongNote(n.Tick + dt, n.Key + dk, n.Velocity);
                                AddNote(track, note.Tick, note.Key, note.Velocity);
                                _selected.Add(Id(note));
                            }
                        }
                        _moveTicks = _moveKeys = 0;
                        _copyDrag = false;
                    }
                    break;
                }
                case Drag.Box:
                    // The box is normalized so a drag in any direction has a positive size; on
                    // release, intersecting notes are added to the current selection.
                    _box = new Rectangle(Math.Min(_dragFrom.X, mouse.X), Math.Min(_dragFrom.Y, mouse.Y), Math.Abs(mouse.X - _dragFrom.X), Math.Abs(mouse.Y - _dragFrom.Y));
                    if (!MusicPlayerWindow.MouseDown) {
                        _drag = Drag.None;
                        foreach (var n in track.Notes) if (NoteRect(track, n).Intersects(_box)) _selected.Add(Id(n));
                    }
                    break;
                case Drag.Erase:
                    // Erasing continues while the right button is held.
                    if (MusicPlayerWindow.RightDown) EraseAt(track, mouse);
                    else _drag = Drag.None;
                    break;
            }
        }

        /// <summary>
        /// Removes the note under the point by its tick and key, drops it from the selection, and
        /// marks the song unsaved without a snapshot.
        /// </summary>
        private static void EraseAt(SongTrack track, Point p) {
            var hit = NoteAt(track, p);
            if (!hit.HasValue) return;
            var h = hit.Value;
            track.Notes.RemoveAll(n => n.Tick == h.Tick && n.Key == h.Key);
            _selected.Remove(Id(h));
            Dirty = true;
            Working.Touch();
        }

        // One bar per note: how loud it is, as high as the lane.
        private static void DrawVelocity(SpriteBatch sb, Rectangle area, SongTrack track) {
            MusicDrawing.Fill(sb, area, new Color(16, 19, 38));
            MusicDrawing.Fill(sb, new Rectangle(area.X - KeysW, area.Y, KeysW - 4, area.Height), Back);
            MusicDrawing.Text(sb, "Velocity", area.X - KeysW + 4, area.Y + 4, Muted, 0.55f);
            // Faint guides at quarter heights of the lane.
            for (var i = 1; i < 4; i++) MusicDrawing.Fill(sb, new Rectangle(area.X, area.Bottom - area.Height * i / 4, area.Width, 1), Color.White * 0.05f);
            MusicPlayerWindow.BeginClip(sb, area);
            var color = Instruments.Color(track.Instrument);
            var start = TickAt(area.X);
            var end = TickAt(area.Right);
            for (var i = track.FirstAtOrAfter((int)Math.Max(0, Math.Floor(start))); i < track.Notes.Count && track.Notes[i].Tick <= end; i++) {
                var n = track.Notes[i];
                var x = XOf(n.Tick);
                // Bar height is velocity over the lane height less 6: velocity 50 in a 64-pixel
                // lane gives 29 pixels. Bar width follows the snap spacing, from 2 to 6 pixels.
                var height = (int)((area.Height - 6) * n.Velocity / 100f);
                var selected = _selected.Contains(Id(n));
                var c = selected ? Gold : color;
                MusicDrawing.Fill(sb, new Rectangle(x, area.Bottom - 2 - height, Math.Max(2, Math.Min(6, (int)(_px * SnapTicks * 0.6f))), height), c * 0.85f);
                MusicDrawing.Fill(sb, new Rectangle(x - 1, area.Bottom - 4 - height, Math.Max(4, Math.Min(8, (int)(_px * SnapTicks * 0.6f) + 2)), 3), c);
            }
            MusicPlayerWindow.EndClip(sb);
            var mouse = MusicPlayerWindow.MousePoint;
            if (MusicPlayerWindow.MouseIn(area)) {
                MusicDrawing.Hover("studio:velocity", "Drag up or down to set how loud the notes are (selected notes all at once).");
                // A press starts a Velocity drag with one snapshot for the whole drag.
                if (MusicPlayerWindow.Clicked) {
                    MusicPlayerWindow.Clicked = false;
                    MusicPlayerWindow.StartSurfaceDrag();
                    _drag = Drag.Velocity;
                    Snapshot();
                }
            }
            if (_drag == Drag.Velocity) {
                if (!MusicPlayerWindow.MouseDown) { _drag = Drag.None; return; }
                // Velocity comes from the mouse height, from 1 to 100: 29 pixels above the base in
                // a 64-pixel lane (58 usable) gives 50.
                var velocity = (int)MathHelper.Clamp((area.Bottom - 2 - mouse.Y) / (float)(area.Height - 6) * 100, 1, 100);
                var tick = TickAt(mouse.X);
                var nearest = -1;
                var best = double.MaxValue;
                // Picks the note nearest the mouse tick within 12 pixels on each side; with none,
                // nothing changes this frame.
                for (var i = track.FirstAtOrAfter((int)Math.Max(0, Math.Floor(tick - 12f / _px))); i < track.Notes.Count && track.Notes[i].Tick <= tick + 12f / _px; i++) {
                    var d = Math.Abs(track.Notes[i].Tick - tick);
                    if (d < best) { best = d; nearest = i; }
                }
                if (nearest < 0) return;
                var at = track.Notes[nearest].Tick;
                // If that note is selected, every selected note takes the value; otherwise only
                // that note does. Notes are replaced with the same tick and key, so their Ids and
                // the selection do not change.
                var all = _selected.Contains(Id(track.Notes[nearest]));
                for (var i = 0; i < track.Notes.Count; i++) {
                    var n = track.Notes[i];
                    if ((all && _selected.Contains(Id(n))) || (!all && n.Tick == at && n.Key == track.Notes[nearest].Key))
                        track.Notes[i] = new SongNote(n.Tick, n.Key, velocity);
                }
                Dirty = true;
            }
        }

        // A miniature of the whole piece with where you are.
        private static void DrawOverview(SpriteBatch sb, Rectangle area) {
            // Draws a scaled view of the whole song with a gold frame around the visible span, and
            // dragging it moves the view.
            MusicDrawing.Fill(sb, new Rectangle(area.X - KeysW, area.Y, KeysW - 4, area.Height), Back);
            MusicDrawing.Text(sb, "Song", area.X - KeysW + 4, area.Y + 1, Muted, 0.55f);
            var visible = _grid.Width / _px;
            // The span covers at least the song length, four bars and the end of the current view,
            // so the view frame always fits in the strip.
            var total = Math.Max(Math.Max(Working.LengthTicks, Working.TicksPerBar * 4), _scrollTick + visible);
            var playhead = SongPlayer.IsCurrent(Working) ? SongPlayer.Position : _cursor;
            SongArt.Roll(sb, Working, area, 0, total, playhead, 1f);
            // The frame's position and width are proportional to ticks, with a width of at least 8
            // pixels.
            var vx = area.X + (int)(_scrollTick / total * area.Width);
            var vw = Math.Max(8, (int)(visible / total * area.Width));
            var window = new Rectangle(vx, area.Y, Math.Min(vw, area.Right - vx), area.Height);
            var hovered = MusicPlayerWindow.MouseIn(area);
            MusicDrawing.Fill(sb, window, Color.White * (hovered || _drag == Drag.Scroll ? 0.16f : 0.1f));
            MusicDrawing.Fill(sb, new Rectangle(window.X, window.Y, window.Width, 1), Gold * 0.8f);
            MusicDrawing.Fill(sb, new Rectangle(window.X, window.Bottom - 1, window.Width, 1), Gold * 0.8f);
            MusicDrawing.Fill(sb, new Rectangle(window.X, window.Y, 1, window.Height), Gold * 0.8f);
            MusicDrawing.Fill(sb, new Rectangle(window.Right - 1, window.Y, 1, window.Height), Gold * 0.8f);
            if (hovered) {
                MusicDrawing.Hover("studio:overview", "The whole song: drag to move along it (also the mouse wheel, Ctrl+wheel to zoom).");
                if (MusicPlayerWindow.Clicked) {
                    MusicPlayerWindow.Clicked = false;
                    MusicPlayerWindow.StartSurfaceDrag();
                    _drag = Drag.Scroll;
                    // A press inside the frame keeps the grab offset; a press outside centers the
                    // frame on the mouse.
                    _dragFrom = window.Contains(MusicPlayerWindow.MousePoint) ? new Point(MusicPlayerWindow.MousePoint.X - window.X, 0) : new Point(window.Width / 2, 0);
                }
            }
            if (_drag == Drag.Scroll) {
                if (!MusicPlayerWindow.MouseDown) { _drag = Drag.None; return; }
                // The view follows the mouse: in a 500-pixel strip spanning 1000 ticks, a mouse
                // 250 pixels in with a grab offset of 20 gives (230 / 500) × 1000 = 460. It is
                // clamped so at least half the view stays within the span.
                var want = (double)(MusicPlayerWindow.MousePoint.X - _dragFrom.X - area.X) / area.Width * total;
                _scrollTick = Math.Max(0, Math.Min(Math.Max(0, total - visible * 0.5), want));
            }
        }

        private static void DrawStatus(SpriteBatch sb, Rectangle r) {
            // Elapsed time is the player's position while this song is current, otherwise the
            // cursor, in ticks times TickMs.
            var now = (SongPlayer.IsCurrent(Working) ? SongPlayer.Position : _cursor) * Working.TickMs;
            var length = Working.DurationMs;
            MusicDrawing.RawText(sb, Song.Time(now) + " / " + Song.Time(length), r.X, r.Y + 3, Gold, 0.62f);
            // A live toast replaces the help text, which differs by whether the studio has focus;
            // the counts are right-aligned.
            var state = _toast != null && Main.GlobalTimeWrappedHourly < _toastUntil ? L10n.T(_toast)
                : L10n.T(_focused ? "Click: add  ·  Drag: move  ·  Right click: delete  ·  Shift+drag: select  ·  Wheel: move  ·  Ctrl+wheel: zoom  ·  Keys Z-M / Q-P play notes" : "Click inside the studio to use the keyboard.");
            MusicDrawing.RawText(sb, state, r.X + 110, r.Y + 3, Muted, 0.58f, r.Width - 300);
            var count = L10n.F("{0} notes", Working.NoteCount) + "  ·  " + (_selected.Count > 0 ? L10n.F("{0} selected", _selected.Count) : L10n.F("{0} tracks", Working.Tracks.Count));
            MusicDrawing.RawText(sb, count, r.Right - MusicDrawing.Measure(count, 0.58f) - 18, r.Y + 3, Muted, 0.58f);
        }

        /// <summary>
        /// Draws the corner grip and resizes by drag: the size is the mouse position minus the
        /// top-left corner plus 8, at least 720 by 440.
        /// </summary>
        private static void DrawResize(SpriteBatch sb, Rectangle r) {
            var handle = new Rectangle(r.Right - 16, r.Bottom - 16, 14, 14);
            for (var i = 0; i < 3; i++) {
                MusicDrawing.Fill(sb, new Rectangle(handle.Right - 4 - i * 4, handle.Bottom - 4, 2, 2), Muted * 0.8f);
                MusicDrawing.Fill(sb, new Rectangle(handle.Right - 4, handle.Bottom - 4 - i * 4, 2, 2), Muted * 0.8f);
            }
            if (MusicPlayerWindow.MouseIn(handle)) {
                MusicDrawing.Hover("studio:resize", "Drag to resize");
                if (MusicPlayerWindow.Clicked) { MusicPlayerWindow.Clicked = false; MusicPlayerWindow.StartSurfaceDrag(); _drag = Drag.Resize; }
            }
            if (_drag == Drag.Resize) {
                if (!MusicPlayerWindow.MouseDown) { _drag = Drag.None; return; }
                _width = Math.Max(720, MusicPlayerWindow.MousePoint.X - r.X + 8);
                _height = Math.Max(440, MusicPlayerWindow.MousePoint.Y - r.Y + 8);
                // The panel position is set to the current corner on each frame of the drag, so
                // the top-left stays in place while the size changes.
                _panel.Position = new Vector2(r.X, r.Y);
            }
        }
    }
}
