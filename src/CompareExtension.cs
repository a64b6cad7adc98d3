/*
 * Compares floating-point numbers within an absolute tolerance, 1e-7 by default, instead of
 * testing exact equality.
 */
using System;

namespace CommonUtilities
{
    public static class CompareExtension
    {
        public static bool AlmostEqualTo(this double value1, double value2, double tolerance = 1e-07)
        {
            // The test is strictly less-than, so a difference exactly equal to the tolerance
            // counts as unequal; NaN always yields false.
            return Math.Abs(value1 - value2) < tolerance;
        }

        public static bool AlmostEqualTo(this float value1, float value2, float tolerance = 1e-07f)
        {
            return Math.Abs(value1 - value2) < tolerance;
        }
    }
}
