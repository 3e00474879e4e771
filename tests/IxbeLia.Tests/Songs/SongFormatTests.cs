/*
 * Checks the song file format and MIDI conversion through round trips: a Song built in code is
 * written and read back through SongFormat or MidiImport and then compared. A legacy JSON string
 * and a MIDI file built byte by byte test reading forms that the writer does not produce. SameSong
 * compares the title, timing and every track's settings and notes in order, but not author or
 * description, so the first test checks those two on their own. Another test loads the built-in
 * songs from SongLibrary.
 */
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Songs;
using Xunit;

namespace IxbeLia.Tests.Songs
{
    /// <summary>The song file format (current and legacy forms) and MIDI in and out.</summary>
    public class SongFormatTests
    {
        /// <summary>
        /// Three tracks with non-default settings: a harp with volume, pan and a chord, a looped
        /// muted drum track, and a guitar. Each track is sorted here because SameSong compares
        /// notes in list order.
        /// </summary>
        static Song Sample()
        {
            var song = new Song { Title = "Round", Author = "Tester", Description = "Both ways", Bpm = 96.5, TicksPerBeat = 6, BeatsPerBar = 3 };
            var harp = new SongTrack { Name = "Lead", Instrument = SongInstrument.Harp, Volume = 0.75f, Pan = -0.5f, End = 40 };
            // A chord of two velocities, a pause, and the highest and lowest keys.
            harp.Notes.AddRange(new[] { new SongNote(0, -12), new SongNote(0, 4, 80), new SongNote(0, 7, 80), new SongNote(9, 12, 55), new SongNote(20, 0) });
            var drums = new SongTrack { Instrument = SongInstrument.Drums, Loop = true, Muted = true, End = 12 };
            drums.Notes.AddRange(new[] { new SongNote(0, 0), new SongNote(6, 6), new SongNote(6, 9, 30) });
            var guitar = new SongTrack { Instrument = SongInstrument.Guitar, End = 24 };
            guitar.Notes.Add(new SongNote(3, 5));
            song.Tracks.AddRange(new[] { harp, drums, guitar });
            foreach (var t in song.Tracks) t.Sort();
            return song;
        }

        /// <summary>
        /// Track settings are compared as one tuple and notes as ordered (Tick, Key, Velocity)
        /// sequences, so reading back must keep the order and every velocity.
        /// </summary>
        static void SameSong(Song expected, Song actual)
        {
            Assert.Equal(expected.Title, actual.Title);
            Assert.Equal(expected.Bpm, actual.Bpm);
            Assert.Equal(expected.TicksPerBeat, actual.TicksPerBeat);
            Assert.Equal(expected.BeatsPerBar, actual.BeatsPerBar);
            Assert.Equal(expected.Tracks.Count, actual.Tracks.Count);
            for (int i = 0; i < expected.Tracks.Count; i++)
            {
                SongTrack a = expected.Tracks[i], b = actual.Tracks[i];
                Assert.Equal((a.Instrument, a.Volume, a.Pan, a.Loop, a.Muted, a.End), (b.Instrument, b.Volume, b.Pan, b.Loop, b.Muted, b.End));
                Assert.Equal(a.Notes.Select(n => (n.Tick, n.Key, n.Velocity)), b.Notes.Select(n => (n.Tick, n.Key, n.Velocity)));
            }
        }

        [Fact]
        public void ASongAndAPackReadBackAsWritten()
        {
            Song song = Sample();
            // Write holds a single song, so Single fails if Read returns any other count.
            Song back = SongFormat.Read(SongFormat.Write(song)).Single();
            SameSong(song, back);
            Assert.Equal("Tester", back.Author);
            Assert.Equal("Both ways", back.Description);

            // A pack of the song and a clone reads back as two songs, and the second must match
            // the original.
            var pack = SongFormat.Read(SongFormat.WritePack(new[] { song, song.Clone() }));
            Assert.Equal(2, pack.Count);
            SameSong(song, pack[1]);
        }

        /// <summary>The older form counts lengths in units of unitMs and keys from MIDI 60; a song without tracks is dropped.</summary>
        [Fact]
        public void TheLegacyFormKeepsItsTimingAndPitches()
        {
            // Legacy notes are name:length, with + for a chord, R for a rest, | adding no time and
            // @ for velocity. unitMs 250 makes 240 bpm with four ticks a unit, so C4 sits at tick
            // 0, E4+G4 at 4 for 6 ticks, the rest adds 2, and C5 is at 12 for 8 ticks, ending the
            // track at 20. The track-less song is dropped.
            string old = "[{\"title\":\"Old\",\"unitMs\":250,\"tracks\":[{\"instrument\":\"arpa\",\"notes\":\"C4:1 E4+G4:1.5 R:0.5 | C5:2@50\"}]},"
                + "{\"title\":\"Empty\",\"unitMs\":250,\"tracks\":[]}]";
            Song song = SongFormat.Read(old).Single();
            Assert.Equal(240.0, song.Bpm);
            Assert.Equal(250, song.TickMs * 4, 6);
            SongTrack harp = song.Tracks.Single();
            Assert.Equal(SongInstrument.Harp, harp.Instrument);
            Assert.Equal(new[] { (0, 0, 100), (4, 4, 100), (4, 7, 100), (12, 12, 50) }, harp.Notes.Select(n => (n.Tick, n.Key, n.Velocity)));
            Assert.Equal(20, harp.End);
        }

