/*
 * Starts the application in order: the saved user and device contexts are loaded into the
 * in-memory database, the services that run for the whole program are resolved from the Unity
 * container and initialized, the main window is built on the UI thread, and the first screen is
 * chosen from the saved login and a server call. The user context has to be loaded before the
 * start screen is chosen, because IsUserLoggedIn reads it. Most steps run through
 * Utilities.TryCatch with a description of the step. An update check comes last, after the first
 * screen is shown.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Models;
using Unity;

namespace CydaRel.Tracker.Core.ApplicationComponent
{
    /// <summary>
    /// Brings the application up: the saved contexts, the services that run for the life of the
    /// program, the main window and its first screen.
    /// </summary>
    public class ApplicationController : IApplicationController
    {
        private readonly IUnityContainer _unityContainer;
        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITaskWrapper _taskWrapper;
        private readonly IUserContextRegistryService _userContextRegistryService;
        private readonly IDeviceContextService _deviceContextService;
        private readonly IApplicationRegistryService _applicationRegistryService;
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITrackerServerClient _trackerServerClient;

        public ApplicationController(IUnityContainer unityContainer,
            ILoggingManager loggingManager,
            IInMemoryDb inMemoryDb,
            ITaskWrapper taskWrapper,
            IUserContextRegistryService userContextRegistryService,
            IDeviceContextService deviceContextService,
            IApplicationRegistryService applicationRegistryService,
            ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITrackerServerClient trackerServerClient)
        {
            _trackerServerClient = trackerServerClient;
            _unityContainer = unityContainer;
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _taskWrapper = taskWrapper;
            _userContextRegistryService = userContextRegistryService;
            _deviceContextService = deviceContextService;
            _applicationRegistryService = applicationRegistryService;
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
        }

        public async Task Initialize()
        {
            _loggingManager.Enter(nameof(Initialize), nameof(ApplicationController));

            #region Saved contexts

            Utilities.TryCatch("Loading the saved user context", () =>
            {
                // A missing saved context becomes an empty one, so later reads of
                // UserContextAppEntity find an object; with no UserId it leads to the login
                // screen.
                _inMemoryDb.UserContextAppEntity = _userContextRegistryService.GetUserContextFromRegistry() ?? new UserContextAppEntity();
            });

            Utilities.TryCatch("Loading the device context", _deviceContextService.FillDeviceContext);

            // The application runs now: an earlier exit by choice is over.
            Utilities.TryCatch("Reading the exit and restart flags", () =>
            {
                _loggingManager.Info($"Started after a restart by the keep-alive helper: {_applicationRegistryService.IsAosRestartedStatusExistsInTheRegistry()}");
                _applicationRegistryService.SaveUserExitedByChoiceInTheRegistry(false);
            });

            #endregion

            #region Services for the life of the program

            // The screen lock handler and activity observer start before the tracking engine,
            // which subscribes to the observer's UserActivityDetected event and to database
            // property changes such as IsScreenLocked.
            Utilities.TryCatch("Starting the screen lock handler", () => _unityContainer.Resolve<IScreenLockHandler>().initialize());
            Utilities.TryCatch("Starting the user activity observer", () => _unityContainer.Resolve<IUserLastActiveOnTrackingObservable>().Initialize());
            Utilities.TryCatch("Starting the auto update", () => _unityContainer.Resolve<IAutoUpdateService>().Initialize());
            Utilities.TryCatch("Starting the tracking engine", () => _unityContainer.Resolve<ITrackingService>().Initialize());
            Utilities.TryCatch("Starting the activity monitor", () => _unityContainer.Resolve<IActivityMonitorService>().Initialize());

            #endregion

            // The window is a UI object: it is built and shown on the UI thread.
            _taskWrapper.ExecuteFunctionInUiThread("Showing the main window", () =>
            {
                var trackerInteractiveControl = _unityContainer.Resolve<ITrackerInteractiveControl>();
                trackerInteractiveControl.Initialize();
                trackerInteractiveControl.BringToForeground();

                // The status dot of the taskbar and tray icons follows the tracking.
                ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) =>
                {
                    // TrackingInProgress is set inside queued tracking commands, which need not
                    // run on the UI thread, so the icon update is sent back to it.
                    if (e.PropertyName == nameof(IInMemoryDb.TrackingInProgress))
                    {
                        _taskWrapper.ExecuteFunctionInUiThread("Updating the status icons", () =>
                        {
                            trackerInteractiveControl.CydaRelStatusIcon();
                            trackerInteractiveControl.TrayIconStatus();
                        });
                    }
                };
            });

            // The update check below waits until the first screen has been chosen and shown.
            _trackerInteractiveViewModel.ShowScreen(await StartScreenAsync().ConfigureAwait(false));
            await Utilities.TryCatchFunc("Checking for an update", () => _unityContainer.Resolve<IAutoUpdateService>().EnsureApplicationIsUpToDate(), Task.CompletedTask).ConfigureAwait(false);
            _loggingManager.Exit(nameof(Initialize), nameof(ApplicationController));
        }

        /// <summary>
        /// The tracker for a saved user whose token the server still takes, with its fresh
        /// configuration; else the login screen. Out of reach, the tracker waits behind the
        /// connection notice.
        /// </summary>
        private async Task<TrackerScreenEnum> StartScreenAsync()
        {
            // Without a saved logged-in user no server call is made.
            if (!IsUserLoggedIn())
            {
                return TrackerScreenEnum.Login;
            }

            try
            {
                // Loading the configuration with the saved token also tests whether the server
                // still accepts it.
                await _trackerServerClient.LoadTrackerConfigAsync().ConfigureAwait(false);
            }
            catch (ServerException exception) when (exception.IsUnauthorized)
            {
                _loggingManager.Info("The saved token was refused: the user logs in again.");
                return TrackerScreenEnum.Login;
            }
            catch (Exception exception)
            {
                // Any other failure still opens the tracker, with the connection alert shown.
                _loggingManager.Error(exception, nameof(StartScreenAsync), nameof(ApplicationController));
                _trackerInteractiveViewModel.IsInternetAlertVisible = true;
            }

            return TrackerScreenEnum.Tracker;
        }

        /// <summary>A saved user who did not log out, with the token the server gave.</summary>
        private bool IsUserLoggedIn()
        {
            var userContext = _inMemoryDb.UserContextAppEntity;
            // All three must hold: a saved user with a token who logged out still goes to the
            // login screen.
            return userContext.UserId.HasValue
                   && !string.IsNullOrWhiteSpace(userContext.BearerToken)
                   && !userContext.IsUserLoggedOut;
        }
    }
}
