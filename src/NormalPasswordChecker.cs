/*
 * Applies a basic password rule that checks only length, 6 to 18 characters inclusive, and ignores
 * the username argument. A null or empty password passes when willIgnoreEmpty is set and otherwise
 * fails with the length message; abcde fails and abcdef passes.
 */
using Forguncy.Properties;

namespace CommonUtilities
{
    class NormalPasswordChecker : IPasswordChecker
    {
        private const int MinLength = 6;
        private const int MaxLength = 18;
        public ResultData Check(string password, string usename, bool willIgnoreEmpty)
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

            return resultData;
        }
    }
}
