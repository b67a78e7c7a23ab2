using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ElnoNia;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void ProgramOpensTheTranslatedWelcomePage()
        {
            Assert.NotNull(WizardFrame.Frame);

            Assert.Equal(new[] { "frmWelcome", "System Health Apps Registration Utility", "Welcome to the Contoso System Health Apps Registration Utility." }, WizardFrame.StartPage);
        }

        [Fact]
        public void EveryKeyTheSourcesUseHasAnEnglishText()
        {
            string sources = Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "../../../../001_ElnoNia/src");
            IEnumerable<string> keys = Directory.GetFiles(sources, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "GetTranslationFromKey\\(\"(\\w+)\"\\)").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct();
            Localization.Instance.Initialize("en", "US");

            Assert.Empty(keys.Where(k => Localization.Instance.GetTranslationFromKey(k) == k));
        }

        [Fact]
        public void ACultureWithoutTextsFallsBackToEnglish()
        {
            Localization.Instance.Initialize("xx", "YY");

            Assert.Equal("Continue", Localization.Instance.GetTranslationFromKey("Button_Continue"));
        }
    }
}
