/*
 * Checks that a language and version turn into display text and back unchanged, for example CS
 * with v8 to "C# v8" and back. It also checks that the professional licence check turns down a
 * well-formed key with a message saying it can't be verified.
 */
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
        public void TheLicenceCheckAcceptsNoKey()
        {
            // Any exception type passes; only the message text is checked.
            var e = Assert.ThrowsAny<System.Exception>(() => ProfessionalRegistration.Verify("AAAA-BBBB-CCCC-DDDD"));
            Assert.Contains("can't be verified", e.Message);
        }
    }
}
