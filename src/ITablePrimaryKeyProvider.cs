/*
 * Try-pattern lookup of the name of a table's single primary key column.
 */
#nullable enable

namespace CommonUtilities
{
    public interface ITablePrimaryKeyProvider
    {
        bool TryGetTableSinglePrimaryKeyName(string tableName, out string primaryKeyColumn);
    }
}
