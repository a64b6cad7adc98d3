using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CommonUtilities
{
    internal class ReferenceEqualityComparer : EqualityComparer<object>
    {
        /// <summary>
        /// The object == operator compares references, and the hash is the reference's own, whatever
        /// the type overrides. Two nulls are equal, and null hashes to 0.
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

            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
