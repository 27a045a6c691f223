/*
 * Checks HangulJamo: DecomposeHangul turns each Hangul syllable into its initial consonant and
 * keeps other characters, and gives empty for null or empty input. IsJamoOnly is true only for
 * text made wholly of compatibility jamo.
 */
namespace App.Tests
{
    using Xunit;

    public class HangulJamoTests
    {
        /// <summary>
        /// "가힣" covers the first and last syllables of the Hangul block.
        /// </summary>
        [Theory]
        [InlineData("빨리", "ㅃㄹ")]
        [InlineData("가힣", "ㄱㅎ")]
        [InlineData("보고서a1.txt", "ㅂㄱㅅa1.txt")]
        public void DecomposeHangul_TurnsSyllablesIntoInitialsAndKeepsOtherCharacters(string text, string expected)
        {
            Assert.Equal(expected, HangulJamo.DecomposeHangul(text));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void DecomposeHangul_GivesEmptyForNullOrEmpty(string? text)
        {
            // The null-forgiving operator lets the null case reach the non-nullable parameter.
            Assert.Equal(string.Empty, HangulJamo.DecomposeHangul(text!));
        }

        /// <summary>
        /// Vowel jamo count as well; a syllable, a space or whitespace alone gives false.
        /// </summary>
        [Theory]
        [InlineData("ㄱㅎㄸ", true)]
        [InlineData("ㅏㅣ", true)]
        [InlineData("빨", false)]
        [InlineData("ㅃ리", false)]
        [InlineData("ㄱ ㄴ", false)]
        [InlineData("   ", false)]
        public void IsJamoOnly_AcceptsCompatibilityJamoOnly(string text, bool expected)
        {
            Assert.Equal(expected, HangulJamo.IsJamoOnly(text));
        }
    }
}
