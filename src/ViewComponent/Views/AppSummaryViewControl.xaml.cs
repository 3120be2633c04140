/*
 * Code-behind for a summary data grid whose view model comes from the application's Unity
 * container. Clicking a row toggles its details panel, but only for rows whose item has
 * IslevelTwoVisible set, and not when the click lands inside an already expanded details area.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Unity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class AppSummaryViewControl : UserControl, IAppSummaryViewControl
    {
        public AppSummaryViewControl()
        {
            InitializeComponent();
            // The view model is resolved from the container after InitializeComponent, so XAML
            // bindings attach to it once it is set.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IAppSummaryViewModel>();
        }

        private void AppRow_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is not DataGridRow row)
            {
                return;
            }

            // Only level-two rows expand.
            if (row.DataContext is not AppSummaryDetailsDisplayModel
                {
                    IslevelTwoVisible: true
                })
            {
                return;
            }

            // Ignore clicks that land on a sub-grid's own rows.
            for (var current = e.OriginalSource as Visual;
                 current != null && !ReferenceEquals(current, row);
                 current = VisualTreeHelper.GetParent(current) as Visual)
            {
                // A details presenter on the path means the click came from inside the expanded
                // area, not the row itself.
                if (current is DataGridDetailsPresenter)
                {
                    return;
                }
            }

            // Visible becomes Collapsed; any other state, Collapsed or Hidden, becomes Visible.
            row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
    }
}
