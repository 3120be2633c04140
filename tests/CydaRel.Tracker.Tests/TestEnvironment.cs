using System;
using System.IO;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Windows.Common;

namespace CydaRel.Tracker.Tests
{
    /// <summary>Settings as App.config gives them, for a module of the test's own.</summary>
    public class TestConfigManager : IConfigManager
    {
        public string ProductModuleName { get; set; } = "Module" + Guid.NewGuid().ToString("N");
        public bool IsEnvironmentEnabled { get; set; } = true;
        public string CydaRelDBPathNew { get; set; } = Path.DirectorySeparatorChar + "CydaRel";
        public string Environment { get; set; } = "Production";
        public string ServerBaseAddress { get; set; } = "http://localhost:1/";
    }

    /// <summary>
    /// One temporary %localappdata% for the test run (the variable is looked up by that name,
    /// as on Windows), a real logger writing under it.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string LocalAppData = Path.Combine(Path.GetTempPath(), "cydarel-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(LocalAppData);
            System.Environment.SetEnvironmentVariable("localappdata", LocalAppData);
        }

        public static ILoggingManager CreateLogger(IConfigManager configManager)
        {
            var loggingManager = new WindowsLoggingManager();
            loggingManager.Initialize(configManager);
            return loggingManager;
        }
    }
}
