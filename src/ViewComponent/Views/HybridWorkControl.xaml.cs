/*
 * Builds a user control whose DataContext is the hybrid-work view model resolved from the
 * application's Unity container.
 */
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class HybridWorkControl : UserControl
    {
        public HybridWorkControl()
        {
            InitializeComponent();

            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IHybridWorkViewModel>();
        }
    }
}
