/*
 * Supplies the Access variant of the database helper. It is one shared instance, which
 * DBUtilities.CreateInstance returns for DataBaseType.Access, and its capability record allows no
 * schema change at all. Callers can read DBSupportability to learn that no create, drop, rename or
 * column edit applies here.
 */
using System;

namespace CommonUtilities
{
    public class AccessDButilities : DBUtilities
    {
        /// <summary>
        /// Created on the first read and kept in _instance, so every later read returns the same
        /// object.
        /// </summary>
        public static AccessDButilities Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AccessDButilities();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A new struct is built on each read, so changing the copy a caller gets leaves later
        /// reads unaffected. Every flag here is false.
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

        private static AccessDButilities _instance = null;
    }
}
