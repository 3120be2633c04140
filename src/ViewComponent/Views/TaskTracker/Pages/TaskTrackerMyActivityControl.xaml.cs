/*
 * Builds the My Activity column from XAML and then sets the view model resolved from the shared
 * Unity container as its data context, so the column's bindings read from that view model.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    /// <summary>
    /// My Activity column for the task-based tracker.
    /// </summary>
    public partial class TaskTrackerMyActivityControl : System.Windows.Controls.UserControl, IMyActivityControl
    {
        public TaskTrackerMyActivityControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer
                .Resolve<IMyActivityViewModel>();
        }
    }
}
