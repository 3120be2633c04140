using System;
using System.Collections.ObjectModel;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class LoginViewModel : BindableBase, ILoginViewModel
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private string _email;
        private string _password;

        public LoginViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
        }

        public event EventHandler InitializeLogin;

        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }

        /// <summary>The companies of a user in more than one, to choose from.</summary>
        public ObservableCollection<CompanyUiEntity> Companies { get; } = new ObservableCollection<CompanyUiEntity>();

        public void NavigateToForgotPasswordScreen()
        {
            _trackerInteractiveViewModel.ShowScreen(TrackerScreenEnum.ForgotPassword);
        }

        public void LogInUser()
        {
            throw new NotImplementedException("issue 4");
        }

        public void CompanyLogin(CompanyUiEntity companyUiEntity)
        {
            throw new NotImplementedException("issue 4");
        }
    }
}
