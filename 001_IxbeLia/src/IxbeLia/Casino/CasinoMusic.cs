using System;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Terraria;

namespace IxbeLia.Casino
{
    /// <summary>Background theme that loops while the casino window is open and fades in and out
    /// with it.</summary>
    internal static class CasinoMusic
    {
        /// <summary>Saved setting: off and the casino is silent.</summary>
        [Setting("CasinoMusic")]
        public static bool Enabled = true;

        private const string Resource = "IxbeLia.Assets.CasinoMusic.ogg";

        /// <summary>Sample positions the clip loops between.</summary>
        private const long LoopStart = 3402428L, LoopEnd = 4706461L;

        /// <summary>
        /// A fade-in takes 60 frames; a fade-out takes 40.
        /// </summary>
        private const float FadeIn = 1f / 60f;
        private const float FadeOut = 0.025f;

        private static byte[] _ogg;
        private static AudioPlayer _player;
        private static float _fade;

        /// <summary>Set once decoding or playback has failed; the music is not tried again.</summary>
        private static bool _failed;

        private static bool _hooked;

        public static bool Playing { get { return _player != null && _fade > 0f; } }

        /// <summary>Called once a frame with whether the casino window is open.</summary>
        public static void Update(bool open)
        {
            Hook();
            // Yields to other music unless that music is paused, so the theme never plays over a
            // song.
            var speaking = open && Enabled && !_failed
                && Main.musicVolume > 0f
                && (!MusicPlayer.HasSong || MusicPlayer.IsPaused);

            // Fade in and out rather than clicking on and off.
            _fade = MathHelper.Clamp(_fade + (speaking ? FadeIn : -FadeOut), 0f, 1f);

            // The player is kept until the fade reaches zero, so closing the window fades out
            // rather than cutting off.
            if (!speaking && _fade <= 0f)
            {
                Stop();
                return;
            }
            if (_player == null)
            {
                // Never start a player only to fade it out.
                if (!speaking) return;
                Start();
                // Start may fail and leave no player; _failed then blocks further tries.
                if (_player == null) return;
            }
            _player.Volume = Loudness(Main.musicVolume) * _fade;
        }

        private static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            MediaFocus.CasinoPlaying = () => Playing;
        }

        /// <summary>Maps the music slider to a gain.</summary>
        private static float Loudness(float volume)
        {
            // The formula never reaches zero, so silence is returned directly.
            if (volume <= 0f) return 0f;
            // Volume 1 gives sqrt(10^(-5.94/20)) ≈ 0.71; volume 0.5 gives about 0.29.
            return (float)Math.Sqrt(Math.Pow(10, (31d * volume - 25d - 11.94) / 20));
        }

        private static void Start()
        {
            try
            {
                // The resource is read once and reused on every restart.
                if (_ogg == null)
                    using (Stream s = typeof(CasinoMusic).Assembly.GetManifestResourceStream(Resource))
                    using (MemoryStream m = new MemoryStream())
                    {
                        s.CopyTo(m);
                        _ogg = m.ToArray();
                    }
                var player = new AudioPlayer(new LoopedVorbis(_ogg, LoopStart, LoopEnd), 0f);
                player.Failed += error =>
                {
                    _failed = true;
                    ClientLog.LogException(new Exception("Casino music: " + error));
                };
                _player = player;
                player.Start();
            }
            catch (Exception e)
            {
                _failed = true;
                _player = null;
                ClientLog.LogException(e);
            }
        }

        private static void Stop()
        {
            var p = _player;
            _player = null;
            if (p != null) p.Stop();
        }
    }
}
