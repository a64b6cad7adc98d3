/*
 * Describes how tables and columns map between the designer side and the server side during data
 * migration, and filters server table definitions before that mapping.
 * GetFiltedServerDBTableDefine drops internal tables and built-in columns. DataMigrateMappingInfo
 * groups one schema pair, one table pair and a list of column pairs as MappingItemInfo values.
 * TableDefine and DataMigrateColumnInfo can be filled from a DataTable and its DataColumns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtilities
{
    public class DataMigrateMappingInfoHelper
    {
        /// <summary>
        /// Returns the same fixed GUID string on every read; the two option properties hold
        /// different values.
        /// </summary>
        public static string NewOptionGuid
        {
            get { return "36f3dea1-02bb-4130-885e-f38e98225b9c"; }
        }
        public static string NewWithDataReservedOptionGuid
        {
            get { return "09079a44-c61d-4449-8851-618fcea39b0c"; }
        }


        /// <summary>
        /// 和 服务器端进行迁移的时候，把用户页相关的内部表隐藏
        /// </summary>
        public static List<TableDefine> GetFiltedServerDBTableDefine(List<TableDefine> serverTableDefines)
        {
            List<TableDefine> result = new List<TableDefine>();
            // A null input and any exception thrown during filtering both give null, while an
            // empty input gives an empty list.
            try
            {
                if (serverTableDefines == null)
                {
                    return null;
                }
                foreach (var table in serverTableDefines)
                {
                    if (!DBNameManager.UserColumnTemporaryTable.IsUserInfoTable(table.TableName) &&
                        !DBNameManager.IsWorflowHistoryTable(table.TableName))
                    {
                        // The kept TableDefine objects are changed in place. Their Columns list is
                        // replaced by a filtered copy, so the caller's own definitions also lose
                        // the built-in control and creator/modifier columns.
                        table.Columns = table.Columns.Where(i =>
                            !DBNameManager.IsBuiltinControlColumns(i.ColumnName) &&
                            !DBNameManager.IsCreatorModifierColumns(i.ColumnName)).ToList();

                        result.Add(table);
                    }
                }
            }
            catch (Exception e)
            {
                TraceHelper.TraceException(e, null, "GetFiltedServerDBTableDefine");
                return null;
            }

            return result;

        }
    }

    /// <summary>
    /// 从 SideA 的数据库 到 Side B的数据库
    /// </summary>
    public class DataMigrateMappingInfo
    {
        public DataMigrateMappingInfo()
        {
            // All three members start non-null, so a new mapping can be filled without null
            // checks.
            DataBaseSchemaInfo = new MappingItemInfo();
            TableInfo = new MappingItemInfo();
            ColumnList = new List<MappingItemInfo>();
        }
        public MappingItemInfo DataBaseSchemaInfo { get; set; }

        public MappingItemInfo TableInfo { get; set; }

        public List<MappingItemInfo> ColumnList { get; set; }
    }

    public class MappingItemInfo
    {
        public MappingItemInfo()
        {
            DesignerSide = "";
            ServerSide = "";
        }

        public MappingItemInfo(string source, string dest)
        {
            DesignerSide = source;
            ServerSide = dest;
        }
        public string DesignerSide { get; set; }

        public string ServerSide { get; set; }
        public override bool Equals(object obj)
        {
            MappingItemInfo info = obj as MappingItemInfo;
            // Both sides must match, and null differs from an empty string, so ("", "x") does not
            // equal (null, "x").
            return DesignerSide == info?.DesignerSide && ServerSide == info?.ServerSide;
        }

        public override int GetHashCode()
        {
            // Sides that are null or empty add nothing, so null and "" hash alike, which stays
            // consistent with Equals. Because XOR ignores order, ("a", "b") and ("b", "a") share a
            // hash even though they are not equal.
            int hashResult = 0;
            if (!string.IsNullOrEmpty(DesignerSide))
            {
                hashResult ^= DesignerSide.GetHashCode();
            }

            if (!string.IsNullOrEmpty(ServerSide))
            {
                hashResult ^= ServerSide.GetHashCode();
            }

            return hashResult;
        }
    }
    
    public class SimpleTableDefine : TableDefine
    {
        public SimpleTableDefine()
        {
            IsEnableWorkflow = false;
            IsEnableNotification = false;
        }

        public bool IsEnableWorkflow { get; set; }

        public bool IsEnableNotification { get; set; }
    }

    public class TableDefine
    {
        public TableDefine()
        {
            TableName = "";
            Columns = new List<DataMigrateColumnInfo>();
        }

        public TableDefine(System.Data.DataTable table)
        {
            // With a null table, TableName and Columns stay null, unlike the parameterless
            // constructor, which sets "" and an empty list.
            if (table == null)
            {
                return;
            }
            TableName = table.TableName;
            Columns = new List<DataMigrateColumnInfo>();
            // Column infos follow the table's column order.
            foreach (System.Data.DataColumn column in table.Columns)
            {
                Columns.Add(new DataMigrateColumnInfo(column));
            }
        }

        //表名
        public string TableName { get; set; }
        //该表的列集合
        public List<DataMigrateColumnInfo> Columns { get; set; }
    }

    /// <summary>
    /// 对实际列信息的一个包装，兼容的用户侧和设计时
    /// </summary>
    public class DataMigrateColumnInfo
    {
        public DataMigrateColumnInfo()
        {
            ColumnName = "";
            Type = typeof(string);
            Require = false;
            IsUnique = false;
        }

        public DataMigrateColumnInfo(System.Data.DataColumn column)
        {
            // A null column leaves ColumnName and Type null and both flags false, unlike the
            // parameterless constructor's "" and typeof(string).
            if (column == null)
            {
                return;
            }

            ColumnName = column.ColumnName;
            Type = column.DataType;
            // Require is the inverse of AllowDBNull: a column that rejects DBNull is marked
            // required.
            Require = !column.AllowDBNull;
            IsUnique = column.GetUnique();
        }

        //列名 
        public string ColumnName { get; set; }
        //系统数据类型 Column.Type
        public Type Type { get; set; }
        //该列是否为必须 Column.IsNotNull
        public bool Require { get; set; }

        public bool IsUnique { get; set; }
    }
}
