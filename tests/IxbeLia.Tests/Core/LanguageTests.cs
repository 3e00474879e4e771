using IxbeLia.Languages;
using Xunit;

namespace IxbeLia.Tests.Core
{
    public class LanguageTests
    {
        /// <summary>.language opens the language window; a language nobody has is answered with the ones there are.</summary>
        [Fact]
        public void LanguageOpensTheWindowAndRefusesAnUnknownLanguage()
        {
            HeadlessRun.Output.ToString();
            HeadlessRun.Chat(".language");
            try
            {
                Assert.True(LanguageWindow.Visible);
            }
            finally
            {
                LanguageWindow.Close();
            }
            Assert.Contains("There is no language called 'klingon'", HeadlessRun.Chat(".language klingon"));
        }
    }
}
