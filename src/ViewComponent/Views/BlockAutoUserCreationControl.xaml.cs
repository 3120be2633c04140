/*
 * Builds a user control whose XAML bindings read from the login view model, resolved from the
 * application's Unity container when the control is constructed.
 */
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class BlockAutoUserCreationControl : UserControl
    {
        private ILoginViewModel _loginViewModel;

        public BlockAutoUserCreationControl()
        {
            InitializeComponent();

            // The control binds to whichever instance the container returns for ILoginViewModel.
            _loginViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ILoginViewModel>();

            DataContext = _loginViewModel;
        }
    }
}
