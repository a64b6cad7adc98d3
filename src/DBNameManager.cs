/*
 * Gathers the reserved table and column names used for stored data. It offers checks that tell
 * whether a name is built in, and it maps internal column names to and from their localized
 * display names. DBNameManager holds the current names, and its nested classes group the user-info
 * table names, the creator and modifier columns and the workflow history columns.
 * GetUserInfoTableName builds the user table name for non-SQLite databases from a prefix and the
 * machine name. DBNameManagerV3 keeps the older GUID-style names with the same kind of checks.
 */
using Forguncy.Common;
using Forguncy.Properties;
using System;
using System.Linq;
using System.Text;

namespace CommonUtilities
{
    public static class DBNameManager
    {
        public const string AssignTo = "FGC_AssignTo";
        public const string State = "FGC_State";
        public const string LimitationTime = "FGC_LimitationTime";
        public const string LastNotificationTime = "FGC_LastNotificationTime";
        public const string ContainsNull = "2E642EE9-F6EF-4275-8952-5C6BF1AD41DC";
        public const string TempTablePrefix = "EA97033A-C079-42CA-A40A-9E1149BE793E";
        public const string ConcurrenceControlColumnName = "FGC_Rowversion";
        public const string UpdateHelpColumnName = "FGC_UpdateHelp";
        public const string WorkflowHistoryTableSuffix = "_FGC_WHT";

        /// <summary>
        /// True when the name belongs to any of the three built-in groups. LimitationTime and
        /// LastNotificationTime sit in both the workflow group and the control-column group, which
        /// does not change the result.
        /// </summary>
        public static bool IsForguncyColumn(string columnName)
        {
            return IsWorkflowColumn(columnName) || IsBuiltinControlColumns(columnName) || IsCreatorModifierColumns(columnName);
        }

        public static bool IsWorkflowColumn(string columnName)
        {
            return columnName == AssignTo || columnName == State || columnName == LimitationTime || columnName == LastNotificationTime;
        }

        public static bool IsBuiltinControlColumns(string columnName)
        {
            return columnName == ConcurrenceControlColumnName || columnName == UpdateHelpColumnName || columnName == LimitationTime || columnName == LastNotificationTime;
        }

        public static bool IsCreatorModifierColumns(string columnName)
        {
            return columnName == HistoryTableColumnName.CREATOR ||
                   columnName == HistoryTableColumnName.CREATEDATE ||
                   columnName == HistoryTableColumnName.LASTMODIFIER ||
                   columnName == HistoryTableColumnName.LASTMODIFYDATE;
        }

        /// <summary>
        /// Maps internal column names to localized display text. Any other name, including the
        /// limitation and notification time columns, is returned unchanged.
        /// </summary>
        public static string GetDisplayColumnName(string columnName)
        {
            switch (columnName)
            {
                case AssignTo:
                    return AssignToColumnDisplayName;
                case State:
                    return StateColumnDisplayName;
                case HistoryTableColumnName.LASTMODIFIER:
                    return Resources.TableColumnUsage_LastModifyBy;
                case HistoryTableColumnName.LASTMODIFYDATE:
                    return Resources.TableColumnUsage_LastModifyDate;
                case HistoryTableColumnName.CREATOR:
                    return Resources.TableColumnUsage_CreateBy;
                case HistoryTableColumnName.CREATEDATE:
                    return Resources.TableColumnUsage_CreateDate;
                case ConcurrenceControlColumnName:
                    return Resources.Table_ConcurrenceControlColumnName;
            }

            return columnName;
        }

        private static string AssignToColumnDisplayName => Resources.ColumnName_AssignTo;
        private static string StateColumnDisplayName => Resources.ColumnName_State;

        /// <summary>
        /// Reverses GetDisplayColumnName, matching case-insensitively under the invariant culture
        /// in a fixed order. The concurrence-control display name has no branch here and, like any
        /// unknown text, is returned as given.
        /// </summary>
        public static string GetRealColumnName(string displayColumnName)
        {
            if (StringComparer.InvariantCultureIgnoreCase.Compare(displayColumnName, AssignToColumnDisplayName) == 0)
            {
                return AssignTo;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Compare(displayColumnName, StateColumnDisplayName) == 0)
            {
                return State;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Compare(displayColumnName, Resources.TableColumnUsage_LastModifyBy) == 0)
            {
                return HistoryTableColumnName.LASTMODIFIER;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Compare(displayColumnName, Resources.TableColumnUsage_CreateBy) == 0)
            {
                return HistoryTableColumnName.CREATOR;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Compare(displayColumnName, Resources.TableColumnUsage_LastModifyDate) == 0)
            {
                return HistoryTableColumnName.LASTMODIFYDATE;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Compare(displayColumnName, Resources.TableColumnUsage_CreateDate) == 0)
            {
                return HistoryTableColumnName.CREATEDATE;
            }

            return displayColumnName;
        }

