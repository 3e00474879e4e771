using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Songs
{
    // One note. Tick is the position in the song, key which sound it plays
    // and velocity how hard it is played (1..100).
    public struct SongNote : IComparable<SongNote>
    {
        public int Tick;
        public int Key;
        public int Velocity;

        public SongNote(int tick, int key, int velocity = 100)
        {
            // Velocity is clamped, so 0 becomes 1 and 150 becomes 100.
            Tick = tick; Key = key; Velocity = Math.Max(1, Math.Min(100, velocity));
        }
        /// <summary>
        /// Ordering by tick and then key puts equal tick and key pairs next to each other, which
        /// the duplicate removal in Sort relies on.
        /// </summary>
        public int CompareTo(SongNote other) { return Tick == other.Tick ? Key.CompareTo(other.Key) : Tick.CompareTo(other.Tick); }
    }

    // A track plays one instrument. It gets its own notes, volume and
    // pan so a track can be muted or moved on its own.
    public sealed class SongTrack
    {
        public string Name = "";
        public SongInstrument Instrument;
        public float Volume = 1f;
        public float Pan;        // -1 left, 1 right
        public bool Loop;        // restart the track when the song does
        public bool Muted;
        public bool Solo;
        public int End;          // how long a looping track runs for
        public readonly List<SongNote> Notes = new List<SongNote>();

        public string Title { get { return string.IsNullOrWhiteSpace(Name) ? Instruments.Name(Instrument) : Name; } }

        /// <summary>
        /// This assumes Notes is sorted. Unsorted, it gives the last entry's tick rather than the
        /// largest.
        /// </summary>
        public int LastTick {
            get { return Notes.Count == 0 ? 0 : Notes[Notes.Count - 1].Tick; }
        }
        public int Length {
            // Length is one past the last note, and at least End. With the last note at 15 it is
            // 16, and with End 32 it is 32.
            get { return Math.Max(End, Notes.Count == 0 ? 0 : LastTick + 1); }
        }

        public void Sort()
        {
            // The loop walks backwards so RemoveAt never shifts notes not yet visited. List.Sort
            // is unstable, so which duplicate's velocity survives is not fixed.
            Notes.Sort();
            // two notes of the same instrument on one tick are one hit
            for (int i = Notes.Count - 1; i > 0; i--)
                if (Notes[i].Tick == Notes[i - 1].Tick && Notes[i].Key == Notes[i - 1].Key)
                    Notes.RemoveAt(i);
        }

        // First note at or after a tick, so the player does not have to walk
        // the whole track to find where it is now.
        public int FirstAtOrAfter(int tick)
        {
            // This is a binary search and needs sorted notes. It returns Notes.Count when no note
            // is at or after tick.
            int lo = 0, hi = Notes.Count;
            while (lo < hi) { int mid = (lo + hi) / 2; if (Notes[mid].Tick < tick) lo = mid + 1; else hi = mid; }
            return lo;
        }

        public SongTrack Clone()
        {
            var clone = new SongTrack { Name = Name, Instrument = Instrument, Volume = Volume, Pan = Pan,
                Loop = Loop, Muted = Muted, Solo = Solo, End = End };
            // SongNote is a struct, so the copy's notes are independent values.
            clone.Notes.AddRange(Notes);
            return clone;
        }
    }

    // A song: tempo plus any number of instrument tracks.
    public sealed class Song
    {
        /// <summary>
        /// Clone does not copy Version, so a clone starts at 0.
        /// </summary>
        public int Version;
        public string Title = "Untitled";
        public string Author = "";
        public string Description = "";
        public double Bpm = 120;
        public int TicksPerBeat = 4;   // 4 makes a tick a sixteenth note
        public int BeatsPerBar = 4;
        public readonly List<SongTrack> Tracks = new List<SongTrack>();

        /// <summary>
        /// At 120 BPM and 4 ticks per beat, 60000 / 480 = 125 ms. Values below 1 count as 1.
        /// </summary>
        public double TickMs { get { return 60000.0 / (Math.Max(1, Bpm) * Math.Max(1, TicksPerBeat)); } }
        public int TicksPerBar { get { return Math.Max(1, TicksPerBeat * Math.Max(1, BeatsPerBar)); } }
        public int LengthTicks {
            get {
                // a looping track does not decide how long the song is
                int end = 0;
                foreach (SongTrack t in Tracks)
                    if (!t.Loop) end = Math.Max(end, t.Length);
                // When every track loops or only empty tracks don't, the longest looping track
                // sets the length.
                if (end == 0)
                    foreach (SongTrack t in Tracks) end = Math.Max(end, t.Length);
                return end;
            }
        }
        public double DurationMs { get { return LengthTicks * TickMs; } }
        public int NoteCount { get { return Tracks.Sum(t => t.Notes.Count); } }
        public IEnumerable<SongInstrument> InstrumentsUsed { get { return Tracks.Where(t => t.Notes.Count > 0).Select(t => t.Instrument).Distinct(); } }

        public void Touch() { Version++; }

        public Song Clone()
        {
            var clone = new Song { Title = Title, Author = Author, Description = Description, Bpm = Bpm,
                TicksPerBeat = TicksPerBeat, BeatsPerBar = BeatsPerBar };
            foreach (SongTrack t in Tracks) clone.Tracks.Add(t.Clone());
            return clone;
        }

        public static string Time(double ms)
        {
            // Negative values show as 0:00 and part seconds are dropped. For example, 125,400 ms
            // gives "2:05".
            int total = (int)Math.Max(0, ms / 1000.0);
            return (total / 60) + ":" + (total % 60).ToString("00");
        }
    }
}
