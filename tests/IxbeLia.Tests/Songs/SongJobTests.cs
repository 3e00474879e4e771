using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Menu;
using IxbeLia.Music;
using IxbeLia.Songs;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.Audio;
using Xunit;

namespace IxbeLia.Tests.Songs
{
    /// <summary>The song jobs as a player starts them: commands, the Studio's keys, a dropped file and its dialog, conversions, the title music.</summary>
    public class SongJobTests
    {
        static readonly string Files = Path.Combine(HeadlessRun.Root, "song files");

        public SongJobTests()
        {
            HeadlessRun.InWorld();
            Main.mouseLeft = Main.mouseRight = false;
        }

        [Fact]
        public void TheSongListNamesTheBuiltInSongs()
        {
            Assert.Contains("Ode to Joy", SongsPlay.Chat(".song list"));
        }

        /// <summary>.song plays a built-in song's notes on its instruments as time goes by; .song stop ends it.</summary>
        [Fact]
        public void ABuiltInSongPlaysOnTheHarpAndDrums()
        {
            var heard = new List<(SongInstrument, int)>();
            Action<SongTrack, SongNote, float> note = (track, n, v) => heard.Add((track.Instrument, n.Key));
            SongPlayer.NotePlayed += note;
            try
            {
                Assert.Contains("Playing Ode to Joy.", SongsPlay.Chat(".song ode to joy"));
                SongsPlay.Until(() => heard.Count(h => h.Item1 == SongInstrument.Harp) >= 3, 10);
                Assert.Equal(new[] { 4, 4, 5 }, heard.Where(h => h.Item1 == SongInstrument.Harp).Take(3).Select(h => h.Item2));
                Assert.Contains(heard, h => h.Item1 == SongInstrument.Drums);
                Assert.True(SongPlayer.Playing && SongPlayer.Position > 0);
                SongsPlay.Chat(".song stop");
                Assert.False(SongPlayer.Playing);
            }
            finally { SongPlayer.NotePlayed -= note; SongPlayer.Stop(); }
        }

        /// <summary>The Studio opens a built-in song as your copy; Ctrl+A and Up move every note a semitone, Ctrl+S writes the song file.</summary>
        [Fact]
        public void TheStudioEditsAndSavesASong()
        {
            SongsPlay.Chat(".studio ode to joy");
            Assert.True(SongStudio.IsOpen);
            SongsPlay.Key(Keys.LeftControl, Keys.A);
            SongsPlay.Key(Keys.Up);
            SongsPlay.Key(Keys.LeftControl, Keys.S);
            try
            {
                string file = Path.Combine(SongLibrary.Folder, "Ode to Joy (my version).isasong");
                Assert.True(File.Exists(file));
                Song saved = SongFormat.Read(File.ReadAllText(file)).Single();
                Song original = SongLibrary.Find("Ode to Joy").Song;
                Assert.Equal(original.Tracks[0].Notes.Select(n => n.Key + 1), saved.Tracks[0].Notes.Select(n => n.Key));
            }
            finally { SongStudio.Close(); }
        }

        /// <summary>A new track starts with nothing selected, so Ctrl+C there copies nothing and does not fail.</summary>
        [Fact]
        public void CopyOnANewTrackCopiesNothing()
        {
            SongsPlay.Chat(".studio ode to joy");
            try
            {
                SongsPlay.Key(Keys.LeftControl, Keys.A);
                Games.Play.Click("+ Track");
                SongsPlay.Key(Keys.LeftControl, Keys.C);
                Assert.Empty(SongStudio.Working.Tracks.Last().Notes);
            }
            finally
            {
                // Closing saves the changed copy: it goes again, so the other Studio test saves its own.
                SongStudio.Close();
                SongLibrary.Delete(SongLibrary.Find("Ode to Joy (my version)"));
            }
        }

        /// <summary>.song studio opens the song loaded in the player.</summary>
        [Fact]
        public void SongStudioOpensTheLoadedSong()
        {
            SongsPlay.Chat(".song ode to joy");
            try
            {
                SongsPlay.Chat(".song studio");
                Assert.True(SongStudio.IsOpen);
                Assert.Equal(SongLibrary.Find("Ode to Joy").Song.NoteCount, SongStudio.Working.NoteCount);
            }
            finally { SongStudio.Close(); SongPlayer.Stop(); }
        }

