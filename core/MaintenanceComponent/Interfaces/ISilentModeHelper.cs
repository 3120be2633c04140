/*
 * Answers whether the app runs silently; the flag defaults to false.
 */
namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    public interface ISilentModeHelper
    {
        bool IsTheApplicationRunningInSilentMode(bool isForTaskScheduler = false);
    }
}
