/*
 * Builds the Working Hours column from XAML and binds it to the working hours view model resolved
 * from the shared Unity container. Both steps run as one action passed to Utilities.TryCatch along
 * with a label, so that helper decides how a failure in either step is handled.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    /// <summary>
    /// Working Hours column for the task-based tracker.
    /// </summary>
    public partial class TaskTrackerWorkingHoursControl : System.Windows.Controls.UserControl, IWorkingHoursSettingsControl
    {
        public TaskTrackerWorkingHoursControl()
        {
            Utilities.TryCatch("Entering into Task Based Working Hours view", () =>
            {
                InitializeComponent();
                DataContext = ApplicationUnityConfig.UnityContainer
                    .Resolve<IWorkingHoursViewModel>();
            });
        }
    }
}
