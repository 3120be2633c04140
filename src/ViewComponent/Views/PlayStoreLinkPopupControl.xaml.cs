/*
 * Code-behind for the store-link popup. It loads the XAML and forwards the close click to the play
 * store view model resolved from the Unity container.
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
    /// Interaction logic for PlayStoreLinkPopupControl.xaml
    /// </summary>
    public partial class PlayStoreLinkPopupControl : IPlayStoreLinkPopUpControl
    {
        private readonly IPlayStoreViewModel _playStoreViewModel;

        public PlayStoreLinkPopupControl()
        {
            // The view model is resolved before InitializeComponent and only kept in a field; it
            // is not set as DataContext here.
            _playStoreViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IPlayStoreViewModel>();
            InitializeComponent();
        }

        private void OnPlayStoreCloseClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _playStoreViewModel.ClosePlayStoreOptionCommandHandler();
        }
    }
}
