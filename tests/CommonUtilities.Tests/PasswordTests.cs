/*
 * Checks the outcomes and messages of PasswordValidator.CheckPassword in normal and strong mode,
 * through two helpers that fix the user name to "tom" and pass false as the third argument, so
 * empty passwords count as failures. In strong mode the rules are met in order: length first, then
 * the user name, then character variety, and each failing case asserts which message wins.
 */
using Forguncy.Properties;
using Xunit;

namespace CommonUtilities.Tests
{
    public class PasswordTests
    {
        static ResultData Normal(string password)
        {
            return PasswordValidator.CheckPassword(password, "tom", false, false);
        }

        static ResultData Strong(string password, string username = "tom")
        {
            return PasswordValidator.CheckPassword(password, username, false, true);
        }

        static void AssertFails(ResultData result, string message)
        {
            Assert.False(result.Result);
            Assert.Equal(message, result.Message);
        }

        [Fact]
        public void NormalPasswordNeedsSixToEighteenCharacters()
        {
            var lengthMessage = string.Format(Resources.PasswordInvalidLength, 6, 18);

            Assert.True(Normal("abcdef").Result);
            Assert.True(Normal(new string('a', 18)).Result);
            AssertFails(Normal("abcde"), lengthMessage);
            AssertFails(Normal(new string('a', 19)), lengthMessage);
        }

        [Fact]
        public void EmptyPasswordPassesOnlyWhenIgnored()
        {
            foreach (var isStrong in new[] { false, true })
            {
                // A true third argument lets empty or null text pass in both modes; false rejects
                // both.
                Assert.True(PasswordValidator.CheckPassword("", "tom", true, isStrong).Result);
                Assert.True(PasswordValidator.CheckPassword(null, "tom", true, isStrong).Result);
                Assert.False(PasswordValidator.CheckPassword("", "tom", false, isStrong).Result);
                Assert.False(PasswordValidator.CheckPassword(null, "tom", false, isStrong).Result);
            }
        }

        [Fact]
        public void StrongPasswordNeedsEightToEighteenCharacters()
        {
            var lengthMessage = string.Format(Resources.PasswordInvalidLength, 8, 18);

            Assert.True(Strong("abcDE12!").Result);
            Assert.True(Strong("abcDE12!abcDE12!ab").Result);
            AssertFails(Strong("abcD12!"), lengthMessage);
            AssertFails(Strong("abcDE12!abcDE12!abc"), lengthMessage);
            // "Tom1!" also contains the user name, yet the length message is reported, which shows
            // the length check runs first.
            AssertFails(Strong("Tom1!"), lengthMessage);
        }

        [Fact]
        public void StrongPasswordMustNotContainTheUserName()
        {
            // Matching ignores case ("ToM" against "tom"), and "abcdefgh" gets the user-name
            // message rather than the strength one.
            AssertFails(Strong("MyToM123!"), Resources.PasswordShouldNotContainUsername);
            AssertFails(Strong("abcdefgh", "ABC"), Resources.PasswordShouldNotContainUsername);
            // An empty or null user name skips this check.
            Assert.True(Strong("MyToM123!", "").Result);
            Assert.True(Strong("MyToM123!", null).Result);
        }

        /// <summary>
        /// Any three of lower case, upper case, digits and symbols pass; "abcdefgh1" has only two
        /// kinds. A passing result carries a null message.
        /// </summary>
        [Theory]
        [InlineData("abcDEF12", true)]
        [InlineData("abcdef1!", true)]
        [InlineData("ABCDEF1!", true)]
        [InlineData("abcDEF!?", true)]
        [InlineData("abcdefgh1", false)]
        public void StrongPasswordNeedsThreeKindsOfCharacters(string password, bool valid)
        {
            var result = Strong(password);

            Assert.Equal(valid, result.Result);
            Assert.Equal(valid ? null : Resources.PasswordShouldBeStrong, result.Message);
        }
    }
}
