/*
 * Stores and reads a unique flag on a DataColumn through its ExtendedProperties, apart from the
 * column's own Unique constraint. Exceptions are traced and swallowed.
 */
using System;
using System.Data;

namespace CommonUtilities
{
    public static class DataColumnExtension
    {
        public static void SetUnique(this DataColumn column, bool unique)
        {
            try
            {
                // Only the extended property is written; DataColumn.Unique and its constraint are
                // left untouched.
                column.ExtendedProperties["ForguncyUnique"] = unique;
            }
            catch (Exception e)
            {
                TraceHelper.TraceException(e, null, nameof(SetUnique));
            }
        }

        public static bool GetUnique(this DataColumn column)
        {
            try
            {
                // A real Unique constraint wins; otherwise the stored flag decides. A missing flag
                // gives false, and so does a non-bool value, because the cast throws and the
                // exception is caught.
                if (column.Unique)
                {
                    return true;
                }
                else if (column.ExtendedProperties.ContainsKey("ForguncyUnique"))
                {
                    return (bool)column.ExtendedProperties["ForguncyUnique"];
                }
                return false;
            }
            catch (Exception e)
            {
                TraceHelper.TraceException(e, null, nameof(GetUnique));
                return false;
            }
        }
    }
}
