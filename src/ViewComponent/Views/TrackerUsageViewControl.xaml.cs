/*
 * Code-behind for the usage panel: its DataContext is the tracker usage view model, and two
 * handlers switch the tracker between personal and working mode through the tracker interactive
 * view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for TrackerUsageViewControl.xaml
    /// </summary>
    public partial class TrackerUsageViewControl : UserControl, ITrackerUsageViewControl
    {
        private ITrackerInteractiveViewModel _trackerInteractiveViewModel;

        public TrackerUsageViewControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerUsageViewModel>();
        }

        private void SwitchTo_Personal_Mode(object sender, EventArgs e)
        {
            // The interactive view model is resolved from the container on each call rather than
            // in the constructor, then stored in the field before use.
            _trackerInteractiveViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
            _trackerInteractiveViewModel.SwitchIntoPersonalMode();
        }

        private void SwitchTo_Working_Mode(object sender, EventArgs e)
        {
            // Same resolve-then-call pattern; this direction calls
            // SwithIntoWorkingModeFromPersonalMode.
            _trackerInteractiveViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
            _trackerInteractiveViewModel.SwithIntoWorkingModeFromPersonalMode();
        }
    }
}
