/*
 * Result codes of an IP protection check: success or which check failed.
 */
namespace CommonUtilities
{
    internal enum IPProtectionCheckState
    {
        Success = 197,
        AppFailed = 198,
        PluginFalied = 199,
        Failed = 200
    }
}
