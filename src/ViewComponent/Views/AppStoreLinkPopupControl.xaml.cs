/*
 * Code-behind for a popup control that has no state of its own beyond a view model resolved from
 * the application's Unity container when the control is constructed. Its close action is forwarded
 * to that view model, so the view model must be registered in the container before the control is
 * built.
 */
namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    using System;
    using System.Windows.Controls;
    using CydaRel.Tracker.Core;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
    using Unity;

    /// <summary>
    /// Interaction logic for AppStoreLinkPopupControl.xaml
    /// </summary>
    public partial class AppStoreLinkPopupControl : UserControl, IPlayStoreLinkPopUpControl
    {
        private readonly IPlayStoreViewModel _playStoreViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppStoreLinkPopupControl"/> class.
        /// </summary>
        public AppStoreLinkPopupControl()
        {
            this.InitializeComponent();
            this._playStoreViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IPlayStoreViewModel>();
        }

        private void OnAppStoreCloseClicked(object sender, EventArgs e)
        {
            // Closing is left entirely to the view model's handler, and the control does not hide
            // itself.
            this._playStoreViewModel.ClosePlayStoreOptionCommandHandler();
        }
    }
}
