/*
 * Backs the timer page. LoadAsync fetches the user's tasks from the server, and StartAsync checks
 * the description before asking the task-tracker service to start; Pause and Resume pass straight
 * to that service. The running work is the last open Working row in the in-memory database, and
 * both the running name and the elapsed time are derived from it. A one-second timer raises
 * ElapsedTime so the clock redraws, and database change events refresh the other derived
 * properties.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    /// <summary>The timer page: the user's tasks from the server, the running task and its elapsed time.</summary>
    public class TaskTrackerViewModel : BindableBase, ITaskTrackerViewModel
    {
        private readonly ITaskTrackerService _taskTrackerService;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly ITaskWrapper _taskWrapper;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// Only raises a change notice; it keeps no time of its own, since ElapsedTime is
        /// recomputed on each read.
        /// </summary>
        private readonly Timer _clock;
        private string _message;

        public TaskTrackerViewModel(ITaskTrackerService taskTrackerService,
            ITrackerServerClient trackerServerClient,
            IInMemoryDb inMemoryDb,
            IApplicationDateTimeService applicationDateTimeService,
            ITaskWrapper taskWrapper,
            ILoggingManager loggingManager)
        {
            _taskTrackerService = taskTrackerService;
            _trackerServerClient = trackerServerClient;
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            _taskWrapper = taskWrapper;
            _loggingManager = loggingManager;
            // First fires one second after construction, then every second on a pool thread.
            _clock = new Timer(_ => RaisePropertyChanged(nameof(ElapsedTime)), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IInMemoryDb.TrackingInProgress))
                {
                    // Both properties depend on TrackingInProgress through RunningWork.
                    RaisePropertyChanged(nameof(IsRunning));
                    RaisePropertyChanged(nameof(RunningTaskName));
                }
                else if (e.PropertyName == nameof(IInMemoryDb.UserContextAppEntity))
                {
                    // A new context object needs its own subscription, so the watch is set up
                    // again.
                    FollowUserContext();
                }
            };
            // Watches the context present at construction.
            FollowUserContext();
        }

        /// <summary>While another desktop runs the user's timer, this one shows where.</summary>
        public bool IsRunningElsewhere => !string.IsNullOrWhiteSpace(_inMemoryDb.UserContextAppEntity.RunningElsewhereInfoJson);

        public ObservableCollection<TaskItemAppEntity> Tasks { get; } = new ObservableCollection<TaskItemAppEntity>();
        public string Message { get => _message; set => SetProperty(ref _message, value); }
        public bool IsRunning => _inMemoryDb.TrackingInProgress;

        /// <summary>The running task's name, its description for a plain timer.</summary>
        public string RunningTaskName
        {
            get
            {
                var work = RunningWork();
                // Example: if the running row's TaskId matches a listed task, that task's name
                // shows. With no match, such as a plain timer or tasks not yet loaded, the row's
                // UserComments show. With no running row, the result is null.
                return work == null ? null : Tasks.FirstOrDefault(t => t.Id == work.TaskId)?.Name ?? work.UserComments;
            }
        }

        /// <summary>How long the running work has gone on: the big timer.</summary>
        public string ElapsedTime
        {
            get
            {
                var work = RunningWork();
                // Example: if RunningDateTime is 09:00:00 and the current UTC time is 09:42:05,
                // DurationText gets 42 minutes 5 seconds. With no running work, it gets zero.
                return DurationText.Format(work == null ? TimeSpan.Zero : _applicationDateTimeService.GetCurrentUtcDateTime() - work.StartApplicationDateTimeEntity.RunningDateTime);
            }
        }

        public async Task LoadAsync()
        {
            try
            {
                var tasks = await _trackerServerClient.GetTasksAsync().ConfigureAwait(false);
                _taskWrapper.ExecuteFunctionInUiThread("Listing the tasks", () =>
                {
                    // Clearing first makes the list match the server's tasks and order.
                    Tasks.Clear();
                    tasks.ForEach(Tasks.Add);
                });
                Message = null;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(LoadAsync), nameof(TaskTrackerViewModel));
                // On failure the list keeps its previous contents.
                Message = ServerMessages.For(exception);
            }
        }

        public void AddTask(TaskItemAppEntity task)
        {
            // Appends without a server call; the next LoadAsync replaces the list with the
            // server's tasks.
            Tasks.Add(task);
        }

        public async Task<bool> StartAsync(TaskItemAppEntity task, string description)
        {
            // The description is checked by the same rule as a break description; if it is
            // invalid, nothing starts.
            var validation = TrackingRepresentationViewModel.ValidateBreakDescription(description);
            if (!validation.IsValid)
            {
                Message = validation.Message;
                return false;
            }

            Message = null;
            // Trim needs a non-null description, so this relies on the check above refusing null.
            var started = await _taskTrackerService.StartTaskAsync(task, description.Trim()).ConfigureAwait(false);
            // Raised here as well as on the database event, so the name shows as soon as the start
            // returns.
            RaisePropertyChanged(nameof(RunningTaskName));
            return started;
        }

        public void Pause()
        {
            // The page learns the new state from the TrackingInProgress change event, not from
            // this call.
            _taskTrackerService.PauseAsync();
        }

        public void Resume()
        {
            _taskTrackerService.ResumeAsync();
        }

        private void FollowUserContext()
        {
            // Raised first, because the context object itself may have changed.
            RaisePropertyChanged(nameof(IsRunningElsewhere));
            // Follows RunningElsewhereInfoJson on this context, so IsRunningElsewhere updates
            // without a reload.
            _inMemoryDb.UserContextAppEntity.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(UserContextAppEntity.RunningElsewhereInfoJson))
                {
                    RaisePropertyChanged(nameof(IsRunningElsewhere));
                }
            };
        }

        private DayActivitySummaryModel RunningWork()
        {
            // While tracking, the running work is the last row with no end and Working status.
            // Example: the rows Working (ended), Break (ended) and Working (open) give the third.
            return _inMemoryDb.TrackingInProgress
                ? _inMemoryDb.DayActivitySummaryModels.LastOrDefault(r => r.EndApplicationDateTimeEntity == null && r.TrackerStatus == TrackerStatusEnum.Working)
                : null;
        }
    }
}
