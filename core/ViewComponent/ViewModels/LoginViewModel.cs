/*
 * Runs a two-step login. LogInUser checks the e-mail and password, calls the server's login on a
 * new thread, and keeps the returned token and company list. CompanyLogin sends that token with
 * the chosen company and receives the user context. A user with exactly one company goes through
 * the second step without choosing. On success, the context takes the entered credentials, is put
 * in the in-memory database and saved to the registry, and the next screen is shown. Whenever the
 * shared interactive view model makes the login view visible, the saved credentials are copied
 * back into the boxes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// Log in with e-mail and password, then choose the company; the chosen company's user
    /// context is saved and its configuration kept.
    /// </summary>
    public class LoginViewModel : BindableBase, ILoginViewModel
    {
        #region Fields

        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly IUserContextRegistryService _userContextRegistryService;
        /// <summary>
        /// Supplies the server configuration (the subscription flag and the employee-code rule) and
        /// holds the current user context.
        /// </summary>
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITaskWrapper _taskWrapper;
        private readonly ILoggingManager _loggingManager;

        private string _email;
        private string _password;
        private string _message;
        private bool _isAutoUserCreationBlocked;

        /// <summary>The token of the first step, good only for choosing the company.</summary>
        private string _loginToken;

        #endregion

        /// <summary>
        /// The cast in the body requires the interactive view model to implement
        /// INotifyPropertyChanged; otherwise construction throws InvalidCastException.
        /// </summary>
        public LoginViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITrackerServerClient trackerServerClient,
            IUserContextRegistryService userContextRegistryService,
            IInMemoryDb inMemoryDb,
            ITaskWrapper taskWrapper,
            ILoggingManager loggingManager)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _trackerServerClient = trackerServerClient;
            _userContextRegistryService = userContextRegistryService;
            _inMemoryDb = inMemoryDb;
            _taskWrapper = taskWrapper;
            _loggingManager = loggingManager;
            ((INotifyPropertyChanged)_trackerInteractiveViewModel).PropertyChanged += OnTrackerInteractivePropertyChanged;
        }

        /// <summary>Raised when the login screen shows, so the view can put the saved password in its box.</summary>
        public event EventHandler InitializeLogin;

        #region Properties

        public string Email { get => _email; set => SetProperty(ref _email, value); }
        public string Password { get => _password; set => SetProperty(ref _password, value); }

        /// <summary>Why the last attempt failed; empty after a good one.</summary>
        public string Message { get => _message; set => SetProperty(ref _message, value); }

        /// <summary>The server would not create this user's account by itself.</summary>
        public bool IsAutoUserCreationBlocked { get => _isAutoUserCreationBlocked; set => SetProperty(ref _isAutoUserCreationBlocked, value); }

        /// <summary>The companies of a user in more than one, to choose from.</summary>
        public ObservableCollection<CompanyUiEntity> Companies { get; } = new ObservableCollection<CompanyUiEntity>();

        #endregion

        #region Commands

        public void LogInUser()
        {
            // Runs the login off the calling thread so the view stays responsive, with the method
            // name passed as a label.
            _taskWrapper.ExecuteAsyncFunctionInNewThread(nameof(LogInUser), LogInUserAsync);
        }

        public void CompanyLogin(CompanyUiEntity companyUiEntity)
        {
            // The lambda captures the chosen entity; the second step uses the token kept by the
            // last successful first step.
            _taskWrapper.ExecuteAsyncFunctionInNewThread(nameof(CompanyLogin), () => CompanyLoginAsync(companyUiEntity));
        }

        public void NavigateToForgotPasswordScreen()
        {
            _trackerInteractiveViewModel.ShowScreen(TrackerScreenEnum.ForgotPassword);
        }

        #endregion

        private async Task LogInUserAsync()
        {
            _loggingManager.Enter(nameof(LogInUserAsync), nameof(LoginViewModel));
            // Reset on every attempt, even one stopped by the check below, so a flag from an
            // earlier failure does not stay set.
            IsAutoUserCreationBlocked = false;
            // Whitespace-only input counts as empty. In that case no server call is made, and the
            // earlier token and company list stay as they are.
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password))
            {
                Message = "Please enter your e-mail and password.";
                return;
            }

            try
            {
                // Clears the old error before the call, so a failure shows only its own message.
                Message = null;
                // The e-mail is trimmed and the password is sent as typed. Because of
                // ConfigureAwait(false), the rest may run on a pool thread, which is why the
                // collection is changed on the UI thread below.
                var response = await _trackerServerClient.LoginAsync(Email.Trim(), Password).ConfigureAwait(false);
                // Kept for CompanyLoginAsync, which sends it together with the chosen company's
                // id.
                _loginToken = response.Token;
                // Companies is bound to the view, so it is refilled on the UI thread; clearing it
                // first drops the list from an earlier attempt.
                _taskWrapper.ExecuteFunctionInUiThread("Listing the user's companies", () =>
                {
                    Companies.Clear();
                    foreach (var company in response.Companies)
                    {
                        Companies.Add(company);
                    }
                });

                // A user of one company has nothing to choose.
                if (response.Companies.Count == 1)
                {
                    // With two or more companies, the method ends without this call and waits for
                    // CompanyLogin from the view.
                    await CompanyLoginAsync(response.Companies[0]).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(LogInUserAsync), nameof(LoginViewModel));
                // Only a ServerException whose code is AutoUserCreationBlocked sets the flag; any
                // other exception leaves it false.
                IsAutoUserCreationBlocked = (exception as ServerException)?.Code == "AutoUserCreationBlocked";
                Message = ServerMessages.For(exception);
            }
        }

        private async Task CompanyLoginAsync(CompanyUiEntity companyUiEntity)
        {
            try
            {
                // Sends the token from the first step together with the chosen company's id.
                var response = await _trackerServerClient.CompanyLoginAsync(_loginToken, companyUiEntity.Id).ConfigureAwait(false);
                var userContext = response.UserContext;
                // The credentials are stored in the context before it is kept and saved, which is
                // how the login screen can refill them later.
                userContext.EmailId = Email.Trim();
                userContext.UserPassword = Password;
                userContext.IsUserLoggedOut = false;
                // The subscription state comes from the configuration already in memory, not from
                // this response.
                userContext.IsSubscriptionEnded = _inMemoryDb.TrackerConfigFromServer.IsSubscriptionEnded;
                _inMemoryDb.UserContextAppEntity = userContext;
                _userContextRegistryService.SaveUserContextToRegistry(userContext, null);

                // Empties the password property once the context holds the password, and clears
                // the error for the next visit.
                Password = null;
                Message = null;
                _taskWrapper.ExecuteFunctionInUiThread("Clearing the company list", Companies.Clear);
                // Example: if IsEmployeeCodeRequired is true and EmployeeCode is blank, the
                // employee-code screen shows; otherwise the tracker screen shows.
                _trackerInteractiveViewModel.ShowScreen(
                    _inMemoryDb.TrackerConfigFromServer.TrackerSettings.IsEmployeeCodeRequired && string.IsNullOrWhiteSpace(userContext.EmployeeCode)
                        ? TrackerScreenEnum.EmployeeCode
                        : TrackerScreenEnum.Tracker);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(CompanyLoginAsync), nameof(LoginViewModel));
                // The company list is not cleared on failure, so the user can choose again.
                Message = ServerMessages.For(exception);
            }
        }

        /// <summary>The login screen shows the saved e-mail and password, as the last login left them.</summary>
        private void OnTrackerInteractivePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Acts only when the login view becomes visible, not when it hides or when another
            // property changes.
            if (e.PropertyName == nameof(ITrackerInteractiveViewModel.IsLoginViewVisible) && _trackerInteractiveViewModel.IsLoginViewVisible)
            {
                Email = _inMemoryDb.UserContextAppEntity.EmailId;
                Password = _inMemoryDb.UserContextAppEntity.UserPassword;
                // Raised after both properties are set, so the view reads the new password.
                InitializeLogin?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
