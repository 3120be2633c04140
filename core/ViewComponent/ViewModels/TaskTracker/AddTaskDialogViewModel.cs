/*
 * Drives the add-task dialog. The constructor starts loading the project and activity catalog from
 * the server. PreselectProject waits for that load before choosing a project. CreateCommand checks
 * the choices and the name, creates the task at the server on a new thread, and raises Created
 * with the new task on the UI thread. CancelCommand only raises Cancelled. Failures to load or
 * create are logged and their text is shown in Message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    /// <summary>Picks a project and an activity, names the task and creates it at the server.</summary>
    public class AddTaskDialogViewModel : BindableBase
    {
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly ITaskWrapper _taskWrapper;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// The catalog load started in the constructor; PreselectProject chains onto it so that an
        /// id given early still finds its project.
        /// </summary>
        private readonly Task _loading;
        private ProjectAppEntity _selectedProject;
        private ActivityTypeAppEntity _selectedActivity;
        private string _taskName;
        private string _message;

        public AddTaskDialogViewModel(ITrackerServerClient trackerServerClient, ITaskWrapper taskWrapper, ILoggingManager loggingManager)
        {
            _trackerServerClient = trackerServerClient;
            _taskWrapper = taskWrapper;
            _loggingManager = loggingManager;
            // Runs CreateAsync on a new thread so the dialog stays responsive during the server
            // call.
            CreateCommand = new RelayCommand(() => _taskWrapper.ExecuteAsyncFunctionInNewThread("Creating the task", CreateAsync));
            CancelCommand = new RelayCommand(() => Cancelled?.Invoke(this, EventArgs.Empty));
            // Started here and not awaited. LoadAsync catches its own exceptions, so this task
            // completes normally even when the load fails.
            _loading = LoadAsync();
        }

        public event EventHandler<TaskItemAppEntity> Created;
        public event EventHandler Cancelled;

        public ObservableCollection<ProjectAppEntity> ProjectsList { get; } = new ObservableCollection<ProjectAppEntity>();
        public ObservableCollection<ActivityTypeAppEntity> ActivitiesList { get; } = new ObservableCollection<ActivityTypeAppEntity>();
        public ProjectAppEntity SelectedProject { get => _selectedProject; set => SetProperty(ref _selectedProject, value); }
        public ActivityTypeAppEntity SelectedActivity { get => _selectedActivity; set => SetProperty(ref _selectedActivity, value); }
        public string TaskName { get => _taskName; set => SetProperty(ref _taskName, value); }
        public string Message { get => _message; set => SetProperty(ref _message, value); }
        public ICommand CreateCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>Selects the project once the lists are loaded.</summary>
        public void PreselectProject(string projectId)
        {
            // The continuation runs whether the load succeeded or failed; with no matching id, or
            // after a failed load, the selection becomes null.
            _loading.ContinueWith(_ => SelectedProject = ProjectsList.FirstOrDefault(p => p.Id == projectId));
        }

        /// <summary>Validates, creates the task at the server, and raises Created on the UI thread.</summary>
        public async Task CreateAsync()
        {
            // A whitespace-only name counts as missing, and nothing is sent to the server.
            if (SelectedProject == null || SelectedActivity == null || string.IsNullOrWhiteSpace(TaskName))
            {
                Message = "Please choose a project and an activity, and name the task.";
                return;
            }

            try
            {
                // The name is trimmed, and the ids come from the selected entities.
                var task = await _trackerServerClient.CreateTaskAsync(TaskName.Trim(), SelectedProject.Id, SelectedActivity.Id).ConfigureAwait(false);
                Message = null;
                // Created carries the task returned by the server; raising it on the UI thread
                // lets handlers change bound collections.
                _taskWrapper.ExecuteFunctionInUiThread("Task created", () => Created?.Invoke(this, task));
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(CreateAsync), nameof(AddTaskDialogViewModel));
                Message = ServerMessages.For(exception);
            }
        }

        private async Task LoadAsync()
        {
            try
            {
                var catalog = await _trackerServerClient.GetTaskCatalogAsync().ConfigureAwait(false);
                _taskWrapper.ExecuteFunctionInUiThread("Listing projects and activities", () =>
                {
                    // Fills the bound lists on the UI thread without clearing them, since
                    // LoadAsync is called only from the constructor.
                    catalog.Projects.ForEach(ProjectsList.Add);
                    catalog.Activities.ForEach(ActivitiesList.Add);
                });
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(LoadAsync), nameof(AddTaskDialogViewModel));
                // Explains in the dialog why its lists stay empty.
                Message = ServerMessages.For(exception);
            }
        }
    }
}
