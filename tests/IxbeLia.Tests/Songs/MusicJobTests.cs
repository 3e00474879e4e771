/*
 * Drives the music player end to end in a headless game. WAV tones written by SongsPlay.Wav into a
 * folder are served by a local MusicSites.Server, whose URLs replace the player's yt-dlp download
 * and search addresses. Chat commands sent through SongsPlay.Chat are checked by the chat text
 * they return and by MusicPlayer's static state. That state is shared between tests, so each test
 * that changes it puts it back in a finally block. Other tests cover the window and its hotkey,
 * link cleaning and service lookups, a separate client process that must leave a broken library
 * file as it is, and .mute.
 */
using System.IO;
using System.Linq;
using IxbeLia.Menu;
using IxbeLia.Music;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;
using Xunit;

namespace IxbeLia.Tests.Songs
{
    /// <summary>
    /// The music player against the music sites' stand-in (a folder of tracks made here): yt-dlp
    /// comes from its release address (this machine's package), words are searched, and the
    /// chat commands drive the queue; then the window, the mini player and .mute.
    /// </summary>
    public class MusicJobTests
    {
        /// <summary>
        /// Folder under the shared headless root that the local server serves; both server tests
        /// write their tracks into it, and the window test writes its song there too.
        /// </summary>
        static readonly string Tracks = Path.Combine(HeadlessRun.Root, "music sites");

        /// <summary>
        /// xUnit makes a new instance for every test, so each one starts in a world with both mouse
        /// buttons released and no click carried over from an earlier test.
        /// </summary>
        public MusicJobTests()
        {
            HeadlessRun.InWorld();
            Main.mouseLeft = Main.mouseRight = false;
        }

        /// <summary>
        /// Empty when nothing is current, so the Contains check inside Until never meets null.
        /// </summary>
        static string Title => MusicPlayer.Current?.Title ?? "";

        [Fact]
        public void PlayQueueVolumeLoopSkipAndStop()
        {
            // Two four-second tones at different pitches; their file names hold the artist and
            // title that the searches and chat lines below expect.
            SongsPlay.Wav(Path.Combine(Tracks, "Some Artist - Test Tune.wav"), 4, 440);
            SongsPlay.Wav(Path.Combine(Tracks, "Other Band - Second Song.wav"), 4, 660);
            // FreePort finds a port that was free a moment before; the server lives until the end
            // of the using block, after the finally has reset the player.
            using (var server = new MusicSites.Server(SongsPlay.FreePort(), Tracks))
            {
                // Points the yt-dlp download and the word search at the local server, so the first
                // .play fetches yt-dlp from it and searches its folder.
                MusicPlayer.YtDlpReleases = server.Url + "ytdlp/";
                MusicPlayer.SearchPrefix = server.Url + "search?q=";
                // All lets every player message reach the captured chat, not only command replies,
                // so the Now playing line can be checked; the finally sets it back to Commands.
                MusicPlayer.ChatMessages = MusicPlayer.ChatMessageMode.All;
                try
                {
                    // The chat of the command and of the frames up to playback are joined, because
                    // Now playing may show while Until is running; the 90 seconds allow for
                    // fetching yt-dlp first.
                    string chat = SongsPlay.Chat(".play test tune") + SongsPlay.Until(() => MusicPlayer.IsPlaying, 90);
                    Assert.Contains("[Music] Now playing: Some Artist - Test Tune", chat);
                    Assert.True(File.Exists(MusicPlayer.YtDlpPath));

                    // With a song already playing, the typed words are queued as entry #1; the
                    // wait then lasts until that entry has a downloaded file.
                    Assert.Contains("Queued: second song  (#1)", SongsPlay.Chat(".play second song"));
                    SongsPlay.Until(() => MusicPlayer.QueueSnapshot().FirstOrDefault()?.FilePath != null, 90);
                    Assert.Contains("1. Other Band - Second Song", SongsPlay.Chat(".queue"));

                    // The 30 in the command becomes 0.3 in Volume, compared to three decimal
                    // places.
                    Assert.Contains("Volume: 30%", SongsPlay.Chat(".volume 30"));
                    Assert.Equal(0.3f, MusicPlayer.Volume, 3);
                    Assert.Contains("Loop: Song", SongsPlay.Chat(".loop song"));

                    // Skip moves on to the queued song even though the loop is set to Song; the
                    // wait ends once its title is current and it plays.
                    SongsPlay.Chat(".skip");
                    SongsPlay.Until(() => Title.Contains("Second Song") && MusicPlayer.IsPlaying, 30);
                    Assert.Equal("Other Band - Second Song", Title);

                    Assert.Contains("Stopped and cleared the queue.", SongsPlay.Chat(".stop"));
                    Assert.False(MusicPlayer.HasSong);
                    Assert.Equal(0, MusicPlayer.QueueCount);
                }
                finally
                {
                    // Puts back every static setting changed above, pass or fail, so later tests
                    // start from the same player state.
                    MusicPlayer.Stop(true);
                    MusicPlayer.Loop = MusicPlayer.LoopMode.Off;
                    MusicPlayer.SetVolume(0.6f);
                    MusicPlayer.ChatMessages = MusicPlayer.ChatMessageMode.Commands;
                }
            }
        }

