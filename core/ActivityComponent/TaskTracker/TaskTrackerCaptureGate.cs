using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public static class TaskTrackerCaptureGate
    {
        /// <summary>
        /// True while the Task Tracker is on and another desktop holds the running timer: this
        /// desktop then records nothing.
        /// </summary>
        public static bool IsTtCaptureSuppressed(IInMemoryDb inMemoryDb)
        {
            var mode = inMemoryDb?.TrackerConfigFromServer?.TrackerSettings?.TaskTrackerMode;
            return (mode == 1 || mode == 2 || mode == 3)
                   && !string.IsNullOrWhiteSpace(inMemoryDb.UserContextAppEntity?.RunningElsewhereInfoJson);
        }
    }
}
