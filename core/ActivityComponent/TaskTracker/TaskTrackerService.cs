/*
 * Runs the Task Tracker on top of the tracking service. Initialize reads the mode number from the
 * server configuration and re-reads it on every configuration change, raising ModeChanged only
 * when the number differs. Once InitializeMultiDesktop supplies the hub client, starting a task
 * first claims the timer through the hub. If another desktop holds it, the user is asked, and
 * either the timer is taken over or the start is dropped. A timer left running elsewhere is
 * recorded as JSON in the user context and saved to the registry. While that record exists in Task
 * Tracker mode, the capture gate suppresses this desktop, and clearing it lets this desktop
 * capture again.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Services;
using Newtonsoft.Json;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// The Task Tracker: its mode, the timer on tasks, and one running timer per user across
    /// desktops through the timer hub. A desktop whose timer was taken over stops and keeps the
    /// other desktop's name until it takes the timer back.
    /// </summary>
    public class TaskTrackerService : ITaskTrackerService
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITrackingService _trackingService;
        private readonly IUserContextRegistryService _userContextRegistryService;
        private readonly IMultiDesktopConflictUiState _multiDesktopConflictUiState;
        private readonly IDeviceDetailsService _deviceDetailsService;
        private readonly ILoggingManager _loggingManager;

        private IEttTimerHubClient _hubClient;
        /// <summary>
        /// Modes 1 to 3 turn the Task Tracker on; any other value leaves it off, including the 0
        /// held before Initialize runs.
        /// </summary>
        private int _mode;
        /// <summary>
        /// Set by StartTaskAsync so that ResumeAsync and RequestTakeBackAsync can start the same
        /// task again; both fields stay null until the first start.
        /// </summary>
        private TaskItemAppEntity _lastTask;
        private string _lastDescription;

        public TaskTrackerService(IInMemoryDb inMemoryDb,
            ITrackingService trackingService,
            IUserContextRegistryService userContextRegistryService,
            IMultiDesktopConflictUiState multiDesktopConflictUiState,
            IDeviceDetailsService deviceDetailsService,
            ILoggingManager loggingManager)
        {
            _inMemoryDb = inMemoryDb;
            _trackingService = trackingService;
            _userContextRegistryService = userContextRegistryService;
            _multiDesktopConflictUiState = multiDesktopConflictUiState;
            _deviceDetailsService = deviceDetailsService;
            _loggingManager = loggingManager;
        }

        public event EventHandler<TaskModeChangedEventArgs> ModeChanged;

        public bool IsTaskTrackerModeOn => _mode >= 1 && _mode <= 3;

        #region Mode

        public void Initialize()
        {
            // Read once before subscribing; after that, only the handler below changes the mode.
            _mode = ConfiguredMode();
            ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) =>
            {
                // Fires only when the number differs, so a configuration refresh that keeps the
                // same mode raises nothing.
                if (e.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer) && ConfiguredMode() != _mode)
                {
                    var oldMode = _mode;
                    _mode = ConfiguredMode();
                    _loggingManager.Info($"[TaskTracker] Mode changed from {oldMode} to {_mode}.");
                    ModeChanged?.Invoke(this, new TaskModeChangedEventArgs { OldMode = oldMode, NewMode = _mode });
                }
            };
        }

        private int ConfiguredMode()
        {
            return _inMemoryDb.TrackerConfigFromServer.TrackerSettings.TaskTrackerMode;
        }

        #endregion

        #region Multi-desktop

        /// <summary>
        /// Until this runs, _hubClient is null: claims return null, take-overs only clear the
        /// running-elsewhere record, the startup check returns early and pauses skip the release.
        /// </summary>
        public void InitializeMultiDesktop(IEttTimerHubClient hubClient)
        {
            _hubClient = hubClient;
            _hubClient.TakenOver += OnTakenOver;
        }

        /// <summary>At start, a timer running on another desktop is either taken here or left there.</summary>
        public async Task CheckConflictAtStartupAsync()
        {
            try
            {
                if (!IsTaskTrackerModeOn || _hubClient == null || string.IsNullOrWhiteSpace(_inMemoryDb.UserContextAppEntity.BearerToken))
                {
                    return;
                }

                var ownerDevice = await _hubClient.GetOwnerDeviceAsync().ConfigureAwait(false);
                // True from AskAsync takes the timer here. False leaves it on the owner device,
                // recorded with the current UTC time as the take-over moment.
                if (ownerDevice != null && await _multiDesktopConflictUiState.AskAsync(ownerDevice).ConfigureAwait(false))
                {
                    await TakeOverAsync().ConfigureAwait(false);
                }
                else if (ownerDevice != null)
                {
                    KeepRunningElsewhere(new RunningElsewhereInfo { NewDeviceName = ownerDevice, TakenOverUtc = DateTime.UtcNow });
                }
            }
            catch (Exception exception)
            {
                // Errors are only logged, so AutoStartAsync goes on to its own checks after a
                // failed conflict check.
                _loggingManager.Error(exception, nameof(CheckConflictAtStartupAsync), nameof(TaskTrackerService));
            }
        }

        public async Task RequestTakeBackAsync()
        {
            // Taking over clears the running-elsewhere record. If neither a task nor a description
            // is remembered, tracking is not restarted.
            await TakeOverAsync().ConfigureAwait(false);
            if (_lastTask != null || _lastDescription != null)
            {
                // Calls the tracking service directly, without the claim and the prompt that
                // StartTaskAsync goes through.
                await _trackingService.StartTaskAsync(_lastTask?.Id, _lastDescription).ConfigureAwait(false);
            }
        }

        /// <summary>Another desktop took the timer: this one stops, and says where it runs.</summary>
        private void OnTakenOver(object sender, RunningElsewhereInfo runningElsewhereInfo)
        {
            Utilities.TryCatch(nameof(OnTakenOver), () =>
            {
                _loggingManager.Info($"[TaskTracker] The timer was taken over by {runningElsewhereInfo.NewDeviceName}.");
                // Recorded before the stop, so the capture gate already treats this desktop as
                // suppressed while tracking stops.
                KeepRunningElsewhere(runningElsewhereInfo);
                // Not awaited: the handler returns without waiting for the stop to finish.
                _trackingService.StopAsync();
            });
        }

        private void KeepRunningElsewhere(RunningElsewhereInfo runningElsewhereInfo)
        {
            var userContext = _inMemoryDb.UserContextAppEntity;
            // Null clears the record; any other value is stored as JSON, which is what
            // TaskTrackerCaptureGate checks for.
            userContext.RunningElsewhereInfoJson = runningElsewhereInfo == null ? null : JsonConvert.SerializeObject(runningElsewhereInfo);
            // Written to the registry at once, naming the changed property, so the record survives
            // a restart of the application.
            _userContextRegistryService.SaveUserContextToRegistry(userContext, nameof(userContext.RunningElsewhereInfoJson));
        }

        private async Task TakeOverAsync()
        {
            if (_hubClient != null)
            {
                // The hub call goes first; if it throws, the running-elsewhere record is left in
                // place.
                await _hubClient.TakeOverAsync(_deviceDetailsService.GetDesktopName()).ConfigureAwait(false);
            }

            KeepRunningElsewhere(null);
        }

        #endregion

        #region Timer

        public async Task<bool> StartTaskAsync(TaskItemAppEntity task, string description)
        {
            // If the hub names another desktop, the user is asked. Answering no returns false and
            // nothing starts; answering yes takes the timer over and starts it here.
            var ownerDevice = await ClaimAsync().ConfigureAwait(false);
            if (ownerDevice != null)
            {
                if (!await _multiDesktopConflictUiState.AskAsync(ownerDevice).ConfigureAwait(false))
                {
                    return false;
                }

                await TakeOverAsync().ConfigureAwait(false);
            }
            else if (!string.IsNullOrEmpty(_inMemoryDb.UserContextAppEntity.RunningElsewhereInfoJson))
            {
                // The claim succeeded here, so any old running-elsewhere record is cleared without
                // another hub call.
                KeepRunningElsewhere(null);
            }

            // Stored only once the start goes ahead, so a declined start leaves the previous task
            // for ResumeAsync.
            _lastTask = task;
            _lastDescription = description;
            await _trackingService.StartTaskAsync(task?.Id, description).ConfigureAwait(false);
            return true;
        }

        public async Task PauseAsync()
        {
            // Work pauses first, with no planned resume; a failed hub release is only logged, so
            // the pause stands.
            await _trackingService.PauseAsync(null).ConfigureAwait(false);
            try
            {
                if (_hubClient != null)
                {
                    await _hubClient.ReleaseAsync().ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(PauseAsync), nameof(TaskTrackerService));
            }
        }

        public Task ResumeAsync()
        {
            // Goes through the full claim and prompt. Before any start both values are null, so it
            // starts work with no task.
            return StartTaskAsync(_lastTask, _lastDescription);
        }

        public async Task AutoStartAsync()
        {
            // Outside Task Tracker mode, the tracking service's own automatic start decides
            // everything.
            if (!IsTaskTrackerModeOn)
            {
                await _trackingService.AutoStartAsync().ConfigureAwait(false);
                return;
            }

            await CheckConflictAtStartupAsync().ConfigureAwait(false);
            // The checks run in order: the start must be due, no running-elsewhere record may
            // suppress capture, and only then is the claim made. Declining at the startup check
            // leaves such a record, so the gate blocks this start.
            if (_trackingService.IsAutoStartDue && !TaskTrackerCaptureGate.IsTtCaptureSuppressed(_inMemoryDb) && await ClaimAsync().ConfigureAwait(false) == null)
            {
                // Uses StartTrackingAsync rather than StartTaskAsync, so no task is remembered for
                // ResumeAsync.
                await _trackingService.StartTrackingAsync().ConfigureAwait(false);
            }
        }

        /// <summary>The desktop that runs the timer elsewhere, or null when this one may run it (also when the hub is out of reach).</summary>
        private async Task<string> ClaimAsync()
        {
            try
            {
                return _hubClient == null ? null : await _hubClient.ClaimAsync(_deviceDetailsService.GetDesktopName()).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(ClaimAsync), nameof(TaskTrackerService));
                return null;
            }
        }

        #endregion
    }
}
