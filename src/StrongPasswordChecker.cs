/*
 * Validates passwords under the strong policy by running checks in a fixed order and returning the
 * message of the first one that fails. The order is: empty handling, a length of 8 to 18, no
 * case-insensitive username inside the password, then at least three of four character classes.
 */
using System;
using System.Text.RegularExpressions;

namespace CommonUtilities
{
    using Forguncy.Common;
    using Forguncy.Properties;

    class StrongPasswordChecker : IPasswordChecker
    {
        private static readonly Regex _lowerCharPattern = new Regex("[a-z]+", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex _upperCharPattern = new Regex("[A-Z]+", RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// In .NET, \d also matches non-ASCII Unicode digits, so those count as numbers too.
        /// </summary>
        private static readonly Regex _numberPattern = new Regex(@"\d+", RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// Only the listed ASCII punctuation and one typographic quote count as symbols; a space, a
        /// less-than or greater-than sign, or a plain apostrophe counts toward no class.
        /// </summary>
        private static readonly Regex _symbolPattern = new Regex(@"[;""=‘\,\/`\?\.|:\-~!@#\$%\^&\*\(\)_\+\{\}\[\]\(\)\\]+", RegexOptions.Singleline | RegexOptions.Compiled);
        private const int MinLength = 8;
        private const int MaxLength = 18;
        private const int StrongRequiredClassCount = 3;

        public ResultData Check(string password, string username, bool willIgnoreEmpty)
        {
            ResultData resultData = new ResultData() { Result = true };

            bool isEmpty = string.IsNullOrEmpty(password);
            if (willIgnoreEmpty && isEmpty)
            {
                return resultData;
            }

            if (isEmpty || (password.Length < MinLength || MaxLength < password.Length))
            {
                resultData.Result = false;
                resultData.Message = string.Format(Resources.PasswordInvalidLength, MinLength, MaxLength);
                return resultData;
            }

            // An empty username skips this test; with username Bob, the password myBOB123x is
            // rejected because lowercasing both sides finds bob inside.
            if (!string.IsNullOrEmpty(username) && password.ToLower().Contains(username.ToLower()))
            {
                resultData.Result = false;
                resultData.Message = Resources.PasswordShouldNotContainUsername;
                return resultData;
            }

            if (!IsStrongPassword(password))
            {
                resultData.Result = false;
                resultData.Message = Resources.PasswordShouldBeStrong;
                return resultData;
            }

            return resultData;
        }

        /// <summary>
        /// Counts how many of the four patterns match at least once: abcDEF12 has lower, upper and
        /// digit for three and passes, while abcdefg1 has two and fails.
        /// </summary>
        private static bool IsStrongPassword(string password)
        {
            int classCount = 0;
            if (_lowerCharPattern.IsMatch(password))
            {
                classCount++;
            }

            if (_upperCharPattern.IsMatch(password))
            {
                classCount++;
            }

            if (_numberPattern.IsMatch(password))
            {
                classCount++;
            }

            if (_symbolPattern.IsMatch(password))
            {
                classCount++;
            }

            return (classCount >= StrongRequiredClassCount);
        }
    }
}
