/*
 * The four machine actions the settings may choose after long inactivity.
 */
namespace CydaRel.Tracker.Core.Common.Enums
{
    public enum InactivityPowerActionEnum
    {
        LockOut,
        Sleep,
        SignOut,
        ShutDown
    }
}
