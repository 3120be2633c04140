/*
 * Code-behind for the half-idle prompt. It binds the view to a view model resolved from the Unity
 * container, and it forwards a mouse click on the view to that view model. The click counts as
 * proof that the user is still working.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for HalfIdleTimeControl.xaml
    /// </summary>
    public partial class HalfIdleTimeControl : UserControl, IHalfIdleTimeControl
    {
        private readonly IHalfIdleTimeViewModel _halfIdleTimeViewModel;

        #region Constructor

        public HalfIdleTimeControl()
        {
            InitializeComponent();
            _halfIdleTimeViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IHalfIdleTimeViewModel>();
            DataContext = _halfIdleTimeViewModel;
        }

        #endregion Constructor

        #region Half Idleview events

        private void OnHalfIdleCancelClicked(object sender, MouseButtonEventArgs e)
        {
            // The call goes through Utilities.TryCatch along with a descriptive label, instead of
            // being invoked directly.
            Utilities.TryCatch("User Clicked on Window to prove he is working", () =>
            {
                _halfIdleTimeViewModel.HandleWindowClickedToProveAsWorking();
            });
        }

        #endregion Half Idleview events
    }
}
