using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public interface ITaskTrackerService
    {
        /// <summary>Raised when the configured Task Tracker mode changes.</summary>
        event EventHandler<TaskModeChangedEventArgs> ModeChanged;

        /// <summary>Whether the configured mode (1, 2 or 3) turns the Task Tracker on.</summary>
        bool IsTaskTrackerModeOn { get; }

        /// <summary>Reads the Task Tracker mode from the configuration and follows its changes.</summary>
        void Initialize();

        /// <summary>
        /// Starts the timer on a task (or none) with its description, on this desktop; when
        /// another desktop runs it, the user is asked first. False when the user kept it there.
        /// </summary>
        Task<bool> StartTaskAsync(TaskItemAppEntity task, string description);

        Task PauseAsync();

        /// <summary>
        /// Once the user's mode and token are loaded: in Task Tracker mode, the start-up conflict
        /// check, then the automatic start, which claims the timer first; else the engine's own.
        /// </summary>
        Task AutoStartAsync();

        /// <summary>Starts the last task again, with its description.</summary>
        Task ResumeAsync();

        /// <summary>Takes the running timer back from the desktop that took it over.</summary>
        Task RequestTakeBackAsync();
    }
}
