/*
 * Checks the notices a logged-in user sees, running the real login and tracking view models
 * against a StandInServer. The helper LoggedIn builds a container around FakeWindowsServices and
 * logs in through LoginViewModel, and each test then reads state from services resolved out of
 * that same container. The first two tests use the class-wide server. The last two start their own
 * server on a free port so they can stop it or start it mid-test, which lets them check what
 * happens when the server cannot be reached.
 */
using System;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.Account
{
    /// <summary>
    /// xUnit creates one StandInServer for the whole class and passes it to the constructor, so
    /// these tests share its Store; each test logs in with a different account.
    /// </summary>
    public class NoticeTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        public NoticeTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds a new container for each call and sets the desktop name to "FRONT-DESK", so the
        /// device test can look for that exact value on the server. It logs in by setting Email and
        /// Password and calling LogInUser, but picks no company; a caller that needs one calls
        /// CompanyLogin itself.
        /// </summary>
        private static IUnityContainer LoggedIn(TestConfigManager configManager, string email, string password)
        {
            var container = FakeWindowsServices.CreateContainer(configManager, new FakeWindowsServices { DesktopName = "FRONT-DESK" });
            var login = (LoginViewModel)container.Resolve<ILoginViewModel>();
            login.Email = email;
            login.Password = password;
            login.LogInUser();
            return container;
        }

        [Fact]
        public void TheDeviceDetailsSentAtLoginReachTheStandIn()
        {
            var container = LoggedIn(_server.CreateConfigManager(), "cy@fabrikam.test", "Secret#3");

            // The server files device details under the logged-in user's id. The expected values
            // are the ones FakeWindowsServices returns from GetDesktopName, GetChromeVersion and
            // GetTrackerVersion.
            var device = _server.Store.Devices[container.Resolve<IInMemoryDb>().UserContextAppEntity.UserId.Value];
            Assert.Equal("FRONT-DESK", device["desktopName"].GetValue<string>());
            Assert.Equal("120.0", device["chromeVersion"].GetValue<string>());
            Assert.Equal("1.0.0", device["trackerVersion"].GetValue<string>());
        }

        [Fact]
        public void ACompanyWhoseSubscriptionEndedGetsTheNoticeAndNoTracking()
        {
            var container = LoggedIn(_server.CreateConfigManager(), "dan@initech.test", "Secret#4");
            var main = (TrackerInteractiveViewModel)container.Resolve<ITrackerInteractiveViewModel>();

            // The test expects the notice to show straight after login, with tracking already off
            // and no company picked by the test; Resume must not turn tracking back on.
            Assert.True(main.IsSubscriptionEndedVisible);
            Assert.False(container.Resolve<IInMemoryDb>().TrackingInProgress);
            ((TrackingRepresentationViewModel)container.Resolve<ITrackingRepresentationViewModel>()).ResumeCommand.Execute(null);
            Assert.False(container.Resolve<IInMemoryDb>().TrackingInProgress);
            // Troubleshooting a start that did not happen must name the ended subscription in
            // NotStartedMessage.
            main.TryToTroubleShootNotWorkStartingProblem();
            Assert.Equal("Your company's subscription has ended, so nothing is tracked.", main.NotStartedMessage);
        }

        [Fact]
        public void AnEndedSubscriptionStopsTrackingWhenItsConfigurationComesAndKeepsAnOfflineStartStopped()
        {
            // Own server on a free port, so it can be disposed mid-test. The same configManager is
            // passed to the second container, which then looks for the server at this address once
            // it is gone.
            var port = StandInServer.FreePort();
            var configManager = new TestConfigManager { ServerBaseAddress = $"http://127.0.0.1:{port}/" };
            IInMemoryDb db;
            using (var server = new StandInServer(port))
            {
                var container = LoggedIn(configManager, "ada@contoso.test", "Secret#1");
                container.Resolve<ITrackingService>().Initialize();
                var login = (LoginViewModel)container.Resolve<ILoginViewModel>();
                login.CompanyLogin(login.Companies.First(c => c.Name == "Contoso"));
                db = container.Resolve<IInMemoryDb>();
                Assert.True(db.TrackingInProgress);

                // Changing the flag only in the server's store has no effect until
                // LoadTrackerConfigAsync fetches it; the test expects that one config load to stop
                // tracking on its own.
                server.Store.Companies.First(c => c.Name == "Contoso").TrackerConfig["isSubscriptionEnded"] = true;
                container.Resolve<ITrackerServerClient>().LoadTrackerConfigAsync().Wait();
                Assert.False(db.TrackingInProgress);
                ((TrackingRepresentationViewModel)container.Resolve<ITrackingRepresentationViewModel>()).ResumeCommand.Execute(null);
                Assert.False(db.TrackingInProgress);
            }

            // The next start, with the server out of reach.
            var restarted = FakeWindowsServices.CreateContainer(configManager, new FakeWindowsServices());
            // The server has been disposed by now, so this start runs offline. The test expects
            // the internet alert to show, tracking to stay off and no day records to exist; the
            // ended subscription seen before the restart still holds.
            restarted.Resolve<IApplicationController>().Initialize().Wait();
            Assert.True(((TrackerInteractiveViewModel)restarted.Resolve<ITrackerInteractiveViewModel>()).IsInternetAlertVisible);
            Assert.False(restarted.Resolve<IInMemoryDb>().TrackingInProgress);
            Assert.Empty(restarted.Resolve<IInMemoryDb>().DayActivitySummaryModels);
        }

        [Fact]
        public void TheOfflineAlertClearsWhenTheStandInAnswersAgain()
        {
            var port = StandInServer.FreePort();
            var configManager = new TestConfigManager { ServerBaseAddress = $"http://127.0.0.1:{port}/" };
            var container = FakeWindowsServices.CreateContainer(configManager, new FakeWindowsServices());
            // A saved context with a user id and token makes Initialize go on as a returning user.
            // With nothing listening on the port, the alert shows.
            container.Resolve<IUserContextRegistryService>().SaveUserContextToRegistry(
                new UserContextAppEntity { UserId = Guid.NewGuid(), BearerToken = "saved-token" }, null);
            container.Resolve<IApplicationController>().Initialize().Wait();
            var main = (TrackerInteractiveViewModel)container.Resolve<ITrackerInteractiveViewModel>();
            Assert.True(main.IsInternetAlertVisible);

            using (new StandInServer(port))
            {
                // The server listens only while RefreshVisibilities runs. The alert stays cleared
                // after disposal, so the property keeps the value from that refresh.
                main.RefreshVisibilities();
            }

            Assert.False(main.IsInternetAlertVisible);
        }
    }
}
