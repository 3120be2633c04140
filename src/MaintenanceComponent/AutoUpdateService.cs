/*
 * Keeps the installed application current through Squirrel's UpdateManager, both once at start-up
 * and on a repeating Rx timer. Initialize starts the timer on a new thread. Each tick and each
 * EnsureApplicationIsUpToDate call goes through CheckForVersionUpdate, which checks the company
 * and config settings and then takes an Interlocked gate, so only one update attempt from these
 * paths runs at a time. When a release is applied, pending data is synced, an event is pushed,
 * companion Aos processes in this session are killed and the application restarts. The timer
 * subscriptions are kept in a list that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Squirrel;
using Unity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class AutoUpdateService: IAutoUpdateService, IDisposable
    {
        private readonly ITaskWrapper _taskWrapper;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IConfigManager _configManager;
        private readonly ILoggingManager _loggingManager;
        private readonly IApplicationEventsService _applicationEventsService;
        private readonly ISingleApplicationMutexService _cydarelMutexService;
        private readonly IApplicationDateTimeService _applicationDateTimeService;

        /// <summary>
        /// Gate flag for CheckForVersionUpdate: 0 when free, 1 while an update attempt runs. It is
        /// read and written only through Interlocked, so the timer thread and a start-up call
        /// cannot both pass it.
        /// </summary>
        private int _isVersionUpdateInprogress;
        /// <summary>
        /// Timer subscriptions created by AutoUpdateServiceInternal; disposing them stops the
        /// periodic checks. DisposeAutoUpdateSubscribers disposes entries without removing them, so
        /// after the timer is set up again the list also holds disposed items.
        /// </summary>
        private readonly IList<IDisposable> _disposableAutoUpdateSubscriber = new List<IDisposable>();

        public AutoUpdateService(ITaskWrapper taskWrapper,
            IInMemoryDb inMemoryDb,
            IConfigManager configManager,
            IApplicationEventsService applicationEventsService,
            ILoggingManager loggingManager,
            ISingleApplicationMutexService cydarelMutexService,
            IApplicationDateTimeService applicationDateTimeService)
        {
            _taskWrapper = taskWrapper;
            _inMemoryDb = inMemoryDb;
            _configManager = configManager;
            _loggingManager = loggingManager;
            _cydarelMutexService = cydarelMutexService;
            _applicationEventsService = applicationEventsService;
            _applicationDateTimeService = applicationDateTimeService;
        }

        public void Initialize()
        {
            _loggingManager.Enter($"{nameof(AutoUpdateService)} {nameof(Initialize)}");
            // The timer setup runs on a separate thread through the task wrapper, so Initialize
            // returns at once without waiting for the first check.
            _taskWrapper.ExecuteFunctionInNewThread(nameof(Initialize), AutoUpdateServiceInternal);
            _loggingManager.Exit($"{nameof(AutoUpdateService)} {nameof(Initialize)}");
        }

        /// <summary>
        /// Runs one update check for start-up and awaits it. Any exception is logged here and never
        /// reaches the caller. It shares the gate with the timer, so if a timer check is already
        /// running, this call returns without updating.
        /// </summary>
        public async Task EnsureApplicationIsUpToDate()
        {
            try
            {
                _loggingManager.Enter($"{nameof(AutoUpdateService)} {nameof(EnsureApplicationIsUpToDate)}");
                _loggingManager.Info("Checking for latest version on application start");
                await CheckForVersionUpdate().ConfigureAwait(false);
                _loggingManager.Info("Checked for latest version on application start");
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
            finally
            {
                _loggingManager.Exit($"{nameof(AutoUpdateService)} {nameof(EnsureApplicationIsUpToDate)}");


            }
        }

        private void AutoUpdateServiceInternal()
        {
            Utilities.TryCatch(nameof(AutoUpdateServiceInternal), () =>
            {
                // A repeated Initialize would otherwise add a second timer; existing subscriptions
                // are disposed first, so only the newest one keeps firing.
                if (_disposableAutoUpdateSubscriber.Count > 0)
                {
                    _loggingManager.Info("Disposing old auto update subscribers to prevent duplication");
                    DisposeAutoUpdateSubscribers();
                }
                // Each interval tick becomes a deferred FromAsync check. Concat starts the next
                // one only after the previous one completes, so checks from this timer never
                // overlap. Ticks that arrive during a long update wait their turn instead of being
                // dropped.
                _disposableAutoUpdateSubscriber.Add(
                Observable
                .Interval(AppConstants.TimerConstants.VersionUpdateTimerSeconds)
                .Select(_ => Observable.FromAsync(async () =>
                {
                    await CheckForVersionUpdate().ConfigureAwait(false);
                }))
                .Concat()
                .Subscribe(_ =>
                {
                    // Called once per completed check, since FromAsync over a Task emits a single
                    // value when the task finishes.
                    _loggingManager.Info($"{nameof(AutoUpdateServiceInternal)} Subscription.");
                },
                exception =>
                {
                    // CheckForVersionUpdate catches its own exceptions, so this handler sees only
                    // errors raised outside it. An error here ends the subscription, and no
                    // further ticks are processed until Initialize runs again.
                    _loggingManager.Error(exception, nameof(AutoUpdateServiceInternal), nameof(AutoUpdateService));
                },
                () =>
                {
                    _loggingManager.Info($"{nameof(AutoUpdateServiceInternal)} rx has completed.");
                }));
            });
        }

        private async Task CheckForVersionUpdate()
        {
            try
            {
                _loggingManager.Enter($"{nameof(AutoUpdateService)} {nameof(CheckForVersionUpdate)}");
                bool byPassForceSync = false;
                // A device with no user context, or with a null or empty CompanyId, skips the
                // config flag and always attempts the update, with byPassForceSync set so no
                // ForceSync call is made.
                if (_inMemoryDb.UserContextAppEntity is null ||
                _inMemoryDb.UserContextAppEntity.CompanyId is null ||
                _inMemoryDb.UserContextAppEntity.CompanyId == Guid.Empty)
                {
                    byPassForceSync = true;
                    _loggingManager.Info("Company Id is not available for this device. so directly checking for auto updates");
                }
                else if(_inMemoryDb.TrackerConfigFromServer.TrackerSettings?.IsAutoUpdateEnable != true)
                {
                    _loggingManager.Debug("Auto Update blocked based on the IsAutoUpdateEnable condition from config");
                    return;
                }
         
                // CompareExchange writes 1 only if the flag is 0 and returns the previous value,
                // so exactly one caller sees 0 and proceeds. A caller that sees 1 skips the update
                // instead of waiting. For example, a timer tick that fires while the start-up
                // check is still downloading returns at once.
                if (Interlocked.CompareExchange(ref _isVersionUpdateInprogress, 1, 0) == 0)
                {
                    _loggingManager.Enter($"{nameof(CheckForVersionUpdate)}() -> Got Gate Lock");
                    try
                    {
                        await UpdateAppToLatestVersion(byPassForceSync)
                            .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // Update failures are logged with their message only and are not rethrown,
                        // so the timer subscription keeps running.
                        _loggingManager.Error("Failed to update tracker.. " + ex.Message);
                    }
                    finally
                    {
                        // The flag is reset in finally so that a failed update does not leave the
                        // gate closed and block every later check.
                        Interlocked.Exchange(ref _isVersionUpdateInprogress, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
            finally
            {
                _loggingManager.Exit($"{nameof(AutoUpdateService)} {nameof(CheckForVersionUpdate)}");
            }
        }

        private void DisposeAutoUpdateSubscribers()
        {
            _loggingManager.Enter($"{nameof(AutoUpdateService)} {nameof(DisposeAutoUpdateSubscribers)}()");

            try
            {
                // Disposing an Rx subscription stops its interval timer. The first exception ends
                // the loop and is logged.
                foreach (var disposableitem in _disposableAutoUpdateSubscriber)
                {
                    disposableitem.Dispose();
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex, nameof(DisposeAutoUpdateSubscribers), "ActivityTracker");
            }
            finally
            {
                _loggingManager.Exit($"{nameof(AutoUpdateService)} {nameof(DisposeAutoUpdateSubscribers)}()");
            }
        }

        /// <summary>
        /// Public, so it can also be called directly, outside the gate in CheckForVersionUpdate. It
        /// picks the update source from the user context by build type, optionally syncs, asks
        /// Squirrel to download and apply a release, and restarts when one is applied. Every
        /// exception is logged rather than thrown.
        /// </summary>
        public async Task UpdateAppToLatestVersion(bool byPassForceSync)
        {
            try
            {
                _loggingManager.Enter($"{nameof(UpdateAppToLatestVersion)}()");
                string baseTrackerPath = string.Empty;
                string processName = Process.GetCurrentProcess().ProcessName;
                // A process name starting with the silent installer name is treated as the silent
                // build and uses the silent update path.
                bool isSilentMode = processName!.StartsWith(AppConstants.SilentInstallerFileName, StringComparison.OrdinalIgnoreCase);
                _loggingManager.Info($"Auto update the agent where processName => {processName} and isSilentMode => {isSilentMode}");
                if (isSilentMode)
                {
                    baseTrackerPath = _inMemoryDb.UserContextAppEntity?.WindowsSilentAutoUpdatePath;
                }
                else
                {
                    baseTrackerPath = _inMemoryDb.UserContextAppEntity?.WindowsInteractiveAutoUpdatePath;
                }
                // A missing path becomes an empty string, so UpdateManager always receives a
                // non-null source.
                baseTrackerPath = baseTrackerPath ?? string.Empty;
                // The using block disposes the UpdateManager when no release is applied or when an
                // error occurs.
                using (var mgr = new UpdateManager(baseTrackerPath))
                {
                    try
                    {
                        _loggingManager.Info("Calling mgr.UpdateApp()");
                        // Pending data is pushed to the server before the install, and again with
                        // the update's event before the restart, so nothing is lost by the
                        // restart; a sync failure is logged and the update goes on.
                        if (!byPassForceSync)
                        {
                            try
                            {
                                await ApplicationUnityConfig.UnityContainer
                                    .Resolve<IDatabaseController>()
                                    .ForceSync(true)
                                    .ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                _loggingManager.Error(ex);
                            }
                        }
                        else
                        {
                            _loggingManager.Info("Bypassing force sync during version update");
                        }


                        // A non-null ReleaseEntry is taken to mean a release was applied and leads
                        // to the restart path. A null entry means there is nothing to restart.
                        ReleaseEntry releaseEntry = await mgr.UpdateApp().ConfigureAwait(false);
                        _loggingManager.Info("Called mgr.UpdateApp()");
                        if (releaseEntry != null)
                        {
                            // The event push and the second sync share one try, so a failure in
                            // either is logged and the restart still goes ahead.
                            try
                            {
                                // The event text carries whatever TrackerVersion the in-memory
                                // device context holds at this point, stamped with the
                                // application's current UTC time.
                                var currentUtcAppDate = _applicationDateTimeService.GetCurrentUtcDateTime();
                                _applicationEventsService.PushATrackerEvent(
                                $"CydaRel (v-{_inMemoryDb.DeviceContextAppEntity.TrackerVersion}) Updated to Latest Version", currentUtcAppDate);
                                if (!byPassForceSync)
                                {
                                    await ApplicationUnityConfig.UnityContainer
                                        .Resolve<IDatabaseController>()
                                        .ForceSync(true)
                                        .ConfigureAwait(false);
                                }
                            }
                            catch (Exception innerEx)
                            {
                                _loggingManager.Error("Error occurred at raise update event", innerEx);
                            }
                            _loggingManager.Info("Release entry details are " + releaseEntry);
                            _loggingManager.Info($"Restarting App via UpdateManager!!");
                            // The log is flushed before the restart so the lines above are written
                            // out before the process goes away.
                            _loggingManager.FlushLog();
                            try
                            {
                                // Companion Aos processes are stopped before this process
                                // restarts. A failure there is logged and the restart goes ahead
                                // anyway.
                                RestartTheAos();
                            }
                            catch(Exception ex)
                            {
                                _loggingManager.Error(ex);
                            }
                            // Squirrel's static RestartApp launches the updated application and
                            // ends the current process, so code after this point is not expected
                            // to run.
                            UpdateManager.RestartApp();
                        }
                        else
                        {
                            _loggingManager.Info("No release details found");
                        }

                    }
                    catch (Exception ex)
                    {
                        _loggingManager.Error(ex);
                    }
                }


                _loggingManager.Exit($"{nameof(UpdateAppToLatestVersion)}()");
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
        }

        /// <summary>
        /// Same flow as the other overload, except the update source is the given URL rather than a
        /// path chosen by build type. Like that overload, it does not go through the gate.
        /// </summary>
        public async Task UpdateAppToLatestVersion(string trackerNewUrl, bool byPassForceSync)
        {
            try
            {
                _loggingManager.Enter($"{nameof(UpdateAppToLatestVersion)}()");

                // trackerNewUrl is passed to UpdateManager as given; no null fallback is applied
                // here.
                using (var mgr = new UpdateManager(trackerNewUrl))
                {
                    try
                    {
                        _loggingManager.Info("Calling mgr.UpdateApp()");
                        if (!byPassForceSync)
                        {
                            try
                            {
                                await ApplicationUnityConfig.UnityContainer
                                    .Resolve<IDatabaseController>()
                                    .ForceSync(true)
                                    .ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                _loggingManager.Error(ex);
                            }
                        }
                        else
                        {
                            _loggingManager.Info("Bypassing force sync during version update");
                        }

                        ReleaseEntry releaseEntry = await mgr.UpdateApp().ConfigureAwait(false);
                        _loggingManager.Info("Called mgr.UpdateApp()");
                        if (releaseEntry != null)
                        {
                            try
                            {
                                var currentUtcAppDate = _applicationDateTimeService.GetCurrentUtcDateTime();
                                _applicationEventsService.PushATrackerEvent(
                                $"CydaRel (v-{_inMemoryDb.DeviceContextAppEntity.TrackerVersion}) Updated to Latest Version", currentUtcAppDate);
                                if (!byPassForceSync)
                                {
                                    await ApplicationUnityConfig.UnityContainer
                                        .Resolve<IDatabaseController>()
                                        .ForceSync(true)
                                        .ConfigureAwait(false);
                                }
                            }
                            catch (Exception innerEx)
                            {
                                _loggingManager.Error("Error occurred at raise update event", innerEx);
                            }
                            _loggingManager.Info("Release entry details are " + releaseEntry);
                            _loggingManager.Info($"Restarting App via UpdateManager!!");
                            _loggingManager.FlushLog();
                            try
                            {
                                RestartTheAos();
                            }
                            catch (Exception ex)
                            {
                                _loggingManager.Error(ex);
                            }
                            UpdateManager.RestartApp();
                        }
                        else
                        {
                            _loggingManager.Info("No release details found");
                        }

                    }
                    catch (Exception ex)
                    {
                        _loggingManager.Error(ex);
                    }
                }


                _loggingManager.Exit($"{nameof(UpdateAppToLatestVersion)}()");
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
        }

        /// <summary>
        /// Kills the Aos helper processes in the current Windows session, found under two names
        /// built from ProductModuleName. For example, a module name of X gives Aos.X and X.Aos. The
        /// current process is skipped, and each failed kill is logged and ignored.
        /// </summary>
        public void RestartTheAos()
        {
            _loggingManager.Enter($"{nameof(AutoUpdateService)} {nameof(RestartTheAos)}()");
            try
            {

                var applicationTitle = "Aos." + _configManager.ProductModuleName;
                var htmlApplicationName = _configManager.ProductModuleName + ".Aos";
                _loggingManager.Info("Started restarting Aos after updating to latest version.");
                // Only processes in this session are affected, so copies run by other signed-in
                // users on the same machine keep running.
                int currentSessionId = Process.GetCurrentProcess().SessionId;

                var myProcessesDesktops = Process.GetProcessesByName(applicationTitle);
                var myProcessesDtHtml = Process.GetProcessesByName(htmlApplicationName);
                var allProcesses = myProcessesDesktops.OfType<Process>().ToList();
                var allProcessesHtml = myProcessesDtHtml.OfType<Process>().ToList();
                allProcesses.AddRange(allProcessesHtml);
                // Processes are ordered by start time, so the oldest are killed first. Reading
                // StartTime or SessionId of a process that cannot be queried can throw; the outer
                // catch logs this, and the method ends before any kill.
                allProcesses = allProcesses.Where(x => x.SessionId == currentSessionId).OrderBy(x => x.StartTime).ToList();
                _loggingManager.Info($"{nameof(allProcesses)}.Count is {allProcesses.Count}");
                if (allProcesses.Count == 0)
                {
                    _loggingManager.Info("There are no processes running with name " + applicationTitle);
                    return;
                }
                foreach (var process in allProcesses)
                {
                    // Processes are compared by Id, so even if the current process runs under one
                    // of these names, the method never kills itself.
                    if (process.Id == Process.GetCurrentProcess().Id)
                    {
                        _loggingManager.Info($"Current Process and continuing.");
                        continue;
                    }

                    _loggingManager.Info($"Detected process {process.ProcessName} as running and attempting to kill it.");

                    try
                    {
                        // Kill is passed to Retry.Do with a 100 ms interval and a count of 5.
                        // Whatever Retry.Do finally throws is caught below and only logged.
                        Retry.Do(() =>
                        process.Kill(),
                        TimeSpan.FromMilliseconds(100), 5);
                        _loggingManager.Info($"Detected and Killed process {process.ProcessName}.");
                    }
                    catch (Exception ex)
                    {
                        _loggingManager.Info("Failed to kill process with name  " + process.ProcessName + " and error is " + ex.Message);
                        //Ignore kill exception
                    }
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error occurred at restarting aos after updating the main application", ex);
            }
            finally
            {
                _loggingManager.Exit(nameof(AutoUpdateService) + " " + nameof(RestartTheAos) + "()");
            }
        }

        #region Dispose Pattern
        protected virtual void Dispose(bool disposing)
        {
            _loggingManager.Enter($"{nameof(AutoUpdateService)} {nameof(Dispose)}");

            // disposing is true only on the call from Dispose(), and the subscriptions are
            // released only on that path.
            if (disposing)
            {
                DisposeAutoUpdateSubscribers();
            }

            _loggingManager.Exit($"{nameof(AutoUpdateService)} {nameof(Dispose)}");
        }

        public void Dispose()
        {
            _loggingManager.Enter($"{nameof(AutoUpdateService)} {nameof(Dispose)}()");

            Dispose(true);
            // Finalization is suppressed because the subscriptions have already been released on
            // this path.
            GC.SuppressFinalize(this);

            _loggingManager.Exit($"{nameof(AutoUpdateService)} {nameof(Dispose)}()");
        }
        #endregion
    }
}
