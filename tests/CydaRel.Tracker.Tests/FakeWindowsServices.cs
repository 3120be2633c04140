/*
 * One object implements every Windows-side interface the core needs, and CreateContainer registers
 * that single instance under each of them. A test can therefore set DesktopName or IsSoleSession,
 * or read Calls, on one object and have every service see it. The thread wrappers run work inline
 * and block until it finishes, so a test sees the effects as soon as its call returns. Methods
 * that only act append a name to Calls, except the update methods, which complete at once. Query
 * methods return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Enums;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Windows.MaintenanceComponent;
using Unity;

namespace CydaRel.Tracker.Tests
{
    /// <summary>
    /// Stands where the Windows-only parts would be (the UI thread, the window, the hooks, the
    /// updater): runs UI work inline and records what was asked of it.
    /// </summary>
    public class FakeWindowsServices : ITaskWrapper, ITrackerInteractiveControl, IScreenLockHandler,
        IUserLastActiveOnTrackingObservable, IAutoUpdateService, IDeviceDetailsService, IApplicationShutdownService, IPowerActionService,
        ITaskTrackerWindowHost, IBrowserService, IEventLogProvider, ISingleApplicationMutexService
    {
        /// <summary>
        /// Returned by GetDesktopName, and from there sent to the server with the device details.
        /// </summary>
        public string DesktopName { get; set; } = "DESKTOP";

        public event EventHandler ScreenLocked;
        public event EventHandler ScreenUnlocked;

        /// <summary>
        /// Returned by IsSoleActiveConsoleSession. The power-action test sets it to false to check
        /// that no action is taken from a session that is not the only one.
        /// </summary>
        public bool IsSoleSession { get; set; } = true;

        /// <summary>
        /// One list for all interfaces, in call order and never cleared. A test that passes the
        /// same fake to more than one container sees the calls from all of them.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        /// <summary>
        /// Raised only by RaiseUserActivity; nothing in the fake produces input by itself.
        /// </summary>
        public event EventHandler<UserActivityEventArgs> UserActivityDetected;
        public event EventHandler ProblemDetectedAtKeyAndMouseHooks;

        /// <summary>
        /// Blocks on the async work with GetAwaiter().GetResult, so an exception reaches the caller
        /// as itself rather than wrapped in an AggregateException. The description is ignored.
        /// </summary>
        public void ExecuteAsyncFunctionInNewThread(string description, Func<Task> action) => action().GetAwaiter().GetResult();
        public void ExecuteFunctionInNewThread(string description, Action action) => action();
        public void ExecuteFunctionInUiThread(string description, Action action) => action();
        /// <summary>
        /// func runs before Task.FromResult wraps its result, so an exception it throws comes out
        /// of this call directly instead of as a faulted task.
        /// </summary>
        public Task<T> ExecuteFunctionInUiThreadFunc<T>(string description, Func<T> func) => Task.FromResult(func());

        /// <summary>
        /// Any implemented interface that declares a parameterless Initialize lands here, which is
        /// why several identical "Initialize" entries can appear in Calls.
        /// </summary>
        public void Initialize() => Calls.Add(nameof(Initialize));
        public void BringToForeground() => Calls.Add(nameof(BringToForeground));
        public void HideApplicationFromForeground() => Calls.Add(nameof(HideApplicationFromForeground));
        public void DisposeTrayIcon() => Calls.Add(nameof(DisposeTrayIcon));
        public void CydaRelStatusIcon() => Calls.Add(nameof(CydaRelStatusIcon));
        public void TrayIconStatus() => Calls.Add(nameof(TrayIconStatus));
        /// <summary>
        /// Recorded as "ScreenLock.initialize" so it can be told apart from Initialize in Calls.
        /// </summary>
        public void initialize() => Calls.Add("ScreenLock.initialize");
        public void Dispose() => Calls.Add(nameof(Dispose));
        /// <summary>
        /// The update methods do nothing and finish at once, so a start never waits on an update or
        /// performs one.
        /// </summary>
        public Task EnsureApplicationIsUpToDate() => Task.CompletedTask;
        public Task UpdateAppToLatestVersion(bool byPassForceSync) => Task.CompletedTask;
        public Task UpdateAppToLatestVersion(string trackerNewUrl, bool byPassForceSync) => Task.CompletedTask;
        public void RestartTheAos() => Calls.Add(nameof(RestartTheAos));
        public void PrintDetailedDeviceInformation() => Calls.Add(nameof(PrintDetailedDeviceInformation));
        public string GetTrackerVersion() => "1.0.0";
        public string GetPlatform() => "Windows";
        public string GetOsName() => "Windows 11";
        public string GetOsVersion() => "22631";
        public string GetDesktopName() => DesktopName;
        public void SurfaceWindow() => Calls.Add(nameof(SurfaceWindow));
        public string GetChromeVersion() => "120.0";
        public string GetFirefoxVersion() => "Not found";
        public string GetEdgeVersion() => string.Empty;
        public string GenerateEventLogErrorsFile() => null;
        public void EnsureAosIsRunning() => Calls.Add(nameof(EnsureAosIsRunning));
        public string GetDesktopUserName() => "user";
        public string GetDesktopMacAddress() => "001122334455";
        public void ShutDown() => Calls.Add(nameof(ShutDown));

        /// <summary>
        /// Records "TryPerform " followed by the action's name, so tests can count attempts. It
        /// never reports success: every attempt returns the same failed result.
        /// </summary>
        public PowerActionResult TryPerform(InactivityPowerActionEnum action)
        {
            Calls.Add("TryPerform " + action);
            return PowerActionResult.Failed(InactivityPowerActionFailureEnum.PrivilegeUnavailable, 1300);
        }

        public void PulseCountdownKeepAlive() => Calls.Add(nameof(PulseCountdownKeepAlive));
        public bool IsSoleActiveConsoleSession() => IsSoleSession;

        /// <summary>
        /// The only source of input in tests. The event carries the UTC time it is given, and
        /// nothing happens when there is no subscriber.
        /// </summary>
        public void RaiseUserActivity(DateTime utc) => UserActivityDetected?.Invoke(this, new UserActivityEventArgs { TrackedDateTime = utc });

        /// <summary>
        /// The program's container as WindowsUnityConfig builds it: the Core half, the Windows
        /// services that run here, and these fakes for the rest.
        /// </summary>
        public static IUnityContainer CreateContainer(IConfigManager configManager, FakeWindowsServices fake)
        {
            // The config manager and logger are registered before
            // ApplicationUnityConfig.RegisterTypes, so they are in place for it. The fakes are
            // registered after it, and in Unity the later default registration for a type wins, so
            // these replace any earlier registration of the same interfaces.
            var container = new UnityContainer();
            container.RegisterInstance(configManager);
            container.RegisterInstance(TestEnvironment.CreateLogger(configManager));
            ApplicationUnityConfig.RegisterTypes(container);
            // Real Windows implementations registered as singletons, so every resolve within one
            // container shares a single instance.
            container.RegisterSingleton<IUserContextRegistryService, UserContextRegistryService>();
            container.RegisterSingleton<IApplicationRegistryService, ApplicationRegistryService>();
            container.RegisterSingleton<ISilentModeHelper, WindowsSilentModeHelper>();
            // The same fake instance goes under every interface, so state set on it is seen the
            // same way by each service.
            container.RegisterInstance<ITaskWrapper>(fake);
            container.RegisterInstance<ITrackerInteractiveControl>(fake);
            container.RegisterInstance<IScreenLockHandler>(fake);
            container.RegisterInstance<IUserLastActiveOnTrackingObservable>(fake);
            container.RegisterInstance<IAutoUpdateService>(fake);
            container.RegisterInstance<IDeviceDetailsService>(fake);
            container.RegisterInstance<IApplicationShutdownService>(fake);
            container.RegisterInstance<IPowerActionService>(fake);
            container.RegisterInstance<ITaskTrackerWindowHost>(fake);
            container.RegisterInstance<IBrowserService>(fake);
            container.RegisterInstance<IEventLogProvider>(fake);
            container.RegisterInstance<ISingleApplicationMutexService>(fake);
            return container;
        }
    }
}
