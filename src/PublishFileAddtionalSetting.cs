using System;

namespace CommonUtilities
{
    /// <summary>
    /// 项目上团队发布文件的时候的附加信息
    /// </summary>
    public class PublishFileAddtionalSetting
    {
        /// <summary>
        /// 发布信息的版本号
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// 保护权限的角色，非 json 数组，逗号分割
        /// 发布项目有 bug 需要打开工具解密一下
        /// </summary>
        public string Roles { get; set; }

        /// <summary>
        /// 属性
        /// 发布项目有 bug 需要打开工具解密一下
        /// </summary>
        public string Properties { get; set; }

        /// <summary>
        /// Stored as text exactly as given. Nothing in this class checks its pairing with
        /// ComparePasswordStringPublicKey.
        /// </summary>
        public string ComparePasswordString { get; set; }

        public string ComparePasswordStringPublicKey { get; set; }

        public string ProtectedMode { get; set; }

        /// <summary>
        /// 是否启用了数据源
        /// </summary>
        public bool IsProjectUsedLinkedTable { get; set; }
    }

    /// <summary>
    /// 合并功能发布文件的附加信息
    /// </summary>
    public class PublishMergeInfo
    {
        public string AllUsers { get; set; }

        public string AllRoles { get; set; }

        public string AllPropertyInfos { get; set; }

        public string AllOrganizationNodes { get; set; }

        public string AllOrganizationMembers { get; set; }

        public string AllOrganizationLevels { get; set; }
    }

    /// <summary>
    /// Both default to false, so an absent setting leaves the role permissions in effect.
    /// </summary>
    public class PermissionOverrideOption
    {
        /// <summary>
        /// 是否关闭角色的【页面使用权限】
        /// </summary>
        public bool OverridePageAuthority { get; set; } = false;

        /// <summary>
        /// 是否关闭角色的【页面可视权限】和【页面元素使用权限】
        /// </summary>
        public bool OverridePageUIPermissions { get; set; } = false;
    }
}
