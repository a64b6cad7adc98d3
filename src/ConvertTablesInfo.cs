/*
 * Holds plain data for converting a table. ConvertTablesInfo pairs a source and a target TableInfo
 * with two flags. TableInfo names one table by connection string, schema, name and database type,
 * together with a map from column name to System.Type. Neither constructor checks its arguments;
 * each just stores them.
 */
namespace CommonUtilities
{
    /// <summary>
    /// 缩小表的数据类型，需要修改的表字典[表名, Info]
    /// </summary>
    public class ConvertTablesInfo
    {
        public ConvertTablesInfo(TableInfo sourceTableInfo, TableInfo targetTableInfo, bool isRemoveSourceTable, bool isHiddenTable)
        {
            SourceTableInfo = sourceTableInfo;
            TargetTableInfo = targetTableInfo;
            IsRemoveSourceTable = isRemoveSourceTable;
            IsHiddenTable = isHiddenTable;
        }

        public TableInfo SourceTableInfo { get; set; }

        public bool IsRemoveSourceTable { get; set; }
        public TableInfo TargetTableInfo { get; set; }
        public bool IsHiddenTable { get; set; }
    }

    public class TableInfo
    {
        public TableInfo(string connectionStr, string tableSchema, string tableName, DataBaseType databaseType, System.Collections.Generic.Dictionary<string, System.Type> columns)
        {
            ConnectionStr = connectionStr;
            TableSchema = tableSchema;
            TableName = tableName;
            DBType = databaseType;
            // The caller's dictionary is stored by reference, so later edits to it show up here.
            ColumnsForguncyTypeInfo = columns;
        }

        public string ConnectionStr { get; set; }
        public string TableSchema { get; set; }
        public string TableName {get; set; }
        public DataBaseType DBType { get; set; }

        public System.Collections.Generic.Dictionary<string, System.Type> ColumnsForguncyTypeInfo { get; set; }
    }
}
