using System;

namespace CommonUtilities
{
    /// <summary>
    /// SQL Server cannot insert columns or drop tables, but it supports rowversion columns.
    /// </summary>
    public class SqlServerDButilities : DBUtilities
    {
        public static SqlServerDButilities Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SqlServerDButilities();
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
            IsSupportRowversionColumn = true,
            IsSupportChangeColumnRequired = false,
            IsSupportChangeColumnUnique = false,
            IsSupportChangeColumnDefaultValue = false,
            IsSupportChangeColumnDataType = false
        };

        /// <summary>
        /// With a schema, both parts are bracketed, for example "[dbo].[Orders]". Brackets inside
        /// the names are not escaped.
        /// </summary>
        public override string GetWrapperTableName(string tableName, string tableSchema = null)
        {
            if (string.IsNullOrEmpty(tableSchema))
            {
                return tableName;
            }
            else
            {
                return $@"[{tableSchema}].[{tableName}]";
            }
        }

        public override string GetCreateObjectOptionString(CreateObjectOption option)
        {
            throw new NotImplementedException();
        }

        public override string GetDefaultTableSchema()
        {
            return "dbo";
        }

        /// <summary>
        /// 修正默认值的显示
        /// 而显示经常包含一些修饰的括号之类的。修正之后就是原来定义的值了
        /// 并且把对齐之类的去掉。
        /// </summary>
        public string GetRealDefaultValueStr(string input)
        {
            // Strips the outer parentheses that pair up, then at most one pair of quotes around
            // what is left. For example "(('abc'))" gives abc, "((0))" gives 0 and "(getdate())"
            // gives getdate().
            string trimStr = input.Trim();
            while (trimStr.Length > 1 && trimStr[0] == '(' && trimStr[trimStr.Length - 1] == ')')
            {
                trimStr = trimStr.Substring(1, trimStr.Length - 2);
            }
            if (trimStr.Length > 1 && trimStr[0] == '\'' && trimStr[trimStr.Length - 1] == '\'')
            {
                trimStr = trimStr.Substring(1, trimStr.Length - 2);
            }

            // An empty result means the input was blank or only wrappers, for example "('')".
            // The result is then null, so callers must handle null. A null input throws.
            if (trimStr.Length > 0)
            {
                return trimStr;
            }
            return null;
        }

        private static SqlServerDButilities _instance = null;
    }
}
