/*
 * Returns a new strong checker when isStrong is true, and otherwise a new length-only checker.
 */
namespace CommonUtilities
{
    static class PasswordCheckerFactory
    {
        public static IPasswordChecker GetChecker(bool isStrong)
        {
            if (isStrong)
            {
                return new StrongPasswordChecker();
            }

            return new NormalPasswordChecker();
        }
    }
}
