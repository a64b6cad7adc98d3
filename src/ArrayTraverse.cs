/*
 * Walks every index combination of a multi-dimensional array in odometer order. Position starts at
 * all zeros, and each Step advances dimension 0 first, carrying into the next dimension once a
 * lower one reaches its last index.
 */
using System;

namespace CommonUtilities
{
    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        /// <summary>
        /// Returns false once every dimension is at its maximum. For example, in a 2x3 array, (1,0)
        /// steps to (0,1) and (1,2) ends the walk.
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
