namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    /// <summary>The Task Tracker's timer page: the task list and the running timer.</summary>
    public interface ITaskTrackerViewModel
    {
    }
}
