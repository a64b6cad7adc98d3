/*
 * String helpers: a trim that passes null through, and a splitter that inserts a separator between
 * fixed-size chunks.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommonUtilities
{
    public static class StringExtenstion
    {
        public static string SafeTrim(this string source)
        {
            return source?.Trim();
        }

        /// <param name="separatorDistance">须大于0</param>
        public static string AddSeparator(this string source, string separator, int separatorDistance)
        {
            // The length must be a multiple of separatorDistance, with null counting as length 0.
            // E.g. "ABCDEF" with "-" and 2 gives "AB-CD-EF", while "ABCDE" throws.
            if (separatorDistance <= 0 || (source ?? string.Empty).Length % separatorDistance != 0)
            {
                throw new System.ArgumentException("separatorDistance");
            }

            string result = null;
            // A null source passes the check and returns null; an empty string returns "".
            if (source != null)
            {
                var tempList = new List<string>();
                for (int start = 0; start + separatorDistance <= source.Length; start += separatorDistance)
                {
                    tempList.Add(source.Substring(start, separatorDistance));
                }

                result = string.Join(separator, tempList);
            }
            return result;
        }
    }
}
