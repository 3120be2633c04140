/*
 * Holds the application's single Unity container and adds the Core registrations to it. Every type
 * is registered as a singleton, so each interface resolves to one shared instance for the life of
 * the container. Unity builds each type on its first resolve and injects its constructor
 * dependencies from the same container. Registering only records mappings, so the order here does
 * not matter. However, every dependency, including the host's logger and config, must be
 * registered before the first Resolve that needs it.
 */
using CydaRel.Tracker.Core.ActivityComponent;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ApplicationCommands;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ConfigComponent;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Services;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using Unity;

namespace CydaRel.Tracker.Core
{
    /// <summary>
    /// The one container of the application. The Windows start-up registers everything into it,
    /// and the views, converters and formatters that the container does not build resolve from it.
    /// </summary>
    public static class ApplicationUnityConfig
    {
        /// <summary>
        /// Created once, when the class is first used. The property is static and getter-only, so
        /// every caller shares this instance and none can replace it.
        /// </summary>
        public static IUnityContainer UnityContainer { get; } = new UnityContainer();

        /// <summary>
        /// The Core half of the registrations, every one a singleton. The logger, the config and
        /// the Windows implementations of the Core interfaces are the host's half.
        /// </summary>
        public static void RegisterTypes(IUnityContainer container)
        {
            // Built here rather than by the container, so that one object can be registered under
            // two keys.
            var inMemoryDb = new InMemoryDb();
            container.RegisterInstance(inMemoryDb);
            // The same instance is registered as the concrete InMemoryDb and as IInMemoryDb, so
            // both resolve to one object: what one consumer writes, another reads.
            container.RegisterInstance<IInMemoryDb>(inMemoryDb);

            #region Services

            container.RegisterSingleton<IIoWrapper, IoWrapper>();
            container.RegisterSingleton<INativeEnvironmentWrapper, NativeEnvironmentWrapper>();
            container.RegisterSingleton<ICydaRelDerivedConstantsProvider, CydaRelDerivedConstantsProvider>();
            container.RegisterSingleton<IApplicationDateTimeService, ApplicationDateTimeService>();
            container.RegisterSingleton<ITrackerServerClient, TrackerServerClient>();
            // Registered under the name MainQueue, so it resolves only by that name. A plain
            // Resolve of ICydaRelCommandManager finds no unnamed mapping, and Unity cannot build
            // an interface on its own.
            container.RegisterSingleton<ICydaRelCommandManager, CydaRelCommandManager>("MainQueue");
            container.RegisterSingleton<IApplicationController, ApplicationController>();
            container.RegisterSingleton<IDayActivitySummaryService, DayActivitySummaryService>();
            container.RegisterSingleton<IApplicationEventsService, ApplicationEventsService>();
            container.RegisterSingleton<IDatabaseController, DatabaseController>();
            container.RegisterSingleton<ITrackingService, TrackingService>();
            container.RegisterSingleton<IActivityMonitorService, ActivityMonitorService>();
            container.RegisterSingleton<ITaskTrackerService, TaskTrackerService>();
            container.RegisterSingleton<ITaskTrackerIdleCoordinator, TaskTrackerIdleCoordinator>();
            container.RegisterSingleton<IEttTimerHubClient, EttTimerHubClient>();
            container.RegisterSingleton<IMultiDesktopConflictUiState, MultiDesktopConflictUiState>();
            container.RegisterSingleton<IHybridWorkService, HybridWorkService>();
            container.RegisterSingleton<IDeviceContextService, DeviceContextService>();

            #endregion

            #region View models

            // View models are singletons too, so a view that is resolved again binds to the same
            // state it left.
            container.RegisterSingleton<ITrackerInteractiveViewModel, TrackerInteractiveViewModel>();
            container.RegisterSingleton<ITrackingRepresentationViewModel, TrackingRepresentationViewModel>();
            container.RegisterSingleton<ILoginViewModel, LoginViewModel>();
            container.RegisterSingleton<IForgotPasswordViewModel, ForgotPasswordViewModel>();
            container.RegisterSingleton<IEmployeeCodeViewModel, EmployeeCodeViewModel>();
            container.RegisterSingleton<ITrackerUsageViewModel, TrackerUsageViewModel>();
            container.RegisterSingleton<IDayActivitySummaryViewModel, DayActivitySummaryViewModel>();
            container.RegisterSingleton<IAppSummaryViewModel, AppSummaryViewModel>();
            container.RegisterSingleton<ITimeEventsViewModel, TimeEventsViewModel>();
            container.RegisterSingleton<IWorkingHoursViewModel, WorkingHoursViewModel>();
            container.RegisterSingleton<IMyActivityViewModel, MyActivityViewModel>();
            container.RegisterSingleton<IIdleTimeConfirmationViewModel, IdleTimeConfirmationViewModel>();
            container.RegisterSingleton<IHalfIdleTimeViewModel, HalfIdleTimeViewModel>();
            container.RegisterSingleton<IUserNotificationViewModel, UserNotificationViewModel>();
            container.RegisterSingleton<IPlayStoreViewModel, PlayStoreViewModel>();
            container.RegisterSingleton<ICydaRelSyncViewModel, CydaRelSyncViewModel>();
            container.RegisterSingleton<IWorkTimeMatrixActionViewModel, WorkTimeMatrixActionViewModel>();
            container.RegisterSingleton<IUserBreaksViewModel, UserBreaksViewModel>();
            container.RegisterSingleton<IWelcomeControlViewModel, WelcomeControlViewModel>();
            // The concrete class holds the singleton lifetime; the interface is not mapped to it
            // directly.
            container.RegisterSingleton<HybridWorkViewModel>();
            // The factory has no lifetime of its own and runs on each resolve, but it returns the
            // singleton, so IHybridWorkViewModel and HybridWorkViewModel give the same object.
            container.RegisterFactory<IHybridWorkViewModel>(c => c.Resolve<HybridWorkViewModel>());
            container.RegisterSingleton<ITaskTrackerViewModel, TaskTrackerViewModel>();
            container.RegisterSingleton<ITaskTrackerSideMenuViewModel, TaskTrackerSideMenuViewModel>();

            #endregion
        }
    }
}
