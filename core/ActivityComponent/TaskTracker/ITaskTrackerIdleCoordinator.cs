namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>Shows the idle prompts inside the Task Tracker window while the classic one is hidden.</summary>
    public interface ITaskTrackerIdleCoordinator
    {
        void Initialize();
    }
}
