/*
 * Shows a loading spinner for ten seconds, then swaps it for the internet alert content and asks
 * the tracker view model to refresh which views are visible. A DispatcherTimer started in the
 * constructor drives the swap. A refresh button calls the same Refresh path, which resolves the
 * view model from the Unity container on first use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class InternetAlertControl : IInternetAlertControl
    {
        private readonly DispatcherTimer _dispatcherTimer;
        private ITrackerInteractiveViewModel _trackerInteractiveViewModel;

        public InternetAlertControl()
        {
            InitializeComponent();

            var logger = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();

            logger.Info("InternetAlertControl Dispatcher timer started..");

            // new TimeSpan(0, 0, 10) is 10 seconds, so the swap comes about 10 s after
            // construction.
            _dispatcherTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 10) };

            _dispatcherTimer.Tick += dispatcherTimer_Tick;

            _dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object? sender, EventArgs e)
        {
            var logger = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();

            logger.Info("InternetAlertControl Dispatcher time hit..");

            LoadingSpinner.Visibility = Visibility.Hidden;
            InternetControl.Visibility = Visibility.Visible;

            // Disabling the timer makes this a single tick, and the spinner is then removed from
            // its grid rather than only hidden.
            _dispatcherTimer.IsEnabled = false;
            LoadingSpinnerGrid.Children.Remove(LoadingSpinner);

            Refresh();
        }

        private void RefreshInternetClick(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Lazy resolution means later refreshes reuse the same view model reference.
            if (_trackerInteractiveViewModel == null)
                _trackerInteractiveViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();

            _trackerInteractiveViewModel.RefreshVisibilities();
        }
    }
}
