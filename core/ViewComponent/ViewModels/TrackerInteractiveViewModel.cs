/*
 * Holds the main window's screen, tracker page and popup flags as bindable properties over the
 * shared in-memory database. ShowScreen and ShowPage each set one enum field and raise change
 * notification for every visibility flag derived from it. Entering the tracker screen also starts
 * auto-start, device reporting and hybrid work loading. The constructor subscribes to database and
 * sync events to keep the subscription flag, the break reminder index and the sync popup current.
 * Logout, reconnecting and sync troubleshooting run on new threads through the task wrapper, and
 * each writes its outcome back into bound properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;
using Unity;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The main window's state: which screen shows (login, forgot password, employee code or the
    /// tracker), which page of the tracker, and the overlays and popups above them.
    /// </summary>
    public class TrackerInteractiveViewModel : BindableBase, ITrackerInteractiveViewModel
    {
        #region Fields

        private readonly IInMemoryDb _inMemoryDb;
        private readonly ILoggingManager _loggingManager;
        private readonly ITaskWrapper _taskWrapper;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly IUserContextRegistryService _userContextRegistryService;
        private readonly ITrackingService _trackingService;
        private readonly ITaskTrackerService _taskTrackerService;
        private readonly IDatabaseController _databaseController;
        private readonly IDeviceContextService _deviceContextService;
        private readonly IHybridWorkService _hybridWorkService;
        private readonly IEventLogProvider _eventLogProvider;
        private readonly IIoWrapper _ioWrapper;

        /// <summary>
        /// Nullable so that no screen flag is true before the first ShowScreen call; the splash
        /// flag reads this null.
        /// </summary>
        private TrackerScreenEnum? _currentScreen;
        /// <summary>
        /// The tracker starts on the Timer page.
        /// </summary>
        private TrackerPageEnum _currentPage = TrackerPageEnum.Timer;
        private bool _isReadonlyRepresentationVisible;
        private bool _isWindowShouldBeDisplayedOnTop;
        private bool _isIdleFullConfirmationVisible;
        private bool _isHalfIdleTimeVisible;
        private bool _isInternetAlertVisible;
        private bool _isPlayStorePopupVisible;
        private bool _isAppStorePopupVisible;
        private bool _isSyncMessagePopupOpened;
        private bool _isNotStartedAlertMessagePopUpOpend;
        private string _troubleshootMessage;
        private string _notStartedMessage;

        #endregion

        public TrackerInteractiveViewModel(IInMemoryDb inMemoryDb,
            ILoggingManager loggingManager,
            ITaskWrapper taskWrapper,
            ITrackerServerClient trackerServerClient,
            IUserContextRegistryService userContextRegistryService,
            ITrackingService trackingService,
            ITaskTrackerService taskTrackerService,
            IDatabaseController databaseController,
            IDeviceContextService deviceContextService,
            IHybridWorkService hybridWorkService,
            IEventLogProvider eventLogProvider,
            IIoWrapper ioWrapper,
            IUnityContainer unityContainer)
        {
            // The store popups inherit this view model; their store view model is reached when
            // a link is opened, because it refers back to this one.
            OpenPlayStoreCommand = new RelayCommand(() => unityContainer.Resolve<IPlayStoreViewModel>().OpenPlayStore());
            OpenAppStoreCommand = new RelayCommand(() => unityContainer.Resolve<IPlayStoreViewModel>().OpenAppStore());
            _trackingService = trackingService;
            _taskTrackerService = taskTrackerService;
            _databaseController = databaseController;
            _deviceContextService = deviceContextService;
            _hybridWorkService = hybridWorkService;
            _eventLogProvider = eventLogProvider;
            _ioWrapper = ioWrapper;
            _inMemoryDb = inMemoryDb;
            _loggingManager = loggingManager;
            _taskWrapper = taskWrapper;
            _trackerServerClient = trackerServerClient;
            _userContextRegistryService = userContextRegistryService;
            ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) =>
            {
                // Only two database properties are forwarded. A new server configuration
                // re-announces the subscription flag, a new user context re-announces the stored
                // reminder index, and every other change is ignored.
                if (e.PropertyName == nameof(IInMemoryDb.TrackerConfigFromServer))
                {
                    RaisePropertyChanged(nameof(IsSubscriptionEndedVisible));
                }
                else if (e.PropertyName == nameof(IInMemoryDb.UserContextAppEntity))
                {
                    RaisePropertyChanged(nameof(BreakReminderSelectedIndex));
                }
            };
            // After each sync the popup opens only on failure, and a successful sync sets the
            // troubleshoot text to null.
            _databaseController.SyncFinished += (s, e) =>
            {
                IsSyncMessagePopupOpened = _databaseController.IsLastSyncFailed;
                TroubleshootMessage = _databaseController.IsLastSyncFailed ? "Your time could not be sent to the server. Click here to try again." : null;
            };
        }

        /// <summary>True once the Task Tracker window owns the screen.</summary>
        public static bool IsTaskTrackerShellActive { get; set; }

        /// <summary>
        /// Raised only when the tracker screen is shown, before auto-start and the background
        /// reports begin.
        /// </summary>
        public event EventHandler SwitchViewHandler;

        #region Screens and pages

        /// <summary>
        /// Every screen flag compares the same nullable field, so at most one is true, and all are
        /// false while it is null.
        /// </summary>
        public bool IsLoginViewVisible => _currentScreen == TrackerScreenEnum.Login;
        public bool IsForgotPasswordViewVisible => _currentScreen == TrackerScreenEnum.ForgotPassword;
        public bool IsEmployeeCodeViewVisible => _currentScreen == TrackerScreenEnum.EmployeeCode;
        public bool IsTrackerViewVisible => _currentScreen == TrackerScreenEnum.Tracker;

        /// <summary>Until the first screen is chosen at start.</summary>
        public bool IsSplashVisible => _currentScreen == null;

        /// <summary>
        /// At most one page flag is true, because they all compare the single _currentPage value.
        /// </summary>
        public bool IsTimerPageVisible => _currentPage == TrackerPageEnum.Timer;
        public bool IsActivityPageVisible => _currentPage == TrackerPageEnum.Activity;
        public bool IsSummaryPageVisible => _currentPage == TrackerPageEnum.Summary;
        public bool IsAppSummaryPageVisible => _currentPage == TrackerPageEnum.AppSummary;
        public bool IsEventsPageVisible => _currentPage == TrackerPageEnum.Events;
        public bool IsSettingsPageVisible => _currentPage == TrackerPageEnum.Settings;
        public bool IsMoreOptionsPageVisible => _currentPage == TrackerPageEnum.MoreOptions;

        /// <summary>The timer page shows either the usage (interactive) or the read-only representation.</summary>
        public bool IsReadonlyRepresentationVisible
        {
            get => _isReadonlyRepresentationVisible;
            set
            {
                // The usage flag is announced only when SetProperty reports that the read-only
                // flag was set.
                if (SetProperty(ref _isReadonlyRepresentationVisible, value))
                {
                    RaisePropertyChanged(nameof(IsUsageRepresentationVisible));
                }
            }
        }

        /// <summary>
        /// Always the inverse of the read-only flag, so exactly one timer representation is
        /// visible.
        /// </summary>
        public bool IsUsageRepresentationVisible => !_isReadonlyRepresentationVisible;

        public void ShowScreen(TrackerScreenEnum screen)
        {
            _loggingManager.Info($"Showing the {screen} screen", nameof(ShowScreen), nameof(TrackerInteractiveViewModel));
            _currentScreen = screen;
            // Every screen flag is raised, not only the old and new ones, so bindings need no
            // knowledge of the previous screen.
            RaisePropertyChanged(nameof(IsLoginViewVisible));
            RaisePropertyChanged(nameof(IsForgotPasswordViewVisible));
            RaisePropertyChanged(nameof(IsEmployeeCodeViewVisible));
            RaisePropertyChanged(nameof(IsTrackerViewVisible));
            RaisePropertyChanged(nameof(IsSplashVisible));

            // The tracker always opens on its Home tab and starts tracking if the user context
            // says so (in Task Tracker mode, once the timer is claimed); the device and today's
            // work place are reported for the user.
            if (screen == TrackerScreenEnum.Tracker)
            {
                SwitchViewHandler?.Invoke(this, EventArgs.Empty);
                // The auto-start task is not awaited, so ShowScreen returns without waiting for
                // it. The device report goes to a new thread, and LoadHybridWorkMode runs on the
                // calling thread.
                _taskTrackerService.AutoStartAsync();
                _taskWrapper.ExecuteAsyncFunctionInNewThread("Reporting the device", _deviceContextService.ReportDeviceContextAsync);
                _hybridWorkService.LoadHybridWorkMode();
            }
        }

        public TrackerPageEnum CurrentPage => _currentPage;

        /// <summary>
        /// There is no check against the current page, so showing the same page again raises all
        /// the notifications again.
        /// </summary>
        public void ShowPage(TrackerPageEnum page)
        {
            _currentPage = page;
            RaisePropertyChanged(nameof(IsTimerPageVisible));
            RaisePropertyChanged(nameof(IsActivityPageVisible));
            RaisePropertyChanged(nameof(IsSummaryPageVisible));
            RaisePropertyChanged(nameof(IsAppSummaryPageVisible));
            RaisePropertyChanged(nameof(IsEventsPageVisible));
            RaisePropertyChanged(nameof(IsSettingsPageVisible));
            RaisePropertyChanged(nameof(IsMoreOptionsPageVisible));
        }

        public void SwitchToOtherRepresentation()
        {
            // Goes through the property setter so that the usage flag is announced as well.
            IsReadonlyRepresentationVisible = !IsReadonlyRepresentationVisible;
        }

        #endregion

        #region Overlays and popups

        public bool IsWindowShouldBeDisplayedOnTop { get => _isWindowShouldBeDisplayedOnTop; set => SetProperty(ref _isWindowShouldBeDisplayedOnTop, value); }
        public bool IsIdleFullConfirmationVisible { get => _isIdleFullConfirmationVisible; set => SetProperty(ref _isIdleFullConfirmationVisible, value); }
        public bool IsHalfIdleTimeVisible { get => _isHalfIdleTimeVisible; set => SetProperty(ref _isHalfIdleTimeVisible, value); }
        public bool IsInternetAlertVisible { get => _isInternetAlertVisible; set => SetProperty(ref _isInternetAlertVisible, value); }
        public bool IsPlayStorePopupVisible { get => _isPlayStorePopupVisible; set => SetProperty(ref _isPlayStorePopupVisible, value); }
        public bool IsAppStorePopupVisible { get => _isAppStorePopupVisible; set => SetProperty(ref _isAppStorePopupVisible, value); }
        public bool IsSyncMessagePopupOpened { get => _isSyncMessagePopupOpened; set => SetProperty(ref _isSyncMessagePopupOpened, value); }
        public bool IsNotStartedAlertMessagePopUpOpend { get => _isNotStartedAlertMessagePopUpOpend; set => SetProperty(ref _isNotStartedAlertMessagePopUpOpend, value); }
        public ICommand OpenPlayStoreCommand { get; }
        public ICommand OpenAppStoreCommand { get; }
        public string TroubleshootMessage { get => _troubleshootMessage; set => SetProperty(ref _troubleshootMessage, value); }
        public string NotStartedMessage { get => _notStartedMessage; set => SetProperty(ref _notStartedMessage, value); }

        /// <summary>The server says the company's subscription has ended.</summary>
        public bool IsSubscriptionEndedVisible => _inMemoryDb.TrackerConfigFromServer.IsSubscriptionEnded;

        /// <summary>
        /// Re-reads every flag, so the views and the converters that read the database update;
        /// while the server is out of reach, tries it again.
        /// </summary>
        public void RefreshVisibilities()
        {
            // A reconnect is attempted only while the internet alert shows. It runs on a new
            // thread, so the refresh returns at once.
            if (IsInternetAlertVisible)
            {
                _taskWrapper.ExecuteAsyncFunctionInNewThread("Reaching the server again", ReconnectAsync);
            }

            // By INotifyPropertyChanged convention, an empty property name means that all
            // properties changed.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Loading the tracker configuration is the reachability test. Success hides the alert. An
        /// unauthorized answer hides it and sends the user to login. Any other failure is logged
        /// and leaves the alert up, so the next refresh tries again.
        /// </summary>
        private async Task ReconnectAsync()
        {
            try
            {
                // ConfigureAwait(false) lets the continuation run on a thread-pool thread, so the
                // property changes after it may be raised off the UI thread.
                await _trackerServerClient.LoadTrackerConfigAsync().ConfigureAwait(false);
                IsInternetAlertVisible = false;
            }
            catch (ServerException exception) when (exception.IsUnauthorized)
            {
                IsInternetAlertVisible = false;
                ShowScreen(TrackerScreenEnum.Login);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(ReconnectAsync), nameof(TrackerInteractiveViewModel));
            }
        }

        #endregion

        #region Break reminder

        /// <summary>
        /// Built once per instance from the constant interval list, so index N here matches entry N
        /// there, and that index is what the user context stores. A 0 entry becomes the no-reminder
        /// text; an entry of 30, for example, becomes "Remind me after 30 minutes of work".
        /// </summary>
        public IReadOnlyList<string> BreakReminderOptions { get; } = AppConstants.BreakReminderIntervalsInMin
            .Select(minutes => minutes == 0 ? "No break reminder" : $"Remind me after {minutes} minutes of work")
            .ToList();

        /// <summary>The chosen break reminder, kept in the user context.</summary>
        public int BreakReminderSelectedIndex
        {
            // A missing stored index reads as 0, the first option.
            get => _inMemoryDb.UserContextAppEntity.BreakReminderSelectedIndex ?? 0;
            set
            {
                var userContext = _inMemoryDb.UserContextAppEntity;
                // Negative indexes and the index already stored are ignored, so the registry is
                // written only on a real change.
                if (value < 0 || userContext.BreakReminderSelectedIndex == value)
                {
                    return;
                }

                // The in-memory context is updated before saving, and only this one property's
                // name is passed to the registry service.
                userContext.BreakReminderSelectedIndex = value;
                _userContextRegistryService.SaveUserContextToRegistry(userContext, nameof(userContext.BreakReminderSelectedIndex));
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Links

        /// <summary>
        /// When no site URL is set, SiteUrl returns null, and concatenating null with a string
        /// yields just "/dashboard".
        /// </summary>
        public string SetDashboardUrl()
        {
            return SiteUrl() + "/dashboard";
        }

        public string SetEditTimeUrl()
        {
            return SiteUrl() + "/edit-time";
        }

        private string SiteUrl()
        {
            // TrimEnd removes every trailing slash, so a site URL ending in one or more slashes
            // still gives exactly one slash before the appended path.
            return _inMemoryDb.UserContextAppEntity.SiteUrl?.TrimEnd('/');
        }

        #endregion

        #region Log out

        public void LogoutCommandHandler()
        {
            // Logout runs on a new thread, so the caller does not wait for stopping, syncing and
            // the server call.
            _taskWrapper.ExecuteAsyncFunctionInNewThread(nameof(LogoutCommandHandler), LogoutAsync);
        }

        /// <summary>
        /// Stops tracking and syncs the day, ends the session at the server, marks the saved
        /// context logged out, leaves nothing of the user's day or configuration for the next user
        /// and shows the login screen.
        /// </summary>
        public async Task LogoutAsync()
        {
            // Order matters here: tracking stops, then the day is force-synced, and only then are
            // the in-memory records cleared and replaced, so the sync still sees them.
            await _trackingService.StopAsync().ConfigureAwait(false);
            await _databaseController.ForceSync(true).ConfigureAwait(false);
            _inMemoryDb.DayActivitySummaryModels.Clear();
            _inMemoryDb.TrackerEvents.Clear();
            _inMemoryDb.TimeSummaryAppEntity = new TimeSummaryAppEntity();
            _inMemoryDb.TrackerConfigFromServer = new TrackerConfigFromServerModel();
            // A failed server logout is only logged, and the local logout goes on, so the user
            // still reaches the login screen.
            try
            {
                await _trackerServerClient.LogoutAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(LogoutAsync), nameof(TrackerInteractiveViewModel));
            }

            var userContext = _inMemoryDb.UserContextAppEntity;
            // The saved logged-out flag is what TryToTroubleShootNotWorkStartingProblem checks
            // when it reports a logged-out user.
            userContext.IsUserLoggedOut = true;
            _userContextRegistryService.SaveUserContextToRegistry(userContext, nameof(userContext.IsUserLoggedOut));
            ShowScreen(TrackerScreenEnum.Login);
        }

        #endregion

        #region Personal mode

        public void SwitchIntoPersonalMode()
        {
            // The returned task is not awaited; the method returns at once.
            _trackingService.SwitchIntoPersonalModeAsync();
        }

        public void SwithIntoWorkingModeFromPersonalMode()
        {
            _trackingService.SwitchIntoWorkingModeAsync();
        }

        #endregion

        #region Troubleshooting

        public void TryToTroubleShootSyncProblem()
        {
            // Runs on a new thread; progress and outcome reach the view through
            // TroubleshootMessage.
            _taskWrapper.ExecuteAsyncFunctionInNewThread(nameof(TryToTroubleShootSyncProblem), TroubleShootSyncProblemAsync);
        }

        /// <summary>Syncs again; if that still fails, sends the log and the system's error events for support.</summary>
        public async Task TroubleShootSyncProblemAsync()
        {
            // Set before the forced sync, so the view shows progress while the sync runs.
            TroubleshootMessage = "Trying to sync again...";
            await _databaseController.ForceSync(true).ConfigureAwait(false);
            // IsLastSyncFailed reflects the sync just forced, so a success ends here without
            // sending any logs.
            if (!_databaseController.IsLastSyncFailed)
            {
                TroubleshootMessage = "Your time is synced.";
                return;
            }

            try
            {
                // The log is flushed before its file is read, so the latest entries are included.
                // When no event log file is produced, null is sent in its place and only the main
                // log goes with it.
                _loggingManager.FlushLog();
                var eventLogFile = _eventLogProvider.GenerateEventLogErrorsFile();
                await _trackerServerClient.SendSupportLogsAsync(_ioWrapper.ReadAllText(_loggingManager.LogFilePath),
                    eventLogFile == null ? null : _ioWrapper.ReadAllText(eventLogFile)).ConfigureAwait(false);
                TroubleshootMessage = "The sync still fails; the logs were sent to support.";
            }
            catch (Exception exception)
            {
                // Any failure, including reading either file, is logged, and the user sees the
                // text that ServerMessages chooses for the exception.
                _loggingManager.Error(exception, nameof(TroubleShootSyncProblemAsync), nameof(TrackerInteractiveViewModel));
                TroubleshootMessage = ServerMessages.For(exception);
            }
        }

        /// <summary>Tells why tracking is not running.</summary>
        public void TryToTroubleShootNotWorkStartingProblem()
        {
            // The checks run in order and the first match wins. A logged-out user whose
            // subscription has also ended sees only the logout message, and a day with both a
            // finish and a start entity is reported as finished, not paused.
            var userContext = _inMemoryDb.UserContextAppEntity;
            if (!userContext.UserId.HasValue || userContext.IsUserLoggedOut)
            {
                NotStartedMessage = "You are logged out: log in to start tracking.";
            }
            else if (_inMemoryDb.TrackerConfigFromServer.IsSubscriptionEnded)
            {
                NotStartedMessage = "Your company's subscription has ended, so nothing is tracked.";
            }
            else if (_inMemoryDb.TrackingInProgress)
            {
                NotStartedMessage = "Tracking is running.";
            }
            else if (_inMemoryDb.TimeSummaryAppEntity.FinishDateTimeEntity != null)
            {
                NotStartedMessage = "You finished the day: resume to track again.";
            }
            else if (_inMemoryDb.TimeSummaryAppEntity.StartDateTimeEntity != null)
            {
                NotStartedMessage = "Tracking is paused: resume it to go on.";
            }
            else if (!_inMemoryDb.IsThereAnActiveShiftNow(null))
            {
                NotStartedMessage = "It is outside your work hours: start tracking yourself if you work now.";
            }
            else
            {
                NotStartedMessage = "Tracking has not started yet: start it from the resume button.";
            }

            // The popup opens for every outcome, including when tracking is running.
            IsNotStartedAlertMessagePopUpOpend = true;
        }

        #endregion
    }
}
