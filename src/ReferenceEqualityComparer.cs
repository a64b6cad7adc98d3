using System.Collections.Generic;

namespace CommonUtilities
{
    internal class ReferenceEqualityComparer : EqualityComparer<object>
    {
        /// <summary>
        /// The object == operator compares references. Two nulls are equal, and null hashes to 0.
        /// </summary>
        public override bool Equals(object x, object y)
        {
            return x == y;
        }

        public override int GetHashCode(object obj)
        {
            if (obj == null)
            {
                return 0;
            }

            return obj.GetHashCode();
        }
    }
}
