/*
 * Holds a process-wide admin flag, false until set, which HttpHelperImp.IsAdmin reads.
 */
namespace CommonUtilities
{
    public static class SystemUserHelper
    {
        public static bool IsAdmin { get; set; }
    }
}
