/*
 * Binds the app summary column to the app summary view model from the Unity container and opens or
 * closes a data grid row's details when an expander inside that row is used. Both expander
 * handlers walk up the visual tree from the expander to the first DataGridRow and flip its
 * DetailsVisibility.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    /// <summary>
    /// App Summary column for the task-based tracker.
    /// </summary>
    public partial class TaskTrackerAppSummaryControl : UserControl, IAppSummaryViewControl
    {
        public TaskTrackerAppSummaryControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer
                .Resolve<IAppSummaryViewModel>();
        }

        // Toggles the details of the data grid row that holds the expander.
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Stops at the nearest DataGridRow; if sender is not a Visual or no row lies above it,
            // nothing changes.
            for (var visual = sender as Visual; visual != null; visual = VisualTreeHelper.GetParent(visual) as Visual)
            {
                if (visual is DataGridRow)
                {
                    var boundRow = (DataGridRow)visual;
                    boundRow.DetailsVisibility = boundRow.DetailsVisibility == Visibility.Visible
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Flips rather than sets, like Expander_Expanded, so each expand and each collapse inverts
        /// the row's details from whatever state they are in.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            for (var visual = sender as Visual; visual != null; visual = VisualTreeHelper.GetParent(visual) as Visual)
            {
                if (visual is DataGridRow)
                {
                    var row = (DataGridRow)visual;
                    row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                    break;
                }
            }
        }
    }
}
