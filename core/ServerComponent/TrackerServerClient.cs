/*
 * Sends each tracker request to the server as an HTTP call with a camelCase JSON body, and turns
 * the reply into a typed model or a ServerException. Every public method picks a verb and a path,
 * then hands off to SendAsync. Login and password reset send no token, company login sends the
 * login token, and the rest send the bearer token from the in-memory user context. The two
 * configuration calls also pass their reply to KeepTrackerConfig, which stores the configuration,
 * saves the subscription flag to the registry and sets the application clock from the server's
 * time.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CydaRel.Tracker.Core.ServerComponent
{
    /// <summary>HTTP and JSON to the configured server, with the user context's token once logged in.</summary>
    public class TrackerServerClient : ITrackerServerClient
    {
        /// <summary>
        /// The body of a refused reply; a property absent from the JSON stays null.
        /// </summary>
        private class ServerErrorModel
        {
            public string Message { get; set; }
            public string Code { get; set; }
        }

        /// <summary>
        /// Only outgoing bodies use these settings, so an anonymous object { email, password } goes
        /// out as {"email":…,"password":…}. Replies are read with default settings, which match
        /// property names without regard to case.
        /// </summary>
        private static readonly JsonSerializerSettings RequestSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly HttpClient _httpClient;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IUserContextRegistryService _userContextRegistryService;
        private readonly ILoggingManager _loggingManager;

        public TrackerServerClient(IConfigManager configManager, IInMemoryDb inMemoryDb,
            IApplicationDateTimeService applicationDateTimeService, IUserContextRegistryService userContextRegistryService, ILoggingManager loggingManager)
        {
            _userContextRegistryService = userContextRegistryService;
            // The base address is read once, and relative paths such as "api/tasks" resolve
            // against it. A call that runs past 30 seconds ends in an exception that is not a
            // ServerException, so ServerMessages.For shows the unreachable text for it.
            _httpClient = new HttpClient { BaseAddress = new Uri(configManager.ServerBaseAddress), Timeout = TimeSpan.FromSeconds(30) };
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            _loggingManager = loggingManager;
        }

        #region Account

        public Task<LoginResponseModel> LoginAsync(string email, string password)
        {
            // No token is sent here; the returned Token is what CompanyLoginAsync takes as
            // loginToken.
            return SendAsync<LoginResponseModel>(HttpMethod.Post, "api/auth/login", new { email, password }, null);
        }

        public async Task<TrackerConfigResponseModel> CompanyLoginAsync(string loginToken, Guid companyId)
        {
            // The login token authorises this call. The reply's UserContext is returned to the
            // caller and not stored here; KeepTrackerConfig keeps only the configuration, the
            // subscription flag and the server time.
            var response = await SendAsync<TrackerConfigResponseModel>(HttpMethod.Post, "api/auth/company-login", new { companyId }, loginToken).ConfigureAwait(false);
            KeepTrackerConfig(response);
            return response;
        }

        public async Task LoadTrackerConfigAsync()
        {
            // The token comes from the in-memory user context, so this needs a logged-in context
            // to pass the server's check.
            KeepTrackerConfig(await SendAsync<TrackerConfigResponseModel>(HttpMethod.Get, "api/tracker-config", null, BearerToken()).ConfigureAwait(false));
        }

        public Task ResetPasswordAsync(string email, string newPassword)
        {
            // Sent without a token, so it works before any login.
            return SendAsync<object>(HttpMethod.Post, "api/auth/reset-password", new { email, newPassword }, null);
        }

        public Task SaveEmployeeCodeAsync(string employeeCode)
        {
            return SendAsync<object>(HttpMethod.Post, "api/employee-code", new { employeeCode }, BearerToken());
        }

        public Task LogoutAsync()
        {
            return SendAsync<object>(HttpMethod.Post, "api/auth/logout", null, BearerToken());
        }

        #endregion

        #region Activity

        public Task SyncAsync(IList<DayActivitySummaryModel> records, IList<TrackerEventModel> trackerEvents)
        {
            // Both lists travel in one body, under the names records and trackerEvents.
            return SendAsync<object>(HttpMethod.Post, "api/activity/sync", new { records, trackerEvents }, BearerToken());
        }

        public Task<List<ActivitySummaryResponseModel>> GetActivitySummaryAsync(DateTime timeSheetDate)
        {
            // Only the date part of timeSheetDate is sent, so any time of day on it has no effect.
            return SendAsync<List<ActivitySummaryResponseModel>>(HttpMethod.Get, $"api/activity/summary?date={timeSheetDate:yyyy-MM-dd}", null, BearerToken());
        }

        #endregion

        #region Task Tracker

        public Task<List<TaskItemAppEntity>> GetTasksAsync()
        {
            return SendAsync<List<TaskItemAppEntity>>(HttpMethod.Get, "api/tasks", null, BearerToken());
        }

        public Task<TaskCatalogResponseModel> GetTaskCatalogAsync()
        {
            return SendAsync<TaskCatalogResponseModel>(HttpMethod.Get, "api/tasks/catalog", null, BearerToken());
        }

        public Task<TaskItemAppEntity> CreateTaskAsync(string name, string projectId, string activityId)
        {
            return SendAsync<TaskItemAppEntity>(HttpMethod.Post, "api/tasks", new { name, projectId, activityId }, BearerToken());
        }

        public async Task<string> GetHybridWorkModeAsync()
        {
            // Unwraps the single mode value from the reply object.
            return (await SendAsync<HybridWorkModel>(HttpMethod.Get, "api/hybrid-work", null, BearerToken()).ConfigureAwait(false)).Mode;
        }

        public Task SaveHybridWorkModeAsync(string mode)
        {
            return SendAsync<object>(HttpMethod.Post, "api/hybrid-work", new { mode }, BearerToken());
        }

        public Task SendDeviceContextAsync(DeviceContextAppEntity deviceContext)
        {
            // The whole device context is serialised with camelCase property names.
            return SendAsync<object>(HttpMethod.Post, "api/device", deviceContext, BearerToken());
        }

        public Task SendSupportLogsAsync(string log, string eventLog)
        {
            return SendAsync<object>(HttpMethod.Post, "api/support/logs", new { log, eventLog }, BearerToken());
        }

        private class HybridWorkModel
        {
            public string Mode { get; set; }
        }

        #endregion

        private string BearerToken()
        {
            // The token is read at each call, so a token placed in the user context after login is
            // picked up without rebuilding this client.
            return _inMemoryDb.UserContextAppEntity.BearerToken;
        }

        /// <summary>The configuration, and with the saved user context what it says of the subscription, for a start that cannot load it.</summary>
        private void KeepTrackerConfig(TrackerConfigResponseModel response)
        {
            // The subscription flag is saved to the registry before the configuration replaces the
            // in-memory one. The server clock is set last.
            var userContext = _inMemoryDb.UserContextAppEntity;
            userContext.IsSubscriptionEnded = response.TrackerConfig.IsSubscriptionEnded;
            // The name of the one changed property is passed along with the context.
            _userContextRegistryService.SaveUserContextToRegistry(userContext, nameof(userContext.IsSubscriptionEnded));
            _inMemoryDb.TrackerConfigFromServer = response.TrackerConfig;
            _applicationDateTimeService.SetServerUtcDateTime(response.ServerUtcNow);
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body, string bearerToken)
        {
            // Only the verb and the path are logged, never the body or the token.
            _loggingManager.Info($"Server request {method} {path}");
            using (var request = new HttpRequestMessage(method, path))
            {
                // A null body sends no content at all, as for the GET calls and logout.
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, RequestSettings), Encoding.UTF8, "application/json");
                }

                // A null, empty or blank token sends no Authorization header. The server's refusal
                // of such a call, for example a 401, then comes back as a ServerException whose
                // IsUnauthorized is true.
                if (!string.IsNullOrWhiteSpace(bearerToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                }

                using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    // The body is read before the status check, so a refusal's body can still be
                    // parsed for its message.
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        // The error is null when the body yields no model; for example, an empty
                        // body deserialises to null.
                        var error = Utilities.TryCatchFunc("Reading the server's refusal", () => JsonConvert.DeserializeObject<ServerErrorModel>(content), null);
                        _loggingManager.Info($"Server refused {method} {path}: {(int)response.StatusCode} {error?.Message}");
                        // Without a server message the reason phrase is used. For example, a 503
                        // with an empty body gives "Service Unavailable" and a null Code.
                        throw new ServerException((int)response.StatusCode, error?.Code, error?.Message ?? response.ReasonPhrase);
                    }

                    // An empty success body gives default(T), which is null here. The callers that
                    // use SendAsync<object> ignore whatever is parsed.
                    return JsonConvert.DeserializeObject<T>(content);
                }
            }
        }
    }
}
