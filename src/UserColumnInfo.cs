/*
 * Client-side snapshot of user, role, property and organization data. UserColumnInfo holds
 * id-keyed lookups for roles, properties, organization nodes, levels and members, plus a detail
 * record per user. UserDetailInfo records one user's roles, memberships, leadership, accessible
 * trees, property values and level names as id sets and maps. Most collection properties create an
 * empty instance on first read when unset. JsonIgnore keeps UserId and the node dictionary out of
 * Json.NET output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CommonUtilities
{
    public class UserColumnInfo
    {
        private Dictionary<int, string> _roleNames;
        private Dictionary<int, PropertyInfo> _propertyInfos;
        private List<OrganizationNodeInfo> _organizationNodeList;
        private List<OrganizationLevelInfo> _organizationLevelList;
        private List<UserDetailInfo> _userRoleInfo;

        /// <summary>
        /// This lazy getter replaces a null backing field, including after null is set, with an
        /// empty dictionary on the next read. The four collection properties below follow the same
        /// pattern.
        /// </summary>
        public Dictionary<int, string> RoleNames
        {
            get
            {
                if (_roleNames == null)
                {
                    _roleNames = new Dictionary<int, string>();
                }

                return _roleNames;
            }
            set
            {
                _roleNames = value;
            }
        }

        public Dictionary<int, PropertyInfo> PropertyInfos
        {
            get
            {
                if (_propertyInfos == null)
                {
                    _propertyInfos = new Dictionary<int, PropertyInfo>();
                }

                return _propertyInfos;
            }
            set
            {
                _propertyInfos = value;
            }
        }

        public List<OrganizationNodeInfo> OrganizationNodeList
        {
            get
            {
                if (_organizationNodeList == null)
                {
                    _organizationNodeList = new List<OrganizationNodeInfo>();
                }

                return _organizationNodeList;
            }
            set
            {
                _organizationNodeList = value;
            }
        }

        public List<OrganizationLevelInfo> OrganizationLevelList
        {
            get
            {
                if (_organizationLevelList == null)
                {
                    _organizationLevelList = new List<OrganizationLevelInfo>();
                }

                return _organizationLevelList;
            }
            set
            {
                _organizationLevelList = value;
            }
        }

        /// <summary>
        /// 保存的是用户Id号，前端用于显示用户名、全名以及判断是否存在使用
        /// </summary>
        public List<UserDetailInfo> UserRoleInfo
        {
            get
            {
                if (_userRoleInfo == null)
                {
                    _userRoleInfo = new List<UserDetailInfo>();
                }

                return _userRoleInfo;
            }
            set
            {
                _userRoleInfo = value;
            }
        }

        /// <summary>
        /// 获取用户信息时的服务器时间戳
        /// </summary>
        public DateTime VersionDate { get; set; }

        /// <summary>
        /// key - organizationId;
        /// value - 本部门下的部门成员
        /// </summary>
        public Dictionary<int, List<OrganizationMemberUserInfo>> OrganizationMemberDic { get; set; } = new Dictionary<int, List<OrganizationMemberUserInfo>>();

        /// <summary>
        /// Excluded from JSON, so after deserialization it holds only the empty dictionary from its
        /// initializer. Unlike the lazy properties, assigning null leaves it null.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, OrganizationNodeInfo> OrganizationNodeDic { get; set; } = new Dictionary<int, OrganizationNodeInfo>();
    }

    /// <summary>
    /// 对应一个用户在客户端上存储的数据信息。
    /// 用 UserID 唯一区分一个用户的登录。
    /// </summary>
    public class UserDetailInfo
    {
        /// <summary>
        /// Backing fields for lazily created sets and maps; each stays null until its property is
        /// first read or assigned.
        /// </summary>
        private HashSet<int> _userRolesInfo;
        private HashSet<int> _organizationBelongsTo;
        private Dictionary<int, int> _organizationRole;
        private HashSet<int> _organizationLeader;
        private HashSet<int> _rootOrganizationCanAccess;
        private Dictionary<int, string> _propertyValueInfo;
        private Dictionary<int, string> _organizationLevelInfo;

        /// <summary>
        /// Not serialized, so a deserialized UserDetailInfo has UserId 0 until something assigns
        /// it.
        /// </summary>
        [JsonIgnore]
        public int UserId { get; set; }

        public string UserName { get; set; }
        public string FullName { get; set; }

        public string Email { get; set; }

        public string Permissions { get; set; }

        public bool IsVirtualUser { get; set; }

        /// <summary>
        /// 是一个本地化用户，但不能定位到具体的组织部门
        /// </summary>
        public bool IsUnlocatedUser { get; set; }

        public bool IsEnable { get; set; }

        public bool IsWindowsUser { get; set; }

        /// <summary>
        /// 表示是否存在用户头像
        /// </summary>
        [DefaultValue(false)]
        public bool HasPicture { get; set; }

        /// <summary>
        /// 记录所有用户角色Id号
        /// </summary>
        public HashSet<int> UserRolesInfo
        {
            // The ?? with assignment creates and stores the set on the first read. Every set and
            // dictionary property below works the same way, so getters never return null.
            get { return _userRolesInfo ?? (_userRolesInfo = new HashSet<int>()); }
            set { _userRolesInfo = value; }
        }

        /// <summary>
        /// 记录用户所属的所有部门（非部门根节点）Id号
        /// </summary>
        public HashSet<int> OrganizationBelongsTo
        {
            get { return _organizationBelongsTo ?? (_organizationBelongsTo = new HashSet<int>()); }
            set { _organizationBelongsTo = value; }
        }

        /// <summary>
        /// 记录用户在对应部门中拥有的角色 Key - organization Id; Value - Role
        /// </summary>
        public Dictionary<int, int> OrganizationRole
        {
            get { return _organizationRole ?? (_organizationRole = new Dictionary<int, int>()); }
            set { _organizationRole = value; }
        }

        /// <summary>
        /// 记录用户是哪些部门的部门领导 Id号
        /// </summary>
        public HashSet<int> OrganizationLeader
        {
            get { return _organizationLeader ?? (_organizationLeader = new HashSet<int>()); }
            set { _organizationLeader = value; }
        }

        /// <summary>
        /// 记录用户可访问的部门树 Id号
        /// </summary>
        public HashSet<int> RootOrganizationCanAccess
        {
            get { return _rootOrganizationCanAccess ?? (_rootOrganizationCanAccess = new HashSet<int>()); }
            set { _rootOrganizationCanAccess = value; }
        }

        /// <summary>
        /// 记录客户端无需频繁向服务器请求的组织部门属性。
        /// 格式为"[parentId1],[organizationId1],[organizationId2]"
        /// 其中各Id使用逗号隔开。
        /// parentId1为需查询的部门树中对应结点Id号，后面为树中所有可访问的部门子结点Id号；
        /// 其中parentId1可用于下一次查询依据
        /// </summary>
        public string OrganizationQueryCache { get; set; }

        /// <summary>
        /// 记录用户的属性值
        /// </summary>
        public Dictionary<int, string> PropertyValueInfo
        {
            get { return _propertyValueInfo ?? (_propertyValueInfo = new Dictionary<int, string>()); }
            set { _propertyValueInfo = value; }
        }

        /// <summary>
        /// 记录用户相关的组织架构级名称 Key-level Id; Value- level name
        /// </summary>
        public Dictionary<int, string> OrganizationLevelInfo
        {
            get { return _organizationLevelInfo ?? (_organizationLevelInfo = new Dictionary<int, string>()); }
            set { _organizationLevelInfo = value; }
        }

        /// <summary>
        /// A plain string with no lazy default; it stays null until set.
        /// </summary>
        public string OrganizationSuperior { get; set; }
    }
}
