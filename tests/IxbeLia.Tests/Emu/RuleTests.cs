using System;
using System.IO;
using System.Linq;
using System.Net;
using IxbeLia.Gba;
using IxbeLia.Gba.Trainer;
using IxbeLia.Video;
using Xunit;

namespace IxbeLia.Tests.Emu
{
    public class RuleTests
    {
        /// <summary>What the trainer builder packs, the console unpacks: runs, repeats and noise alike.</summary>
        [Fact]
        public void Lz77PacksWhatItUnpacks()
        {
            var random = new Random(7);
            foreach (byte[] data in new[] { new byte[300], Enumerable.Range(0, 5000).Select(i => (byte)(i % 7 * 3)).ToArray(), Enumerable.Range(0, 999).Select(_ => (byte)random.Next(256)).ToArray() })
            {
                byte[] packed = Lz77.Compress(data);
                Assert.Equal(0, packed.Length % 4);
                Assert.Equal(data, Lz77.Decompress(packed, 0));
            }
            Assert.True(Lz77.Compress(new byte[4096]).Length < 600);
        }

        /// <summary>The outline keeps its own colour in the palette when it merges with a protected colour, as the builder's parts are drawn with it.</summary>
        [Fact]
        public void QuantizedPaletteKeepsTheOutlineColour()
        {
            Rgb hair = new Rgb(32, 32, 32), white = new Rgb(248, 248, 248);
            var picture = new[,] { { new Rgba(hair), new Rgba(TrainerColors.Outline), new Rgba(white) } };
            var (palette, _) = TrainerCompose.Quantize(new System.Collections.Generic.List<Rgba[,]> { picture }, new[] { hair }, 2);
            Assert.Contains(TrainerColors.Outline, palette);
        }

        /// <summary>A DS header is told by its own checksum, so a Game Boy Advance ROM or a damaged header isn't taken for one.</summary>
        [Fact]
        public void DsHeadersAreToldByTheirChecksum()
        {
            byte[] ds = TestRoms.Nds(), gba = TestRoms.Gba();
            Assert.True(DsRom.IsDs(ds));
            Assert.False(DsRom.IsDs(gba));
            Assert.Null(PokemonGame.CheckRom(gba));
            ds[0x20] ^= 1;
            Assert.False(DsRom.IsDs(ds));
            Assert.NotNull(PokemonGame.CheckRom(ds));
        }

        /// <summary>ffmpeg's reads of a stream's cache: a range, the rest from a place, the whole, and one past the end.</summary>
        [Fact]
        public void CacheServerAnswersRanges()
        {
            Sites.Server.ToString();
            string clip = Path.Combine(Sites.Data, "videos", "clip.mp4");
            byte[] file = File.ReadAllBytes(clip);
            var cache = new RangeCache(Sites.Server.Url + "files/videos/clip.mp4", new System.Collections.Generic.Dictionary<string, string>(), Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4"));
            string url = CacheServer.Url(cache, "video/mp4");
            try
            {
                Assert.Equal(file.Skip(100).Take(50).ToArray(), Get(url, r => r.AddRange(100, 149), 206));
                Assert.Equal(file.Skip(file.Length - 10).ToArray(), Get(url, r => r.AddRange(file.Length - 10), 206));
                Assert.Equal(file, Get(url, r => { }, 200));
                var beyond = Assert.Throws<WebException>(() => Get(url, r => r.AddRange(file.Length), 0));
                Assert.Equal(416, (int)((HttpWebResponse)beyond.Response).StatusCode);
            }
            finally { cache.Release(); }
        }

        static byte[] Get(string url, Action<HttpWebRequest> range, int status)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            range(request);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var body = new MemoryStream())
            {
                Assert.Equal(status, (int)response.StatusCode);
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }
    }
}
