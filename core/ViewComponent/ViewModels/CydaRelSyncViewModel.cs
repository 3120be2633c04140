/*
 * Builds the sync status text from the database controller's state. The controller's SyncFinished
 * event raises PropertyChanged for SyncStatus, so a bound view reads the text again after each
 * sync.
 */
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The sync status line, and the subscription notice's text.</summary>
    public class CydaRelSyncViewModel : BindableBase, ICydaRelSyncViewModel
    {
        private readonly IDatabaseController _databaseController;

        public CydaRelSyncViewModel(IDatabaseController databaseController)
        {
            _databaseController = databaseController;
            _databaseController.SyncFinished += (s, e) => RaisePropertyChanged(nameof(SyncStatus));
        }

        /// <summary>
        /// A failed last sync takes precedence over the time of the last sync. For example, a
        /// LastSyncUtc of 08:05 on a machine at UTC+2 reads "Synced at 10:05".
        /// </summary>
        public string SyncStatus => _databaseController.IsLastSyncFailed
            ? "The last sync failed; it is tried again."
            : _databaseController.LastSyncUtc.HasValue ? $"Synced at {_databaseController.LastSyncUtc.Value.ToLocalTime():HH:mm}" : "Not synced yet";

        /// <summary>
        /// Fixed text, so it never needs a change notification.
        /// </summary>
        public string SubscriptionEndedMessage => "Your company's subscription has ended. Tracking is stopped until it is renewed.";
    }
}
