using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.ServerComponent.Models;

namespace CydaRel.Tracker.Core.ServerComponent.Interfaces
{
    /// <summary>
    /// The back-end. A refusal throws ServerException with the server's message; a network
    /// failure throws what the HTTP client throws.
    /// </summary>
    public interface ITrackerServerClient
    {
        Task<LoginResponseModel> LoginAsync(string email, string password);

        /// <summary>Logs in to the chosen company and keeps its configuration in the in-memory db.</summary>
        Task<TrackerConfigResponseModel> CompanyLoginAsync(string loginToken, Guid companyId);

        /// <summary>Fetches the configuration with the saved token into the in-memory db.</summary>
        Task LoadTrackerConfigAsync();

        Task ResetPasswordAsync(string email, string newPassword);
        Task SaveEmployeeCodeAsync(string employeeCode);
        Task LogoutAsync();

        /// <summary>Stores the records (by their id) and the events at the server.</summary>
        Task SyncAsync(IList<DayActivitySummaryModel> records, IList<TrackerEventModel> trackerEvents);

        Task<List<ActivitySummaryResponseModel>> GetActivitySummaryAsync(DateTime timeSheetDate);

        Task<List<TaskItemAppEntity>> GetTasksAsync();
        Task<TaskCatalogResponseModel> GetTaskCatalogAsync();
        Task<TaskItemAppEntity> CreateTaskAsync(string name, string projectId, string activityId);

        /// <summary>Where the user works today ("Office" or "Home"), or null when not yet told.</summary>
        Task<string> GetHybridWorkModeAsync();

        Task SaveHybridWorkModeAsync(string mode);

        /// <summary>Keeps the device's details at the server.</summary>
        Task SendDeviceContextAsync(DeviceContextAppEntity deviceContext);

        /// <summary>Sends the agent's log and the system's error events, for support.</summary>
        Task SendSupportLogsAsync(string log, string eventLog);
    }
}
