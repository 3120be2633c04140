using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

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
        private readonly IDatabaseController _databaseController;

        private TrackerScreenEnum? _currentScreen;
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
        private bool _isCydaRelSyncVisible;
        private bool _isSubscriptionEndedVisible;

        #endregion

        public TrackerInteractiveViewModel(IInMemoryDb inMemoryDb,
            ILoggingManager loggingManager,
            ITaskWrapper taskWrapper,
            ITrackerServerClient trackerServerClient,
            IUserContextRegistryService userContextRegistryService,
            ITrackingService trackingService,
            IDatabaseController databaseController)
        {
            _trackingService = trackingService;
            _databaseController = databaseController;
            _inMemoryDb = inMemoryDb;
            _loggingManager = loggingManager;
            _taskWrapper = taskWrapper;
            _trackerServerClient = trackerServerClient;
            _userContextRegistryService = userContextRegistryService;
        }

        /// <summary>True once the Task Tracker window owns the screen.</summary>
        public static bool IsTaskTrackerShellActive { get; set; }

        public event EventHandler SwitchViewHandler;

        #region Screens and pages

        public bool IsLoginViewVisible => _currentScreen == TrackerScreenEnum.Login;
        public bool IsForgotPasswordViewVisible => _currentScreen == TrackerScreenEnum.ForgotPassword;
        public bool IsEmployeeCodeViewVisible => _currentScreen == TrackerScreenEnum.EmployeeCode;
        public bool IsTrackerViewVisible => _currentScreen == TrackerScreenEnum.Tracker;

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
                if (SetProperty(ref _isReadonlyRepresentationVisible, value))
                {
                    RaisePropertyChanged(nameof(IsUsageRepresentationVisible));
                }
            }
        }

        public bool IsUsageRepresentationVisible => !_isReadonlyRepresentationVisible;

        public void ShowScreen(TrackerScreenEnum screen)
        {
            _loggingManager.Info($"Showing the {screen} screen", nameof(ShowScreen), nameof(TrackerInteractiveViewModel));
            _currentScreen = screen;
            RaisePropertyChanged(nameof(IsLoginViewVisible));
            RaisePropertyChanged(nameof(IsForgotPasswordViewVisible));
            RaisePropertyChanged(nameof(IsEmployeeCodeViewVisible));
            RaisePropertyChanged(nameof(IsTrackerViewVisible));

            // The tracker always opens on its Home tab, and starts tracking if the user context
            // says so.
            if (screen == TrackerScreenEnum.Tracker)
            {
                SwitchViewHandler?.Invoke(this, EventArgs.Empty);
                _trackingService.AutoStartAsync();
            }
        }

        public TrackerPageEnum CurrentPage => _currentPage;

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
        public bool IsCydaRelSyncVisible { get => _isCydaRelSyncVisible; set => SetProperty(ref _isCydaRelSyncVisible, value); }
        public bool IsSubscriptionEndedVisible { get => _isSubscriptionEndedVisible; set => SetProperty(ref _isSubscriptionEndedVisible, value); }

        /// <summary>
        /// Re-reads every flag, so the views and the converters that read the database update;
        /// while the server is out of reach, tries it again.
        /// </summary>
        public void RefreshVisibilities()
        {
            if (IsInternetAlertVisible)
            {
                _taskWrapper.ExecuteAsyncFunctionInNewThread("Reaching the server again", ReconnectAsync);
            }

            RaisePropertyChanged(string.Empty);
        }

        private async Task ReconnectAsync()
        {
            try
            {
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

        public IReadOnlyList<string> BreakReminderOptions { get; } = AppConstants.BreakReminderIntervalsInMin
            .Select(minutes => minutes == 0 ? "No break reminder" : $"Remind me after {minutes} minutes of work")
            .ToList();

        /// <summary>The chosen break reminder, kept in the user context.</summary>
        public int BreakReminderSelectedIndex
        {
            get => _inMemoryDb.UserContextAppEntity.BreakReminderSelectedIndex ?? 0;
            set
            {
                var userContext = _inMemoryDb.UserContextAppEntity;
                if (value < 0 || userContext.BreakReminderSelectedIndex == value)
                {
                    return;
                }

                userContext.BreakReminderSelectedIndex = value;
                _userContextRegistryService.SaveUserContextToRegistry(userContext, nameof(userContext.BreakReminderSelectedIndex));
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Links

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
            return _inMemoryDb.UserContextAppEntity.SiteUrl?.TrimEnd('/');
        }

        #endregion

        #region Log out

        public void LogoutCommandHandler()
        {
            _taskWrapper.ExecuteAsyncFunctionInNewThread(nameof(LogoutCommandHandler), LogoutAsync);
        }

        /// <summary>
        /// Stops tracking and syncs the day, ends the session at the server, marks the saved
        /// context logged out and shows the login screen.
        /// </summary>
        public async Task LogoutAsync()
        {
            await _trackingService.StopAsync().ConfigureAwait(false);
            await _databaseController.ForceSync(true).ConfigureAwait(false);
            try
            {
                await _trackerServerClient.LogoutAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(LogoutAsync), nameof(TrackerInteractiveViewModel));
            }

            var userContext = _inMemoryDb.UserContextAppEntity;
            userContext.IsUserLoggedOut = true;
            _userContextRegistryService.SaveUserContextToRegistry(userContext, nameof(userContext.IsUserLoggedOut));
            ShowScreen(TrackerScreenEnum.Login);
        }

        #endregion

        #region Personal mode

        public void SwitchIntoPersonalMode()
        {
            _trackingService.SwitchIntoPersonalModeAsync();
        }

        public void SwithIntoWorkingModeFromPersonalMode()
        {
            _trackingService.SwitchIntoWorkingModeAsync();
        }

        #endregion

        #region Later issues

        public void TryToTroubleShootSyncProblem()
        {
            throw new NotImplementedException("issue 8");
        }

        public void TryToTroubleShootNotWorkStartingProblem()
        {
            throw new NotImplementedException("issue 8");
        }

        #endregion
    }
}
