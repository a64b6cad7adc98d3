/*
 * Supplies the ODBC variant of the database helper as one shared instance, which
 * DBUtilities.CreateInstance returns for DataBaseType.Odbc. Its capability record allows no table,
 * view or column change.
 */
using System;

namespace CommonUtilities
{
    public class OdbcDButilities : DBUtilities
    {
        public override string GetWrapperTableName(string tableName, string tableSchema = null)
        {
            throw new NotImplementedException();
        }

        public override string GetCreateObjectOptionString(CreateObjectOption option)
        {
            throw new NotImplementedException();
        }

        public override string GetDefaultTableSchema()
        {
            throw new NotImplementedException();
        }

        private static OdbcDButilities _instance = null;

        /// <summary>
        /// Created on the first read and cached in _instance, declared above, so every later read
        /// returns that object.
        /// </summary>
        public static OdbcDButilities Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OdbcDButilities();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Each read builds a fresh struct with every flag false, so a caller that changes its copy
        /// affects nothing else.
        /// </summary>
        public override DBSupportability DBSupportability => new DBSupportability()
        {
            IsSupportCreateTable = false,
            IsSupportDropTable = false,
            IsSupportRenameTable = false,
            IsSupportCreateView = false,
            IsSupportDropView = false,
            IsSupportRenameView = false,
            IsSupportCreateColumn = false,
            IsSupportInsertColumn = false,
            IsSupportDropColumn = false,
            IsSupportRenameColumn = false,
            IsSupportRowversionColumn = false,
            IsSupportChangeColumnRequired = false,
            IsSupportChangeColumnUnique = false,
            IsSupportChangeColumnDefaultValue = false,
            IsSupportChangeColumnDataType = false
        };
    }
}
