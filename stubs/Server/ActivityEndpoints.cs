// Part of the back-end stand-in (see Program.cs): the day's records and events synced by the
// tracker, and the summary computed from them.
using System.Text.Json.Nodes;

namespace CydaRel.Tracker.ServerStub
{
    public record SyncRequest(List<JsonObject> Records, List<JsonObject> TrackerEvents);

    public static class ActivityEndpoints
    {
        public static void Map(WebApplication app)
        {
            // A span is stored by its id, so a span sent again (closed since, or resent after a
            // failure) replaces its earlier copy.
            app.MapPost("/api/activity/sync", (SyncRequest request, HttpRequest http, TrackerStore store) =>
            {
                lock (store.Lock)
                {
                    var session = store.FindSession(http);
                    if (session?.CompanyId == null)
                        return AccountEndpoints.Error(401, "Please log in again.");
                    if (store.Companies.First(c => c.Id == session.CompanyId).TrackerConfig["isSubscriptionEnded"]?.GetValue<bool>() == true)
                        return AccountEndpoints.Error(403, "The company's subscription has ended.");

                    if (!store.Records.TryGetValue(session.UserId, out var records))
                        store.Records[session.UserId] = records = new Dictionary<Guid, JsonObject>();
                    foreach (var record in request.Records ?? new List<JsonObject>())
                        records[record["id"].GetValue<Guid>()] = record;

                    if (!store.TrackerEvents.TryGetValue(session.UserId, out var trackerEvents))
                        store.TrackerEvents[session.UserId] = trackerEvents = new List<JsonObject>();
                    trackerEvents.AddRange(request.TrackerEvents ?? new List<JsonObject>());
                    return Results.Ok(new { serverUtcNow = DateTime.UtcNow });
                }
            });

            // The day's time by kind (Working, Break, Idle, Personal), each with its spans.
            app.MapGet("/api/activity/summary", (DateTime date, HttpRequest http, TrackerStore store) =>
            {
                lock (store.Lock)
                {
                    var session = store.FindSession(http);
                    if (session?.CompanyId == null)
                        return AccountEndpoints.Error(401, "Please log in again.");

                    var spans = store.Records.TryGetValue(session.UserId, out var records)
                        ? records.Values.Where(r => r["timeSheetDate"]?.GetValue<DateTime>().Date == date.Date).ToList()
                        : new List<JsonObject>();
                    var summary = spans
                        .GroupBy(r => r["trackerStatus"].GetValue<string>())
                        .Select(g => new
                        {
                            name = g.Key,
                            totalMilliseconds = g.Sum(Milliseconds),
                            details = g.OrderBy(Start).Select(r => new
                            {
                                name = Start(r).ToString("HH:mm") + " UTC",
                                totalMilliseconds = Milliseconds(r)
                            })
                        });
                    return Results.Ok(summary);
                }
            });
        }

        private static DateTime Start(JsonObject record)
        {
            return record["startApplicationDateTimeEntity"]["runningDateTime"].GetValue<DateTime>();
        }

        private static double Milliseconds(JsonObject record)
        {
            return record["timeInMilliseconds"]?.GetValue<double>() ?? 0;
        }
    }
}
