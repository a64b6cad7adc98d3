/*
 * Supplies the Oracle variant of the database helper as one shared instance for
 * DataBaseType.Oracle. It allows creating and renaming tables and adding, dropping and renaming
 * columns, but not inserting a column at a position. It also maps create options to SQL keyword
 * text.
 */
namespace CommonUtilities
{
    public class OracleDButilities : DBUtilities
    {
        public static OracleDButilities Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OracleDButilities();
                }

                return _instance;
            }
        }

        public override DBSupportability DBSupportability => new DBSupportability()
        {
            IsSupportCreateTable = true,
            IsSupportDropTable = false,
            IsSupportRenameTable = true,
            IsSupportCreateView = false,
            IsSupportDropView = false,
            IsSupportRenameView = false,
            IsSupportCreateColumn = true,
            IsSupportInsertColumn = false,
            IsSupportDropColumn = true,
            IsSupportRenameColumn = true,
            IsSupportRowversionColumn = false,
            IsSupportChangeColumnRequired = false,
            IsSupportChangeColumnUnique = false,
            IsSupportChangeColumnDefaultValue = false,
            IsSupportChangeColumnDataType = false
        };

        public override string GetWrapperTableName(string tableName, string tableSchema = null)
        {
            // The schema is ignored, and the name is returned unquoted.
            return tableName;
        }

        public override string GetCreateObjectOptionString(CreateObjectOption option)
        {
            // For example, TEMPORARY gives GLOBAL TEMPORARY and ORREPLACE gives OR REPLACE. Any
            // other option gives an empty string, so the result can be joined into text without a
            // check.
            switch (option)
            {
                case CreateObjectOption.TEMPORARY:
                    return @"GLOBAL TEMPORARY";
                case CreateObjectOption.ORREPLACE:
                    return @"OR REPLACE";
                default:
                    return "";
            }
        }

        public override string GetDefaultTableSchema()
        {
            // An empty schema makes GetTableName return just the bare table name.
            return "";
        }

        private static OracleDButilities _instance = null;
    }
}
