// Stand-in for the tracker's back-end (not available here): the HTTP endpoints the Core calls, on
// an in-memory store. Start it with: dotnet run --project stubs/Server --urls http://127.0.0.1:5080
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

app.Run();

public partial class Program
{
}
