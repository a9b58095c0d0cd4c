using MideDex.VisualCommander;
using Xunit;

namespace VisualCommander.Tests
{
    public class LanguageTests
    {
        [Theory]
        [InlineData(Language.CS, LanguageVersion.v4, "C# v4")]
        [InlineData(Language.CS, LanguageVersion.v8, "C# v8")]
        [InlineData(Language.VB, LanguageVersion.v4, "VB v4")]
        public void LanguageTextRoundTrips(Language lang, string version, string text)
        {
            Assert.Equal(text, LanguageUI.ToString(lang, version));
            Assert.Equal(lang, LanguageUI.LangFromString(text));
            Assert.Equal(version, LanguageUI.LangVersionFromString(text));
        }

        [Fact]
        public void VersionFeatures()
        {
            VSVersion vs2013 = new VSVersion("12.0", "Microsoft Visual Studio");
            Assert.Equal("12", vs2013.GetVersion());
            Assert.True(vs2013.IsSearchMonitorAvailable());
            Assert.False(vs2013.IsRoslynCompiler());
            VSVersion vs2019 = new VSVersion("16.0", "Microsoft Visual Studio");
            Assert.True(vs2019.IsRoslynEditor());
            Assert.True(vs2019.IsCS8());
            Assert.False(new VSVersion("15.0", "Microsoft Visual Studio").IsCS8());
        }

        [Fact]
        public void TheLicenceCheckAcceptsNoKey()
        {
            var e = Assert.ThrowsAny<System.Exception>(() => ProfessionalRegistration.Verify("AAAA-BBBB-CCCC-DDDD"));
            Assert.Contains("can't be verified", e.Message);
        }
    }
}