        /// <summary>A dropped song file opens its dialog; Keep adds it to your songs.</summary>
        [Fact]
        public void ASongFileOpensAndIsKept()
        {
            var song = new Song { Title = "Dropped Tune" };
            var harp = new SongTrack { Instrument = SongInstrument.Harp };
            harp.Notes.Add(new SongNote(0, 0));
            song.Tracks.Add(harp);
            Directory.CreateDirectory(Files);
            string path = Path.Combine(Files, "dropped.isasong");
            File.WriteAllText(path, SongFormat.Write(song));

            Assert.True(SongFiles.Accepts(path));
            SongFiles.Open(path);
            SongsPlay.Until(() => Games.Play.Shows("Keep"), 5);
            Assert.True(SongFileDialog.IsOpen);
            Games.Play.Click("Keep");
            Assert.NotNull(SongLibrary.Find("Dropped Tune"));
            SongFileDialog.Close();
        }

        /// <summary>A MIDI file opened from the PC becomes a song in the dialog, kept like any other.</summary>
        [Fact]
        public void AMidiFileBecomesASong()
        {
            var song = new Song { Title = "x", TicksPerBeat = 24 };
            var bell = new SongTrack { Instrument = SongInstrument.Bell };
            bell.Notes.AddRange(new[] { new SongNote(0, 0), new SongNote(24, 7) });
            song.Tracks.Add(bell);
            Directory.CreateDirectory(Files);
            string path = Path.Combine(Files, "Midi Bells.mid");
            File.WriteAllBytes(path, MidiImport.Write(song));

            SongFiles.Open(path);
            SongsPlay.Until(() => Games.Play.Shows("Keep"), 5);
            Games.Play.Click("Keep");
            SongEntry kept = SongLibrary.Find("Midi Bells");
            Assert.NotNull(kept);
            Assert.Equal(new[] { 0, 7 }, kept.Song.Tracks.Single().Notes.Select(n => n.Key));
            SongFileDialog.Close();
        }

        /// <summary>
        /// A dropped recording opens the "Turn into a song" dialog; Convert installs the note finder
        /// (ONNX Runtime, from its package on the stand-in's feed), hears the tones and saves a song
        /// with them on the harp.
        /// </summary>
        [Fact]
        public void AnAudioFileIsConvertedIntoASong()
        {
            string packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            string feed = Path.Combine(HeadlessRun.Root, "feed");
            Directory.CreateDirectory(feed);
            string package = "microsoft.ml.onnxruntime." + OnnxRuntime.Version + ".nupkg";
            File.Copy(Path.Combine(packages, "microsoft.ml.onnxruntime", OnnxRuntime.Version, package), Path.Combine(feed, package), true);
            using (var server = new MusicSites.Server(SongsPlay.FreePort(), feed))
            {
                OnnxRuntime.Package = server.Url + "files/" + package;
                // A (MIDI 69) for a second and a half, then C6 (MIDI 84).
                string wav = SongsPlay.Wav(Path.Combine(Files, "Two Tones.wav"), 1.5, 440, 1046.5);
                SongFiles.Open(wav);
                SongsPlay.Until(() => Games.Play.Shows("Convert"), 5);
                Games.Play.Click("Convert");
                ConvertJob job = SongConvert.Jobs.First();
                SongsPlay.Until(() => !job.Busy, 300);
                Assert.True(job.State == ConvertState.Done, job.Stage + ": " + job.Error);
                Song song = job.Result.Song;
                Assert.Equal("Two Tones", song.Title);
                var keys = song.Tracks.Single(t => t.Instrument == SongInstrument.Harp).Notes.Select(n => n.Key).Distinct().ToList();
                Assert.Contains(-3, keys);
                Assert.Contains(12, keys);
                Assert.True(OnnxRuntime.Installed);
            }
        }

        /// <summary>On the title menu the client's own track takes the title slot and plays.</summary>
        [Fact]
        public void TheTitleMenuPlaysTheClientsTrack()
        {
            Main.gameMenu = true;
            try
            {
                SongsPlay.Until(() => TitleMusic.Active && ((LegacyAudioSystem)Main.audioSystem).AudioTracks[TitleMusic.Slot].IsPlaying, 5);
                Assert.True(TitleMusic.Active);
                Assert.IsType<StreamedTrack>(((LegacyAudioSystem)Main.audioSystem).AudioTracks[TitleMusic.Slot]);
                Assert.True(((LegacyAudioSystem)Main.audioSystem).AudioTracks[TitleMusic.Slot].IsPlaying);
            }
            finally { Main.gameMenu = false; }
        }
    }
}
