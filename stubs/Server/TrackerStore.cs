// Part of the back-end stand-in (see Program.cs): the in-memory store.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CydaRel.Tracker.ServerStub
{
    public class CompanyRecord
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string EmailDomain { get; set; }
        public bool AllowAutoUserCreation { get; set; }
        public int? IdleTimeAlertInMin { get; set; }
        public bool IsAutoStartTracker { get; set; }
        public JsonObject TrackerConfig { get; set; }

        /// <summary>The key the company's agents show the timer hub.</summary>
        public string EttAgentSharedKey { get; set; }
    }

    public class TaskRecord
    {
        public string Id { get; set; }
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public string ProjectId { get; set; }
        public string ActivityId { get; set; }
    }

    /// <summary>The desktop that runs a user's timer: its hub connection and name.</summary>
    public record TimerOwner(string ConnectionId, string DeviceName);

    public class MembershipRecord
    {
        public Guid CompanyId { get; set; }
        public string EmployeeCode { get; set; }
    }

    public class UserRecord
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public List<MembershipRecord> Memberships { get; set; } = new List<MembershipRecord>();
    }

    /// <summary>A token's holder: a user, and the company once one is chosen.</summary>
    public record Session(Guid UserId, Guid? CompanyId);

    public class TrackerStore
    {
        private class Seed
        {
            public List<CompanyRecord> Companies { get; set; }
            public List<UserRecord> Users { get; set; }
        }

        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();

        public TrackerStore(string seedPath)
        {
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web));
            Companies = seed.Companies;
            Users = seed.Users;
        }

        /// <summary>Every endpoint works under this lock.</summary>
        public object Lock { get; } = new object();

        public List<CompanyRecord> Companies { get; }
        public List<UserRecord> Users { get; }

        /// <summary>The synced spans of each user, by their id.</summary>
        public Dictionary<Guid, Dictionary<Guid, JsonObject>> Records { get; } = new Dictionary<Guid, Dictionary<Guid, JsonObject>>();

        public List<TaskRecord> Tasks { get; } = new List<TaskRecord>();

        /// <summary>Where each user works today, by user and date.</summary>
        public Dictionary<(Guid, DateTime), string> HybridWorkModes { get; } = new Dictionary<(Guid, DateTime), string>();

        public Dictionary<Guid, TimerOwner> TimerOwners { get; } = new Dictionary<Guid, TimerOwner>();

        /// <summary>The last device details each user's agent reported.</summary>
        public Dictionary<Guid, JsonObject> Devices { get; } = new Dictionary<Guid, JsonObject>();

        /// <summary>The logs agents sent for support, by user.</summary>
        public List<(Guid UserId, string Log, string EventLog)> SupportLogs { get; } = new List<(Guid, string, string)>();

        /// <summary>The synced tracker events of each user.</summary>
        public Dictionary<Guid, List<JsonObject>> TrackerEvents { get; } = new Dictionary<Guid, List<JsonObject>>();

        public UserRecord FindUser(string email)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public string OpenSession(Guid userId, Guid? companyId)
        {
            var token = Guid.NewGuid().ToString("N");
            _sessions[token] = new Session(userId, companyId);
            return token;
        }

        public Session FindSession(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return FindSession(header.StartsWith("Bearer ") ? header.Substring(7) : request.Query["access_token"].ToString());
        }

        public Session FindSession(string token)
        {
            return token != null && _sessions.TryGetValue(token, out var session) ? session : null;
        }

        public void CloseSession(HttpRequest request)
        {
            _sessions.Remove(request.Headers.Authorization.ToString().Replace("Bearer ", string.Empty));
        }
    }
}
