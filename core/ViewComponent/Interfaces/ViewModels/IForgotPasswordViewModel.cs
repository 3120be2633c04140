/*
 * Reset form contract: a new password, its confirmation, and a handler for returning to sign-in.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface IForgotPasswordViewModel
    {
        string NewPassword { get; set; }
        string ConfirmPassword { get; set; }
        void UserRequestedToSigninHandler();
    }
}
