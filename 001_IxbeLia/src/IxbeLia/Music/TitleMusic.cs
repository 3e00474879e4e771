using System;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Menu;
using Microsoft.Xna.Framework.Audio;
using Terraria;
using Terraria.Audio;

namespace IxbeLia.Music
{
    /// <summary>
    /// Replaces the vanilla main menu track with the client's OGG one, and gives the original back the moment anything else needs the slot.
    /// Only the menu slot is ever touched.
    /// </summary>
    public static class TitleMusic
    {
        /// <summary>The track Terraria plays on the main menu.</summary>
        public const int Slot = 51;

        private const string Resource = "IxbeLia.Assets.TitleMusic.ogg";

        private static IAudioTrack _ours;
        private static IAudioTrack _original;
        private static bool _failed;

        /// <summary>True while our track is the one assigned to the menu slot.</summary>
        public static bool Active
        {
            get
            {
                var legacy = Main.audioSystem as LegacyAudioSystem;
                return _ours != null && legacy != null && legacy.AudioTracks != null && legacy.AudioTracks[Slot] == _ours;
            }
        }
        public static void Update()
        {
            // Does nothing after a failure, with a non-legacy audio system, or before the game has
            // put a track in the slot.
            if (_failed || !(Main.audioSystem is LegacyAudioSystem legacy) || legacy.AudioTracks == null || legacy.AudioTracks[Slot] == null)
                return;
            // Off the menu our track keeps the slot until it stops by itself, so leaving the menu
            // does not cut it off mid-song.
            bool wanted = ClientLogo.Enabled && (Main.gameMenu || (Active && (_ours.IsPlaying || !_ours.IsStopped)));

            if (wanted == Active)
                return;

            try
            {
                if (wanted)
                {
                    if (_ours == null)
                        _ours = Create();
                    // The occupant is saved only when swapping ours in, so _original holds the
                    // game's track and never ours.
                    _original = legacy.AudioTracks[Slot];
                    Put(legacy, _ours);
                }
                else
                {
                    Put(legacy, _original);
                    _original = null;
                }
            }
            catch (Exception ex)
            {
                // Any error turns the swap off for the rest of the session, leaving the slot as it
                // is.
                _failed = true;
                ClientLog.LogException(ex);
            }
        }

        public static void BeforeSources(LegacyAudioSystem audio)
        {
            // Before the sources are rebuilt, the original track goes back into the slot.
            if (_original != null && _ours != null && audio.AudioTracks[Slot] == _ours)
                Put(audio, _original);
            // Cleared even when the slot no longer holds our track, so the next swap saves
            // whatever is there then.
            _original = null;
        }

        private static void Put(LegacyAudioSystem audio, IAudioTrack track)
        {
            IAudioTrack current = audio.AudioTracks[Slot];
            // Whatever sits in the slot is stopped first so it does not keep playing after nothing
            // refers to it.
            if (current != null && (current.IsPlaying || !current.IsStopped))
                current.Stop(AudioStopOptions.Immediate);
            audio.AudioTracks[Slot] = track;
        }

        private static IAudioTrack Create()
        {
            byte[] ogg;
            // The OGG is read into memory once; every call of the factory decodes a new
            // LoopedVorbis from the same bytes.
            using (Stream stream = typeof(TitleMusic).Assembly.GetManifestResourceStream(Resource))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                ogg = memory.ToArray();
                return new StreamedTrack(() => new LoopedVorbis(ogg, -1, 0));
            }
        }
    }
}
