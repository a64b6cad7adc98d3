/*
 * Defines the shared base for per-database helpers and the factory that picks one. CreateInstance
 * maps a DataBaseType to the shared instance of the matching subclass. Each subclass supplies name
 * wrapping, create options, a default schema and its capability flags. The static helpers here
 * build dotted table names, recognise internal tables by name and turn a DataRow into a
 * column-to-value map.
 */
using System;
using System.Data;
using System.Linq;

namespace CommonUtilities
{
    public abstract class DBUtilities
    {
        public static DBUtilities CreateInstance(DataBaseType type)
        {
            switch (type)
            {
                case DataBaseType.SqlServer:
                    return SqlServerDButilities.Instance;
                case DataBaseType.Oracle:
                    return OracleDButilities.Instance;
                case DataBaseType.Sqlite:
                    return SqliteDButilities.Instance;
                case DataBaseType.Access:
                    return AccessDButilities.Instance;
                case DataBaseType.Odbc:
                    return OdbcDButilities.Instance;
                case DataBaseType.MySql:
                    return MySqlDButilities.Instance;
                // DataBaseType.Other and any value not listed get no helper and throw.
                case DataBaseType.Other:
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The base mapping leaves the type unchanged; subclasses override it where the database
        /// stores a type differently.
        /// </summary>
        public virtual Type GetDatabaseType(Type type)
        {
            return type;
        }

        public abstract string GetWrapperTableName(string tableName, string tableSchema=null);

        public static string GetTableName(string tableName, string tableSchema = null)
        {
            if (string.IsNullOrEmpty(tableSchema))
            {
                return tableName;
            }
            // For example ("Orders", "sales") gives "sales.Orders". A null or empty schema gives
            // the bare name, and nothing is quoted.
            return tableSchema + "." + tableName;
        }

        public static bool IsInternalTable(string tableName)
        {
            if (tableName.EndsWith(DBNameManager.WorkflowHistoryTableSuffix))
            {
                return true;
            }

            if (DBNameManager.UserColumnTemporaryTable.IsUserInfoTable(tableName))
            {
                return true;
            }

            return false;
        }

        public abstract string GetCreateObjectOptionString(CreateObjectOption option);

        public abstract string GetDefaultTableSchema();

        public System.Collections.Generic.Dictionary<string, Object> GetRowValue(DataRow row, DataTable table)
        {
            System.Collections.Generic.Dictionary<string, Object> dictionary =
                new System.Collections.Generic.Dictionary<string, Object>();
            // Columns are matched to row values by position, so row must come from table.
            // Auto-increment and read-only columns are skipped, so a row with an auto-increment Id
            // and a Name gives only the Name entry.
            for (int i = 0; i < row.ItemArray.Count(); i++)
            {
                if (!table.Columns[i].AutoIncrement && !table.Columns[i].ReadOnly)
                {
                    dictionary.Add(table.Columns[i].ColumnName, row[i]);
                }
            }

            return dictionary;
        }

        public abstract DBSupportability DBSupportability { get; }
    }
}
