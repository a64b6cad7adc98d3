/*
 * Supplies the SQLite variant of the database helper as one shared instance for
 * DataBaseType.Sqlite. Its flags allow every table, view and column change except rowversion
 * columns. It also maps a few .NET types to other types for this database.
 */
using System;

namespace CommonUtilities
{
    public class SqliteDButilities : DBUtilities
    {
        public static SqliteDButilities Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SqliteDButilities();
                }

                return _instance;
            }
        }

        public override DBSupportability DBSupportability => new DBSupportability()
        {
            IsSupportCreateTable = true,
            IsSupportDropTable = true,
            IsSupportRenameTable = true,
            IsSupportCreateView = true,
            IsSupportDropView = true,
            IsSupportRenameView = true,
            IsSupportCreateColumn = true,
            IsSupportInsertColumn = true,
            IsSupportDropColumn = true,
            IsSupportRenameColumn = true,
            IsSupportRowversionColumn = false,
            IsSupportChangeColumnRequired = true,
            IsSupportChangeColumnUnique = true,
            IsSupportChangeColumnDefaultValue = true,
            IsSupportChangeColumnDataType = true
        };

        /// <summary>
        /// Dates and time spans map to double, and bool maps to Int64. For example,
        /// typeof(DateTime) gives typeof(double), and typeof(string) is returned unchanged.
        /// </summary>
        public override Type GetDatabaseType(Type type)
        {
            if (type == typeof(DateTime) || type == typeof(TimeSpan))
            {
                return typeof(double);
            }

            if (type == typeof(Boolean))
            {
                return typeof(Int64);
            }

            return type;
        }

        public override string GetWrapperTableName(string tableName, string tableSchema = null)
        {
            // No schema is used: the argument is ignored, and the name stays unquoted.
            return tableName;
        }

        public override string GetCreateObjectOptionString(CreateObjectOption option)
        {
            throw new NotImplementedException();
        }

        public override string GetDefaultTableSchema()
        {
            // An empty schema makes GetTableName return bare names.
            return "";
        }

        private static SqliteDButilities _instance = null;
    }
}
