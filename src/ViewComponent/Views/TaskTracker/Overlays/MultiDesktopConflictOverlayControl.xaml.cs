/*
 * Shows a prompt naming the other desktop that has an active session, and passes the user's
 * Continue or Cancel choice to the shared conflict state resolved from the Unity container. The
 * message is built on Loaded and rebuilt whenever the state reports that OtherDeviceName changed,
 * while the control stays loaded. If the state cannot be resolved it stays null, so the message
 * uses the generic name and both buttons do nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Services;
using Unity;
using WinPanel = System.Windows.Controls.Panel;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Overlays
{
    public partial class MultiDesktopConflictOverlayControl : UserControl
    {
        private readonly IMultiDesktopConflictUiState _state;

        public MultiDesktopConflictOverlayControl()
        {
            InitializeComponent();

            // A failed resolve is swallowed so the control can still be created, and every later
            // use of _state is null-guarded.
            try
            {
                _state = ApplicationUnityConfig.UnityContainer.Resolve<IMultiDesktopConflictUiState>();
            }
            catch
            {
                _state = null;
            }

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshMessage();

            // Subscribing here and unsubscribing in OnUnloaded ties the handler to the time the
            // control is in the tree, so the state's event does not keep a removed control
            // referenced.
            if (_state is INotifyPropertyChanged obs)
            {
                obs.PropertyChanged += OnStatePropertyChanged;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_state is INotifyPropertyChanged obs)
            {
                obs.PropertyChanged -= OnStatePropertyChanged;
            }
        }

        private void OnStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IMultiDesktopConflictUiState.OtherDeviceName))
            {
                // BeginInvoke queues the refresh on this control's dispatcher, so MessageText is
                // only touched on the UI thread, whichever thread raised the event.
                Dispatcher.BeginInvoke(new Action(RefreshMessage));
            }
        }

        private void RefreshMessage()
        {
            var reported = _state?.OtherDeviceName;
            // A null, empty or whitespace-only name such as "  " shows as "another desktop".
            var device = string.IsNullOrWhiteSpace(reported) ? "another desktop" : reported;
            MessageText.Text =
                "You have an active session on \"" + device + "\".";
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes true for Continue; CancelButton_Click passes false.
            _state?.Complete(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _state?.Complete(false);
        }
    }
}