        /// <summary>.musicui and its hotkey open the window; the mini player shows while a local file plays.</summary>
        [Fact]
        public void TheWindowAndTheMiniPlayerShow()
        {
            // The Music Player trigger must already be known to the game's input before F9 is
            // bound to it below.
            Assert.Contains("Music Player", PlayerInput.KnownTriggers);
            string song = SongsPlay.Wav(Path.Combine(Tracks, "Window Song.wav"), 6, 523.25);
            try
            {
                SongsPlay.Chat(".play " + song);
                SongsPlay.Until(() => MusicPlayer.IsPlaying, 30);
                // One more frame so the mini player is drawn before Shows looks for the song's
                // name.
                SongsPlay.Frame();
                Assert.True(Games.Play.Shows("Window Song"));

                SongsPlay.Chat(".musicui");
                Assert.True(MusicPlayerWindow.WindowOpen);
                SongsPlay.Frame();
                Assert.True(Games.Play.Shows("Now Playing"));

                // Binds F9 to the trigger in the keyboard profile; with the window open, the press
                // closes it.
                PlayerInput.CurrentProfile.InputModes[InputMode.Keyboard].KeyStatus["Music Player"] = new System.Collections.Generic.List<string> { "F9" };
                Main.hasFocus = true;
                SongsPlay.Key(Keys.F9);
                Assert.False(MusicPlayerWindow.WindowOpen);
            }
            finally
            {
                // Removes the binding and closes the window whatever the outcome, so neither
                // carries over into later tests.
                PlayerInput.CurrentProfile.InputModes[InputMode.Keyboard].KeyStatus.Remove("Music Player");
                MusicPlayerWindow.WindowOpen = false;
                MusicPlayer.Stop(true);
            }
        }

