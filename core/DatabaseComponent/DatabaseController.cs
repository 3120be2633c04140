using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using Newtonsoft.Json;

namespace CydaRel.Tracker.Core.DatabaseComponent
{
    /// <summary>
    /// Sends the records and events not yet at the server. What fails to go stays unsynced and
    /// goes with the next sync, as does a record that changed while it was being sent.
    /// </summary>
    public class DatabaseController : IDatabaseController
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly ILoggingManager _loggingManager;
        private readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1, 1);

        public DatabaseController(IInMemoryDb inMemoryDb, ITrackerServerClient trackerServerClient,
            IApplicationDateTimeService applicationDateTimeService, ILoggingManager loggingManager)
        {
            _applicationDateTimeService = applicationDateTimeService;
            _inMemoryDb = inMemoryDb;
            _trackerServerClient = trackerServerClient;
            _loggingManager = loggingManager;
        }

        /// <summary>True when the last sync could not reach or was refused by the server.</summary>
        public bool IsLastSyncFailed { get; private set; }
        public DateTime? LastSyncUtc { get; private set; }
        public event EventHandler SyncFinished;

        public async Task ForceSync(bool force)
        {
            await _syncLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var openSpan = force ? _inMemoryDb.DayActivitySummaryModels.LastOrDefault(r => r.EndApplicationDateTimeEntity == null) : null;
                var records = _inMemoryDb.DayActivitySummaryModels.Where(r => !r.IsSynced || r == openSpan).ToList();
                var trackerEvents = _inMemoryDb.TrackerEvents.Where(e => !e.IsSynced).ToList();
                if (!force && records.Count == 0 && trackerEvents.Count == 0)
                {
                    return;
                }

                if (!_inMemoryDb.UserContextAppEntity.UserId.HasValue)
                {
                    _loggingManager.Info("No user is logged in: nothing is synced.");
                    return;
                }

                _loggingManager.Info($"Syncing {records.Count} records and {trackerEvents.Count} events.");
                var takenRecords = records.Select(JsonConvert.SerializeObject).ToList();
                await _trackerServerClient.SyncAsync(records.Select(r => r == openSpan ? ClosedNow(r) : r).ToList(), trackerEvents).ConfigureAwait(false);
                records.Where((r, i) => JsonConvert.SerializeObject(r) == takenRecords[i]).ToList().ForEach(r => r.IsSynced = true);
                trackerEvents.ForEach(e => e.IsSynced = true);
                IsLastSyncFailed = false;
                LastSyncUtc = DateTime.UtcNow;
                SyncFinished?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                IsLastSyncFailed = true;
                _loggingManager.Error(exception, nameof(ForceSync), nameof(DatabaseController));
                SyncFinished?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                _syncLock.Release();
            }
        }

        /// <summary>
        /// A forced sync may be the last: the open span goes as if it closed now, with its length,
        /// and stays open here, to be sent again when it really closes.
        /// </summary>
        private DayActivitySummaryModel ClosedNow(DayActivitySummaryModel openSpan)
        {
            var now = _applicationDateTimeService.GetCurrentUtcDateTime();
            var span = JsonConvert.DeserializeObject<DayActivitySummaryModel>(JsonConvert.SerializeObject(openSpan));
            span.EndApplicationDateTimeEntity = ApplicationDateTimeEntity.FromUtc(now);
            span.TimeInMilliseconds = (now - span.StartApplicationDateTimeEntity.RunningDateTime).TotalMilliseconds;
            return span;
        }
    }
}
