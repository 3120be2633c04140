using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public interface ITaskTrackerService
    {
        event EventHandler<TaskModeChangedEventArgs> ModeChanged;

        /// <summary>Reads the Task Tracker mode from the configuration.</summary>
        void Initialize();

        /// <summary>Takes the running timer back from the desktop that took it over.</summary>
        Task RequestTakeBackAsync();
    }
}
