/*
 * Code-behind for the pause-or-resume view. It loads the XAML and binds to the
 * tracking-representation view model from the Unity container.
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
    /// <summary>
    /// Interaction logic for PauseOrResumeControl.xaml
    /// </summary>
    public partial class PauseOrResumeControl : IPauseOrResumeControl
    {
        public PauseOrResumeControl()
        {
            InitializeComponent();
            // The bound view model is ITrackingRepresentationViewModel, not a pause-specific type.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
        }
    }
}
