/*
 * Drives a menu of seven items (Home, My Activity, Summary, App Summary, Events, Settings, Help),
 * each made of a border and a text. A click first clears every item through ResetStyles, then
 * marks the chosen border's Tag with SelectedTag and paints its text with the TcChampion700
 * resource. It then asks the tracking representation view model to load that section. Either view
 * model can force a return to Home through its events, and BreakOptionsEnableHandler clears the
 * highlight without selecting anything. The control starts with Home highlighted but does not load
 * the home details at construction.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for TrackerOptionsControl.xaml
    /// </summary>
    public partial class TrackerOptionsControl : UserControl, ITrackerOptionsControl
    {
        private readonly ITrackingRepresentationViewModel _trackingRepresentationViewModel;
        private readonly ITaskWrapper _taskWrapper;
        /// <summary>
        /// Value written to a border's Tag to mark the selected item; ResetStyles sets every Tag
        /// back to null, so at most one border carries it after any handler here completes
        /// normally.
        /// </summary>
        private const string SelectedTag = "Selected";
        public TrackerOptionsControl()
        {
            InitializeComponent();
            _trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
            _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
            // Only needed to subscribe below, so it is not kept in a field.
            var trackerInteractiveViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
            DataContext = _trackingRepresentationViewModel;
            // Two different events end in GoHomeView, letting either view model send the menu back
            // to Home and reload the timer details.
            trackerInteractiveViewModel.SwitchViewHandler += OnSwitchViewHandler;
            _trackingRepresentationViewModel.SwitchToHomeViewEventHandler += OnSwitchViewHandler;
            // Clears the selection marks only; no section is loaded, and no item stays highlighted
            // until the next click or switch to Home.
            _trackingRepresentationViewModel.BreakOptionsEnableHandler += OnRefreshViews;
            HomeBorder.Tag = SelectedTag;
            // FindResource searches this element, its ancestors and then the application
            // resources, and throws if the key is missing. This line mirrors GoHomeView's styling
            // without calling LoadTimerDetails.
            HomeText.Foreground = (Brush)FindResource("TcChampion700");
        }

        private void OnRefreshViews(object sender, EventArgs e)
        {
            ResetStyles();
        }

        private void OnSwitchViewHandler(object sender, EventArgs e)
        {
            GoHomeView();
        }

        private void OnHomeClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoHomeView();
        }

        private void GoHomeView()
        {
            // GoHomeView is reached from view-model events as well as from clicks, and WPF
            // elements must be touched on their dispatcher thread, so the work is handed to
            // ExecuteFunctionInUiThread. The click-only handlers below use Utilities.TryCatch
            // instead.
            _taskWrapper.ExecuteFunctionInUiThread("On home clicked", () =>
            {
                // ResetStyles must run first; if it ran after the marking lines it would wipe the
                // new selection and leave nothing highlighted.
                ResetStyles();
                HomeBorder.Tag = SelectedTag;
                HomeText.Foreground = (Brush)FindResource("TcChampion700");
                _trackingRepresentationViewModel.LoadTimerDetails();
            });
        }

        private void OnMyActivityClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On MyActivity Clicked", () =>
            {
                ResetStyles();
                MyActivityBorder.Tag = SelectedTag;
                MyActivityText.Foreground = (Brush)FindResource("TcChampion700");
                _trackingRepresentationViewModel.LoadActivityDetails();
            });
        }

        private void OnSummaryClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Summary Clicked", () =>
            {
                ResetStyles();
                SummaryBorder.Tag = SelectedTag;
                SummaryText.Foreground = (Brush)FindResource("TcChampion700");
                _trackingRepresentationViewModel.LoadSummaryDetails();
            });
        }

        private void OnAppSummaryClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Apps Clicked", () =>
            {
                ResetStyles();
                AppSummaryBorder.Tag = SelectedTag;
                AppSummaryText.Foreground = (Brush)FindResource("TcChampion700");
                _trackingRepresentationViewModel.LoadAppSummaryDetails();
            });
        }
        private void OnEventsClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Events Clicked", () =>
            {
                ResetStyles();
                EventsBorder.Tag = SelectedTag;
                EventsText.Foreground = (Brush)FindResource("TcChampion700");
                _trackingRepresentationViewModel.LoadEventsDetails();
            });
        }
        private void OnSettingsClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Settings Clicked", () =>
            {
                ResetStyles();
                SettingsBorder.Tag = SelectedTag;
                SettingsText.Foreground = (Brush)FindResource("TcChampion700");
                _trackingRepresentationViewModel.LoadSettings();
            });
        }

        private void OnHelpClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Help Clicked", () =>
            {
                ResetStyles();
                HelpBorder.Tag = SelectedTag;
                HelpText.Foreground = (Brush)FindResource("TcChampion700");
                // The Help item loads the view model's more-options content through
                // LoadMoreOptions.
                _trackingRepresentationViewModel.LoadMoreOptions();
            });
        }
        private void ResetStyles()
        {
            Utilities.TryCatch("Reset styles", () =>
            {
                // All seven borders and texts are reset here, so a new menu item must be added to
                // this list as well, or its highlight would stay on when another item is chosen.
                HomeBorder.Tag = null;
                MyActivityBorder.Tag = null;
                SummaryBorder.Tag = null;
                AppSummaryBorder.Tag = null;
                EventsBorder.Tag = null;
                SettingsBorder.Tag = null;
                HelpBorder.Tag = null;
                // ClearValue removes the local Foreground set by the click handlers, so the text
                // falls back to its style or inherited value rather than to a fixed colour.
                HomeText.ClearValue(TextBlock.ForegroundProperty);
                MyActivityText.ClearValue(TextBlock.ForegroundProperty);
                SummaryText.ClearValue(TextBlock.ForegroundProperty);
                AppSummaryText.ClearValue(TextBlock.ForegroundProperty);
                EventsText.ClearValue(TextBlock.ForegroundProperty);
                SettingsText.ClearValue(TextBlock.ForegroundProperty);
                HelpText.ClearValue(TextBlock.ForegroundProperty);
            });
        }
    }
}
