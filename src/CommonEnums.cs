/*
 * Declares the shared enumerations: image attachment options, user and login kinds, privilege
 * codes, database types, page visit modes, auto ID settings, SQL-style object and statement
 * keywords, license and concurrency result codes, and week-of-month choices. They hold no logic.
 * What matters is their numeric values, several of them set explicitly so stored or compared
 * numbers stay fixed. It also matters which member sits at zero, because that is what an unset
 * field of the type holds.
 */
using System;
using System.ComponentModel;
using Forguncy.Properties;
using Forguncy.Common;

namespace CommonUtilities
{
    #region AttachingImageScope
    public enum AttachingImageScope : int
    {
        TempFolder,
        UploadFolder
    }
    #endregion

    #region AttachingImageSizeMode
    public enum AttachingImageSizeMode : int
    {
        Orginal,
        Small,
        Medium,
    }
    #endregion
    public enum PropertyType
    {
        User,
        Text
    }

    public enum UserInfoType
    {
        UserName,
        FullName,
        Role,
        Other,
    }

    public enum UserProviderType : int
    {
        Form,
        Windows,
        SecurityProvider
    }
    /// <summary>
    /// Codes are grouped by explicit ranges: 1000x for users, 3000x for organization levels, 4000x
    /// for organization membership, 5000x for user attributes, 6000x for other settings, 7000x for
    /// backup and import/export, 8000x for server licensing and 10000x for the last group. A member
    /// written without a value takes the previous value plus one, so one inserted after DeleteUser
    /// would become 10004. Give each new code an explicit number so it stays in its range.
    /// </summary>
    public enum Privileges
    {
        #region 全局常量
        None = 0,
        OnlyAdministrator = 1,
        #endregion

        #region 用户管理
        CreateUser = 10001,

        UpdateUser = 10002,

        DeleteUser = 10003,

        #region 组织架构
        CreateOrganizationLevel = 30001,

        DeleteOrganizationLevel = 30002,

        UpdateOrganizationLevel = 30003,

        SaveOrganization = 40001,

        AddUserToOrganization = 40002,

        DeleteUserFromOrganization = 40003,
        #endregion

        #region 用户属性
        CreateUserAttribute = 50001,

        UpdateUserAttribute = 50002,

        DeleteUserAttribute = 50003,
        #endregion

        #region 其它设置()
        SaveEmailConfiguration = 60001,

        ChangeConcurrencyUserCount = 60002,

        #region 导入导出
        UsersBackup = 70001,

        UsersRestore = 70002,

        UsersImport = 70003,

        UsersExport = 70004,
        #endregion

        #region 服务器授权
        ActiveBaseServerLicense = 80001,

        InActiveBaseServerLicense = 80002,
        #endregion

        #endregion

        #endregion

        #region 位置
        Publisher = 100001,
        /// <summary>
        /// 情报工作流授权
        /// </summary>
        Workflow = 100002,

        GetServerData = 100003
        #endregion
    }

    #region 连接数据库类型枚举
    /// <summary>
    /// 连接数据库的类型枚举定义
    /// </summary>
    public enum DataBaseType
    {
        /// <summary>
        /// SQL Server embedded database
        /// </summary>
        SqlServerCompact,
        /// <summary>
        /// SQL Server databases
        /// </summary>
        SqlServer,
        /// <summary>
        /// MS Access database
        /// </summary>
        Access,
        /// <summary>
        /// Oracle databases
        /// </summary>
        Oracle,
        /// <summary>
        /// ODBC data sources
        /// </summary>
        Odbc,
        /// <summary>
        /// SQLite database file
        /// </summary>
        Sqlite,
        /// <summary>
        /// MySQL database
        /// </summary>
        MySql,
        /// <summary>
        /// 第三方提供的数据库类型
        /// </summary>
        Other
    }
    #endregion
    #region DataBase 类型枚举
    public enum ColumnUpdateType
    {
        DefaultValue,
        Unique,
        Require
    }

   
    #endregion

    #region VisitMode
    /// <summary>
    /// Flags enum: each value is a power of two so modes combine, e.g. Anonymous | LogonUser is 3,
    /// and None (0) means no mode is set.
    /// </summary>
    [Flags]
    public enum VisitMode
    {
        None = 0,
        [SRDescription("AuthorityManagerWindow_EveryoneCanVisitPages", null)]
        Anonymous = 1,
        [SRDescription("AuthorityManagerWindow_LogonUsersCanVisitPages", null)]
        LogonUser = 2,
        [SRDescription("AuthorityManagerWindow_Custom", null)]
        Custom = 4
    }
    #endregion
    public enum AbandonedIDReusingMode
    {
        /// <summary>
        /// Never is 0, so an unset field of this type means no reusing; Reusing is 1.
        /// </summary>
        Reusing = 1,
        Never = 0,
    }

    /// <summary>
    /// InValid is the zero member, so a default CheckResult reads as invalid rather than correct.
    /// </summary>
    internal enum CheckResult
    {
        InValid,
        Expired,
        VersionNotMatch,
        Correct
    }

    /// <summary>
    /// EditorBrowsableState.Never hides this enum from editor completion lists; code can still use
    /// it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum FocusMoveMode
    {
        Default,
        MoveFocusByEnter
    }

    public enum ObjectType
    {
        TABLE,
        TRIGGER,
        VIEW,
        INDEX,
        SEQUENCE,
    }

    public enum AutoIDGenerateTime
    {
        OpenPage,
        Save
    }
    public enum AutoIDComponentType
    {
        StaticText,
        UserInfo,
        Date,
        Number
    }
    public enum AlterTableType
    {
        RENAME,
        ADD,
        ALTER,
        DROP,
        RENAMECOLUMN,
        MODIFY,
        CHANGECOLUMN
    }
    public enum WhenTrigType
    {
        BEFORE,
        AFTER,
        INSTEADOF
    }
    public enum OperatingType
    {
        DELETE,
        INSERT,
        UPDATE
    }
    public enum SelectValueOption
    {
        VALUES,
        SELECT,
        DEFAULT
    }
    public enum CreateObjectOption
    {
        TEMP,
        TEMPORARY,
        VIRTUAL,
        EMPTY,
        ORREPLACE
    }

    /// <summary>
    /// Codes start at 1, so 0, the default value, matches no member.
    /// </summary>
    public enum ConcurrencyTokeCreateResultCode
    {
        Success = 1,
        BeKickoff = 2,
        NoEnoughLicense = 3
    }


    /// <summary>
    /// default(SerialKeyType) is 0, which matches no member, so an unset field is neither None nor
    /// any key type; compare against None explicitly.
    /// </summary>
    public enum SerialKeyType
    {
        None = -9527,
        CNServerNew = -1,
        CNUserNew = -2,
        JPServerAndUser = 1,
        JPDesigner = 2,
        CNConcurrencyUser = 3,
        KRServerAndUser = 101,
        KRDesigner = 102
    }

    public enum WeekOfMonth
    {
        [EnumDisplay("First")]
        First = 1,

        [EnumDisplay("Second")]
        Second = 2,

        [EnumDisplay("Third")]
        Third = 3,

        [EnumDisplay("Fourth")]
        Fourth = 4,

        /// <summary>
        /// Last is 0 while the others equal their position, so default(WeekOfMonth) is Last, not
        /// First.
        /// </summary>
        [EnumDisplay("Last")]
        Last = 0
    }
}
