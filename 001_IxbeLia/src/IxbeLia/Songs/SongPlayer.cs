using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeLia.Core;

namespace IxbeLia.Songs;

public static class SongPlayer
{
    public static Song Song { get; private set; }
    public static SongEntry Entry { get; private set; }
    public static bool Playing { get; private set; }
    public static bool Paused { get; private set; }

    [Setting("SongVolume", Min = 0, Max = 1)]
    public static float Volume = 0.85f;
    [Setting("SongRepeat")]
    public static int RepeatMode;
    [Setting("SongShuffle")]
    public static bool Shuffle;
    /// <summary>Plays the notes through the local player's own instruments, so other players hear them too.</summary>
    [Setting("SongHearAsOthers")]
    public static bool HearAsOthers;
    /// <summary>Decides whether the game's own music is turned down while a song plays.</summary>
    [Setting("SongQuietMusic")]
    public static bool QuietMusic = true;
    public static float GameMusicScale { get; private set; } = 1f;
    public static float Speed = 1f;

    /// <summary>The A-B selection that is looped while playing; -1 when unset.</summary>
    public static int LoopStart = -1, LoopEnd = -1;
    public static int Transpose;
    public static bool Previewing;

    private static double _position; // ticks
    private static readonly Stopwatch _clock = Stopwatch.StartNew();
    private static double _lastMs;

    private static double _heardMs;
    private static bool _counted;

    /// <summary>The two glow buffers: every key's, and every instrument's. Played notes light
    /// them and they fade each update.</summary>
    public static readonly float[] KeyGlow = new float[64];
    public static readonly float[] InstrumentGlow = new float[5];

    /// <summary>
    /// Runs every update, playing or not. Glows keep fading, the music scale keeps easing, and the
    /// clock mark moves on, so idle time is never fed to Step later.
    /// </summary>
    public static void Update()
    {
        for (int k = 0; k < KeyGlow.Length; k++) KeyGlow[k] *= 0.86f;
        for (int k = 0; k < InstrumentGlow.Length; k++) InstrumentGlow[k] *= 0.88f;
        // The game's music fades down while a song plays, if QuietMusic is on.
        float scale = QuietMusic && Playing && !Paused ? 0.2f : 1f;
        // Eases by 6% of the gap each update, so the music dips toward 0.2 and recovers over many
        // frames instead of jumping.
        GameMusicScale += (scale - GameMusicScale) * 0.06f;

        double now = _clock.Elapsed.TotalMilliseconds;
        double elapsed = now - _lastMs;
        _lastMs = now;
        if (!Playing || Paused || Song == null) return;
        try
        {
            // A long hitch is capped at 250 ms for both playing and counting, so one frame cannot
            // sweep through a large stretch of the song.
            Step(Math.Min(elapsed, 250));
            CountListen(Math.Min(elapsed, 250));
        }
        catch (Exception e) { ClientLog.LogOnce(e); }
    }

    /// <summary>A play counts once it has been heard for half the song or twenty seconds
    /// of it, whichever comes first.</summary>
    private static void CountListen(double elapsedMs)
    {
        // Plays started from a bare Song or as a preview never count. _counted keeps a start to a
        // single count.
        if (_counted || Entry == null || Previewing || Song == null) return;
        _heardMs += elapsedMs;
        // For example, a 30 s song counts at 15 s, and a three-minute song counts at 20 s.
        if (_heardMs >= Math.Min(20000.0, Song.DurationMs * 0.5))
        {
            _counted = true;
            SongLibrary.CountPlay(Entry);
        }
    }

    private static void Step(double elapsedMs)
    {
        Song song = Song;
        double tickMs = song.TickMs;
        double prev = _position;
        // Speed is floored at 0.1, so a zero or negative value still moves forward. For example,
        // 16 ms at speed 1 with 5 ms ticks advances 3.2 ticks.
        double target = prev + elapsedMs * Math.Max(0.1f, Speed) / tickMs;
        int length = song.LengthTicks;

        // A loop applies only when both points are set and in order. Its end is clamped to the
        // song length, and is at least 1.
        bool looping = LoopEnd > LoopStart && LoopStart >= 0;
        int end = looping ? Math.Min(LoopEnd, Math.Max(1, length)) : length;

        if (target >= end)
        {
            Fire(song, prev, end);
            if (looping)
            {
                // Carry the leftover time into the next pass.
                double over = target - end;
                // The carry is capped at one loop length, so a step wraps at most once. For
                // example, with a loop of 100-200 and a target of 230, notes up to 200 fire, then
                // 100 to 130, and play goes on from 130.
                _position = LoopStart + Math.Min(over, Math.Max(0, end - LoopStart));
                Fire(song, LoopStart, _position);
            }
            else
            {
                // The position stays at the end, and Finished decides whether to rewind, move on
                // or stop.
                _position = end;
                Finished();
            }
        }
        else
        {
            Fire(song, prev, target);
            _position = target;
        }
    }

