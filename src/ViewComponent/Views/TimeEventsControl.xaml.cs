/*
 * Binds the time events view to the ITimeEventsViewModel resolved from the Unity container;
 * everything else comes from XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class TimeEventsControl : UserControl, ITimeEventsControl
    {
        public TimeEventsControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITimeEventsViewModel>();
        }
    }
}