        /// <summary>Links are cleaned up; short links are followed, and a music service's pages give the songs' names to search for.</summary>
        [Fact]
        public void LinksAreCleanedAndServicesReadForTheirSongs()
        {
            // Spaces are trimmed and a short video link becomes the full watch address, keeping t
            // and dropping si.
            Assert.Equal("https://www.youtube.com/watch?v=abcdefghijk&t=5", MusicLinks.NormalizeQuery(" youtu.be/abcdefghijk?si=xyz&t=5 "));
            // Angle brackets are removed, the music subdomain becomes www and feature=share is
            // dropped.
            Assert.Equal("https://www.youtube.com/watch?v=abcdefghijk", MusicLinks.NormalizeQuery("<https://music.youtube.com/watch?v=abcdefghijk&feature=share>"));
            Assert.Equal("some words", MusicLinks.NormalizeQuery("\"some words\""));
            Assert.False(MusicLinks.IsLink("some words"));
            // Only a playlist page counts as a playlist; a watch link carrying list, and an album
            // link with a track id, do not.
            Assert.True(MusicLinks.IsPlaylistLink("https://www.youtube.com/playlist?list=PL123"));
            Assert.False(MusicLinks.IsPlaylistLink("https://www.youtube.com/watch?v=abcdefghijk&list=PL123"));
            Assert.False(MusicLinks.IsPlaylistLink("https://music.apple.com/us/album/x/1?i=2"));

            SongsPlay.Wav(Path.Combine(Tracks, "Some Artist - Test Tune.wav"), 1, 440);
            // Both host lists are static, so they are kept here for the finally to restore.
            string[] services = MusicLinks.LookupServices, shortLinks = MusicLinks.ShortLinkHosts;
            using (var server = new MusicSites.Server(SongsPlay.FreePort(), Tracks))
            {
                // Authority is host and port, so the server's /service/ and /s/ paths are added as
                // one more lookup service and short-link host.
                string host = new System.Uri(server.Url).Authority;
                MusicLinks.LookupServices = services.Concat(new[] { host + "/service/" }).ToArray();
                MusicLinks.ShortLinkHosts = shortLinks.Concat(new[] { host + "/s/" }).ToArray();
                try
                {
                    // The escaped path holds the song name; FollowRedirects returns the page the
                    // short link ends on, which must be a lookup-service page that names the song.
                    string link = server.Url + "s/Some%20Artist%20-%20Test%20Tune";
                    Assert.True(MusicLinks.IsShortLink(link));
                    string page = MusicLinks.FollowRedirects(link);
                    Assert.True(MusicLinks.IsLookupService(page));
                    Assert.Equal("Some Artist - Test Tune", MusicLinks.SongNameFromPage(page));
                    Assert.Null(MusicLinks.SongNameFromPage(server.Url + "service/track/nothing"));

                    // A service playlist page counts as a playlist, and reading it yields its
                    // tracks with their search text in Source.
                    string list = server.Url + "service/playlist/all";
                    Assert.True(MusicLinks.IsPlaylistLink(list));
                    Assert.Contains(MusicLinks.ReadServiceCollection(list), t => t.Source == "Some Artist - Test Tune");
                }
                finally
                {
                    MusicLinks.LookupServices = services;
                    MusicLinks.ShortLinkHosts = shortLinks;
                }
            }
        }

        /// <summary>A library file that cannot be read is kept as it is, not saved over with the songs found beside it.</summary>
        [Fact]
        public void AnUnreadableLibraryIsNotSavedOver()
        {
            // A new GUID gives a fresh save folder, so no library left by another run is read.
            string save = Path.Combine(HeadlessRun.Root, "music-" + System.Guid.NewGuid().ToString("N"));
            string library = Path.Combine(save, "IxbeLia", "Music", "library.json");
            // Wav creates the Music folders, which WriteAllText below needs; the library is then
            // written as cut-off JSON that cannot be parsed.
            SongsPlay.Wav(Path.Combine(save, "IxbeLia", "Music", "Songs", "Loose Song.wav"), 1, 440);
            File.WriteAllText(library, "{ \"abc\": { \"Title\": ");
            // A separate client process with this save folder takes script lines on standard
            // input; closing the input ends the script, and a client still running after two
            // minutes is killed.
            using (var client = Building.Build.Client(save, "{}", ""))
            {
                client.StandardInput.WriteLine("@world");
                client.StandardInput.WriteLine(".musicui");
                client.StandardInput.WriteLine("@wait 120");
                client.StandardInput.Close();
                if (!client.WaitForExit(120000)) client.Kill();
            }
            Assert.Equal("{ \"abc\": { \"Title\": ", File.ReadAllText(library));
        }

        [Fact]
        public void MuteTurnsTheGameSoundOffAndBack()
        {
            // Known volumes before muting, so the message on unmuting can be checked as 50% and
            // 80%.
            Main.musicVolume = 0.5f;
            Main.soundVolume = 0.8f;
            Assert.Contains("Game sound muted", SongsPlay.Chat(".mute"));
            Assert.Equal(0f, Main.musicVolume);
            Assert.Equal(0f, Main.soundVolume);
            Assert.Contains("Game sound back: music 50%, sound 80%", SongsPlay.Chat(".mute"));
            Assert.Equal(0.5f, Main.musicVolume);
        }
    }
}
