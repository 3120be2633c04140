/*
 * Builds the Time Summary column from XAML and binds it to the day activity summary view model
 * resolved from the shared Unity container; it has no other code-behind logic.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    /// <summary>
    /// Time Summary column for the task-based tracker.
    /// </summary>
    public partial class TaskTrackerTimeSummaryControl : System.Windows.Controls.UserControl, ITimeSummaryControl
    {
        public TaskTrackerTimeSummaryControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer
                .Resolve<IDayActivitySummaryViewModel>();
        }
    }
}
