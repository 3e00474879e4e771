using System;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Songs;

namespace IxbeLia.Games
{
    /// <summary>
    /// The Tetris window's and Tetris Versus' theme: the first built-in song whose title starts
    /// with "Tetris", as Tetris art plays it, looping past its intro and speeding up with the
    /// level. It pauses while the game does; a new game starts it from the top, and a song the
    /// player picks elsewhere takes over until then.
    /// </summary>
    public static class TetrisMusic
    {
        [Setting("TetrisMusic")]
        public static bool Enabled = true;

        private const int Intro = 64, Outro = 8;

        /// <summary>Our own copy of the song, so SongPlayer plays it only while it is ours.</summary>
        private static Song _song;
        private static bool _wanted;

        /// <summary>The next playing frame starts the theme from its beginning.</summary>
        public static void Restart()
        {
            Stop();
            _wanted = true;
        }

        /// <summary>Every frame: plays while <paramref name="playing"/>, at the speed of <paramref name="level"/>.</summary>
        public static void Update(bool playing, int level)
        {
            // Another song took over, or the player stopped this one.
            if (_song != null && (SongPlayer.Song != _song || !SongPlayer.Playing))
                Forget();
            if (!Enabled)
            {
                Stop();
                _wanted = false;
                return;
            }
            if (!playing)
            {
                if (_song != null) SongPlayer.Pause();
                return;
            }
            if (_song == null && _wanted)
            {
                _wanted = false;
                SongEntry entry = SongLibrary.All.FirstOrDefault(e => e.BuiltIn && e.Song.Title.StartsWith("Tetris", StringComparison.OrdinalIgnoreCase));
                if (entry == null) return;
                _song = entry.Song.Clone();
                SongPlayer.Play(_song, 0);
            }
            if (_song == null) return;
            SongPlayer.Resume();
            // Songs of 96 ticks or less play through without loop bounds.
            if (_song.LengthTicks > 96)
            {
                SongPlayer.LoopStart = Intro;
                SongPlayer.LoopEnd = _song.LengthTicks - Outro;
            }
            // 5% faster a level from level 1, at most 50%: level 4 plays at 1.15.
            SongPlayer.Speed = 1f + 0.05f * Math.Min(10, Math.Max(0, level - 1));
        }

        private static void Stop()
        {
            if (_song != null && SongPlayer.Song == _song) SongPlayer.Stop();
            Forget();
        }

        private static void Forget()
        {
            if (_song != null) SongPlayer.Speed = 1f;
            _song = null;
        }
    }
}
