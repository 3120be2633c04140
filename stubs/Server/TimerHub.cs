// Part of the back-end stand-in (see Program.cs): the timer hub. One running timer per user: the
// desktop that claims or takes it over owns it, and a desktop it is taken from is told.
using Microsoft.AspNetCore.SignalR;

namespace CydaRel.Tracker.ServerStub
{
    public class TimerHub : Hub
    {
        private readonly TrackerStore _store;

        public TimerHub(TrackerStore store)
        {
            _store = store;
        }

        /// <summary>A connection needs a user's company token and the company's agent key.</summary>
        public override Task OnConnectedAsync()
        {
            lock (_store.Lock)
            {
                var request = Context.GetHttpContext().Request;
                var session = _store.FindSession(request);
                var company = session?.CompanyId == null ? null : _store.Companies.First(c => c.Id == session.CompanyId);
                if (company == null || company.EttAgentSharedKey != request.Query["agentKey"].ToString())
                {
                    Context.Abort();
                    return Task.CompletedTask;
                }

                Context.Items["userId"] = session.UserId;
            }

            return base.OnConnectedAsync();
        }

        public string GetOwnerDevice()
        {
            lock (_store.Lock)
            {
                return _store.TimerOwners.TryGetValue(UserId, out var owner) && owner.ConnectionId != Context.ConnectionId ? owner.DeviceName : null;
            }
        }

        public string Claim(string deviceName)
        {
            lock (_store.Lock)
            {
                if (_store.TimerOwners.TryGetValue(UserId, out var owner) && owner.ConnectionId != Context.ConnectionId)
                    return owner.DeviceName;

                _store.TimerOwners[UserId] = new TimerOwner(Context.ConnectionId, deviceName);
                return null;
            }
        }

        public async Task TakeOver(string deviceName)
        {
            TimerOwner previous;
            lock (_store.Lock)
            {
                _store.TimerOwners.TryGetValue(UserId, out previous);
                _store.TimerOwners[UserId] = new TimerOwner(Context.ConnectionId, deviceName);
            }

            if (previous != null && previous.ConnectionId != Context.ConnectionId)
                await Clients.Client(previous.ConnectionId).SendAsync("TakenOver", new { newDeviceName = deviceName, takenOverUtc = DateTime.UtcNow });
        }

        public void Release()
        {
            lock (_store.Lock)
            {
                if (_store.TimerOwners.TryGetValue(UserId, out var owner) && owner.ConnectionId == Context.ConnectionId)
                    _store.TimerOwners.Remove(UserId);
            }
        }

        /// <summary>A desktop that goes away lets its timer go.</summary>
        public override Task OnDisconnectedAsync(Exception exception)
        {
            if (Context.Items.ContainsKey("userId"))
                Release();
            return base.OnDisconnectedAsync(exception);
        }

        private Guid UserId => (Guid)Context.Items["userId"];
    }
}
