/*
 * Platform operations for the inactivity power action: the session check, the countdown keep-alive
 * and the action itself.
 */
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    public interface IPowerActionService
    {
        PowerActionResult TryPerform(InactivityPowerActionEnum action);
        void PulseCountdownKeepAlive();
        bool IsSoleActiveConsoleSession();
    }
}
