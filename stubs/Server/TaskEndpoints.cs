// Part of the back-end stand-in (see Program.cs): the Task Tracker's tasks, their projects and
// activities, and where the user works today.
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace CydaRel.Tracker.ServerStub
{
    public record CreateTaskRequest(string Name, string ProjectId, string ActivityId);
    public record HybridWorkRequest(string Mode);
    public record SupportLogsRequest(string Log, string EventLog);

    public static class TaskEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/api/tasks", (HttpRequest http, TrackerStore store) => WithSession(http, store, session =>
                Results.Ok(store.Tasks.Where(t => t.UserId == session.UserId))));

            app.MapGet("/api/tasks/catalog", (HttpRequest http, TrackerStore store) => WithSession(http, store, session =>
            {
                var config = store.Companies.First(c => c.Id == session.CompanyId).TrackerConfig;
                return Results.Ok(new { projects = config["projects"] ?? new JsonArray(), activities = config["activities"] ?? new JsonArray() });
            }));

            // A task needs a name, and a project and an activity of the user's company.
            app.MapPost("/api/tasks", (CreateTaskRequest request, HttpRequest http, TrackerStore store) => WithSession(http, store, session =>
            {
                var config = store.Companies.First(c => c.Id == session.CompanyId).TrackerConfig;
                bool Known(string list, string id) => config[list]?.AsArray().Any(item => item["id"]?.GetValue<string>() == id) == true;
                if (string.IsNullOrWhiteSpace(request.Name) || !Known("projects", request.ProjectId) || !Known("activities", request.ActivityId))
                    return AccountEndpoints.Error(400, "Please choose a project and an activity, and name the task.");

                var task = new TaskRecord { Id = Guid.NewGuid().ToString("N"), UserId = session.UserId, Name = request.Name.Trim(), ProjectId = request.ProjectId, ActivityId = request.ActivityId };
                store.Tasks.Add(task);
                return Results.Ok(task);
            }));

            app.MapGet("/api/hybrid-work", (HttpRequest http, TrackerStore store) => WithSession(http, store, session =>
                Results.Ok(new { mode = store.HybridWorkModes.TryGetValue((session.UserId, DateTime.UtcNow.Date), out var mode) ? mode : null })));

            app.MapPost("/api/hybrid-work", (HybridWorkRequest request, HttpRequest http, TrackerStore store) => WithSession(http, store, session =>
            {
                if (request.Mode != "Office" && request.Mode != "Home")
                    return AccountEndpoints.Error(400, "The work place is Office or Home.");

                store.HybridWorkModes[(session.UserId, DateTime.UtcNow.Date)] = request.Mode;
                return Results.Ok(new { mode = request.Mode });
            }));
        }

        /// <summary>The agent's device details, its support logs, and the update feeds it reads.</summary>
        public static void MapMaintenance(WebApplication app)
        {
            app.MapPost("/api/device", (JsonObject device, HttpRequest http, TrackerStore store) => WithSession(http, store, session =>
            {
                store.Devices[session.UserId] = device;
                return Results.Ok();
            }));

            app.MapPost("/api/support/logs", (SupportLogsRequest request, HttpRequest http, TrackerStore store) => WithSession(http, store, session =>
            {
                store.SupportLogs.Add((session.UserId, request.Log, request.EventLog));
                return Results.Ok();
            }));

            // A feed is the folder stubs/Server/releases/<channel>, every file of it; without one it lists no release.
            app.MapGet("/releases/{channel}/{file}", (string channel, string file) =>
            {
                var path = Path.Combine(ReleasesFolder(), Path.GetFileName(channel), Path.GetFileName(file));
                if (File.Exists(path))
                    return Results.File(path);
                return file == "releases.json" ? Results.Text("[]", "application/json") : Results.NotFound();
            });
        }

        /// <summary>The releases folder beside this source file, as the README names it, wherever the stand-in runs from.</summary>
        private static string ReleasesFolder([CallerFilePath] string sourceFile = null)
        {
            return Path.Combine(Path.GetDirectoryName(sourceFile), "releases");
        }

        /// <summary>Runs the endpoint under the store's lock for a user logged in to a company.</summary>
        private static IResult WithSession(HttpRequest http, TrackerStore store, Func<Session, IResult> endpoint)
        {
            lock (store.Lock)
            {
                var session = store.FindSession(http);
                return session?.CompanyId == null ? AccountEndpoints.Error(401, "Please log in again.") : endpoint(session);
            }
        }
    }
}
