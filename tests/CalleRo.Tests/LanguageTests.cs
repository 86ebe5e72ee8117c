/*
 * Checks that every supported language code yields non-blank login texts, and that an unknown code
 * yields the "#No text available" marker. SetLanguage sets the language that LangHelperPCL.GetText
 * then reads from.
 */
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Langs;
using Xunit;

namespace CalleRo.Tests
{
    public class LanguageTests
    {
        [Theory]
        [InlineData("PTBR")]
        [InlineData("ENUS")]
        [InlineData("ESES")]
        [InlineData("ITIT")]
        [InlineData("SKSK")]
        [InlineData("RURU")]
        [InlineData("ZHHANS")]
        public void EveryLoginLanguageHasTheLoginTexts(string lingua)
        {
            LanguageHelper.SetLanguage(lingua);

            Assert.False(string.IsNullOrWhiteSpace(LangHelperPCL.GetText("LOGIN_USERNAMEVAZIO")));
            Assert.False(string.IsNullOrWhiteSpace(LangHelperPCL.GetText("txtUsuarioPlaceHolder")));
        }

        [Fact]
        public void UnknownLanguageCodeGivesNoText()
        {
            // "XX" is not one of the codes above, so the lookup falls through to the marker text
            // instead of returning blank.
            LanguageHelper.SetLanguage("XX");

            Assert.Equal("#No text available", LangHelperPCL.GetText("LOGIN_USERNAMEVAZIO"));
        }
    }
}
