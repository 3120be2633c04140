/*
 * Checks that UserContextRegistryService writes a user context and reads it back, and that reading
 * applies the server configuration held in the in-memory database to the auto-start flag. The
 * service and the test share one InMemoryDb, which lets the theory put a server configuration in
 * place before saving.
 */
using System;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.ViewComponent.Services;
using CydaRel.Tracker.Windows.MaintenanceComponent;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.Maintenance
{
    public class UserContextRegistryServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with an
        /// empty InMemoryDb and no server configuration.
        /// </summary>
        private readonly InMemoryDb _inMemoryDb = new InMemoryDb();
        private readonly UserContextRegistryService _service;

        public UserContextRegistryServiceTests()
        {
            var configManager = new TestConfigManager();
            _service = new UserContextRegistryService(new CydaRelDerivedConstantsProvider(configManager), new UnityContainer(),
                new IoWrapper(), configManager, TestEnvironment.CreateLogger(configManager), _inMemoryDb, new NativeEnvironmentWrapper());
        }

        [Fact]
        public void ASavedUserContextReadsBack()
        {
            var userContext = new UserContextAppEntity
            {
                UserId = Guid.NewGuid(),
                CompanyId = Guid.NewGuid(),
                FirstName = "Ada",
                BearerToken = "token",
                IdleTimeAlertInMin = 5,
                WindowsInteractiveAutoUpdatePath = "http://127.0.0.1:5080/releases/interactive",
                IsAutoStartTracker = false
            };

            _service.SaveUserContextToRegistry(userContext, null);
            var readBack = _service.GetUserContextFromRegistry();

            // Saving marks the entity as no longer dirty.
            Assert.False(userContext.IsDirty);
            // Each field set above is compared after the round trip, including the token and the
            // update path.
            Assert.Equal(userContext.UserId, readBack.UserId);
            Assert.Equal(userContext.CompanyId, readBack.CompanyId);
            Assert.Equal("Ada", readBack.FirstName);
            Assert.Equal("token", readBack.BearerToken);
            Assert.Equal(5, readBack.IdleTimeAlertInMin);
            Assert.Equal(userContext.WindowsInteractiveAutoUpdatePath, readBack.WindowsInteractiveAutoUpdatePath);
            // No configuration from the server yet: the stored choice stands.
            Assert.False(readBack.IsAutoStartTracker);
        }

        /// <summary>
        /// Manual with pausing allowed gives true, Automatic without pausing gives true, and only
        /// Automatic with pausing allowed leaves the saved false in place.
        /// </summary>
        [Theory]
        [InlineData(TypeOfTrackingEnum.Manual, true, true)]
        [InlineData(TypeOfTrackingEnum.Automatic, false, true)]
        [InlineData(TypeOfTrackingEnum.Automatic, true, false)]
        public void AutoStartIsForcedOnWhenTrackingIsManualOrPausingIsNotAllowed(TypeOfTrackingEnum typeOfTracking, bool abilityToPause, bool expectedAutoStart)
        {
            // The server configuration is set before saving, and the test expects it to override
            // the IsAutoStartTracker=false passed in.
            _inMemoryDb.TrackerConfigFromServer = new TrackerConfigFromServerModel
            {
                UserContext = new UserContextModel(),
                TypeOfTracking = typeOfTracking,
                InteractiveModeSettings = new InteractiveModeSettingsModel { AbilityToPause = abilityToPause }
            };

            _service.SaveUserContextToRegistry(new UserContextAppEntity { UserId = Guid.NewGuid(), IsAutoStartTracker = false }, null);

            Assert.Equal(expectedAutoStart, _service.GetUserContextFromRegistry().IsAutoStartTracker);
        }
    }
}
