using System;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// Counts the working day: opens and closes its spans of work, break, idle and personal time.
    /// Every change runs on the tracker's command queue, one at a time, in order.
    /// </summary>
    public interface ITrackingService
    {
        /// <summary>Follows the user's activity and the screen lock, and starts the clock for planned resumes and syncs.</summary>
        void Initialize();

        /// <summary>Starts tracking when the user context says so (or the company's rules force it).</summary>
        Task AutoStartAsync();

        /// <summary>Starts or resumes work.</summary>
        Task StartTrackingAsync();

        /// <summary>Pauses work for a break; with a planned length, work resumes by itself after it.</summary>
        Task PauseAsync(TimeSpan? plannedResumeAfter);

        Task FinishDayAsync();
        Task SwitchIntoPersonalModeAsync();
        Task SwitchIntoWorkingModeAsync();

        /// <summary>Closes the open span and stops, as on exit or log out.</summary>
        Task StopAsync();
    }
}
