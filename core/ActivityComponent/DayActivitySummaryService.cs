/*
 * Handles the two ways the application winds down: CrashSync for a named trigger, and ExitSync for
 * the user's own exit. Each stops tracking where needed and writes a changed user context to the
 * registry. Each then forces a database sync and flushes the log before asking the shutdown
 * service to end the process. Both share SavePendingAsync, which a semaphore keeps to one run at a
 * time. The in-memory database's IsExitInProgress flag links the two paths: ExitSync sets it, so a
 * crash sync that fires during an exit also stops tracking and shuts down. RefreshViewsAsync
 * separately reloads the page on show.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ActivityComponent
{
    /// <summary>
    /// The day's records at the application's edges: the sync before exit or crash, and the
    /// refresh of the views.
    /// </summary>
    public class DayActivitySummaryService : IDayActivitySummaryService
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationRegistryService _applicationRegistryService;
        private readonly IUserContextRegistryService _userContextRegistryService;
        private readonly IApplicationShutdownService _applicationShutdownService;
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITrackingRepresentationViewModel _trackingRepresentationViewModel;
        private readonly ITrackingService _trackingService;
        private readonly IDatabaseController _databaseController;

        /// <summary>Several crash handlers may fire at once: one save runs at a time.</summary>
        private readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only stores its dependencies; nothing runs until one of the sync methods is called.
        /// </summary>
        public DayActivitySummaryService(ILoggingManager loggingManager,
            IInMemoryDb inMemoryDb,
            IApplicationRegistryService applicationRegistryService,
            IUserContextRegistryService userContextRegistryService,
            IApplicationShutdownService applicationShutdownService,
            ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITrackingRepresentationViewModel trackingRepresentationViewModel,
            ITrackingService trackingService,
            IDatabaseController databaseController)
        {
            _trackingRepresentationViewModel = trackingRepresentationViewModel;
            _trackingService = trackingService;
            _databaseController = databaseController;
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _applicationRegistryService = applicationRegistryService;
            _userContextRegistryService = userContextRegistryService;
            _applicationShutdownService = applicationShutdownService;
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
        }

        /// <summary>
        /// Syncs what is pending because the application may be going away; never throws. When the
        /// user is closing the application, tracking stops first and the application then ends.
        /// </summary>
        public async Task CrashSync(string reason)
        {
            try
            {
                _loggingManager.Info($"Crash sync: {reason}");
                // Outside a user exit, a crash sync leaves tracking running and only saves what is
                // pending.
                if (_inMemoryDb.IsExitInProgress)
                {
                    await _trackingService.StopAsync().ConfigureAwait(false);
                }

                // Runs after StopAsync, so the span that the stop closes is among what gets
                // synced.
                await SavePendingAsync().ConfigureAwait(false);
                // Flushed after the save, so entries logged up to and including the sync are
                // written before the shutdown that may follow.
                _loggingManager.FlushLog();
                if (_inMemoryDb.IsExitInProgress)
                {
                    _applicationShutdownService.ShutDown();
                }
            }
            catch (Exception exception)
            {
                // A failure at any step skips every later step, including the shutdown, and is
                // only logged.
                _loggingManager.Error(exception, nameof(CrashSync), nameof(DayActivitySummaryService));
            }
        }

        /// <summary>The user's own exit: remembered as chosen, tracking stopped, the day synced, the application ended.</summary>
        public async Task ExitSync(string reason)
        {
            try
            {
                _loggingManager.Info($"Exit sync: {reason}");
                // Set first, so a crash sync that starts while this exit runs also stops tracking
                // and shuts down.
                _inMemoryDb.IsExitInProgress = true;
                // Stored before stopping, so the choice is kept even if the later steps throw.
                _applicationRegistryService.SaveUserExitedByChoiceInTheRegistry(true);
                await _trackingService.StopAsync().ConfigureAwait(false);
                await SavePendingAsync().ConfigureAwait(false);
                _loggingManager.FlushLog();
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(ExitSync), nameof(DayActivitySummaryService));
            }

            // Outside the try: the application ends even when stopping or syncing threw.
            _applicationShutdownService.ShutDown();
        }

        /// <summary>Reloads the page that is showing.</summary>
        public Task RefreshViewsAsync()
        {
            _trackerInteractiveViewModel.RefreshVisibilities();
            // Does all its work synchronously and returns an already completed task.
            _trackingRepresentationViewModel.LoadPage(_trackerInteractiveViewModel.CurrentPage);
            return Task.CompletedTask;
        }

        private async Task SavePendingAsync()
        {
            // Waits rather than skips: a second caller runs its own save after the first releases
            // the semaphore.
            await _syncLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var userContext = _inMemoryDb.UserContextAppEntity;
                // The registry is written only when the user context is marked dirty; the database
                // sync below runs either way.
                if (userContext.IsDirty)
                {
                    _userContextRegistryService.SaveUserContextToRegistry(userContext, null);
                }

                await _databaseController.ForceSync(true).ConfigureAwait(false);
            }
            finally
            {
                // Released in finally, so a save that throws cannot block every later crash or
                // exit sync.
                _syncLock.Release();
            }
        }
    }
}
