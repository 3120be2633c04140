/*
 * Checks that ApplicationRegistryService keeps the user's exit choice and the one-time restart
 * flag in a single AppContext.json file, and that the restarted status reads as false until the
 * file exists.
 */
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ViewComponent.Services;
using CydaRel.Tracker.Windows.MaintenanceComponent;
using Newtonsoft.Json.Linq;
using System.IO;
using Xunit;

namespace CydaRel.Tracker.Tests.Maintenance
{
    public class ApplicationRegistryServiceTests
    {
        [Fact]
        public void ExitChoiceAndOneTimeRestartFlagAreKeptInTheAppContextFile()
        {
            var configManager = new TestConfigManager();
            var service = new ApplicationRegistryService(new CydaRelDerivedConstantsProvider(configManager), new IoWrapper(),
                configManager, TestEnvironment.CreateLogger(configManager), new NativeEnvironmentWrapper());

            // No file yet: not restarted.
            Assert.False(service.IsAosRestartedStatusExistsInTheRegistry());

            // Both writes go to the same AppContext.json, so the second write must keep the value
            // the first one stored, as the IsExited check below shows.
            service.SaveUserExitedByChoiceInTheRegistry(true);
            service.SaveAosApplicationRestartedStatus();

            Assert.True(service.IsAosRestartedStatusExistsInTheRegistry());
            // The folder is local app data with CydaRelDBPathNew appended by plain string
            // concatenation, then the product module folder.
            var file = Path.Combine(TestEnvironment.LocalAppData + configManager.CydaRelDBPathNew, configManager.ProductModuleName, "AppContext.json");
            var saved = JObject.Parse(File.ReadAllText(file));
            Assert.True((bool)saved["IsExited"]);
            Assert.True((bool)saved["IsAosRestartedForOneTime"]);
        }
    }
}
