/*
 * Supplies the MySQL variant of the database helper as one shared instance, which
 * DBUtilities.CreateInstance returns for DataBaseType.MySql. Its flags allow creating and renaming
 * tables, all four column edits and rowversion columns. They do not allow dropping tables, any
 * view change or changing column properties.
 */
using System;

namespace CommonUtilities
{
    public class MySqlDButilities : DBUtilities
    {
        public static MySqlDButilities Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MySqlDButilities();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A new struct is built on each read, so changes to a caller's copy do not persist.
        /// </summary>
        public override DBSupportability DBSupportability => new DBSupportability()
        {
            IsSupportCreateTable = true,
            IsSupportDropTable = false,
            IsSupportRenameTable = true,
            IsSupportCreateView = false,
            IsSupportDropView = false,
            IsSupportRenameView = false,
            IsSupportCreateColumn = true,
            IsSupportInsertColumn = true,
            IsSupportDropColumn = true,
            IsSupportRenameColumn = true,
            IsSupportRowversionColumn = true,
            IsSupportChangeColumnRequired = false,
            IsSupportChangeColumnUnique = false,
            IsSupportChangeColumnDefaultValue = false,
            IsSupportChangeColumnDataType = false
        };

        public override string GetWrapperTableName(string tableName, string tableSchema = null)
        {
            // The schema argument is ignored, and the name is returned without quoting.
            return tableName;
        }

        public override string GetCreateObjectOptionString(CreateObjectOption option)
        {
            throw new NotImplementedException();
        }

        public override string GetDefaultTableSchema()
        {
            // An empty schema makes GetTableName return the bare table name.
            return "";
        }

        private static MySqlDButilities _instance = null;
    }
}
