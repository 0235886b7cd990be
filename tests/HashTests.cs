/*
 * Checks the MD5 of "abc" as upper-case hex, and that generated passwords have the requested
 * length.
 */
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class HashTests
    {
        [Fact]
        public void Md5IsUpperCaseHex()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", BfMd5Utils.ComputMD5("abc"));
        }

        [Fact]
        public void PasswordIsCutToItsLengthOrExtendedToIt()
        {
            Assert.Equal("37", BfPasswordGenerator.GeneratePassword("abcdef", 2));
            // A two-character seed still yields four characters.
            Assert.Equal("37bf", BfPasswordGenerator.GeneratePassword("ab", 4));
        }
    }
}