        [Fact]
        public void TheBuiltInSongsLoad()
        {
            IxbeLia.Tests.Core.HeadlessRun.Output.ToString();
            // Only built-in entries are checked: Ode to Joy must be among them with notes, and
            // each entry must have at least one track.
            var builtIn = SongLibrary.All.Where(e => e.BuiltIn).ToList();
            Assert.Contains(builtIn, e => e.Song.Title == "Ode to Joy" && e.Song.NoteCount > 0);
            Assert.All(builtIn, e => Assert.NotEmpty(e.Song.Tracks));
        }

        /// <summary>A song written as MIDI reads back with its instruments, keys and timing (drums on channel 10).</summary>
        [Fact]
        public void MidiWrittenReadsBackAsTheSameSong()
        {
            // At 24 ticks a beat the harp and drums fall on beats and the bell on half beats; the
            // negative key checks notes below key 0.
            var song = new Song { Title = "Midi", Bpm = 120, TicksPerBeat = 24, BeatsPerBar = 4 };
            var harp = new SongTrack { Instrument = SongInstrument.Harp };
            harp.Notes.AddRange(new[] { new SongNote(0, -3, 100), new SongNote(24, 2, 50), new SongNote(48, 9) });
            var bell = new SongTrack { Instrument = SongInstrument.Bell };
            bell.Notes.AddRange(new[] { new SongNote(12, 0), new SongNote(36, 5) });
            var drums = new SongTrack { Instrument = SongInstrument.Drums };
            drums.Notes.AddRange(new[] { new SongNote(0, 0), new SongNote(24, 4), new SongNote(48, 7) });
            song.Tracks.AddRange(new[] { harp, bell, drums });

            // Tracks are matched by instrument rather than position, and only tick and key are
            // compared after the MIDI trip.
            Song back = MidiImport.Read(MidiImport.Write(song), "Midi");
            Assert.Equal(120.0, back.Bpm);
            foreach (SongTrack track in song.Tracks)
            {
                SongTrack read = back.Tracks.Single(t => t.Instrument == track.Instrument);
                Assert.Equal(track.Notes.Select(n => (n.Tick, n.Key)), read.Notes.Select(n => (n.Tick, n.Key)));
            }
        }

        /// <summary>
        /// A file as another program writes it: one track, running status, a note-on of velocity 0
        /// as the note-off, a program change to a tuned percussion (the bell) at 90 bpm, and notes
        /// an octave above the bell moved down into its range.
        /// </summary>
        [Fact]
        public void AMidiFileFromElsewhereIsImported()
        {
            var track = new MemoryStream();
            void Bytes(params int[] b) { foreach (int x in b) track.WriteByte((byte)x); }
            Bytes(0x00, 0xFF, 0x51, 0x03, 0x0A, 0x2C, 0x2A);     // 666666 µs a beat: 90 bpm
            Bytes(0x00, 0xC0, 11);                              // vibraphone
            Bytes(0x00, 0x90, 96, 100);                         // C7 on
            Bytes(0x83, 0x60, 96, 0);                           // a beat later (480 ticks, running status): off
            Bytes(0x00, 100, 64);                               // E7 on
            Bytes(0x83, 0x60, 100, 0);
            Bytes(0x00, 0xFF, 0x2F, 0x00);
            var file = new MemoryStream();
            file.Write(Encoding.ASCII.GetBytes("MThd"), 0, 4);
            // Header of length 6: format 0, one track and 0x01E0, which is 480 ticks a quarter
            // note, so each 480-tick delta is one beat.
            file.Write(new byte[] { 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0 }, 0, 10);
            file.Write(Encoding.ASCII.GetBytes("MTrk"), 0, 4);
            byte[] body = track.ToArray();
            // Track length as four big-endian bytes, with only the low two filled; this holds
            // while the body stays under 65536 bytes.
            file.Write(new byte[] { 0, 0, (byte)(body.Length >> 8), (byte)body.Length }, 0, 4);
            file.Write(body, 0, body.Length);

            // One beat of 480 MIDI ticks becomes 24 of the song's ticks, so the second note is
            // expected at tick 24.
            Song song = MidiImport.Read(file.ToArray(), "Elsewhere");
            Assert.Equal(90.0, song.Bpm, 1);
            SongTrack bell = song.Tracks.Single();
            Assert.Equal(SongInstrument.Bell, bell.Instrument);
            Assert.Equal(new[] { (0, 0), (24, 4) }, bell.Notes.Select(n => (n.Tick, n.Key)));
            // Bytes without a MIDI header raise InvalidDataException.
            Assert.Throws<InvalidDataException>(() => MidiImport.Read(Encoding.ASCII.GetBytes("not a midi file at all"), "x"));
        }
    }
}
