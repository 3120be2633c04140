using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    public interface IDayActivitySummaryService
    {
        /// <summary>Pushes the day's records before the process goes away; the reason names the trigger.</summary>
        Task CrashSync(string reason);

        /// <summary>Pushes the day's records and ends the application at the user's request.</summary>
        Task ExitSync(string reason);

        Task RefreshViewsAsync();
    }
}
