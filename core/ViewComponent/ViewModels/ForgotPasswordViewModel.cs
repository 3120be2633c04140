using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class ForgotPasswordViewModel : BindableBase, IForgotPasswordViewModel
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private string _newPassword;
        private string _confirmPassword;

        public ForgotPasswordViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
        }

        public string NewPassword { get => _newPassword; set => SetProperty(ref _newPassword, value); }
        public string ConfirmPassword { get => _confirmPassword; set => SetProperty(ref _confirmPassword, value); }

        /// <summary>Back to the login screen.</summary>
        public void UserRequestedToSigninHandler()
        {
            _trackerInteractiveViewModel.ShowScreen(TrackerScreenEnum.Login);
        }
    }
}
