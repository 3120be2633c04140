/*
 * Builds the Breaks column from XAML and sets the user breaks view model, resolved from the shared
 * Unity container, as its data context. Both steps run as one action passed to Utilities.TryCatch
 * along with a label naming the view.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages
{
    /// <summary>
    /// Breaks column for the task-based tracker.
    /// </summary>
    public partial class TaskTrackerUserBreaksControl : System.Windows.Controls.UserControl
    {
        public TaskTrackerUserBreaksControl()
        {
            Utilities.TryCatch("Entering into User Breaks view", () =>
            {
                InitializeComponent();
                DataContext = ApplicationUnityConfig.UnityContainer
                    .Resolve<IUserBreaksViewModel>();
            });
        }
    }
}
