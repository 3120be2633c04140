/*
 * Shows which other device currently holds the running tracking session and lets the user ask to
 * take it back. Its services come from the Unity container in the constructor; if that fails they
 * stay null, and every use checks for null. While loaded the control listens for changes to the
 * user context's RunningElsewhereInfoJson and rebuilds the device and time labels from that JSON.
 * The button forwards to the task tracker service and logs any failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Unity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker
{
    /// <summary>
    /// Locked-out surface shown when another device currently owns the running
    /// tracking row. Binds to <c>UserContext.RunningElsewhereInfoJson</c> and
    /// renders the device name + timestamp, then exposes a single
    /// "Take Back Control" button that calls
    /// <see cref="ITaskTrackerService.RequestTakeBackAsync"/>.
    /// </summary>
    public partial class TaskTrackerRunningElsewhereControl : UserControl
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITaskTrackerService _taskTrackerService;
        private readonly ILoggingManager _loggingManager;

        public TaskTrackerRunningElsewhereControl()
        {
            InitializeComponent();

            try
            {
                _inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();
                _taskTrackerService = ApplicationUnityConfig.UnityContainer.Resolve<ITaskTrackerService>();
                _loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();
            }
            catch
            {
                // Designer / preview path - dependencies may not be available.
            }

            // Subscription to the shared user context is tied to Loaded and Unloaded so a control
            // taken out of the tree stops receiving updates and a reloaded one does not subscribe
            // twice.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshLabels();

            if (_inMemoryDb?.UserContextAppEntity != null)
                _inMemoryDb.UserContextAppEntity.PropertyChanged += OnUserContextPropertyChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_inMemoryDb?.UserContextAppEntity != null)
                _inMemoryDb.UserContextAppEntity.PropertyChanged -= OnUserContextPropertyChanged;
        }

        private void OnUserContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RunningElsewhereInfoJson")
                Dispatcher.BeginInvoke(new Action(RefreshLabels));
        }

        private void RefreshLabels()
        {
            var json = _inMemoryDb?.UserContextAppEntity?.RunningElsewhereInfoJson;
            // No JSON clears both labels.
            if (string.IsNullOrWhiteSpace(json))
            {
                DeviceNameText.Text = string.Empty;
                TakenOverAtText.Text = string.Empty;
                return;
            }

            try
            {
                var info = JsonConvert.DeserializeObject<RunningElsewhereInfo>(json);
                // A missing or blank device name is shown as "another desktop".
                var name = string.IsNullOrWhiteSpace(info?.NewDeviceName) ? "another desktop" : info.NewDeviceName;
                DeviceNameText.Text = $"Active session on \"{name}\"";
                // JSON of "null" gives a null info, which leaves the time label empty.
                TakenOverAtText.Text = info != null
                    ? $"Since {info.TakenOverUtc.ToLocalTime():g}"
                    : string.Empty;
            }
            catch (Exception ex)
            {
                // JSON that cannot be deserialized is logged and replaced by a generic message
                // rather than surfacing an error.
                _loggingManager?.Error(ex, "RefreshLabels", nameof(TaskTrackerRunningElsewhereControl));
                DeviceNameText.Text = "Currently running on another desktop";
                TakenOverAtText.Text = string.Empty;
            }
        }

        private async void TakeBackButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the service could not be resolved.
            if (_taskTrackerService == null) return;
            try
            {
                _loggingManager?.Info("[TaskTracker.RunningElsewhere] User clicked Take Back; invoking RequestTakeBackAsync.");
                await _taskTrackerService.RequestTakeBackAsync();
            }
            catch (Exception ex)
            {
                _loggingManager?.Error(ex, nameof(TakeBackButton_Click), nameof(TaskTrackerRunningElsewhereControl));
            }
        }
    }
}