        /// <summary>
        /// The suffix match ignores case under the current culture, so Orders_fgc_wht counts as a
        /// workflow history table.
        /// </summary>
        public static bool IsWorflowHistoryTable(string tableName)
        {
            return tableName.EndsWith(WorkflowHistoryTableSuffix, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// A table is hidden when it is either a user-info table or a workflow history table.
        /// </summary>
        public static bool IsBuiltInvisibleTable(string tableName)
        {
            return UserColumnTemporaryTable.IsUserInfoTable(tableName) || IsWorflowHistoryTable(tableName);
        }

        // V6 自定义表用户表的字段
        public static class UserColumnTemporaryTable
        {
            // 不要修改它，v6的设计器版本会依赖此值
            private const string UserInfoTableName = "FGC_UserInfoTable";

            /// <summary>
            /// Recognized alongside UserInfoTableName as an exact, case-insensitive match.
            /// </summary>
            private const string UserInfoTableNameOldDesigner = "FGC_DesignerUserInfoTable";
            /// <summary>
            /// Prefixes of the user tables in non-SQLite databases: the first is used when
            /// runAtLocal is false, the second when it is true. GetUserInfoTableName follows them
            /// with W_ or S_ for Windows or security-provider users.
            /// </summary>
            private const string UserInfoExDBTableNamePerfix = "FGC_US_";
            private const string UserInfoExDBDesignTableNamePerfix = "FGC_USD_";
            private const string UserInfoWindowsAuthenticationPerfix = "W_";
            private const string UserInfoSecurityProviderAuthenticationPerfix = "S_";
            /// <summary>
            /// Filled lazily from Environment.MachineName. The setter can override it, and setting
            /// null makes the next read fetch the real name again.
            /// </summary>
            private static string _machineName;

            public const string UserName = "FGC_UserName";
            public const string FullName = "FGC_FullName";
            public const string Email = "FGC_Email";
            public const string Role = "FGC_Role";
            public const string OrganizationBelongsTo = "FGC_OrganizationBelongsTo";
            public const string RootOrganizationCanAccess = "FGC_RootOrganizationCanAccess";

            // 组织相关的两列
            public const string OrganizationQueryCache = "FGC_OrganizationQueryCache";
            public const string OrganizationSuperior = "FGC_OrganizationSuperior";

            /// <summary>
            /// Exact names are compared after ToLowerInvariant, while the two prefixes match
            /// case-insensitively under the current culture. Any non-SQLite name produced by
            /// GetUserInfoTableName therefore counts as a user-info table.
            /// </summary>
            public static bool IsUserInfoTable(string tableName)
            {
                return tableName.ToLowerInvariant() == UserInfoTableName.ToLowerInvariant() ||tableName.ToLowerInvariant() == UserInfoTableNameOldDesigner.ToLowerInvariant()||
                       tableName.StartsWith(UserInfoExDBTableNamePerfix, StringComparison.CurrentCultureIgnoreCase) ||
                       tableName.StartsWith(UserInfoExDBDesignTableNamePerfix, StringComparison.CurrentCultureIgnoreCase);
            }

            // 获取服务体系使用的用户表
            public static string GetBuiltInUserInfoTableName()
            {
                // Passing Sqlite selects the fixed name, so the other two arguments have no effect
                // and the result is always FGC_UserInfoTable.
                return GetUserInfoTableName(DataBaseType.Sqlite, true, UserProviderType.Windows);
            }

            public static string MachineName
            {
                get
                {
                    if (_machineName == null)
                    {
                        _machineName = Environment.MachineName;
                    }

                    return _machineName;
                }
                set
                {
                    _machineName = value;
                }
            }

            /// <summary>
            /// SQLite always uses one fixed table name. Other databases get a name made of a prefix
            /// and the machine name.
            /// </summary>
            public static string GetUserInfoTableName(DataBaseType dataBaseType, bool runAtLocal, UserProviderType userProviderType)
            {
                if (dataBaseType == DataBaseType.Sqlite)
                {
                    return UserInfoTableName;
                }
                else
                {
                    string tableName = MachineName;
                    // Example: runAtLocal with Windows users gives FGC_USD_ plus W_, so the prefix
                    // is FGC_USD_W_ (10 characters). A provider type other than these two adds
                    // nothing.
                    string prefix = runAtLocal ? UserInfoExDBDesignTableNamePerfix : UserInfoExDBTableNamePerfix;
                    prefix = userProviderType == UserProviderType.Windows ? prefix + UserInfoWindowsAuthenticationPerfix : prefix;
                    prefix = userProviderType == UserProviderType.SecurityProvider ? prefix + UserInfoSecurityProviderAuthenticationPerfix : prefix;
                    if (dataBaseType == DataBaseType.SqlServer)
                    {
                        // For SQL Server, the machine name is cut to 30 characters before being
                        // made valid, and the prefix is not counted in that limit.
                        tableName = tableName.Substring(0, Math.Min(30, tableName.Length));
                        // sqlserver这里不考虑代码是GB2312情况，那样就是乱码了
                        tableName = NameManager.MakeValideTableName(tableName);
                    }
                    else
                    {
                        // The ASCII round trip turns each non-ASCII character into '?' before
                        // MakeValideTableName sees the name.
                        var b = Encoding.ASCII.GetBytes(tableName);
                        tableName = Encoding.ASCII.GetString(b);
                        tableName = NameManager.MakeValideTableName(tableName);
                        // The length cap counts the prefix plus two more characters. With the
                        // 10-character FGC_USD_W_ prefix, at most 18 characters of the name
                        // remain, so the full name is at most 28 characters.
                        tableName = tableName.Substring(0, Math.Min(30 - prefix.Length - 2, tableName.Length));
                    }

                    return prefix + tableName;
                }
            }
        }

        /// <summary>
        /// Current names of the creator, creation date, last-modifier and last-modify-date columns,
        /// plus the two id column names.
        /// </summary>
        public static class HistoryTableColumnName
        {
            /// <summary>
            /// 创建人
            /// </summary>
            public const string CREATOR = "FGC_Creator";

            /// <summary>
            /// 创建日期
            /// </summary>
            public const string CREATEDATE = "FGC_CreateDate";


            /// <summary>
            /// 最后修改人
            /// </summary>
            public const string LASTMODIFIER = "FGC_LastModifier";

            /// <summary>
            /// 最后修改日期
            /// </summary>
            public const string LASTMODIFYDATE = "FGC_LastModifyDate";

            /// <summary>
            /// 数据id
            /// </summary>
            public const string ID = "Id";

            /// <summary>
            /// 数据id
            /// </summary>
            public const string RECORDID = "RecordId";
        }

        // 工作流历史记录表使用的列名
        public static class WorkflowHistoryTableColumnName
        {
            /// <summary>
            /// 数据Id
            /// </summary>
            public const string RecordId = "RecordId";

            /// <summary>
            /// 操作人
            /// </summary>
            public const string Who = "Who";

            /// <summary>
            /// 操作日期
            /// </summary>
            public const string When = "When";

            /// <summary>
            /// 操作名
            /// </summary>
            public const string ActionName = "ActionName";

            /// <summary>
            /// 意见
            /// </summary>
            public const string Comments = "Comments";


            public const string ActionGuid = "ActionGuid";
        }
    }

    // V3时代使用的东西，不要直接使用，API兼容老的工作流，但已经废弃使用
    public static class DBNameManagerV3
    {
        /// <summary>
        /// The V3 names are GUID strings. ContainsNull and TempTablePrefix carry the same values as
        /// in DBNameManager, while the others differ.
        /// </summary>
        public const string AssignTo = "06FF3E83-F62E-4905-9003-412583524BC2";
        public const string State = "B1088B8D-1240-46D5-A6F2-E979DC7EC5D3";
        public const string ContainsNull = "2E642EE9-F6EF-4275-8952-5C6BF1AD41DC";
        public const string TempTablePrefix = "EA97033A-C079-42CA-A40A-9E1149BE793E";
        public const string ConcurrenceControlColumnName = "8DF6709D-5743-495E-AD7B-DF28CE36D322";
        public const string UpdateHelpColumnName = "D6DE7FD6-560A-40DC-9122-80AA548227EB";
        public const string WorkflowHistoryTableSuffix = "6220D568-9758-4BB2-BED3-45C6270137E2";
        public const string EditStatusTableSuffix = "E7DBDFC8-9095-487B-944C-FA153B267979";

        public static class HistoryTableColumnName
        {
            /// <summary>
            /// 创建人
            /// </summary>
            public const string CREATOR = "Creator";

            /// <summary>
            /// 创建日期
            /// </summary>
            public const string CREATEDATE = "CreateDate";


            /// <summary>
            /// 最后修改人
            /// </summary>
            public const string LASTMODIFIER = "LastModifier";

            /// <summary>
            /// 最后修改日期
            /// </summary>
            public const string LASTMODIFYDATE = "LastModifyDate";

            /// <summary>
            /// 数据id
            /// </summary>
            public const string ID = "Id";

            /// <summary>
            /// 数据id
            /// </summary>
            public const string RECORDID = "RecordId";
        }

        // 工作流相关基础列名
        public static bool IsWorkflowColumn(string columnName)
        {
            // Only AssignTo and State count here, since this class defines no limitation or
            // notification time columns.
            return columnName == AssignTo || columnName == State;
        }

        /// <summary>
        /// Checks the GUID names in TableExtraColumnName, not the plain-word names in the nested
        /// HistoryTableColumnName.
        /// </summary>
        public static bool IsCreatorModifierColumns(string columnName)
        {
            return columnName == TableExtraColumnName.LastModifiyer ||
                   columnName == TableExtraColumnName.LastModifyDate ||
                   columnName == TableExtraColumnName.Creator ||
                   columnName == TableExtraColumnName.CreateDate;
        }

        // DesignerVersion 小于 v6.5.0.12  的创建人、创建日期，最后修改人、最后修改日期命名
        public static class TableExtraColumnName
        {
            public const string LastModifiyer = "8014B362-74F2-455A-A76B-80AD64E382D3";
            public const string LastModifyDate = "DFEC5AE8-7977-43F1-9E6D-3C4F28BC60E4";
            public const string Creator = "53966629-4AF8-4422-809F-E60E7C6FD120";
            public const string CreateDate = "B98C972A-30B2-407F-8596-37FCD20FA5D7";
        }

        // 一下都是早期用户表所使用的名称
        public static class UserColumnTemporaryTable
        {
            public const string UserInfoTableName = "E5F751BC-8168-4E1C-B6CE-5F4FD476C783";
            public const string UserName = "70C43B84-D531-4FE9-A99F-49C2ABDC9150";
            public const string FullName = "8074BC02-4075-4E73-92D1-F51601DDDFB2";
            public const string Email = "04291680-8FC2-4F8D-AF11-0A290026A2CF";
            public const string Role = "1A6D3F9D-5453-4369-A08E-FA922B93B31F";
            public const string OrganizationBelongsTo = "E93FAD01-BEB9-4295-9ECD-EAF53930556A";
            public const string RootOrganizationCanAccess = "648383AC-32B4-4F14-88D3-70B1EA5515B6";
            public const string OrganizationQueryCache = "DF0D60FD-8AF4-4711-AA58-48D051CFDB5F";
            public const string OrganizationSuperior = "7D09DA1B-4D03-411C-AC71-A30D12B9DED2";
        }

        /// <summary>
        /// Same mapping as DBNameManager.GetDisplayColumnName, but keyed by the V3 GUID names.
        /// </summary>
        public static string GetDisplayColumnName(string columnName)
        {
            switch (columnName)
            {
                case AssignTo:
                    return AssignToColumnDisplayName;
                case State:
                    return StateColumnDisplayName;
                case TableExtraColumnName.LastModifiyer:
                    return Resources.TableColumnUsage_LastModifyBy;
                case TableExtraColumnName.LastModifyDate:
                    return Resources.TableColumnUsage_LastModifyDate;
                case TableExtraColumnName.Creator:
                    return Resources.TableColumnUsage_CreateBy;
                case TableExtraColumnName.CreateDate:
                    return Resources.TableColumnUsage_CreateDate;
                case ConcurrenceControlColumnName:
                    return Resources.Table_ConcurrenceControlColumnName;
            }

            return columnName;
        }

        private static string AssignToColumnDisplayName => Resources.ColumnName_AssignTo;
        private static string StateColumnDisplayName => Resources.ColumnName_State;

        /// <summary>
        /// Only the assignee and state display names map back; creator and modifier display texts
        /// are returned unchanged.
        /// </summary>
        public static string GetRealColumnName(string displayColumnName)
        {
            if (StringComparer.InvariantCultureIgnoreCase.Compare(displayColumnName, AssignToColumnDisplayName) == 0)
            {
                return AssignTo;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Compare(displayColumnName, StateColumnDisplayName) == 0)
            {
                return State;
            }

            return displayColumnName;
        }
    }
}
