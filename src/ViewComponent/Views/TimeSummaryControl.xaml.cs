/*
 * Code-behind for the time summary view. It loads the XAML and binds to the day-activity summary
 * view model from the Unity container.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for TimeSummaryControl.xaml
    /// </summary>
    public partial class TimeSummaryControl : ITimeSummaryControl
    {
        public TimeSummaryControl()
        {
            InitializeComponent();
            // The DataContext is the container's IDayActivitySummaryViewModel instance.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IDayActivitySummaryViewModel>();
        }
    }
}
