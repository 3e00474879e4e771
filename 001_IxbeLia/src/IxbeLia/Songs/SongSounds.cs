using System;
using IxbeLia.Core;
using Microsoft.Xna.Framework.Audio;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Songs;

/// <summary>
/// Plays instrument notes. Melodic instruments set Terraria's music pitch before
/// playing their sound; drums and guitar play one-shot sounds chosen by key.
/// </summary>
public static class SongSounds
{
    /// <summary>
    /// Sounds the note through the local player's own instrument use, so other players hear
    /// it too. On a server or in the menu it falls back to the plain play.
    /// </summary>
    public static void PlayAsOthers(SongInstrument instrument, int key)
    {
        Player me = Main.LocalPlayer;
        // Without a local player in a world there is no instrument use to share, so the note plays
        // locally at full volume, centred.
        if (Main.dedServ || me == null || Main.gameMenu) { Play(instrument, key, 1f, 0); return; }
        try
        {
            float pitch = SongPerformer.Sent(instrument, key);
            switch (instrument)
            {
                case SongInstrument.Drums: me.PlayDrums(pitch); break;
                case SongInstrument.Guitar: me.PlayGuitarChord(pitch); break;
                default:
                    // The pitch is set just before the sound that plays at it. Each note
                    // overwrites it.
                    Main.musicPitch = pitch;
                    SoundEngine.PlaySound(instrument == SongInstrument.Axe ? SoundID.Item47
                        : instrument == SongInstrument.Bell ? SoundID.Item35 : SoundID.Item26,
                        me.position, 0f, 1f);
                    break;
            }
        }
        catch (Exception e) { ClientLog.LogOnce(e); }
    }

    public static void Play(SongInstrument instrument, int key, float volume, float pan)
    {
        // Near-silent notes, such as those from a track at volume zero, are skipped entirely.
        if (Main.dedServ || volume <= 0.001f) return;
        try
        {
            SoundEffectInstance inst;
            if (instrument == SongInstrument.Drums)
            {
                inst = SoundEngine.PlaySound(Instruments.DrumSound(key), -1, -1, 1, volume, 0f);
            }
            else if (instrument == SongInstrument.Guitar)
            {
                // A guitar note picks one of the chord sounds by its key.
                int band = Math.Max(0, Math.Min(5, key));
                // Keys outside 0-5 take the nearest end chord.
                inst = SoundEngine.PlaySound(Instruments.ChordSounds[band], -1, -1, 1, volume, 0f);
            }
            else
            {
                Main.musicPitch = Instruments.Value(instrument, key);
                inst = SoundEngine.PlaySound(instrument == SongInstrument.Axe ? SoundID.Item47
                    : instrument == SongInstrument.Bell ? SoundID.Item35 : SoundID.Item26,
                    -1, -1, 0f, volume);
            }

            // Pan is set only when it is noticeably off centre, and only if a sound instance came
            // back.
            if (inst != null && Math.Abs(pan) > 0.01f)
                inst.Pan = Math.Max(-1f, Math.Min(1f, pan));
        }
        catch (Exception e) { ClientLog.LogOnce(e); }
    }
}
