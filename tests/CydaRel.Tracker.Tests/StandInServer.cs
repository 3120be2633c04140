using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using CydaRel.Tracker.ServerStub;
using Microsoft.Extensions.DependencyInjection;

namespace CydaRel.Tracker.Tests
{
    /// <summary>The back-end stand-in with its seed, on a loopback port of its own, for one test class.</summary>
    public class StandInServer : IDisposable
    {
        private readonly WebApplication _app;

        public StandInServer()
            : this(0)
        {
        }

        internal StandInServer(int port)
        {
            _app = Program.Build(new[] { "--urls", $"http://127.0.0.1:{port}", "--Logging:LogLevel:Default=Warning" });
            _app.StartAsync().GetAwaiter().GetResult();
            BaseAddress = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";
        }

        public string BaseAddress { get; }

        public TrackerStore Store => _app.Services.GetRequiredService<TrackerStore>();

        public TestConfigManager CreateConfigManager()
        {
            return new TestConfigManager { ServerBaseAddress = BaseAddress };
        }

        /// <summary>A loopback port nothing listens on, for a server started or stopped on it later.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
        }
    }
}
