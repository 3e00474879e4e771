using System.IO;
using System.Net;
using System.Net.Sockets;
using IxbeLia.Core;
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
                    Updater.CheckForUpdates();
                    Assert.True(HeadlessRun.Eventually(() => Updater.IsModal));
                }
                finally
                {
                    Updater.ServerUrl = address;
                }
            }
        }
    }
}
