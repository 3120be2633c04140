using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.Core.ServerComponent.Ett
{
    /// <summary>
    /// The connection to the server's timer hub, which keeps one running timer per user across
    /// desktops.
    /// </summary>
    public interface IEttTimerHubClient
    {
        /// <summary>Raised when another desktop of the user took the timer from this one.</summary>
        event EventHandler<RunningElsewhereInfo> TakenOver;

        /// <summary>The device that runs the user's timer from another connection, or null.</summary>
        Task<string> GetOwnerDeviceAsync();

        /// <summary>Takes the timer when no other desktop runs it; else returns that desktop's name.</summary>
        Task<string> ClaimAsync(string deviceName);

        /// <summary>Takes the timer from whichever desktop runs it; that desktop is told.</summary>
        Task TakeOverAsync(string deviceName);

        /// <summary>Lets the timer go (a pause or a stop on this desktop).</summary>
        Task ReleaseAsync();
    }
}
