/*
 * Checks which screen IApplicationController.Initialize opens, based on the user context saved
 * before it runs. xUnit builds the class anew for each test, so each test gets a fresh container
 * and FakeWindowsServices, and Calls starts empty.
 */
using System;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.Application
{
    public class ApplicationControllerTests
    {
        private readonly FakeWindowsServices _fake = new FakeWindowsServices();
        private readonly IUnityContainer _container;

        public ApplicationControllerTests()
        {
            _container = FakeWindowsServices.CreateContainer(new TestConfigManager(), _fake);
        }

        private TrackerInteractiveViewModel MainViewModel => (TrackerInteractiveViewModel)_container.Resolve<ITrackerInteractiveViewModel>();

        [Fact]
        public void AFirstStartShowsTheWindowOnTheLoginScreen()
        {
            _container.Resolve<IApplicationController>().Initialize().Wait();

            Assert.True(MainViewModel.IsLoginViewVisible);
            Assert.False(MainViewModel.IsTrackerViewVisible);
            // The order is part of the check: the screen lock's lowercase initialize, then three
            // Initialize calls, then BringToForeground. Every interface of the fake that declares
            // Initialize maps to one method, so the three entries do not say which service each
            // came from.
            Assert.Equal(new[] { "ScreenLock.initialize", "Initialize", "Initialize", "Initialize", "BringToForeground" }, _fake.Calls);
            // The device context takes its tracker version from the fake's GetTrackerVersion.
            Assert.Equal("1.0.0", _container.Resolve<IInMemoryDb>().DeviceContextAppEntity.TrackerVersion);
        }

        [Fact]
        public void AStartWithASavedUserAndNoServerShowsTheTrackerBehindTheConnectionNotice()
        {
            var userId = Guid.NewGuid();
            _container.Resolve<IUserContextRegistryService>().SaveUserContextToRegistry(
                new UserContextAppEntity { UserId = userId, FirstName = "Ada", BearerToken = "token" }, null);

            _container.Resolve<IApplicationController>().Initialize().Wait();

            Assert.True(MainViewModel.IsTrackerViewVisible);
            Assert.True(MainViewModel.IsInternetAlertVisible);
            Assert.Equal(userId, _container.Resolve<IInMemoryDb>().UserContextAppEntity.UserId);
        }

        [Fact]
        public void AUserWhoLoggedOutStartsOnTheLoginScreen()
        {
            // A saved context that carries a token but has IsUserLoggedOut set must still lead to
            // the login screen.
            _container.Resolve<IUserContextRegistryService>().SaveUserContextToRegistry(
                new UserContextAppEntity { UserId = Guid.NewGuid(), BearerToken = "token", IsUserLoggedOut = true }, null);

            _container.Resolve<IApplicationController>().Initialize().Wait();

            Assert.True(MainViewModel.IsLoginViewVisible);
        }
    }
}
