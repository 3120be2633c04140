/*
 * Code-behind for the sync view. It loads the XAML and binds the control to the sync view model
 * taken from the shared Unity container.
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
    /// Interaction logic for CydaRelSyncControl.xaml
    /// </summary>
    public partial class CydaRelSyncControl : ICydaRelSyncControl
    {
        public CydaRelSyncControl()
        {
            InitializeComponent();
            // Each new instance binds to whatever instance the container returns for
            // ICydaRelSyncViewModel.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ICydaRelSyncViewModel>();
        }
    }
}