    private static void Finished()
    {
        // Repeat One rewinds in place and keeps Entry, the loop points and the play count. Next
        // starts afresh through Start.
        switch (Repeat)
        {
            case SongRepeat.One:
                _position = 0;
                _lastMs = _clock.Elapsed.TotalMilliseconds;
                break;
            case SongRepeat.All:
                Next(true);
                break;
            default:
                Stop();
                break;
        }
    }

    private static void Fire(Song song, double from, double to)
    {
        // The window is [ceil(from), ceil(to)), so consecutive steps meet with no gap or overlap.
        // For example, 3.2 to 6.4 covers ticks 4-6, and the next step starts at 7.
        int lo = (int)Math.Ceiling(from);
        int hi = (int)Math.Ceiling(to);
        // A note exactly at tick 0 would be missed by a half-open window.
        if (from <= 0) lo = 0;
        if (hi <= lo) return;

        // Once any track is soloed, only soloed tracks sound. A muted track stays silent even when
        // soloed.
        bool anySolo = song.Tracks.Any(t => t.Solo);
        int length = Math.Max(1, song.LengthTicks);

        // Everything that has to sound this step, gathered first: a song written for
        // several instruments has to play as one chord, not as each one finishing
        // before the next begins.
        List<(SongTrack track, SongNote note)> hits = null;
        foreach (SongTrack track in song.Tracks)
        {
            if (track.Muted) continue;
            if (anySolo && !track.Solo) continue;
            if (track.Notes.Count == 0) continue;

            if (!track.Loop)
            {
                Collect(track, lo, hi, ref hits);
                continue;
            }

            // A looping track repeats for the whole song, not just its own span: a
            // Length shorter than the song would otherwise leave the tail silent.
            int span = Math.Max(1, track.Length);
            // Each repetition maps the window into the track's own ticks. For example, with a span
            // of 16 and a window of 30-40, rep 1 takes 14-16 and rep 2 takes 0-8. Repetitions stop
            // at the song length.
            for (int rep = lo / span; rep * span < hi && rep * span < length; rep++)
            {
                int repLo = Math.Max(lo - rep * span, 0);
                int repHi = Math.Min(hi - rep * span, span);
                Collect(track, repLo, repHi, ref hits);
            }
        }
        // Null means no note fell in the window, and the performer frame is then never opened.
        if (hits == null) return;

        SongPerformer.BeginFrame();
        foreach ((SongTrack track, SongNote note) in hits) Emit(track, note);
        SongPerformer.EndFrame();
    }

    private static void Collect(SongTrack track, int lo, int hi, ref List<(SongTrack, SongNote)> hits)
    {
        List<SongNote> notes = track.Notes;
        // Stopping at the first note at or past hi assumes Notes are ordered by Tick.
        for (int i = track.FirstAtOrAfter(lo); i < notes.Count && notes[i].Tick < hi; i++)
            (hits ??= new List<(SongTrack, SongNote)>()).Add((track, notes[i]));
    }

    private static void Emit(SongTrack track, SongNote note)
    {
        int key = note.Key;
        // Only melodic keys shift. Drum and guitar keys pick sounds, so shifting them would change
        // the sound rather than the pitch.
        if (Transpose != 0 && Instruments.Melodic(track.Instrument))
            key = SongFormat.Fold(key + Transpose);

        // Velocity 100 is full strength. For example, Volume 0.85, track volume 1 and velocity 80
        // give 0.68.
        float vel = note.Velocity / 100f;
        float vol = Volume * track.Volume * vel;

        if (HearAsOthers)
            SongSounds.PlayAsOthers(track.Instrument, key);
        else
            SongSounds.Play(track.Instrument, key, vol, track.Pan);

        SongPerformer.Note(track.Instrument, key);
        Glow(track.Instrument, key, vel);
        // Listeners get a new note carrying the transposed key, not the stored one.
        NotePlayed?.Invoke(track, new SongNote(note.Tick, key, note.Velocity), vel);
    }

    /// <summary>A part lights its own instrument's pad, and -- for the melody -- its own key too.</summary>
    public static void Glow(SongInstrument instrument, int key, float strength)
    {
        // This is indexed by the instrument's value, so every instrument value must be below 5.
        InstrumentGlow[(int)instrument] = Math.Max(InstrumentGlow[(int)instrument], strength);
        int slot = Slot(instrument, key);
        if (slot >= 0 && slot < KeyGlow.Length)
            KeyGlow[slot] = Math.Max(KeyGlow[slot], strength);
    }

