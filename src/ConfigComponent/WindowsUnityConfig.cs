/*
 * Fills the shared container held by ApplicationUnityConfig with the Windows side of the
 * application and returns it. SetUpUnity first adds a config manager and an initialised logger as
 * instances, then lets the Core register its types, then adds the Windows services and the views.
 * The silent-installer flag changes only which interactive control is registered. Several view
 * interfaces have an unnamed registration and one named TaskTrackerViewName, so resolving without
 * a name gives the first view and resolving with that name gives the Task Tracker view.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Windows.ActivityComponent;
using CydaRel.Tracker.Windows.Common;
using CydaRel.Tracker.Windows.MaintenanceComponent;
using CydaRel.Tracker.Windows.ViewComponent.Views;
using CydaRel.Tracker.Windows.ViewComponent.Views.SilentStubs;
using CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker;
using CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Overlays;
using CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Pages;
using Unity;

namespace CydaRel.Tracker.Windows.ConfigComponent
{
    /// <summary>
    /// Builds the application's one container (ApplicationUnityConfig.UnityContainer): the Core
    /// half, then the Windows implementations and the views, every one a singleton.
    /// </summary>
    public class WindowsUnityConfig
    {
        /// <summary>The name of the Task Tracker view where a view interface has a legacy view too.</summary>
        public const string TaskTrackerViewName = "TaskTracker";

        /// <summary>
        /// The class has no fields; this instance only gives callers a place to call SetUpUnity.
        /// </summary>
        public static WindowsUnityConfig Instance { get; } = new WindowsUnityConfig();

        public IUnityContainer SetUpUnity(bool isSilentInstallerBuild)
        {
            // The container is static, so everything registered here is also seen by code that
            // resolves through ApplicationUnityConfig directly, such as the status-dot drawing in
            // CydaRelView.
            var container = ApplicationUnityConfig.UnityContainer;

            // The same settings and log file as the ones App built for itself.
            IConfigManager configManager = new WindowsConfigManager();
            // Initialize runs before the logger is registered, so every resolver gets a logger
            // whose file is already open; a logger used before Initialize would drop its lines.
            ILoggingManager loggingManager = new WindowsLoggingManager();
            loggingManager.Initialize(configManager);
            // The locals are typed as the interfaces, so the generic RegisterInstance registers
            // them under IConfigManager and ILoggingManager rather than under the concrete
            // classes, and every resolve returns these same objects.
            container.RegisterInstance(configManager);
            container.RegisterInstance(loggingManager);

            // Order matters: in Unity a later registration of the same type and name replaces an
            // earlier one, so if the Core registers any interface also registered below, the
            // Windows registration is the one resolved.
            ApplicationUnityConfig.RegisterTypes(container);

            #region Windows services

            container.RegisterSingleton<ITaskWrapper, WindowsTaskWrapper>();
            // No lifetime is given, so the factory runs on every resolve, but it returns the
            // singleton ITaskWrapper each time; the cast throws at resolve time unless that object
            // also implements IPriorityTaskWrapper.
            container.RegisterFactory<IPriorityTaskWrapper>(c => (IPriorityTaskWrapper)c.Resolve<ITaskWrapper>());
            container.RegisterSingleton<IScreenLockHandler, WindowsScreenLockHandler>();
            container.RegisterSingleton<IUserLastActiveOnTrackingObservable, WindowsUserLastActiveOnTrackingObservable>();
            container.RegisterSingleton<IPowerActionService, WindowsPowerActionService>();
            container.RegisterSingleton<IAutoUpdateService, AutoUpdateService>();
            container.RegisterSingleton<IEventLogProvider, WindowsEventLogProvider>();
            container.RegisterSingleton<IBrowserService, BrowserService>();
            container.RegisterSingleton<ICydaRelUninstallService, CydaRelUninstallService>();
            container.RegisterSingleton<IApplicationRegistryService, ApplicationRegistryService>();
            container.RegisterSingleton<ISingleApplicationMutexService, SingleApplicationMutexService>();
            container.RegisterSingleton<IDeviceDetailsService, DeviceDetailsService>();
            container.RegisterSingleton<IUserContextRegistryService, UserContextRegistryService>();
            container.RegisterSingleton<ISilentModeHelper, WindowsSilentModeHelper>();
            container.RegisterSingleton<IApplicationShutdownService, WindowsApplicationShutdownService>();
            container.RegisterSingleton<ITaskTrackerWindowHost, TaskTrackerWindowHostAdapter>();

            #endregion

            #region Views

            // Only this registration depends on the silent-installer build; every other view is
            // registered in both cases.
            if (isSilentInstallerBuild)
            {
                container.RegisterSingleton<ITrackerInteractiveControl, SilentTrackerInteractiveControl>();
            }
            else
            {
                container.RegisterSingleton<ITrackerInteractiveControl, TrackerInteractiveControl>();
            }

            // Registered by its concrete type, so it is resolved as TaskTrackerWindow itself;
            // being a singleton, its constructor, which wires events and shows or hides the
            // window, runs only on the first resolve.
            container.RegisterSingleton<TaskTrackerWindow>();
            container.RegisterSingleton<ILoginView, LoginView>();
            container.RegisterSingleton<IForgotPasswordControl, ForgotPasswordControl>();
            container.RegisterSingleton<IEmployeeCodeViewControl, EmployeeCodeViewControl>();
            container.RegisterSingleton<ITrackerOptionsControl, TrackerOptionsControl>();
            container.RegisterSingleton<ITrackerUsageViewControl, TrackerUsageViewControl>();
            container.RegisterSingleton<IReadonlyDisplayControl, ReadonlyDisplayControl>();
            container.RegisterSingleton<IPauseOrResumeControl, PauseOrResumeControl>();
            container.RegisterSingleton<IIdleTimeConfirmationControl, IdleTimeConfirmationControl>();
            container.RegisterSingleton<IIdleTimeSplittingControl, IdleTimeSplittingControl>();
            container.RegisterSingleton<IHalfIdleTimeControl, HalfIdleTimeControl>();
            container.RegisterSingleton<IInternetAlertControl, InternetAlertControl>();
            container.RegisterSingleton<IUserNotificationControl, UserNotificationControl>();
            container.RegisterSingleton<ICydaRelSyncControl, CydaRelSyncControl>();
            container.RegisterSingleton<ISplashControl, SplashControl>();
            // Two implementations share this interface: resolving without a name gives the Play
            // Store popup, and the App Store popup is reached only by resolving with the name
            // AppStoreLinkPopupControl.
            container.RegisterSingleton<IPlayStoreLinkPopUpControl, PlayStoreLinkPopupControl>();
            container.RegisterSingleton<IPlayStoreLinkPopUpControl, AppStoreLinkPopupControl>(nameof(AppStoreLinkPopupControl));
            container.RegisterSingleton<IBreakOptionsControl, BreakOptionsControl>();
            // From here on each pair is an unnamed view plus a Task Tracker view named
            // TaskTrackerViewName; a caller picks one only by the name it resolves with.
            container.RegisterSingleton<IBreakOptionsControl, TaskBasedBreakOptionsControl>(TaskTrackerViewName);
            container.RegisterSingleton<IAppSummaryViewControl, AppSummaryViewControl>();
            container.RegisterSingleton<IAppSummaryViewControl, TaskTrackerAppSummaryControl>(TaskTrackerViewName);
            container.RegisterSingleton<IMoreOptionsControl, MoreOptionsControl>();
            container.RegisterSingleton<IMoreOptionsControl, TaskTrackerMoreOptionsControl>(TaskTrackerViewName);
            container.RegisterSingleton<IMyActivityControl, MyActivityControl>();
            container.RegisterSingleton<IMyActivityControl, TaskTrackerMyActivityControl>(TaskTrackerViewName);
            container.RegisterSingleton<ITimeSummaryControl, TimeSummaryControl>();
            container.RegisterSingleton<ITimeSummaryControl, TaskTrackerTimeSummaryControl>(TaskTrackerViewName);
            container.RegisterSingleton<ITimeEventsControl, TimeEventsControl>();
            // Like the pairs above, the work-hours settings control has an unnamed and a
            // TaskTrackerViewName registration.
            container.RegisterSingleton<IWorkingHoursSettingsControl, WorkingHoursSettingsControl>();
            container.RegisterSingleton<IWorkingHoursSettingsControl, TaskTrackerWorkingHoursControl>(TaskTrackerViewName);

            #endregion

            return container;
        }
    }
}
