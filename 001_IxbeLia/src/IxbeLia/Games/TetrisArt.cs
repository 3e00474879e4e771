/*
 * Builds a 10×20 tetris well out of world tiles centred on the mouse cursor, then mirrors a
 * TetrisField game into those tiles. Command picks the well rectangle and calls Build, which
 * queues removal of everything inside it and a border of wall tiles through the shared WorldBlocks
 * queue. Update runs every frame: it sends that queue, and it only moves Building on to a ready
 * state once the queue has drained. While playing, it steps the field with a filtered keyboard
 * state, and Sync diffs the field against _placed so only changed cells are touched. The Tetris
 * song runs only during play, and its speed follows the level.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Terraria.ID;
using IxbeLia.Core;
using IxbeLia.Music;
using IxbeLia.Songs;

namespace IxbeLia.Games
{
    /// <summary>
    /// .tetrisart: build a tetris game out of placed blocks at the cursor, and play it by editing those same blocks.
    /// </summary>
    public static class TetrisArt
    {
        const int Cols = 10, Rows = 20;
        const ushort WallTile = 38;
        const short WallItem = 129;
        /// <summary>
        /// Indexed by piece kind: index 0 stands for an empty cell and has no item, and Sync uses
        /// want as the index for each placed cell.
        /// </summary>
        static readonly short[] Items = { 0, 1975, 1971, 1970, 1973, 1974, 1972, 1976, WallItem };
        /// <summary>
        /// Holds the kind this class last put in each well cell, row first; Sync compares against
        /// it instead of reading tiles back, so it must be cleared whenever the well is rebuilt.
        /// </summary>
        static readonly int[,] _placed = new int[Rows, Cols];
        static readonly WorldBlocks _blocks = new WorldBlocks();
        enum State { Off, Building, Playing, Over }
        static State _state = State.Off;
        static Rectangle _well;
        static TetrisField _field;
        static int _lines;
        static double _overAt;
        static KeyboardState _prevKeys;

        /// <summary>The Tetris song plays while you play (.tetrisart nomusic turns it off and back on), looping past its intro.</summary>
        [Setting("TetrisArtMusic")] public static bool Music = true;
        static Song _music;
        /// <summary>
        /// Loop bounds in song ticks: the loop runs from tick 64 to eight ticks before the end, and
        /// is applied only to songs longer than 96 ticks.
        /// </summary>
        const int MusicIntro = 64, MusicOutro = 8;
        /// <summary>True while the song playing is this game's own.</summary>
        public static bool OwnsMusic => _music != null && SongPlayer.Song == _music;

        public static bool Active => _state != State.Off;
        static double Now => GameArt.Now;

        internal static void Command(CommandContext command)
        {
            string rest = command.Rest.Trim().ToLowerInvariant();
            if (Main.gameMenu) return;
            // A bare ".tetrisart" stops the game while it is active; while it is off, the command
            // falls through and builds a new well.
            if (rest == "stop" || rest == "off" || (rest.Length == 0 && Active)) { Stop(false); return; }
            if (rest == "clear" || rest == "remove") { Stop(true); return; }
            if (rest == "nomusic" || rest == "music" || rest == "music off" || rest == "music on")
            {
                // "nomusic" and "music off" both set this to false; only "music" and "music on"
                // turn it on.
                Music = rest == "music" || rest == "music on";
                ClientSettings.Save();
                if (!Music) StopMusic();
                else if (_state == State.Playing) StartMusic();
                ClientChat.Info(Music ? "Tetris art: the Tetris song plays while you play (.tetrisart nomusic turns it off)." : "Tetris art: no music (.tetrisart music turns it back on).");
                return;
            }
            Point cell = Main.MouseWorld.ToTileCoordinates();
            // The cursor cell becomes the well's centre: a cursor at (500, 300) gives a well over
            // x 495..504 and y 290..309, with walls one tile outside that.
            var well = new Rectangle(cell.X - Cols / 2, cell.Y - Rows / 2, Cols, Rows);
            // Both corners of the walled area, one tile beyond the well, are checked with a margin
            // of Cols tiles, so no wall lands outside the world.
            if (!WorldGen.InWorld(well.X - 1, well.Y - 1, Cols) || !WorldGen.InWorld(well.Right, well.Bottom, Cols))
            { ClientChat.Error("Too close to the edge of the world."); return; }
            _well = well;
            Build();
            ClientChat.Info(Languages.L10n.F("Tetris art: building the well at the cursor ({0} blocks). Arrows move, rotate and drop; End drops at once, Right Shift holds. .tetrisart stops, .tetrisart clear removes it, .tetrisart nomusic turns the music off.", _blocks.Count));
        }
        static void Build()
        {
            _blocks.Clear();
            // Resetting the queue and _placed drops leftover work from an earlier well, so Sync
            // later starts from an empty grid.
            Array.Clear(_placed, 0, _placed.Length);
            _field = null;
            for (int y = _well.Y; y < _well.Bottom; y++)
                for (int x = _well.X; x < _well.Right; x++)
                    if (Main.tile[x, y] != null && Main.tile[x, y].active()) _blocks.Remove(x, y);
            // The side walls run one row past the top and bottom and so fill the corners; the top
            // and bottom rows then cover only the inner columns.
            for (int y = _well.Y - 1; y <= _well.Bottom; y++) { Wall(_well.X - 1, y); Wall(_well.Right, y); }
            for (int x = _well.X; x < _well.Right; x++) { Wall(x, _well.Y - 1); Wall(x, _well.Bottom); }
            _state = State.Building;
        }
        static void Wall(int x, int y)
        {
            Tile t = Main.tile[x, y];
            // A wall tile already in place is left alone, so rebuilding at the same spot queues
            // nothing for it.
            if (t != null && t.active() && t.type == WallTile) return;
            if (t != null && t.active()) _blocks.Remove(x, y);
            _blocks.Place(x, y, WallTile, WallItem);
        }
        static void Stop(bool remove)
        {
            // Stopping mid-game goes through GameOver, so the score is still submitted.
            if (_state == State.Playing) GameOver();
            StopMusic();
            _blocks.Clear();
            // With remove, only wall tiles in the frame and piece tiles inside the well are queued
            // for removal; other tiles are kept. A zero width means no well is on record.
            if (remove && _well.Width > 0)
            {
                for (int y = _well.Y - 1; y <= _well.Bottom; y++)
                    for (int x = _well.X - 1; x <= _well.Right; x++)
                    {
                        Tile t = Main.tile[x, y];
                        bool well = _well.Contains(x, y);
                        if (t != null && t.active() && (t.type == WallTile || (well && IsPiece(t.type)))) _blocks.Remove(x, y);
                    }
                _well = Rectangle.Empty;
                ClientChat.Info(Languages.L10n.F("Tetris art: removing it ({0} blocks).", _blocks.Count));
            }
            else ClientChat.Info("Tetris art: stopped. The blocks stay (.tetrisart clear removes them).");
            _state = State.Off;
            _field = null;
        }
        /// <summary>Whether a tile is one of the piece tiles.</summary>
        static bool IsPiece(ushort type)
        {
            for (int k = 1; k < Items.Length; k++)
                if (TetrisField.TileOf(k) == type) return true;
            return false;
        }
        static void NewGame()
        {
            _field = new TetrisField(Tetris.Speed);
            _field.Start();
            _lines = 0;
            _state = State.Playing;
            SoundEngine.PlaySound(10, -1, -1, 1, 1f, 0f);
            StartMusic();
        }
        /// <summary>Plays the first built-in song whose title starts with "Tetris", looping past its intro.</summary>
        static void StartMusic()
        {
            // The song is cloned, so OwnsMusic and KeepMusic compare by reference against this
            // game's own copy.
            StopMusic();
            if (!Music) return;
            SongEntry entry = SongLibrary.All.FirstOrDefault(e => e.BuiltIn && e.Song.Title.StartsWith("Tetris", StringComparison.OrdinalIgnoreCase));
            if (entry == null) return;
            _music = entry.Song.Clone();
            SongPlayer.Play(_music, 0);
            int len = _music.LengthTicks;
            if (len > 96)
            {
                SongPlayer.LoopStart = MusicIntro;
                SongPlayer.LoopEnd = len - MusicOutro;
            }
        }
        static void StopMusic()
        {
            if (_music != null && SongPlayer.Song == _music) { SongPlayer.Stop(); SongPlayer.Speed = 1f; }
            _music = null;
        }
        /// <summary>Every frame while playing — keeps the loop bounds and pitch pinned. A song selected elsewhere takes over; a new game restarts the Tetris song.</summary>
        static void KeepMusic()
        {
            if (_music == null) return;
            // If another song has taken over or playback has ended, the game gives up its claim
            // and resets the speed without restarting the song.
            if (SongPlayer.Song != _music || !SongPlayer.Playing) { _music = null; SongPlayer.Speed = 1f; return; }
            int len = _music.LengthTicks;
            if (len > 96)
            {
                SongPlayer.LoopStart = MusicIntro;
                SongPlayer.LoopEnd = len - MusicOutro;
            }
            // Speed rises 5% per level above 1, capped at Cols levels: level 4 gives 1.15, and
            // level 11 or higher gives 1.5.
            SongPlayer.Speed = 1f + 0.05f * Math.Min(Cols, Math.Max(0, (_field?.Level ?? 1) - 1));
        }
        static void GameOver()
        {
            StopMusic();
            _state = State.Over;
            _overAt = Now;
            int score = _field?.Score ?? 0;
            // A true result from Scores.Submit plays the achievement sound; otherwise a plainer
            // sound plays.
            if (Scores.Submit(1, score)) SoundEngine.PlaySound(SoundID.AchievementComplete);
            else SoundEngine.PlaySound(5, -1, -1, 1, 1f, 0f);
            ClientChat.Info(Languages.L10n.F("Tetris art: game over, {0} points, {1} lines. An arrow key plays again.", (_field?.Score ?? 0).ToString("N0"), _field?.Lines ?? 0));
        }
        /// <summary>Only the game's own keys are passed on; everything else the player is holding is left out.</summary>
        static KeyboardState GameKeys(KeyboardState keys)
        {
            // Arrows pass through as themselves; End, Right Control and NumPad0 are reported as
            // Space, and Right Shift and PageDown as C. Any other held key never reaches the
            // field.
            System.Collections.Generic.List<Keys> pressed = new System.Collections.Generic.List<Keys>();
            foreach (Keys k in new[] { Keys.Left, Keys.Right, Keys.Up, Keys.Down })
                if (keys.IsKeyDown(k)) pressed.Add(k);
            if (keys.IsKeyDown(Keys.End) || keys.IsKeyDown(Keys.RightControl) || keys.IsKeyDown(Keys.NumPad0)) pressed.Add(Keys.Space);
            if (keys.IsKeyDown(Keys.RightShift) || keys.IsKeyDown(Keys.PageDown)) pressed.Add(Keys.C);
            return new KeyboardState(pressed.ToArray());
        }
        public static void Update()
        {
            // On the menu, the game state is dropped without queuing any tile changes.
            if (Main.gameMenu) { if (_music != null) StopMusic(); _state = State.Off; _blocks.Clear(); _field = null; _well = Rectangle.Empty; return; }
            // Send runs in every state, so removals queued by Stop still go out after the game is
            // off.
            _blocks.Send();
            if (_state == State.Off) return;
            bool focus = Main.hasFocus && !Main.drawingPlayerChat && !Main.editSign && !Main.editChest;
            KeyboardState keys = focus ? GameKeys(Main.keyState) : default;
            // True only on the frame a game key goes down while none were down the frame before.
            bool tap = keys.GetPressedKeys().Length > 0 && _prevKeys.GetPressedKeys().Length == 0;
            if (_state == State.Building)
            {
                // Building ends when the queue is empty; setting _overAt ten seconds back skips
                // the one-second wait, so the first arrow press starts a game.
                if (_blocks.Count == 0) { ClientChat.Info("Tetris art: ready! An arrow key starts."); _state = State.Over; _overAt = Now - 10; }
            }
            else if (_state == State.Over)
            {
                // The one-second wait keeps a press made right at game over from starting the next
                // game at once.
                if (tap && Now - _overAt > 1) NewGame();
            }
            else if (!_blocks.Frozen)
            {
                _field.Step(keys, _prevKeys, focus);
                if (_field.Lines > _lines)
                {
                    // Line clears show in combat text.
                    CombatText.NewText(new Rectangle(_well.X * 16, _well.Y * 16, _well.Width * 16, 16), new Color(140, 220, 255), "+" + (_field.Lines - _lines) + " " + Languages.L10n.T("lines"));
                    _lines = _field.Lines;
                }
                if (_field.Over) GameOver();
            }
            _prevKeys = keys;
            KeepMusic();
            Sync();
        }
        static void Sync()
        {
            if (_field == null || _blocks.Count > 0) return; // still building
            int[,] grid = _field.VisibleKinds();
            for (int y = Rows - 1; y >= 0; y--)
                for (int x = 0; x < Cols; x++)
                {
                    int want = grid[y, x];
                    // An unchanged cell costs nothing; a changed one has its old tile removed,
                    // then the tile and item of the new kind placed, and _placed is updated right
                    // away.
                    if (want == _placed[y, x]) continue;
                    int tx = _well.X + x, ty = _well.Y + y;
                    if (_placed[y, x] != 0) _blocks.Remove(tx, ty);
                    if (want != 0) _blocks.Place(tx, ty, TetrisField.TileOf(want), Items[want]);
                    _placed[y, x] = want;
                }
        }
    }
}
