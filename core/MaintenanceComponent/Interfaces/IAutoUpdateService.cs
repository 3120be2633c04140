/*
 * Update contract: Initialize starts the timed check; the other members update on demand,
 * optionally from a given address, or call RestartTheAos.
 */
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    public interface IAutoUpdateService
    {
        /// <summary>Starts the timed update check.</summary>
        void Initialize();

        Task EnsureApplicationIsUpToDate();
        Task UpdateAppToLatestVersion(bool byPassForceSync);
        Task UpdateAppToLatestVersion(string trackerNewUrl, bool byPassForceSync);
        void RestartTheAos();
    }
}
