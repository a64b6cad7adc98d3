/*
 * Adds an insert-at-position helper to DataColumnCollection that appends the column and then moves
 * it. With columns A, B, C, inserting D at 1 yields A, D, B, C.
 */
using System.Data;

namespace CommonUtilities
{
    public static class DataColumnCollectionExtension
    {
        public static void Insert(this DataColumnCollection columns, int index, DataColumn column)
        {
            columns.Add(column);
            column.SetOrdinal(index);
        }
    }
}
