using System.IO;
using IxbeLia.Core;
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
    }
}
