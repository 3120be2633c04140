/*
 * Sends a password reset for an e-mail address and returns to the login screen on success.
 * ResetPasswordAsync runs through the task wrapper. It checks that all three fields are filled in
 * and that both passwords match, then calls the server. UserRequestedToSigninHandler clears the
 * message and switches to the Login screen; it serves both the sign-in link and the success path.
 * Failures are logged and shown as a message, and the user stays on this screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>Sets a new password for the e-mail's account, then goes back to the login screen.</summary>
    public class ForgotPasswordViewModel : BindableBase, IForgotPasswordViewModel
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly ITaskWrapper _taskWrapper;
        private readonly ILoggingManager _loggingManager;
        private string _email;
        private string _newPassword;
        private string _confirmPassword;
        private string _message;

        public ForgotPasswordViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITrackerServerClient trackerServerClient,
            ITaskWrapper taskWrapper,
            ILoggingManager loggingManager)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _trackerServerClient = trackerServerClient;
            _taskWrapper = taskWrapper;
            _loggingManager = loggingManager;
            // The reset runs through the task wrapper, with a label, rather than on the caller's
            // thread.
            ResetPasswordCommand = new RelayCommand(() => _taskWrapper.ExecuteAsyncFunctionInNewThread("Resetting the password", ResetPasswordAsync));
        }

        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string NewPassword { get => _newPassword; set => SetProperty(ref _newPassword, value); }
        public string ConfirmPassword { get => _confirmPassword; set => SetProperty(ref _confirmPassword, value); }
        public string Message { get => _message; set => SetProperty(ref _message, value); }

        public ICommand ResetPasswordCommand { get; }

        /// <summary>Back to the login screen.</summary>
        public void UserRequestedToSigninHandler()
        {
            // The message is cleared so that no old error is still showing if this screen is
            // opened again.
            Message = null;
            _trackerInteractiveViewModel.ShowScreen(TrackerScreenEnum.Login);
        }

        public async Task ResetPasswordAsync()
        {
            // A field holding only spaces counts as empty.
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(NewPassword) || string.IsNullOrWhiteSpace(ConfirmPassword))
            {
                Message = "Please enter your e-mail and the new password twice.";
                return;
            }

            // This is an exact, case-sensitive comparison with no trimming. For example, "abc" and
            // "abc " do not match.
            if (NewPassword != ConfirmPassword)
            {
                Message = "The two passwords are not the same.";
                return;
            }

            try
            {
                // Only the e-mail is trimmed; the new password is sent exactly as typed.
                await _trackerServerClient.ResetPasswordAsync(Email.Trim(), NewPassword).ConfigureAwait(false);
                // The Login screen is reached only when the server call did not throw.
                UserRequestedToSigninHandler();
            }
            catch (Exception exception)
            {
                // Any exception is logged, and the user stays on this screen with the message
                // ServerMessages gives for it.
                _loggingManager.Error(exception, nameof(ResetPasswordAsync), nameof(ForgotPasswordViewModel));
                Message = ServerMessages.For(exception);
            }
        }
    }
}
