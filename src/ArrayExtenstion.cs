/*
 * Extension helpers for arrays and string sequences. They copy array slices and do a plain
 * subsequence search that compares items with object.Equals. They also match strings
 * case-insensitively under the invariant culture, and filter a sequence down to items whose
 * runtime type is exactly the requested type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtilities
{
   public static class ArrayExtenstion
    {
        public static T[] SubArray<T>(this T[] array, int index)
        {
            // Copies from index to the end; an index equal to Length gives an empty array.
            return SubArray(array, index, array.Length - index);
        }

        public static T[] SubArray<T>(this T[] array, int index, int length)
        {
            T[] discArray = new T[length];
            System.Array.Copy(array, index, discArray, 0, discArray.Length);
            return discArray;
        }

        public static int IndexOf<T>(this T[] array, T[] searchArray)
        {
            return IndexOf(array, searchArray, 0);
        }

        public static int IndexOf<T>(this T[] array, T[] searchArray, int startIndex)
        {
            // The bound stops where the rest of the array is shorter than searchArray; e.g. array
            // length 5 and search length 2 try starts 0 to 3. An empty searchArray matches at
            // startIndex when startIndex is at most Length.
            for (int i = startIndex; i < array.Length - searchArray.Length + 1; i++)
            {
                bool found = true;
                for (int j = 0; j < searchArray.Length; j++)
                {
                    T item = searchArray[j];
                    // Static object.Equals lets null items match null items without throwing.
                    if (!object.Equals(array[i + j], item))
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                {
                    return i;
                }
            }

            return -1;
        }

        public static bool IgnoreCaseContains(this IEnumerable<string> source, string value)
        {
            return source.Contains(value, System.StringComparer.InvariantCultureIgnoreCase);
        }

        public static string IgnoreCaseGetValue(this IEnumerable<string> source, string value)
        {
            // First throws InvalidOperationException when nothing matches; the result keeps the
            // stored casing, not the casing of value.
            return source.First(s => string.Equals(s, value, System.StringComparison.InvariantCultureIgnoreCase));
        }

        public static IEnumerable<TResult> ExactlyOfType<TResult>(this IEnumerable source)
        {
            var targetType = typeof(TResult);

            foreach (var item in source)
            {
                if (item == null)
                {
                    continue;
                }
                // An exact type match, so subclass instances of TResult are skipped, unlike
                // OfType.
                if (targetType.Equals(item.GetType()))
                {
                    yield return (TResult)item;
                }
            }
        }
    }
}
