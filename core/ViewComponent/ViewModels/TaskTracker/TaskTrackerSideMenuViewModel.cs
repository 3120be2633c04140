/*
 * Switches the Task Tracker's pages from the side menu. Each row method goes through ShowPage.
 * ShowPage closes the menus, records the page, raises a change for every property so the
 * visibility flags update, and loads the page's view model on a new thread. Subscriptions to the
 * interactive view model and the in-memory database bring the menu back to the timer page or
 * reload the page on show. A new server configuration rechecks whether the tracking-data rows may
 * show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    /// <summary>
    /// The Task Tracker's side menu: the page that shows (each loaded as it is chosen, the timer
    /// page again when a user's tracker shows, the page on show again when tracking starts, pauses
    /// or resumes), the help and log-out menus, and the user's web pages. Mode 3 (tasks only)
    /// hides the tracking-data rows.
    /// </summary>
    public class TaskTrackerSideMenuViewModel : BindableBase, ITaskTrackerSideMenuViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITaskWrapper _taskWrapper;
        /// <summary>
        /// Maps each page that has a view model. MoreOptions has no entry, so choosing it only
        /// switches the view.
        /// </summary>
        private readonly Dictionary<TrackerPageEnum, IPageViewModel> _pages;
        /// <summary>
        /// Starts on the timer page and is changed only by ShowPage.
        /// </summary>
        private TrackerPageEnum _currentPage = TrackerPageEnum.Timer;
        private bool _isHelpMenuVisible;
        private bool _isLogoutMenuVisible;

        public TaskTrackerSideMenuViewModel(IInMemoryDb inMemoryDb,
            ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITaskWrapper taskWrapper,
            ITaskTrackerViewModel taskTrackerViewModel,
            IMyActivityViewModel myActivityViewModel,
            IDayActivitySummaryViewModel dayActivitySummaryViewModel,
            IWorkingHoursViewModel workingHoursViewModel,
            IUserBreaksViewModel userBreaksViewModel,
            IAppSummaryViewModel appSummaryViewModel)
        {
            _inMemoryDb = inMemoryDb;
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _taskWrapper = taskWrapper;
            _pages = new Dictionary<TrackerPageEnum, IPageViewModel>
            {
                [TrackerPageEnum.Timer] = taskTrackerViewModel,
                [TrackerPageEnum.Activity] = myActivityViewModel,
                [TrackerPageEnum.Summary] = dayActivitySummaryViewModel,
                [TrackerPageEnum.Settings] = workingHoursViewModel,
                [TrackerPageEnum.Breaks] = userBreaksViewModel,
                [TrackerPageEnum.AppSummary] = appSummaryViewModel
            };
            // Each run flips the log-out menu between shown and hidden.
            ShowLogoutMenuCommand = new RelayCommand(() => IsLogoutMenuVisible = !IsLogoutMenuVisible);
            LogoutCommand = new RelayCommand(() =>
            {
                // Closes the menus first, as every row does, before handing over to the
                // interactive view model's logout.
                CloseMenus();
                _trackerInteractiveViewModel.LogoutCommandHandler();
            });
            ((INotifyPropertyChanged)_trackerInteractiveViewModel).PropertyChanged += (s, e) =>
            {
                // Only the tracker view becoming visible resets the menu to the timer page; hiding
                // it does nothing.
                if (e.PropertyName == nameof(ITrackerInteractiveViewModel.IsTrackerViewVisible) && _trackerInteractiveViewModel.IsTrackerViewVisible)
                {
                    TimerSelectedCommandHandler();
                }
            };
            ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) =>
            {
                // Reloads whichever page is on show when tracking starts or stops. MoreOptions is
                // skipped because it has no view model.
                if (e.PropertyName == nameof(IInMemoryDb.TrackingInProgress) && _pages.TryGetValue(_currentPage, out var shownPage))
                {
                    _taskWrapper.ExecuteAsyncFunctionInNewThread("Reloading the " + _currentPage + " page", shownPage.LoadAsync);
                }

                // Any other property ends the handler here, including TrackingInProgress after its
                // reload.
                if (e.PropertyName != nameof(IInMemoryDb.TrackerConfigFromServer))
                {
                    return;
                }

                // The flag is computed from the configuration, so its change has to be raised by
                // hand.
                RaisePropertyChanged(nameof(IsTrackingDataNavVisible));
                // Example: a configuration with mode 3 hides the rows and sends the menu to the
                // timer page, which also reloads it.
                if (!IsTrackingDataNavVisible)
                {
                    TimerSelectedCommandHandler();
                }
            };
        }

        #region Properties

        /// <summary>
        /// Read from the configuration each time; any mode other than 3 shows the rows.
        /// </summary>
        public bool IsTrackingDataNavVisible => _inMemoryDb.TrackerConfigFromServer.TrackerSettings.TaskTrackerMode != 3;
        public bool IsHelpMenuVisible { get => _isHelpMenuVisible; set => SetProperty(ref _isHelpMenuVisible, value); }
        public bool IsLogoutMenuVisible { get => _isLogoutMenuVisible; set => SetProperty(ref _isLogoutMenuVisible, value); }
        public ICommand ShowLogoutMenuCommand { get; }
        public ICommand LogoutCommand { get; }
        public TrackerPageEnum CurrentPage => _currentPage;
        public bool IsTimerPageVisible => _currentPage == TrackerPageEnum.Timer;
        public bool IsActivityPageVisible => _currentPage == TrackerPageEnum.Activity;
        public bool IsSummaryPageVisible => _currentPage == TrackerPageEnum.Summary;
        public bool IsWorkingHoursPageVisible => _currentPage == TrackerPageEnum.Settings;
        public bool IsBreaksPageVisible => _currentPage == TrackerPageEnum.Breaks;
        public bool IsAppSummaryPageVisible => _currentPage == TrackerPageEnum.AppSummary;
        public bool IsMoreOptionsPageVisible => _currentPage == TrackerPageEnum.MoreOptions;

        #endregion

        #region Rows

        /// <summary>
        /// Each row maps to one page; the Settings page is backed by the working-hours view model.
        /// </summary>
        public void TimerSelectedCommandHandler() => ShowPage(TrackerPageEnum.Timer);
        public void LoadActivityDetails() => ShowPage(TrackerPageEnum.Activity);
        public void LoadSummaryDetails() => ShowPage(TrackerPageEnum.Summary);
        public void LoadWorkingHours() => ShowPage(TrackerPageEnum.Settings);
        public void BreakSelectedCommandHandler() => ShowPage(TrackerPageEnum.Breaks);
        public void LoadAppSummary() => ShowPage(TrackerPageEnum.AppSummary);
        public void LoadMoreOptions() => ShowPage(TrackerPageEnum.MoreOptions);

        /// <summary>The web rows keep the page as it is; they only close the menus.</summary>
        public void DashboardSelectedCommandHandler() => CloseMenus();
        public void EditTimeSelectedCommandHandler() => CloseMenus();

        /// <summary>
        /// The interactive view model builds the URL; the shown page does not change.
        /// </summary>
        public void NavigateToMyDashboard() => OpenInBrowser(_trackerInteractiveViewModel.SetDashboardUrl());
        public void NavigateToEditTime() => OpenInBrowser(_trackerInteractiveViewModel.SetEditTimeUrl());

        #endregion

        private void ShowPage(TrackerPageEnum page)
        {
            // Closing the menus first means a row click also dismisses an open help or log-out
            // menu.
            CloseMenus();
            _currentPage = page;
            // An empty property name signals that every property changed, so CurrentPage and all
            // the page flags update at once.
            RaisePropertyChanged(string.Empty);
            if (_pages.TryGetValue(page, out var pageViewModel))
            {
                // Loads the page on a new thread; choosing the page already on show reloads it.
                _taskWrapper.ExecuteAsyncFunctionInNewThread("Loading the " + page + " page", pageViewModel.LoadAsync);
            }
        }

        private void CloseMenus()
        {
            IsHelpMenuVisible = false;
            IsLogoutMenuVisible = false;
        }

        private static void OpenInBrowser(string url)
        {
            // Opens the URL through the shell with the system's default handler.
            Utilities.TryCatch("Opening " + url, () => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }));
        }
    }
}
