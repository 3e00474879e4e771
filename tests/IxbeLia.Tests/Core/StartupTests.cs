using System;
using System.Diagnostics;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Tests.Building;
using Newtonsoft.Json.Linq;
using Terraria;
using Xunit;

namespace IxbeLia.Tests.Core
{
    public class StartupTests
    {
        /// <summary>The game starts to its menu with the client's settings read from the file, and a change is written back.</summary>
        [Fact]
        public void StartReachesTheMenuWithSettingsLoadedAndSaved()
        {
            string chat = HeadlessRun.Output;
            Assert.True(HeadlessRun.EndedOnMenu);
            // .textcolor showed the color the file had (10,20,30 is 0A141E).
            Assert.Contains("0A141E", chat);
            JObject saved = JObject.Parse(HeadlessRun.SavedAtEnd);
            Assert.Equal("1,2,3", (string)saved["TextColor"]);
            Assert.NotNull(saved["UseFna"]);
            Assert.Equal(new[] { "friends", "local", "servers" }, saved["LobbySectionOrder"].ToObject<string[]>());
        }

        /// <summary>The client's start under Mono imports the system's certificates into Mono's store and leaves its marker.</summary>
        [Fact]
        public void StartImportsTheSystemCertificates()
        {
            HeadlessRun.Output.ToString();
            string home = Path.Combine(HeadlessRun.Root, "home-" + Guid.NewGuid().ToString("N"));
            string before = Environment.GetEnvironmentVariable("HOME");
            Process client;
            // A home of its own, so the import fills a store of its own.
            Environment.SetEnvironmentVariable("HOME", home);
            try { client = Build.Client(Path.Combine(home, "save"), "{}", ""); }
            finally { Environment.SetEnvironmentVariable("HOME", before); }
            try
            {
                // The marker lies in Mono's own store beside what was imported, so the next start skips the import.
                string trust = Path.Combine(home, ".config", ".mono", "new-certs", "Trust");
                Assert.True(HeadlessRun.Eventually(() => File.Exists(Path.Combine(trust, ".ixbelia-sync"))), "no certificate was imported");
                Assert.True(Directory.GetFiles(trust, "*.0").Length > 20);
            }
            finally
            {
                Build.Quit(client);
            }
        }
    }
}
