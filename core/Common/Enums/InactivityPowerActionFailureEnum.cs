/*
 * Reasons an inactivity power action failed; None, the first, is the enum's default.
 */
namespace CydaRel.Tracker.Core.Common.Enums
{
    public enum InactivityPowerActionFailureEnum
    {
        None,
        WindowsRefused,
        PrivilegeUnavailable,
        CapabilityUnavailable,
        AccessDenied,
        AlreadyInProgress,
        Unsupported
    }
}
