/*
 * Hosts the Task Tracker UI and decides when it is on screen. The constructor sets each region's
 * data context, wires the side menu and the mini timer, subscribes to mode and login-view changes,
 * selects the timer page and applies visibility once. Visibility changes from events are queued on
 * the dispatcher, and hiding the window hides the mini timer as well. A close is turned into a
 * minimise unless Exit has set _isExiting first; minimising shows the mini timer unless the user
 * dismissed it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Services;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Dialogs;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker
{
    /// <summary>
    /// The Task Tracker shell: the side menu, its pages and the timer page, with the break, idle,
    /// running-elsewhere and conflict overlays. It shows while the Task Tracker mode is on and
    /// nobody is logging in, and owns the mini timer shown while it is minimised.
    /// </summary>
    public partial class TaskTrackerWindow : Window
    {
        private readonly ITaskTrackerService _taskTrackerService;
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITaskTrackerViewModel _taskTrackerViewModel;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IDayActivitySummaryService _dayActivitySummaryService;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// Created once in the constructor and owned by this window; it is hidden rather than
        /// closed, except on Exit.
        /// </summary>
        private readonly MiniTimerWindow _miniTimer;
        /// <summary>
        /// Set when the user dismisses the mini timer and cleared when the window leaves the
        /// minimised state, so the next minimise shows it again.
        /// </summary>
        private bool _isMiniTimerDismissed;
        /// <summary>
        /// Once true, OnClosing lets closes through; nothing sets it back to false.
        /// </summary>
        private bool _isExiting;

        public TaskTrackerWindow(ITaskTrackerService taskTrackerService,
            ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITaskTrackerViewModel taskTrackerViewModel,
            ITrackingRepresentationViewModel trackingRepresentationViewModel,
            ITaskTrackerSideMenuViewModel sideMenuViewModel,
            IMultiDesktopConflictUiState multiDesktopConflictUiState,
            IInMemoryDb inMemoryDb,
            IDayActivitySummaryService dayActivitySummaryService,
            ILoggingManager loggingManager)
        {
            _taskTrackerService = taskTrackerService;
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _taskTrackerViewModel = taskTrackerViewModel;
            _inMemoryDb = inMemoryDb;
            _dayActivitySummaryService = dayActivitySummaryService;
            _loggingManager = loggingManager;

            // Must come first: the named elements used below are null until InitializeComponent
            // has run.
            InitializeComponent();
            DataContext = trackingRepresentationViewModel;
            PagesGrid.DataContext = sideMenuViewModel;
            TimerPanel.DataContext = taskTrackerViewModel;
            RunningElsewhereLayer.DataContext = taskTrackerViewModel;
            IdleLayer.DataContext = trackerInteractiveViewModel;
            ConflictLayer.DataContext = multiDesktopConflictUiState;

            SideMenu.ExitClicked += OnExitClicked;
            // Example: collapsing sets the menu column to 64 device-independent units, expanding
            // sets it back to 220.
            SideMenu.CollapseToggled += (s, isCollapsed) => SideMenuColumn.Width = new GridLength(isCollapsed ? 64 : 220);

            _miniTimer = new MiniTimerWindow(taskTrackerViewModel, trackingRepresentationViewModel);
            // The mini timer's bar brings this window back, and its pause and resume go to the
            // same view model as the timer page buttons.
            _miniTimer.BarClicked += (s, e) => SurfaceWindow();
            _miniTimer.PauseRequested += (s, e) => _taskTrackerViewModel.Pause();
            _miniTimer.ResumeRequested += (s, e) => _taskTrackerViewModel.Resume();
            _miniTimer.Dismissed += (s, e) => _isMiniTimerDismissed = true;

            // BeginInvoke queues the update on the window's dispatcher, so whatever thread raises
            // the event, Show and Hide run on the UI thread.
            _taskTrackerService.ModeChanged += (s, e) => Dispatcher.BeginInvoke(new Action(UpdateVisibility));
            ((INotifyPropertyChanged)_trackerInteractiveViewModel).PropertyChanged += (s, e) =>
            {
                // Only the login-view flag matters here; every other property change is ignored.
                if (e.PropertyName == nameof(ITrackerInteractiveViewModel.IsLoginViewVisible))
                {
                    Dispatcher.BeginInvoke(new Action(UpdateVisibility));
                }
            };

            // The timer page is selected before the first visibility check, so the window opens on
            // it.
            sideMenuViewModel.TimerSelectedCommandHandler();
            // Called directly because the constructor already runs on the window's own thread.
            UpdateVisibility();
        }

        /// <summary>Brings the window forward, from any thread.</summary>
        public void SurfaceWindow()
        {
            // Invoke blocks the caller until the window is shown; setting Topmost on and off lifts
            // it above other windows without leaving it on top.
            Dispatcher.Invoke(() =>
            {
                Show();
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                Activate();
                Topmost = true;
                Topmost = false;
            });
        }

        private void UpdateVisibility()
        {
            // Both conditions must hold to show; hiding covers the mini timer too, so neither
            // stays on screen during login or outside the mode, while showing does not bring the
            // mini timer back.
            if (_taskTrackerService.IsTaskTrackerModeOn && !_trackerInteractiveViewModel.IsLoginViewVisible)
            {
                Show();
            }
            else
            {
                Hide();
                _miniTimer.Hide();
            }
        }

        #region Timer page

        private void OnStartTimerClicked(object sender, RoutedEventArgs e)
        {
            StartWithDescription(null);
        }

        private void OnStartTaskClicked(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be a TaskItemAppEntity; any other type throws
            // InvalidCastException here.
            StartWithDescription((TaskItemAppEntity)((FrameworkElement)sender).DataContext);
        }

        /// <summary>Asks for the work description, then starts the timer on the task (or on none).</summary>
        private async void StartWithDescription(TaskItemAppEntity task)
        {
            // Without a task both dialog arguments are null; with one, the label "Task" and the
            // task's name are shown.
            var dialog = new StartDescriptionDialog(task == null ? null : "Task", task?.Name) { Owner = this };
            // ShowDialog returns a nullable bool, and only true proceeds; false or null means the
            // user cancelled.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // The method is async void, so this catch is what stops a failed start from reaching
            // the dispatcher; the error is logged instead.
            try
            {
                await _taskTrackerViewModel.StartAsync(task, dialog.Description);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(StartWithDescription), nameof(TaskTrackerWindow));
            }
        }

        private void OnPauseClicked(object sender, RoutedEventArgs e)
        {
            _taskTrackerViewModel.Pause();
        }

        private void OnResumeClicked(object sender, RoutedEventArgs e)
        {
            _taskTrackerViewModel.Resume();
        }

        /// <summary>The dialog is modeless (it steps aside for idle prompts); a task it created is listed when it closes.</summary>
        private void OnAddTaskClicked(object sender, RoutedEventArgs e)
        {
            // Show returns at once, so the created task is read in Closed; a dialog closed without
            // creating one leaves CreatedTask null and nothing is added.
            var dialog = new AddTaskDialog { Owner = this };
            dialog.Closed += (s, args) =>
            {
                if (dialog.CreatedTask != null)
                {
                    _taskTrackerViewModel.AddTask(dialog.CreatedTask);
                }
            };
            dialog.Show();
        }

        #endregion

        #region Window

        /// <summary>Minimised, the window leaves the mini timer on screen, unless the user closed it.</summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            // Three cases: minimised and not dismissed shows the mini timer; minimised and
            // dismissed does nothing; any other state clears the flag and hides it.
            if (WindowState == WindowState.Minimized && !_isMiniTimerDismissed)
            {
                _miniTimer.Show();
            }
            else if (WindowState != WindowState.Minimized)
            {
                _isMiniTimerDismissed = false;
                _miniTimer.Hide();
            }
        }

        /// <summary>Closing the window minimises it; the side menu's Exit ends the application.</summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (_isExiting)
            {
                return;
            }

            // Cancelling turns a close, such as the title-bar button, into a minimise, which
            // OnStateChanged then answers with the mini timer.
            e.Cancel = true;
            WindowState = WindowState.Minimized;
        }

        private async void OnExitClicked(object sender, EventArgs e)
        {
            try
            {
                _loggingManager.Info("Task Tracker: the user asked to exit.");
                // Set before the exit steps, so any later close of this window passes through
                // OnClosing instead of being turned into a minimise.
                _isExiting = true;
                // The mini timer is given AllowRealClose before Close, so on Exit it is closed
                // rather than hidden.
                _miniTimer.AllowRealClose();
                _miniTimer.Close();
                _inMemoryDb.IsExitInProgress = true;
                // ConfigureAwait(false) lets the rest of the method resume off the UI thread, and
                // nothing after the await touches the UI; a failure of the sync is caught and
                // logged below.
                await _dayActivitySummaryService.ExitSync("User Closed from Task Tracker").ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(OnExitClicked), nameof(TaskTrackerWindow));
            }
        }

        #endregion
    }
}
