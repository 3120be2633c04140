using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    /// <summary>The Task Tracker's timer page: the task list and the running timer.</summary>
    public interface ITaskTrackerViewModel : IPageViewModel
    {
        /// <summary>Starts the timer on the task (or none) with the description; false when refused.</summary>
        Task<bool> StartAsync(TaskItemAppEntity task, string description);

        /// <summary>Lists a task just created.</summary>
        void AddTask(TaskItemAppEntity task);

        void Pause();
        void Resume();
    }
}
