/*
 * Checks the two sync-then-close paths of IDayActivitySummaryService in a fresh container for each
 * test. It reads whether the application was shut down from the fake's Calls and reads the exit
 * flag back from AppContext.json on disk.
 */
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.Application
{
    public class DayActivitySummaryServiceTests
    {
        private readonly FakeWindowsServices _fake = new FakeWindowsServices();
        private readonly IUnityContainer _container;

        public DayActivitySummaryServiceTests()
        {
            _container = FakeWindowsServices.CreateContainer(new TestConfigManager(), _fake);
        }

        [Fact]
        public void ExitSyncRemembersTheExitAsChosenAndEndsTheApplication()
        {
            _container.Resolve<IDayActivitySummaryService>().ExitSync("User Closed from Exit Link").Wait();

            Assert.True(_container.Resolve<IInMemoryDb>().IsExitInProgress);
            Assert.Contains("ShutDown", _fake.Calls);
            // In this mode the flag is kept in AppContext.json.
            Assert.Contains("\"IsExited\":true", System.IO.File.ReadAllText(AppContextFile()));
        }

        [Fact]
        public void CrashSyncKeepsTheApplicationRunningUnlessTheUserIsClosingIt()
        {
            var service = _container.Resolve<IDayActivitySummaryService>();

            // An unhandled-exception sync with no exit in progress must leave the application
            // running.
            service.CrashSync("Dispatcher Unhandled Exception").Wait();
            Assert.DoesNotContain("ShutDown", _fake.Calls);

            // CrashSync is expected to shut down only once IsExitInProgress is set; the test sets
            // the flag directly on the in-memory db.
            _container.Resolve<IInMemoryDb>().IsExitInProgress = true;
            service.CrashSync("User Closed from Task Bar").Wait();
            Assert.Contains("ShutDown", _fake.Calls);
        }

        private string AppContextFile()
        {
            var configManager = _container.Resolve<CydaRel.Tracker.Core.Common.ConfigManager.IConfigManager>();
            // LocalAppData and CydaRelDBPathNew are joined by plain string concatenation, so any
            // separator between them has to come from CydaRelDBPathNew itself; Path.Combine adds
            // the remaining parts.
            return System.IO.Path.Combine(TestEnvironment.LocalAppData + configManager.CydaRelDBPathNew, configManager.ProductModuleName, "AppContext.json");
        }
    }
}
