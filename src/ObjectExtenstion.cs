/*
 * Emptiness checks: an object is empty when it is null, the empty string or DBNull, and a sequence
 * when it is null or yields no first item.
 */
using System.Collections;

namespace CommonUtilities
{
    public static class ObjectExtenstion
    {
        public static bool IsEmpty(this object source)
        {
            return source == null || object.Equals(source, "") || object.Equals(source, System.DBNull.Value);
        }

        public static bool IsEmpty(this IEnumerable source)
        {
            if (source == null)
            {
                return true;
            }

            return !(source.GetEnumerator().MoveNext());
        }
    }
}