    /// <summary>Key slots exist only for the melodic instruments.</summary>
    public static int Slot(SongInstrument instrument, int key)
        => Instruments.Melodic(instrument) ? Instruments.BaseMidi(instrument) + key - 36 : -1;

    public static void PreviewNote(SongInstrument instrument, int key, int velocity = 100)
    {
        SongSounds.Play(instrument, key, Volume * velocity / 100f, 0);
        Glow(instrument, key, velocity / 100f);
    }

    /// <summary>
    /// Raised for every note, real or looped, as the player plays it -- for lighting
    /// keys, and for recording what was played.
    /// </summary>
    public static event Action<SongTrack, SongNote, float> NotePlayed;
    public static event Action Stopped;

    public static double PositionMs => _position * (Song?.TickMs ?? 0);
    public static double Position => _position;
    public static float Progress => Song != null && Song.LengthTicks > 0
        ? (float)Math.Max(0, Math.Min(1, _position / Song.LengthTicks)) : 0f;

    /// <summary>
    /// Clamps the stored setting into the three repeat modes.
    /// </summary>
    public static SongRepeat Repeat => (SongRepeat)Math.Max(0, Math.Min(2, RepeatMode));

    private static readonly List<SongEntry> _queue = new List<SongEntry>();
    private static readonly Random _random = new Random();

    public static void Play(SongEntry entry, int fromTick = 0)
    {
        if (entry == null) return;
        Entry = entry;
        Start(entry.Song, fromTick);
    }

    public static void Play(Song song, int fromTick = 0)
    {
        // A bare Song has no entry, so CountListen never counts it.
        Entry = null;
        Start(song, fromTick);
    }

    public static void PlayQueue(IEnumerable<SongEntry> entries, SongEntry first)
    {
        _queue.Clear();
        _queue.AddRange(entries);
        // With no first entry given, the queue starts at its head. An empty queue plays nothing,
        // since Play ignores null.
        Play(first ?? _queue.FirstOrDefault(), 0);
    }

    private static void Start(Song song, int fromTick)
    {
        if (song == null) return;
        // Whatever was sounding lets go before the next song takes the pitch.
        if (Playing) SongPerformer.Release();
        Song = song;
        LoopStart = LoopEnd = -1; // a new song brings its own points, not the old song's
        _heardMs = 0;
        _counted = false;
        // Only the lower bound is clamped here. A start past the end finishes on the first step.
        _position = Math.Max(0, fromTick);
        _lastMs = _clock.Elapsed.TotalMilliseconds;
        Playing = true;
        Paused = false;
        Previewing = false;
    }

    public static void Pause()
    {
        if (!Playing || Paused) return;
        Paused = true;
        // Let go of the music pitch, so the game's music is not bent while paused.
        SongPerformer.Release();
    }

    public static void Resume()
    {
        if (!Playing || !Paused) return;
        Paused = false;
        // Resets the clock mark, so the paused time is not played through on the next step.
        _lastMs = _clock.Elapsed.TotalMilliseconds;
    }

    public static void TogglePause()
    {
        // When stopped, this restarts the last song from the beginning. Stop keeps Song set for
        // this.
        if (!Playing) { if (Song != null) Start(Song, 0); return; }
        if (Paused) Resume(); else Pause();
    }

    public static void Stop()
    {
        if (!Playing) return;
        Playing = false;
        Paused = false;
        SongPerformer.Release();
        // Raised only when playback actually stops, never on a second Stop.
        Stopped?.Invoke();
    }

    public static void Seek(double tick)
    {
        if (Song == null) return;
        // Seeking fires none of the skipped notes.
        _position = Math.Max(0, Math.Min(Song.LengthTicks, tick));
        _lastMs = _clock.Elapsed.TotalMilliseconds;
    }

    public static bool IsCurrent(Song song) => song != null && ReferenceEquals(song, Song) && Playing;

    public static void Next(bool forward = true)
    {
        // Without a queue, a fresh snapshot of the library order is used.
        List<SongEntry> list = _queue.Count > 0 ? _queue : SongLibrary.Ordered.ToList();
        if (list.Count == 0) { Stop(); return; }

        int index = Entry == null ? -1 : list.IndexOf(Entry);
        int next;
        if (Shuffle && list.Count > 1)
        {
            // Shuffle never picks the current entry again when there is a choice.
            do { next = _random.Next(list.Count); } while (next == index);
        }
        else
        {
            // Adding Count keeps the remainder non-negative when stepping back from index 0. An
            // entry that is not in the list steps forward to the first.
            next = (index + (forward ? 1 : -1) + list.Count) % list.Count;
        }
        Play(list[next], 0);
    }
}
