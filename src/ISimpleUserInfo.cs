/*
 * Read-only view of a user's basic profile and roles, with lookups for custom property values and
 * for the full UserInfo record.
 */
using System.Collections.Generic;

namespace CommonUtilities
{
    public interface ISimpleUserInfo
    {
        string UserName { get; }
        string FullName { get; }
        string Email { get; }
        bool HasPicture { get; }

        HashSet<string> Role { get; }

        /// <summary>
        /// 使用英文逗号分割的角色组成的字符串
        /// </summary>
        string RoleString { get; }

        bool IsEnabled { get; }

        CustomPropertyValueResult GetCustomPropertyValue(string propertyName);

        UserInfo GetFullUserInfo();
    }
}
