using System;
using System.Diagnostics;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Gba;
using IxbeLia.Music;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Songs;

namespace IxbeLia.Tests.Emu
{
    /// <summary>
    /// The console and video sites' stand-in (stubs/EmuSites), started once over a folder made here:
    /// the homebrew test games, a two-second clip ffmpeg makes, the cores Debian installs; the
    /// client's site settings point at it, and yt-dlp (Debian's) finds its video site plugin.
    /// </summary>
    static class Sites
    {
        public static readonly string DebianCores = "/usr/lib/" + (LibretroCores.IsArm64 ? "aarch64" : "x86_64") + "-linux-gnu/libretro";
        public static readonly string Data = Path.Combine(HeadlessRun.Root, "sites");
        public static readonly EmuSites.Server Server;

        static Sites()
        {
            HeadlessRun.Output.ToString();
            foreach (string dir in new[] { "games", "videos", "cores", "system/PPSSPP" }) Directory.CreateDirectory(Path.Combine(Data, dir));
            Game("pixel.gba", TestRoms.Gba(), "{ \"title\": \"Pixel Walker Advance\", \"author\": \"Tess\", \"description\": \"A walking demo\" }");
            Game("walker.nds", TestRoms.Nds(), "{ \"title\": \"Walker DS\", \"author\": \"Tess\", \"description\": \"A walking demo for two screens\" }");
            Game("disc.iso", TestRoms.PspIso("Disc Walker", "ULES-00002"), "{ \"title\": \"Disc Walker\", \"system\": \"psp\" }");
            Run("ffmpeg", "-v error -y -f lavfi -i testsrc=size=160x120:rate=15 -f lavfi -i sine=frequency=440 -t 2 -c:v libx264 -pix_fmt yuv420p -c:a aac -shortest -movflags +faststart \"" + Path.Combine(Data, "videos", "clip.mp4") + "\"");
            File.WriteAllText(Path.Combine(Data, "videos", "clip.mp4.json"), "{ \"title\": \"Tiny test clip\", \"channel\": \"IxbeLia tests\" }");
            // Debian packages no PSP core: the build server hands out Debian's mGBA core under the PSP
            // core's name, and the PSP host runs it as it runs any libretro core.
            File.Copy(Path.Combine(DebianCores, "mgba_libretro.so"), Path.Combine(Data, "cores", "ppsspp_libretro.so"), true);
            File.WriteAllText(Path.Combine(Data, "system", "PPSSPP", "compat.ini"), "[Hacks]\n");
            Server = new EmuSites.Server(SongsPlay.FreePort(), Data, DebianCores);
            LibretroCores.Server = Server.Url + "buildbot";
            GbaFinder.HomebrewHubSite = Server.Url + "hh";
            GbaFinder.UniversalDbSite = Server.Url + "udb";
            GbaFinder.ItchSite = Server.Url + "itch";
            GbaFinder.GameJoltSite = Server.Url + "gamejolt";
            GbaFinder.ArchiveSite = Server.Url + "archive";
            Video.VideoSource.ThumbnailSite = Server.Url + "video";
            Environment.SetEnvironmentVariable("IXBELIA_VIDEO_SITE", Server.Url + "video");
            // The plugin lies beside the stand-in's assembly where it was built (not where a test run copies it to).
            Environment.SetEnvironmentVariable("PYTHONPATH", Path.GetDirectoryName(new Uri(typeof(EmuSites.Server).Assembly.CodeBase).LocalPath));
            if (!File.Exists(MusicPlayer.YtDlpPath))
            {
                Directory.CreateDirectory(MusicPlayer.BinFolder);
                File.Copy("/usr/bin/yt-dlp", MusicPlayer.YtDlpPath);
                FfmpegTool.MakeExecutable(MusicPlayer.YtDlpPath);
            }
        }

        static void Game(string name, byte[] data, string about)
        {
            File.WriteAllBytes(Path.Combine(Data, "games", name), data);
            File.WriteAllText(Path.Combine(Data, "games", name + ".json"), about);
        }

        static void Run(string program, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
                p.WaitForExit();
        }
    }
}
