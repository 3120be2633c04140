using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>
    /// Counts the working day: opens and closes its spans of work, break, idle and personal time.
    /// Every change runs on the tracker's command queue, one at a time, in order.
    /// </summary>
    public interface ITrackingService
    {
        /// <summary>Raised when the day starts after, or finishes before, the shift of the work hours.</summary>
        event EventHandler<RuleCategoryEnum> WorkMatrixRuleBroken;

        /// <summary>Follows the user's activity and the screen lock, and starts the clock for planned resumes and syncs.</summary>
        void Initialize();

        /// <summary>Whether the user context says tracking starts by itself, or the company's rules force it.</summary>
        bool IsAutoStartDue { get; }

        /// <summary>Starts tracking when it is due to start by itself.</summary>
        Task AutoStartAsync();

        /// <summary>Starts or resumes work.</summary>
        Task StartTrackingAsync();

        /// <summary>Starts work on a task (or none), described as given; work in progress on another ends.</summary>
        Task StartTaskAsync(string taskId, string description);

        /// <summary>
        /// Pauses work for a break, for the reason given if any, with the answers to its questions;
        /// with a planned length, work resumes by itself after it.
        /// </summary>
        Task PauseAsync(TimeSpan? plannedResumeAfter, BreakReasonsModel breakReason = null, string userComments = null, IList<BreakOptionResponseModel> breakOptionResponses = null);

        Task FinishDayAsync();
        Task SwitchIntoPersonalModeAsync();
        Task SwitchIntoWorkingModeAsync();

        /// <summary>Closes the open span and stops, as on exit or log out.</summary>
        Task StopAsync();

        /// <summary>
        /// The user went idle at the given moment: work ends there and an idle span opens. Returns
        /// the idle span, or null when no work was being counted.
        /// </summary>
        Task<DayActivitySummaryModel> BeginIdleAsync(DateTime idleStartUtc);

        /// <summary>The user is back: the open idle span ends and work resumes from that moment.</summary>
        Task EndIdleAsync(DateTime returnUtc);

        /// <summary>Puts the pieces in the span's place, the first under the span's own id.</summary>
        Task ReplaceSpanAsync(DayActivitySummaryModel span, IList<DayActivitySummaryModel> pieces);
    }
}
