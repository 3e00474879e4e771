/*
 * Checks that .isaid shows the client's current ID and that .isaid new replaces it, both in the
 * chat answer and in its file.
 */
using System.IO;
using IxbeLia.Identity;
using Xunit;

namespace IxbeLia.Tests.Core
{
    public class IdentityTests
    {
        /// <summary>.isaid shows the ID; .isaid new makes another, kept in identity.json.</summary>
        [Fact]
        public void IsaidShowsTheIdAndNewMakesAnother()
        {
            // Reading Output forces HeadlessRun's one start, so the client is running first.
            HeadlessRun.Output.ToString();
            string before = ClientIdentity.Text;
            Assert.Contains(before, HeadlessRun.Chat(".isaid"));
            string answer = HeadlessRun.Chat(".isaid new");
            Assert.NotEqual(before, ClientIdentity.Text);
            Assert.Contains(ClientIdentity.Text, answer);
            Assert.Contains(ClientIdentity.Text, File.ReadAllText(ClientIdentity.FilePath));
        }
    }
}
