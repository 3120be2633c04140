/*
 * Code-behind for the working-hours settings view. It loads the XAML and binds to the
 * working-hours view model from the Unity container.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class WorkingHoursSettingsControl : IWorkingHoursSettingsControl
    {
        public WorkingHoursSettingsControl()
        {
            // Both the XAML load and the view-model binding run inside one delegate passed to
            // Utilities.TryCatch, along with a descriptive label.
            Utilities.TryCatch("Entering into Working Hours view",
            () =>
            {
                InitializeComponent();
                DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IWorkingHoursViewModel>();
            });
        }
    }
}
