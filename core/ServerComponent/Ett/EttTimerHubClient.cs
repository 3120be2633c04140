/*
 * Talks to the server's timer hub over SignalR through one lazily built connection shared by all
 * four hub calls. Each public method awaits Connection, which reuses the open connection for the
 * same bearer token or builds, starts and stores a new one, then invokes the hub method by name. A
 * semaphore serializes setup, and TakenOver is raised from the hub's push message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Microsoft.AspNetCore.SignalR.Client;

namespace CydaRel.Tracker.Core.ServerComponent.Ett
{
    /// <summary>
    /// SignalR client of the timer hub at the user context's EttBasePath (the server's address
    /// when none is given), with the user's token and the company's agent key.
    /// </summary>
    public class EttTimerHubClient : IEttTimerHubClient
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IConfigManager _configManager;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// SemaphoreSlim rather than lock because the guarded section awaits; its single slot stops
        /// concurrent callers from building two connections at once.
        /// </summary>
        private readonly SemaphoreSlim _connectLock = new SemaphoreSlim(1, 1);
        private HubConnection _connection;
        /// <summary>
        /// The token the current connection was built with, compared on each call to notice a user
        /// change.
        /// </summary>
        private string _connectedToken;

        public EttTimerHubClient(IInMemoryDb inMemoryDb, IConfigManager configManager, ILoggingManager loggingManager)
        {
            _inMemoryDb = inMemoryDb;
            _configManager = configManager;
            _loggingManager = loggingManager;
        }

        public event EventHandler<RunningElsewhereInfo> TakenOver;

        /// <summary>
        /// Hub method names are matched by string, so they must equal the server's; any connection
        /// or hub error propagates to the caller.
        /// </summary>
        public async Task<string> GetOwnerDeviceAsync()
        {
            return await (await Connection().ConfigureAwait(false)).InvokeAsync<string>("GetOwnerDevice").ConfigureAwait(false);
        }

        public async Task<string> ClaimAsync(string deviceName)
        {
            return await (await Connection().ConfigureAwait(false)).InvokeAsync<string>("Claim", deviceName).ConfigureAwait(false);
        }

        public async Task TakeOverAsync(string deviceName)
        {
            await (await Connection().ConfigureAwait(false)).InvokeAsync("TakeOver", deviceName).ConfigureAwait(false);
        }

        public async Task ReleaseAsync()
        {
            await (await Connection().ConfigureAwait(false)).InvokeAsync("Release").ConfigureAwait(false);
        }

        /// <summary>Connects on first use, and again when the user (token) changed or the connection closed.</summary>
        private async Task<HubConnection> Connection()
        {
            var userContext = _inMemoryDb.UserContextAppEntity;
            // Read before waiting on the lock, so a caller uses the token current when it entered,
            // even if it waits behind another connect.
            var token = userContext.BearerToken;
            await _connectLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Reused only when open and built for this exact token; a closed connection or a
                // changed token falls through to a rebuild.
                if (_connection?.State == HubConnectionState.Connected && _connectedToken == token)
                {
                    return _connection;
                }

                if (_connection != null)
                {
                    // The previous connection is disposed before a new one is built.
                    await _connection.DisposeAsync().ConfigureAwait(false);
                }

                // An empty or whitespace EttBasePath falls back to the configured server address.
                var basePath = string.IsNullOrWhiteSpace(userContext.EttBasePath) ? _configManager.ServerBaseAddress : userContext.EttBasePath;
                // Resolution follows Uri rules: a base ending "/api/" gives ".../api/hubs/timer",
                // but "/api" without the slash drops that segment. A null key is sent as an empty
                // agentKey value.
                var hubUrl = new Uri(new Uri(basePath), "hubs/timer?agentKey=" + Uri.EscapeDataString(userContext.EttAgentSharedKey ?? string.Empty));
                // The provider returns the captured token, so this connection keeps that token for
                // its life; a new token takes effect only through the rebuild above.
                _connection = new HubConnectionBuilder()
                    .WithUrl(hubUrl, options => options.AccessTokenProvider = () => Task.FromResult(token))
                    .Build();
                // Registered before StartAsync so a TakenOver push arriving right after connecting
                // is not missed; the payload is read as a RunningElsewhereInfo.
                _connection.On<RunningElsewhereInfo>("TakenOver", info => TakenOver?.Invoke(this, info));
                await _connection.StartAsync().ConfigureAwait(false);
                // Recorded only after StartAsync succeeds; if starting throws, the stored
                // connection is not Connected, so the next call disposes it and tries again, and
                // the finally still frees the lock.
                _connectedToken = token;
                _loggingManager.Info("Connected to the timer hub.");
                return _connection;
            }
            finally
            {
                _connectLock.Release();
            }
        }
    }
}
