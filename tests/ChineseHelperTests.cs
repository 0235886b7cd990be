/*
 * Checks that Han characters give lower-case initials, letters and digits stay, and the rest
 * drops.
 */
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class ChineseHelperTests
    {
        [Fact]
        public void FirstLettersTakeInitialsOfHanAndKeepLettersAndDigits()
        {
            Assert.Equal("zgABC123", ChineseHelper.GetFirstLetters(" 中国 ABC 123!"));
        }
    }
}
