using System;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface ILoginViewModel
    {
        /// <summary>Raised when the login screen is shown, so the view can fill the password box.</summary>
        event EventHandler InitializeLogin;

        string Password { get; set; }
        void LogInUser();
        void NavigateToForgotPasswordScreen();
        void CompanyLogin(CompanyUiEntity companyUiEntity);
    }
}
