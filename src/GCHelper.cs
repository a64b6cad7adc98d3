/*
 * Forces a full collection, waits for finalizers, then collects again to reclaim the finalized
 * objects.
 */
using System;

namespace CommonUtilities
{
    public static class GCHelper
    {
        public static void Collect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.Collect();
        }
    }
}
