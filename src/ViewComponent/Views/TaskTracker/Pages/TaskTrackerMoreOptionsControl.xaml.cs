using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    /// <summary>
    /// More options column for the task-based tracker.
    /// </summary>
    public partial class TaskTrackerMoreOptionsControl : UserControl, IMoreOptionsControl
    {
        public TaskTrackerMoreOptionsControl()
        {
            InitializeComponent();

            // Binds the options to the shared interactive tracker view model from the container.
            DataContext = ApplicationUnityConfig.UnityContainer
                .Resolve<ITrackerInteractiveViewModel>();
        }

        // Moves focus back to the control after a break reminder option is chosen.
        private void OnBreakReminderSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Taking focus back from the combo box after a reminder choice keeps keyboard input on
            // this control.
            MoreOptionsControlName.Focus();
        }
    }
}
