using System;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    /// <summary>Picks a project and an activity, names the task and creates it at the server.</summary>
    public class AddTaskDialogViewModel : BindableBase
    {
        private ProjectAppEntity _selectedProject;
        private ActivityTypeAppEntity _selectedActivity;

        public event EventHandler<TaskItemAppEntity> Created;
        public event EventHandler Cancelled;

        public ProjectAppEntity SelectedProject { get => _selectedProject; set => SetProperty(ref _selectedProject, value); }
        public ActivityTypeAppEntity SelectedActivity { get => _selectedActivity; set => SetProperty(ref _selectedActivity, value); }

        public void PreselectProject(string projectId)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
