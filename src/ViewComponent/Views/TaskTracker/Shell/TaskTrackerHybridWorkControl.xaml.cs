/*
 * Code-behind for the hybrid-work panel. It binds the hybrid work view model as DataContext, then,
 * on the first Loaded event only, asks the hybrid work service to load the hybrid work mode.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Shell
{
    public partial class TaskTrackerHybridWorkControl : UserControl
    {
        public TaskTrackerHybridWorkControl()
        {
            InitializeComponent();
            this.DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IHybridWorkViewModel>();
            // Loading is deferred until the control is first loaded, rather than done in the
            // constructor.
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded; // چند بار لود نشه
            var svc = ApplicationUnityConfig.UnityContainer.Resolve<IHybridWorkService>();
            // The service is resolved from the container here, when it is needed, not held in a
            // field.
            svc.LoadHybridWorkMode();
        }
    }
}
