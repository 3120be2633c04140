using System;
using System.Linq;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.Account
{
    public class AccountTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// The company id the saved user context must carry after the first company is chosen in
        /// the first test; it is only compared, never looked up.
        /// </summary>
        private static readonly Guid Contoso = new Guid("c0000000-0000-0000-0000-000000000001");

        private readonly StandInServer _server;
        /// <summary>
        /// Kept so that the restart test can build new containers over the same saved settings.
        /// </summary>
        private readonly TestConfigManager _configManager;
        private readonly IUnityContainer _container;

        public AccountTests(StandInServer server)
        {
            _server = server;
            _configManager = server.CreateConfigManager();
            _container = FakeWindowsServices.CreateContainer(_configManager, new FakeWindowsServices());
        }

        /// <summary>
        /// Cast to the concrete classes to reach the members the tests read and call directly.
        /// </summary>
        private TrackerInteractiveViewModel MainViewModel => (TrackerInteractiveViewModel)_container.Resolve<ITrackerInteractiveViewModel>();
        private LoginViewModel Login => (LoginViewModel)_container.Resolve<ILoginViewModel>();
        private IInMemoryDb InMemoryDb => _container.Resolve<IInMemoryDb>();

        /// <summary>
        /// Fills in the login form and submits it as the login screen would; the tests read
        /// Login.Message, Login.Companies and the visible-view flags right after, without waiting.
        /// </summary>
        private void LogIn(string email, string password)
        {
            Login.Email = email;
            Login.Password = password;
            Login.LogInUser();
        }

        [Fact]
        public void LogInThenChooseACompanySavesTheUserContextAndKeepsTheConfig()
        {
            // A user with two memberships gets the company list, in the asserted order, and stays
            // off the tracker view until one is chosen.
            LogIn("ada@contoso.test", "Secret#1");
            Assert.Equal(new[] { "Contoso", "Fabrikam" }, Login.Companies.Select(c => c.Name));
            Assert.False(MainViewModel.IsTrackerViewVisible);

            // Choosing a company loads its config into the in-memory database (5 work hours and 3
            // break options here) and saves a user context with the company id, first name,
            // employee code and a bearer token.
            Login.CompanyLogin(Login.Companies.First(c => c.Name == "Contoso"));

            Assert.True(MainViewModel.IsTrackerViewVisible);
            Assert.False(MainViewModel.IsLoginViewVisible);
            Assert.Equal(5, InMemoryDb.TrackerConfigFromServer.WorkHours.Count);
            Assert.Equal(3, InMemoryDb.TrackerConfigFromServer.BreakOptions.Count);
            var saved = _container.Resolve<IUserContextRegistryService>().GetUserContextFromRegistry();
            Assert.Equal(Contoso, saved.CompanyId);
            Assert.Equal("Ada", saved.FirstName);
            Assert.Equal("E100", saved.EmployeeCode);
            Assert.False(string.IsNullOrEmpty(saved.BearerToken));
        }

        [Fact]
        public void AUserOfOneCompanySkipsTheChoice()
        {
            // With a single membership, login goes straight to the tracker view without
            // CompanyLogin; a task-tracker mode of 1 shows that company's config was loaded.
            LogIn("cy@fabrikam.test", "Secret#3");

            Assert.True(MainViewModel.IsTrackerViewVisible);
            Assert.Equal(1, InMemoryDb.TrackerConfigFromServer.TrackerSettings.TaskTrackerMode);
        }

        [Theory]
        [InlineData("ada@contoso.test", "wrong", "Wrong e-mail or password.")]
        [InlineData("ada@contoso.test", "", "Please enter your e-mail and password.")]
        [InlineData("", "Secret#1", "Please enter your e-mail and password.")]
        public void WrongOrMissingCredentialsAreRefusedWithAMessage(string email, string password, string message)
        {
            // Each row gives an email, a password and the message expected for them: a wrong
            // password, then an empty password, then an empty email.
            LogIn(email, password);

            Assert.Equal(message, Login.Message);
            // A refused login leaves no company to choose and the tracker hidden.
            Assert.Empty(Login.Companies);
            Assert.False(MainViewModel.IsTrackerViewVisible);
        }

        [Fact]
        public void AnAccountTheCompanyWillNotCreateShowsTheBlockedNotice()
        {
            // An unknown address whose company does not allow creating accounts sets
            // IsAutoUserCreationBlocked rather than only a message.
            LogIn("zed@contoso.test", "Secret#9");

            Assert.True(Login.IsAutoUserCreationBlocked);
            Assert.False(MainViewModel.IsTrackerViewVisible);
        }

        [Fact]
        public void ANewAccountOfACompanyThatAllowsItCanResetItsPasswordAndLogIn()
        {
            // The first login creates the account with this password, and with its one membership
            // it opens the tracker view.
            LogIn("dee@fabrikam.test", "First#4");
            Assert.True(MainViewModel.IsTrackerViewVisible);

            var forgotPassword = (ForgotPasswordViewModel)_container.Resolve<IForgotPasswordViewModel>();
            Login.NavigateToForgotPasswordScreen();
            Assert.True(MainViewModel.IsForgotPasswordViewVisible);

            forgotPassword.Email = "dee@fabrikam.test";
            forgotPassword.NewPassword = "New#4";
            forgotPassword.ConfirmPassword = "Other#4";
            forgotPassword.ResetPasswordAsync().Wait();
            // A confirmation that differs from the new password is refused with this message.
            Assert.Equal("The two passwords are not the same.", forgotPassword.Message);

            forgotPassword.ConfirmPassword = "New#4";
            forgotPassword.ResetPasswordAsync().Wait();
            // A successful reset returns to the login screen.
            Assert.True(MainViewModel.IsLoginViewVisible);

            LogIn("dee@fabrikam.test", "First#4");
            // The old password is now refused and the new one accepted, which shows that the
            // server changed it.
            Assert.Equal("Wrong e-mail or password.", Login.Message);
            LogIn("dee@fabrikam.test", "New#4");
            Assert.True(MainViewModel.IsTrackerViewVisible);
        }

        [Fact]
        public void TheEmployeeCodeIsCheckedByTheServerAndKept()
        {
            LogIn("bob@contoso.test", "Secret#2");
            // For this user, login opens the employee-code screen instead of the tracker.
            Assert.True(MainViewModel.IsEmployeeCodeViewVisible);

            var employeeCode = (EmployeeCodeViewModel)_container.Resolve<IEmployeeCodeViewModel>();
            employeeCode.EmployeeCode = "E100";
            employeeCode.SaveEmployeeCodeAsync().Wait();
            // E100 is the code the first test finds saved for another user, so the server's
            // uniqueness check within the company refuses it and the view model shows the conflict
            // message.
            Assert.Equal("This employee code belongs to another employee.", employeeCode.Message);

            employeeCode.EmployeeCode = " B200 ";
            employeeCode.SaveEmployeeCodeAsync().Wait();

            Assert.True(MainViewModel.IsTrackerViewVisible);
            // The padded input is kept trimmed, as B200, in the saved context, and the tracker
            // view opens.
            Assert.Equal("B200", _container.Resolve<IUserContextRegistryService>().GetUserContextFromRegistry().EmployeeCode);
        }

        [Fact]
        public void LogOutEndsTheSessionAndShowsTheLoginScreenWithTheSavedEmail()
        {
            LogIn("cy@fabrikam.test", "Secret#3");

            MainViewModel.LogoutCommandHandler();

            // Logging out shows the login screen with the email kept and marks the saved context
            // as logged out.
            Assert.True(MainViewModel.IsLoginViewVisible);
            Assert.Equal("cy@fabrikam.test", Login.Email);
            Assert.True(_container.Resolve<IUserContextRegistryService>().GetUserContextFromRegistry().IsUserLoggedOut);
            // The old token no longer opens a session; Wait wraps the failure in an
            // AggregateException whose inner ServerException reports it as unauthorized.
            var refused = Assert.Throws<AggregateException>(() => _container.Resolve<ITrackerServerClient>().LoadTrackerConfigAsync().Wait());
            Assert.True(((ServerException)refused.InnerException).IsUnauthorized);
        }

        [Fact]
        public void AfterALogOutTheNextUserFindsNothingOfTheFirstUsersDay()
        {
            LogIn("cy@fabrikam.test", "Secret#3");
            ((TrackingRepresentationViewModel)_container.Resolve<ITrackingRepresentationViewModel>()).ResumeCommand.Execute(null);
            // Resuming the timer puts tracker events into the in-memory database, which the logout
            // must then clear.
            Assert.NotEmpty(InMemoryDb.TrackerEvents);
            MainViewModel.LogoutCommandHandler();
            // The in-memory config is reset on logout, so the mode of 1 this user's company gave
            // reads 0.
            Assert.Equal(0, InMemoryDb.TrackerConfigFromServer.TrackerSettings.TaskTrackerMode);

            LogIn("dan@initech.test", "Secret#4");
            // The second user's company has its subscription ended, so that notice shows, and the
            // summaries, the events and the day's start hold nothing of the first user's day.
            Assert.True(MainViewModel.IsSubscriptionEndedVisible);
            Assert.Empty(InMemoryDb.DayActivitySummaryModels);
            Assert.Empty(InMemoryDb.TrackerEvents);
            Assert.Null(InMemoryDb.TimeSummaryAppEntity.StartDateTimeEntity);

            MainViewModel.LogoutCommandHandler();
            // Logging out also hides the subscription-ended notice.
            Assert.False(MainViewModel.IsSubscriptionEndedVisible);
        }

        [Fact]
        public void AStartWithASavedUserFetchesTheConfigOrSendsARefusedTokenToLogin()
        {
            LogIn("cy@fabrikam.test", "Secret#3");

            // The next start: the same saved files, a new container.
            var restarted = FakeWindowsServices.CreateContainer(_configManager, new FakeWindowsServices());
            // Initialize runs the start path with the saved user context; its valid token loads
            // this company's config, which has 2 work hours.
            restarted.Resolve<IApplicationController>().Initialize().Wait();
            var mainViewModel = (TrackerInteractiveViewModel)restarted.Resolve<ITrackerInteractiveViewModel>();
            Assert.True(mainViewModel.IsTrackerViewVisible);
            Assert.Equal(2, restarted.Resolve<IInMemoryDb>().TrackerConfigFromServer.WorkHours.Count);

            var userContext = InMemoryDb.UserContextAppEntity;
            // The saved token is replaced by one the server never issued, so on the next start the
            // config request is refused and the app falls back to the login view.
            userContext.BearerToken = "refused";
            _container.Resolve<IUserContextRegistryService>().SaveUserContextToRegistry(userContext, null);
            var restartedAgain = FakeWindowsServices.CreateContainer(_configManager, new FakeWindowsServices());
            restartedAgain.Resolve<IApplicationController>().Initialize().Wait();
            Assert.True(((TrackerInteractiveViewModel)restartedAgain.Resolve<ITrackerInteractiveViewModel>()).IsLoginViewVisible);
        }
    }
}
