// Stand-in for the tracker's back-end (not available here): the HTTP endpoints the Core calls, on
// an in-memory store seeded from seed.json beside this file. Every endpoint does the real work on
// that store. Start it with: dotnet run --project stubs/Server --urls http://127.0.0.1:5080
using CydaRel.Tracker.ServerStub;

public partial class Program
{
    public static void Main(string[] args)
    {
        Build(args).Run();
    }

    /// <summary>The app with its store; the tests start it on a loopback port of their own.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton(new TrackerStore(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        builder.Services.AddSignalR();

        var app = builder.Build();
        AccountEndpoints.Map(app);
        ActivityEndpoints.Map(app);
        TaskEndpoints.Map(app);
        TaskEndpoints.MapMaintenance(app);
        app.MapHub<TimerHub>("/hubs/timer");
        return app;
    }
}
