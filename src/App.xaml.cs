/*
 * Bootstraps the WPF application and ties its exit paths to one shared service. The constructor
 * sets up logging, builds the Unity container and resolves the day activity summary service.
 * OnStartup then attaches the global exception, session-end and window-close handlers.
 * OnApplicationStartup initializes the single-instance service and the application controller, and
 * also the Task Tracker shell unless the build is a silent installer. Normal exit, every
 * unhandled-exception hook and session end all call CrashSync on that service, so each depends on
 * the constructor having resolved it.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Unity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using CydaRel.Tracker.Windows.ConfigComponent;
using CydaRel.Tracker.Windows.Common;

namespace CydaRel.Tracker.Windows
{
    public partial class App : Application
    {
        /// <summary>
        /// Created first in the constructor so that every later failure, including container setup,
        /// has somewhere to be logged.
        /// </summary>
        private readonly ILoggingManager _loggingManager;
        private readonly Unity.IUnityContainer _unityContainer;
        /// <summary>
        /// Resolved once in the constructor and used by every CrashSync call in the exit and crash
        /// handlers.
        /// </summary>
        private IDayActivitySummaryService _dayActivitySummaryService;

        public App()
        {
            _loggingManager = new WindowsLoggingManager();
            IConfigManager windowsConfigManager = new WindowsConfigManager();
            // The config manager is handed to the logger before any message is written, so the
            // banner below goes through the configured logger.
            _loggingManager.Initialize(windowsConfigManager);

            _loggingManager.Info("*****************************************");
            _loggingManager.Info("*****************************************");
            _loggingManager.Info("*****************************************");
            _loggingManager.Info("*****************************************");
            _loggingManager.Info("************** STARTED ******************");
            _loggingManager.Info("*****************************************");
            _loggingManager.Info("*****************************************");
            _loggingManager.Info("*****************************************");
            _loggingManager.Info("*****************************************");
            try
            {
                // The module name is lower-cased before the substring test against the
                // silent-installer constant.
                bool isSilentInstallerBuild = windowsConfigManager.ProductModuleName.ToLower()
                    .Contains(AppConstants.SilentInstallerFileName);
                // Stored because OnApplicationStartup reads it later to skip the Task Tracker
                // shell.
                _isSilentInstallerBuild = isSilentInstallerBuild;

                // The silent flag is passed into container setup, so the registrations can differ
                // between the two build kinds.
                _unityContainer = WindowsUnityConfig.Instance.SetUpUnity(isSilentInstallerBuild);
                Utilities.TryCatch(nameof(App) + " Constructor", () =>
                {
                    // Resolves the named "MainQueue" command manager so the container creates it
                    // at construction time; the returned instance is not kept here.
                    _unityContainer.Resolve<ICydaRelCommandManager>("MainQueue");

                    _dayActivitySummaryService =
                        _unityContainer.Resolve<IDayActivitySummaryService>();

                    _loggingManager.Info("Base initializations done.");
                    try
                    {
                        // Wrapped in its own try so a XAML load failure is logged with a specific
                        // message, separately from container failures.
                        InitializeComponent();
                    }
                    catch (Exception exception)
                    {
                        _loggingManager.Error("Failure initializing the base component", exception);
                    }
                });
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
        }

        /// <summary>
        /// Readonly, so it can only be set in the constructor; it stays false if the constructor's
        /// try block fails before the assignment.
        /// </summary>
        private readonly bool _isSilentInstallerBuild;
        protected override void OnStartup(StartupEventArgs e)
        {
            Utilities.TryCatch(nameof(OnStartup), () =>
            {
                _loggingManager.Info("NO Arguments" + Process.GetCurrentProcess().MainModule?.FileName);
                // Both this handler and the one below listen for dispatcher exceptions; each logs
                // with its own prefix and syncs with its own label.
                Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                Current.SessionEnding +=
                    Current_SessionEnding; // Event fires when the user session is ending (Logoff/Shutdown)

                // Activated fires each time the application regains focus, so every window open at
                // that moment is visited and given the Closed handler.
                Current.Activated += (s, args) =>
                {
                    foreach (var window in Current.Windows)
                    {
                        if (window is not Window w)
                        {
                            continue;
                        }

                        // clean previous handler and attach again
                        w.Closed -= Window_Closed;
                        // Without the removal above, every later activation would add one more
                        // Closed handler to the same window.
                        w.Closed += Window_Closed;
                    }
                };

                // base.OnStartup raises the Startup event, so all handlers above are in place
                // before any Startup subscriber runs.
                base.OnStartup(e);
            });
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            Utilities.TryCatch(nameof(Window_Closed), () =>
            {
                if (sender is Window window)
                {
                    // Clearing DataContext drops the closed window's bindings to its view model.
                    window.DataContext = null;
                }
            });
        }

        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            Utilities.TryCatch("Single-instance check", () =>
            {
                // The single-instance check runs before any other startup work.
                _unityContainer.Resolve<ISingleApplicationMutexService>().Initialize();
            });

            // The application controller is initialized on its own thread and not waited for here,
            // so the shell bootstrap below goes ahead in parallel.
            _unityContainer.Resolve<ITaskWrapper>().ExecuteAsyncFunctionInNewThread(
                "Application Startup Event - Application Controller Thread",
                async () => await _unityContainer.Resolve<IApplicationController>().Initialize().ConfigureAwait(false));

            // A silent installer build has no Task Tracker shell.
            if (_isSilentInstallerBuild)
            {
                _loggingManager.Info("[TaskTracker] Silent installer build detected. Skipping Task Tracker shell " +
                                     "bootstrap - agent runs as a silent Time Tracker agent.");
                // Returning here leaves the Task Tracker service, idle coordinator and window
                // unresolved for the whole run.
                return;
            }

            Utilities.TryCatch("TaskTracker bootstrap", () =>
            {
                var taskTrackerService = _unityContainer.Resolve<ITaskTrackerService>();
                taskTrackerService.Initialize();

                // Multi-desktop setup and the startup conflict check exist only on the concrete
                // TaskTrackerService, so they run only when the resolved service is that type.
                if (taskTrackerService is TaskTrackerService concreteTaskTracker)
                {
                    var hubClient = _unityContainer.Resolve<IEttTimerHubClient>();
                    concreteTaskTracker.InitializeMultiDesktop(hubClient);
                    // Started without waiting for its result.
                    concreteTaskTracker.CheckConflictAtStartupAsync();
                }

                _unityContainer.Resolve<ITaskTrackerIdleCoordinator>().Initialize();

                // Set before the window is queued, so the flag is already true when the window is
                // created.
                TrackerInteractiveViewModel.IsTaskTrackerShellActive = true;

                // BeginInvoke queues window creation on the dispatcher, so it runs after this
                // startup handler returns.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Resolving the window from the container is the only step; the instance is
                    // not kept.
                    _unityContainer.Resolve<Tracker.Windows.ViewComponent.Views.TaskTracker.TaskTrackerWindow>();
                }));
            });
        }

        protected override void OnExit(ExitEventArgs exitEventArgs)
        {
            Utilities.TryCatch(nameof(OnExit), () =>
            {
                // Each CrashSync call passes a label naming its trigger: exit, crash type, logoff
                // or shutdown. It is waited for: the process ends once OnExit returns.
                _dayActivitySummaryService.CrashSync("Exit").Wait();
            });
        }

        private void TaskScheduler_UnobservedTaskException(object sender,
            UnobservedTaskExceptionEventArgs e)
        {
            // Logged outside TryCatch, so the entry is written before the sync is attempted.
            _loggingManager.Error("TaskScheduler_UnobservedTaskException - On Exit of Application...", e.Exception);
            Utilities.TryCatch(nameof(TaskScheduler_UnobservedTaskException), async () =>
            {
                await _dayActivitySummaryService.CrashSync("TaskScheduler_UnobservedTaskException")
                    .ConfigureAwait(false);
            });
        }

        private void Current_SessionEnding(object sender, SessionEndingCancelEventArgs sessionEndingCancelEventArgs)
        {
            Utilities.TryCatch(nameof(Current_SessionEnding), async () =>
            {
                _loggingManager.Info("Current_SessionEnding - On Exit of Application...");
                // The in-memory database supplies the current user's first name for the log line.
                var localDb = _unityContainer.Resolve<IInMemoryDb>();
                // Help identify who turned off the computer
                switch (sessionEndingCancelEventArgs.ReasonSessionEnding)
                {
                    case ReasonSessionEnding.Logoff:
                        // Logoff and Shutdown are the two reasons WPF reports; each gets its own
                        // log line and CrashSync label.
                        _loggingManager.Info("User " + localDb.UserContextAppEntity.FirstName + " Logged off the computer");
                        await _dayActivitySummaryService.CrashSync("System Logged off").ConfigureAwait(false);
                        break;
                    case ReasonSessionEnding.Shutdown:
                        _loggingManager.Info("User " + localDb.UserContextAppEntity.FirstName + " Shut down the machine");
                        await _dayActivitySummaryService.CrashSync("System Shutdown").ConfigureAwait(false);
                        break;
                }
            });
        }

        private void Current_DispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs dispatcherUnhandledExceptionEventArgs)
        {
            // Logged before TryCatch runs, so the exception is recorded even if the sync that
            // follows does not complete.
            _loggingManager.Error("Current_DispatcherUnhandledException - On Exit of Application...",
                dispatcherUnhandledExceptionEventArgs.Exception);
            Utilities.TryCatch(nameof(Current_DispatcherUnhandledException), async () =>
            {
                // WPF reads Handled when the handler returns, so it is set before the first await.
                dispatcherUnhandledExceptionEventArgs.Handled = true;
                await _dayActivitySummaryService.CrashSync("Dispatcher Unhandled Exception")
                    .ConfigureAwait(false);
            });
        }

        private void App_DispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs dispatcherUnhandledExceptionEventArgs)
        {
            _loggingManager.Error("App_DispatcherUnhandledException - On Exit of Application...",
                dispatcherUnhandledExceptionEventArgs.Exception);
            Utilities.TryCatch(nameof(App_DispatcherUnhandledException), async () =>
            {
                // WPF reads Handled when the handler returns, so it is set before the first await.
                dispatcherUnhandledExceptionEventArgs.Handled = true;
                await _dayActivitySummaryService.CrashSync("App Unhandled Exception")
                    .ConfigureAwait(false);
            });
        }

        private void CurrentDomain_UnhandledException(object sender,
            UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject is concatenated into the message rather than passed as an exception
            // argument, so its string form is what is logged.
            _loggingManager.Error("CurrentDomain_UnhandledException - On Exit of Application..." +
                                  unhandledExceptionEventArgs?.ExceptionObject);
            // Waited for: the runtime ends the process once this handler returns.
            Utilities.TryCatch(nameof(CurrentDomain_UnhandledException), () =>
            {
                _dayActivitySummaryService.CrashSync("Domain Unhandled Exception").Wait();
            });
        }

        private void OnApplicationSessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            Utilities.TryCatch(nameof(OnApplicationSessionEnding), async () =>
            {
                // Logs the reason WPF reports before syncing under a single label, whatever that
                // reason is.
                _loggingManager.Info($"Session Ending Due to {e.ReasonSessionEnding}");
                await _dayActivitySummaryService.CrashSync("Application Session Finished").ConfigureAwait(false);
            });
        }
    }
}
