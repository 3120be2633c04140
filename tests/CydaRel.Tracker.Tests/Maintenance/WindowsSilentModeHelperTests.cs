/*
 * Checks both ways WindowsSilentModeHelper decides silent mode: without an argument it follows the
 * device context flag in the in-memory database, and with true it looks at the running
 * executable's name instead.
 */
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Windows.MaintenanceComponent;
using Xunit;

namespace CydaRel.Tracker.Tests.Maintenance
{
    public class WindowsSilentModeHelperTests
    {
        [Fact]
        public void SilentModeComesFromTheDeviceContextOrForTheSchedulerFromTheExeName()
        {
            var configManager = new TestConfigManager();
            var inMemoryDb = new InMemoryDb();
            inMemoryDb.DeviceContextAppEntity.IsApplicationRunningInSilentMode = true;
            var helper = new WindowsSilentModeHelper(configManager, TestEnvironment.CreateLogger(configManager), new IoWrapper(), inMemoryDb);

            Assert.True(helper.IsTheApplicationRunningInSilentMode());

            // The test host's name does not carry the silent build's name.
            Assert.False(helper.IsTheApplicationRunningInSilentMode(true));

            // With the Development environment and the flag cleared, both ways report false.
            configManager.Environment = "Development";
            inMemoryDb.DeviceContextAppEntity.IsApplicationRunningInSilentMode = false;
            Assert.False(helper.IsTheApplicationRunningInSilentMode());
            Assert.False(helper.IsTheApplicationRunningInSilentMode(true));
        }
    }
}
