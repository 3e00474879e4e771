using System;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.ChatImages;
using IxbeLia.Tests.Games;
using IxbeLia.Tests.Songs;
using IxbeLia.Video;
using Xunit;

namespace IxbeLia.Tests.Emu
{
    public class VideoJobTests
    {
        /// <summary>
        /// .video search lists the site's clip; .video with words finds and plays it, streamed and
        /// decoded by ffmpeg; .video download saves it as an MP4; and it is in the watch history.
        /// </summary>
        [Fact]
        public void VideoIsFoundPlayedSavedAndRemembered()
        {
            Sites.Server.ToString();
            Play.InWorld();
            Play.Chat(".video search tiny");
            SongsPlay.Until(() => Play.Shows("Tiny test clip"), 60);
            Assert.True(Play.Shows("Tiny test clip"));
            string chat = Play.Chat(".video tiny test clip") + SongsPlay.Until(() => VideoPlayer.Frame() != null, 60);
            Assert.Contains("Playing: Tiny test clip", chat);
            Assert.Equal(120, VideoPlayer.VideoHeight);
            Assert.False(VideoPlayer.Current.Web);
            Play.Chat(".video download");
            SongsPlay.Until(() => VideoDownloads.Jobs().All(j => j.Done), 60);
            VideoDownloads.Job job = VideoDownloads.Jobs().Single();
            Assert.Equal("Saved", job.Status);
            Assert.StartsWith("Tiny test clip [", Path.GetFileName(job.Output));
            Assert.True(new FileInfo(job.Output).Length > 1000);
            Assert.Equal(VideoPlayer.Current.Id, VideoHistory.Recent().First().Id);
            Play.Chat(".video close");
        }

        /// <summary>A video attached to the chat becomes a GIF of its frames.</summary>
        [Fact]
        public void VideoBecomesAGif()
        {
            Sites.Server.ToString();
            PictureFiles.Prepared gif = PictureFiles.FromVideo(Path.Combine(Sites.Data, "videos", "clip.mp4"), 80, 10, 2, null, () => false);
            Assert.Equal("image/gif", gif.ContentType);
            Assert.Equal("GIF89a", Encoding.ASCII.GetString(gif.Data, 0, 6));
            Assert.Equal(80, BitConverter.ToUInt16(gif.Data, 6));
        }
    }
}
