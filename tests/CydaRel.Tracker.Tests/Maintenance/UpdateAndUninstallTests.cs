/*
 * Exercises the updater and the uninstaller against real folders. FeedWith builds a release feed
 * holding one zipped package and a releases.json index, and UpdateManager reads that feed either
 * from disk or through a StandInServer URL. The tests then check which version ends up unpacked
 * under UpdateManager.InstallRoot, and each install folder is removed in a finally block so later
 * runs start without it. The uninstall test points CydaRelUninstallService at a temporary product
 * folder and watches a marker file written by the program it launches.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Windows.MaintenanceComponent;
using Squirrel;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.Maintenance
{
    public class UpdateAndUninstallTests
    {
        /// <summary>
        /// Versions in the tests are built relative to this, so a newer release stays newer
        /// whatever the running build is.
        /// </summary>
        private static readonly Version Running = UpdateManager.CurrentVersion;

        /// <summary>A feed folder (a new one unless given) with one release of the given version, whose package holds a readme.</summary>
        private static string FeedWith(Version version, string folder = null)
        {
            // When a folder is given, CreateDirectory returns it; otherwise a fresh GUID-named
            // folder under the temp path keeps the feeds of different tests apart.
            var feed = Directory.CreateDirectory(folder ?? Path.Combine(Path.GetTempPath(), "feed-" + Guid.NewGuid().ToString("N"))).FullName;
            var content = Directory.CreateDirectory(Path.Combine(feed, "content")).FullName;
            File.WriteAllText(Path.Combine(content, "readme.txt"), "version " + version);
            // The zip is written beside content rather than inside it, and holds readme.txt at its
            // root, the file the tests read back after installing.
            ZipFile.CreateFromDirectory(content, Path.Combine(feed, $"app-{version}.zip"));
            File.WriteAllText(Path.Combine(feed, "releases.json"), $"[{{\"version\":\"{version}\",\"packageFile\":\"app-{version}.zip\"}}]");
            return feed;
        }

        /// <summary>
        /// CallerFilePath fills in this source file's compile-time path, so the result is the test
        /// source folder, not the build output folder.
        /// </summary>
        private static string ThisFolder([CallerFilePath] string thisFile = null) => Path.GetDirectoryName(thisFile);

        private static string InstallFolder(Version version) => Path.Combine(UpdateManager.InstallRoot, "app-" + version);

        [Fact]
        public void TheUpdaterInstallsOnlyANewerRelease()
        {
            var older = new Version(0, 0, 0, 1);
            var newer = new Version(Running.Major + 1, 0, 0, 0);
            using (var manager = new UpdateManager(FeedWith(older)))
            {
                // A null result means no update was applied, which the test expects both for an
                // older version and for the running one.
                Assert.Null(manager.UpdateApp().Result);
            }

            using (var manager = new UpdateManager(FeedWith(Running)))
            {
                Assert.Null(manager.UpdateApp().Result);
            }

            try
            {
                using (var manager = new UpdateManager(FeedWith(newer)))
                {
                    Assert.Equal(newer.ToString(), manager.UpdateApp().Result.Version);
                }

                Assert.Equal("version " + newer, File.ReadAllText(Path.Combine(InstallFolder(newer), "readme.txt")));
            }
            finally
            {
                Directory.Delete(InstallFolder(newer), true);
            }
        }

        [Fact]
        public void APackageInTheStandInsFeedFolderIsInstalledFromTheRunningStandIn()
        {
            // Major plus three, unlike the plus one and plus two of the other tests, keeps this
            // test's install folder apart from theirs.
            var newer = new Version(Running.Major + 3, 0, 0, 0);
            var channel = "test-" + Guid.NewGuid().ToString("N");
            // The feed goes into the server project's releases folder, three levels up from this
            // source folder, under a random channel name; the test expects the server to serve it
            // at releases/<channel>.
            var feed = FeedWith(newer, Path.Combine(ThisFolder(), "..", "..", "..", "stubs", "Server", "releases", channel));
            try
            {
                using (var server = new StandInServer())
                using (var manager = new UpdateManager(server.BaseAddress + "releases/" + channel))
                {
                    Assert.Equal(newer.ToString(), manager.UpdateApp().Result.Version);
                }

                Assert.Equal("version " + newer, File.ReadAllText(Path.Combine(InstallFolder(newer), "readme.txt")));
            }
            finally
            {
                Directory.Delete(feed, true);
                Directory.Delete(InstallFolder(newer), true);
            }
        }

        [Fact]
        public void WithAutoUpdateOffTheCompanyAgentDoesNotUpdate()
        {
            var container = FakeWindowsServices.CreateContainer(new TestConfigManager(), new FakeWindowsServices());
            var inMemoryDb = container.Resolve<IInMemoryDb>();
            var newer = new Version(Running.Major + 2, 0, 0, 0);
            // A company id and a feed holding a newer release are in place, so the switched-off
            // IsAutoUpdateEnable is the setting under test.
            inMemoryDb.UserContextAppEntity.CompanyId = Guid.NewGuid();
            inMemoryDb.UserContextAppEntity.WindowsInteractiveAutoUpdatePath = FeedWith(newer);
            inMemoryDb.TrackerConfigFromServer = new TrackerConfigFromServerModel { TrackerSettings = new TrackerSettingsModel { IsAutoUpdateEnable = false } };

            container.Resolve<AutoUpdateService>().EnsureApplicationIsUpToDate().Wait();

            // No install folder for the newer version means nothing was installed.
            Assert.False(Directory.Exists(InstallFolder(newer)));
        }

        /// <summary>
        /// Only CydaRelProductBaseFolder carries a value; every other path reads as null.
        /// </summary>
        private class ProductFolder : ICydaRelDerivedConstantsProvider
        {
            public string CydaRelProductBaseFolder { get; set; }
            public string AosApplicationExeFullPath => null;
            public string ApplicationContextRegistryFullPath => null;
            public string UserContextRegistryFullPath => null;
            public string AosIsRestartedFullKey => null;
        }

        [Fact]
        public void TheUninstallerFoundInTheProductFolderRunsFromItsTemporaryCopy()
        {
            var baseFolder = Path.Combine(Path.GetTempPath(), "product-" + Guid.NewGuid().ToString("N"));
            var uninstaller = Path.Combine(Directory.CreateDirectory(Path.Combine(baseFolder, "app-1.0.0", "tools")).FullName, "CydaRel.Tracker.Windows.Uninstall.exe");
            var marker = Path.Combine(baseFolder, "ran.txt");
            // A shell script carrying the uninstaller's file name that writes the path it was
            // started from ($0) into the marker; the execute bit set next lets it run directly.
            File.WriteAllText(uninstaller, $"#!/bin/sh\necho \"$0\" > '{marker}'\n");
            File.SetUnixFileMode(uninstaller, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var configManager = new TestConfigManager();
            var fake = new FakeWindowsServices();

            new CydaRelUninstallService(fake, TestEnvironment.CreateLogger(configManager), new IoWrapper(), new ProductFolder { CydaRelProductBaseFolder = baseFolder }).Uninstall();

            // The uninstaller runs as its own process, so the test polls for up to 5 seconds for a
            // non-empty marker rather than one that exists but may not be written yet.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(marker) && File.ReadAllText(marker).Length > 0, 5000));
            var ran = File.ReadAllText(marker).Trim();
            // The recorded path differs from the original, ends in .exe and lies under the temp
            // folder, which shows a copy was run.
            Assert.NotEqual(uninstaller, ran);
            Assert.EndsWith(".exe", ran);
            Assert.StartsWith(Path.GetTempPath().TrimEnd('/'), ran);
        }
    }
}
