using System;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.DatabaseComponent.Interfaces
{
    public interface IDatabaseController
    {
        /// <summary>Pushes what is not yet at the server; force sends even when nothing changed.</summary>
        Task ForceSync(bool force);

        bool IsLastSyncFailed { get; }

        /// <summary>When the last sync reached the server; null before the first.</summary>
        DateTime? LastSyncUtc { get; }

        /// <summary>Raised after each sync, good or failed.</summary>
        event EventHandler SyncFinished;
    }
}
