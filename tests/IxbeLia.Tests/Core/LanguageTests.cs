using System.IO;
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

        /// <summary>A pack sentence whose numbers skip one is filled in like any other.</summary>
        [Fact]
        public void APackSentenceThatSkipsANumberIsTranslated()
        {
            HeadlessRun.Output.ToString();
            string pack = Path.Combine(L10n.Folder, "zz.json");
            Directory.CreateDirectory(L10n.Folder);
            File.WriteAllText(pack, "{ \"Code\": \"zz\", \"Name\": \"Zz\", \"Strings\": { \"{0} hits {2} times\": \"{2} mal {0}\" } }");
            try
            {
                L10n.Reload();
                L10n.Select("zz");
                Assert.Equal("3 mal Bob", L10n.T("Bob hits 3 times"));
            }
            finally
            {
                File.Delete(pack);
                L10n.Select("");
                L10n.Reload();
            }
        }
    }
}
