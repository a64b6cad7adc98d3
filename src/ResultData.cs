/*
 * Result shapes that pair a success flag and message with one payload each, such as users, roles,
 * organizations, levels or extended properties. ResultData carries a free-form property bag.
 * OrganizationDetailInfo nests through SubOrganizations to form a tree, and its Members list the
 * users of each node.
 */
using System.Collections.Generic;
using Forguncy.Model;

namespace CommonUtilities
{
    public class ResultDataBase
    {
        public bool Result { get; set; }

        public string Message { get; set; }
    }

    public class ResultData : ResultDataBase
    {
        public ResultData()
        {
            // Properties has only a private setter, so for an instance built here it is never
            // null.
            Properties = new Dictionary<string, object>();
        }

        public Dictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// Copies only Result and Message into a new base instance, dropping the Properties bag.
        /// </summary>
        public ResultDataBase GetPureInfo()
        {
            return new ResultDataBase()
            {
                Result = this.Result,
                Message = this.Message,
            };
        }
    }

    public class UserInfoResultData : ResultDataBase
    {
        public ResultUserInfo UserInfo { get; set; }
    }

    public class UserInfosResultData : ResultDataBase
    {
        public List<ResultUserInfo> Users { get; set; }
    }

    public class RolesResultData : ResultDataBase
    {
        public List<string> Roles { get; set; }
    }

    public class OrganizationInfosResultData : ResultDataBase
    {
        public List<OrganizationDetailInfo> OrganizationInfos { get; set; }
    }

    public class OrganizationLevelsResultData : ResultDataBase
    {
        public List<string> OrganizationLevels { get; set; }
    }

    public class ExtendedPropertiesResultData : ResultDataBase
    {
        public List<PropertyInfoForUser> ExtendedProperties { get; set; }
    }

    public class OrganizationDetailInfo
    {
        public string ParentOrganizationPath { get; set; }

        public string OrganizationPath { get; set; }

        public string OrganizationName { get; set; }

        public string OrganizationLevelName { get; set; }

        /// <summary>
        /// Children use the same type, so an organization tree can nest to any depth; nothing here
        /// limits it or guards against cycles.
        /// </summary>
        public List<OrganizationDetailInfo> SubOrganizations { get; set; }

        public List<OrganizationMemberUserInfo> Members { get; set; }
    }

    public class OrganizationMemberUserInfo
    {
        /// <summary>
        /// Whether the member is a Windows account; stored as given.
        /// </summary>
        public bool IsWindowsUser { get; set; }

        public bool IsLeader { get; set; }

        public string UserName { get; set; }

        public string OrganizationRole { get; set; }
    }

    public class DesignerSettingUserInfo
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Stored as given; nothing in this type applies it.
        /// </summary>
        public bool AddedToAdministratorRole { get; set; }
    }
}
