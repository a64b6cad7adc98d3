/*
 * Three multi-factor authentication states: disabled, enabled, or enforced for users.
 */
namespace CommonUtilities.Configuration
{
    public enum MFAStatus
    {
        Disabled,
        Enabled,
        Enforced,
    }
}
