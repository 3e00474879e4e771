/*
 * Plays a song through AudioPlayer behind Terraria's IAudioTrack interface. _state records what
 * the game asked for, and _player exists only while a song is open. Play opens a player lazily,
 * Stop and Dispose close it, and Pause and Resume forward to it. The audio comes either from a
 * file path or from a factory that builds a fresh IPcmSource for each opening. Looping relies on
 * the game calling Update: the player's Finished event only sets _ended, and Update then reopens
 * the song if _state is still Playing.
 */
using System;
using IxbeLia.Core;
using Microsoft.Xna.Framework.Audio;
using Terraria.Audio;

namespace IxbeLia.Music
{
    /// <summary>
    /// An <see cref="IAudioTrack"/> that can be handed to Terraria in place of one of its own tracks:
    /// the song plays when the game says so. The audio is decoded and played by <see cref="AudioPlayer"/>.
    /// </summary>
    public sealed class StreamedTrack : IAudioTrack, IDisposable
    {
        private enum State { Stopped, Playing, Paused }

        private readonly string _path;
        private readonly Func<IPcmSource> _source;
        private AudioPlayer _player;
        private State _state;
        private float _volume;
        /// <summary>
        /// Set from the player's Finished handler and read by Update, hence volatile.
        /// </summary>
        private volatile bool _ended;
        private bool _failed;

        public StreamedTrack(string path) { _path = path; }

        public StreamedTrack(Func<IPcmSource> source) { _source = source; }

        public bool IsPlaying => _state == State.Playing;
        public bool IsStopped => _state == State.Stopped;
        public bool IsPaused => _state == State.Paused;

        public void Play()
        {
            // The state is set first, so a Play on a track that once failed still reports
            // IsPlaying even though Open returns without a player.
            _state = State.Playing;
            if (_player == null)
                Open();
            else
                _player.Resume();
        }

        public void Stop(AudioStopOptions options)
        {
            _state = State.Stopped;
            Close();
        }

        public void Pause()
        {
            if (_state == State.Playing)
            {
                _state = State.Paused;
                _player?.Pause();
            }
        }

        public void Resume()
        {
            if (_state == State.Paused)
            {
                _state = State.Playing;
                _player?.Resume();
            }
        }

        public void Reuse()
        {
            // A factory-built source is rebuilt from scratch and restarted only while playing. A
            // path-based track just seeks its open player back to the start and stays closed if
            // none is open.
            if (_source != null)
            {
                Close();
                if (_state == State.Playing) Open();
            }
            else if (_player != null)
            {
                _player.Seek(TimeSpan.Zero);
            }
        }

        public void SetVariable(string variableName, float value)
        {
            if (variableName != "Volume")
                return;
            // Maps the game's 0..1 value onto a power-of-ten curve: 1 gives sqrt(10^(-5.94/20)) ≈
            // 0.71, and 0.5 gives sqrt(10^(-21.44/20)) ≈ 0.29. The curve never reaches zero, hence
            // the explicit 0 below.
            _volume = (float) Math.Sqrt(Math.Pow(10.0, (31.0 * value - 25.0 - 11.94) / 20.0));
            if (value <= 0f)
                _volume = 0f;
            // With no open player the value is only stored, and Open passes it to the next
            // AudioPlayer.
            if (_player != null)
                _player.Volume = _volume;
        }

        /// <summary>Starts the song again once the player has reached its end.</summary>
        public void Update()
        {
            if (_ended)
            {
                _ended = false;
                Close();
                if (_state == State.Playing)
                    Open();
            }
        }

        private void Open()
        {
            // A file that failed once is not decoded over and over again.
            if (_failed)
                return;
            var player = _source != null
                ? new AudioPlayer(_source(), _volume)
                : new AudioPlayer(_path, _volume);
            // The next Update sees this flag, closes the finished player and opens a new one if
            // the track should still be playing, which makes the song loop.
            player.Finished += () => _ended = true;
            // After one failure _failed stays set for the life of this track, so later Play and
            // Update calls open nothing.
            player.Failed += error =>
            {
                _failed = true;
                ClientLog.LogException(new Exception("Title music: " + error));
            };
            _player = player;
            player.Start();
        }

        private void Close()
        {
            // The field is cleared before Stop, so the track counts as closed whatever Stop does.
            AudioPlayer player = _player;
            _player = null;
            player?.Stop();
        }

        public void Dispose()
        {
            _state = State.Stopped;
            Close();
        }
    }
}
