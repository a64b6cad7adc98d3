/*
 * Selects a checker by the strength flag, passes it the password, username and empty-handling
 * flag, and returns its result unchanged.
 */
using Forguncy.Common;

namespace CommonUtilities
{
    public static class PasswordValidator
    {
        /// <summary>
        /// 密码是否有效
        /// </summary>
        public static ResultData CheckPassword(string password, string username, bool willIgnoreEmpty, bool isStrong)
        {
            return PasswordCheckerFactory.GetChecker(isStrong).Check(password, username, willIgnoreEmpty);
        }
    }
}
