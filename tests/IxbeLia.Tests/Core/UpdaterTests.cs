using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using IxbeLia.Core;
using IxbeLia.Tests.Building;
using UpdateServer;
using Xunit;

namespace IxbeLia.Tests.Core
{
    public class UpdaterTests
    {
        /// <summary>The check asks the update server (a setting, here the local stand-in) and offers a newer build in its modal.</summary>
        [Fact]
        public void TheCheckOffersANewerBuildFromTheUpdateServer()
        {
            HeadlessRun.Output.ToString();
            // The check's modal belongs to the title screen.
            if (!Terraria.Main.gameMenu) Terraria.WorldGen.SaveAndQuit();
            string data = Path.Combine(HeadlessRun.Root, "updates");
            Directory.CreateDirectory(Path.Combine(data, "api", "release"));
            File.WriteAllText(Path.Combine(data, "api", "release", "IxbeLia.exe"), "the next build");
            File.WriteAllText(Path.Combine(data, "api", "release.json"), "{ \"version\": \"99.0.0\", \"hotfix\": 0, \"notes\": \"Faster.\" }");
            string address = Updater.ServerUrl;
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            int free = ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            using (var server = new Server(free, data))
            {
                try
                {
                    Updater.ServerUrl = server.Url.TrimEnd('/');
                    Assert.False(Updater.IsModal);
                    // The start's own check may still be running, and a second is refused meanwhile: check again until one answers.
                    Assert.True(HeadlessRun.Eventually(() =>
                    {
                        if (Updater.IsModal) return true;
                        Updater.CheckForUpdates();
                        return false;
                    }));
                }
                finally
                {
                    Updater.ServerUrl = address;
                }
            }
        }

        /// <summary>
        /// Update now, in a client started as mono IxbeLia.exe, installs the newer build beside the exe and the
        /// client comes back: started again with its arguments, it draws its screen anew.
        /// </summary>
        [Fact]
        public void UpdateNowInstallsTheBuildAndTheClientComesBack()
        {
            HeadlessRun.Output.ToString();
            string root = Path.Combine(HeadlessRun.Root, "update-" + Guid.NewGuid().ToString("N"));
            string file = Path.GetFileName(root) + ".txt";
            string installed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            Directory.CreateDirectory(Path.Combine(root, "data", "api", "release"));
            File.WriteAllText(Path.Combine(root, "data", "api", "release", file), "the next build");
            File.WriteAllText(Path.Combine(root, "data", "api", "release.json"), "{ \"version\": \"99.0.0\", \"hotfix\": 0 }");
            string trace = Path.Combine(root, "trace.txt");
            using (var server = new Server(Build.FreePort(), Path.Combine(root, "data")))
            {
                Process client = Build.Client(Path.Combine(root, "save"), "{ \"UpdateServer\": \"" + server.Url.TrimEnd('/') + "\" }", "", trace);
                try
                {
                    PollTests.Click(client, trace, "Update now");
                    Assert.True(HeadlessRun.Eventually(() => client.HasExited), "the client did not restart");
                    Assert.Equal("the next build", File.ReadAllText(installed));
                    File.Delete(trace);
                    Assert.True(HeadlessRun.Eventually(() => File.Exists(trace)), "the client did not come back");
                }
                finally
                {
                    // The client started again reads the same input: it quits too.
                    Build.Quit(client);
                    File.Delete(installed);
                }
            }
        }
    }
}
