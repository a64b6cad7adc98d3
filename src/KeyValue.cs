/*
 * Holds an untyped key and untyped value, both settable and possibly null.
 */
using System;

namespace CommonUtilities
{
    public class KeyValue
    {
        public Object Key { get; set; }
        public Object Value { get; set; }
    }
}
