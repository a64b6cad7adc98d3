/*
 * Accepts a name only if it is neither null nor empty and
 * NameManager.IsInValidUserServiceFieldName does not flag it.
 */
using Forguncy.Common;

namespace CommonUtilities
{
    public static class UserServiceFieldNameValidator
    {
        public static bool IsValidUserServiceField(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            if (NameManager.IsInValidUserServiceFieldName(userName))
            {
                return false;
            }

            return true;
        }
    }
}
