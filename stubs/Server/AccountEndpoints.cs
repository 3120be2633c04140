// Part of the back-end stand-in (see Program.cs): log in, company choice, configuration,
// password reset, employee code and log out.
using System.Text.Json.Nodes;

namespace CydaRel.Tracker.ServerStub
{
    public record LoginRequest(string Email, string Password);
    public record CompanyLoginRequest(Guid CompanyId);
    public record ResetPasswordRequest(string Email, string NewPassword);
    public record EmployeeCodeRequest(string EmployeeCode);

    public static class AccountEndpoints
    {
        public static IResult Error(int statusCode, string message, string code = null)
        {
            return Results.Json(new { message, code }, statusCode: statusCode);
        }

        public static void Map(WebApplication app)
        {
            app.MapPost("/api/auth/login", (LoginRequest request, TrackerStore store) =>
            {
                if (string.IsNullOrWhiteSpace(request.Email) || string.IsNullOrWhiteSpace(request.Password))
                    return Error(400, "Please enter your e-mail and password.");

                lock (store.Lock)
                {
                    var user = store.FindUser(request.Email);
                    if (user == null)
                    {
                        // An unknown address of a company's domain becomes a user of that company,
                        // where the company allows it.
                        var domain = request.Email.Split('@').Last();
                        var company = store.Companies.FirstOrDefault(c => string.Equals(c.EmailDomain, domain, StringComparison.OrdinalIgnoreCase));
                        if (company == null)
                            return Error(401, "Wrong e-mail or password.");
                        if (!company.AllowAutoUserCreation)
                            return Error(403, "Your company does not allow creating your account automatically. Please ask your administrator to add you.", "AutoUserCreationBlocked");

                        user = new UserRecord { Id = Guid.NewGuid(), Email = request.Email, Password = request.Password, FirstName = request.Email.Split('@')[0] };
                        user.Memberships.Add(new MembershipRecord { CompanyId = company.Id });
                        store.Users.Add(user);
                    }
                    else if (user.Password != request.Password)
                    {
                        return Error(401, "Wrong e-mail or password.");
                    }

                    var companies = user.Memberships
                        .Select(m => store.Companies.First(c => c.Id == m.CompanyId))
                        .Select(c => new { id = c.Id, name = c.Name });
                    return Results.Ok(new { token = store.OpenSession(user.Id, null), companies });
                }
            });

            app.MapPost("/api/auth/company-login", (CompanyLoginRequest request, HttpRequest http, TrackerStore store) =>
            {
                lock (store.Lock)
                {
                    var session = store.FindSession(http);
                    var user = session == null ? null : store.Users.First(u => u.Id == session.UserId);
                    var membership = user?.Memberships.FirstOrDefault(m => m.CompanyId == request.CompanyId);
                    if (membership == null)
                        return Error(401, "Please log in again.");

                    var company = store.Companies.First(c => c.Id == request.CompanyId);
                    var baseUrl = $"{http.Scheme}://{http.Host}/";
                    var userContext = new
                    {
                        userId = user.Id,
                        companyId = company.Id,
                        firstName = user.FirstName,
                        emailId = user.Email,
                        bearerToken = store.OpenSession(user.Id, company.Id),
                        siteUrl = baseUrl + "site/" + company.Id,
                        companyUrl = baseUrl + "site/" + company.Id,
                        backendBasePath = baseUrl,
                        trackerBasePath = baseUrl,
                        signalRBasePath = baseUrl + "hubs/timer",
                        ettBasePath = baseUrl,
                        ettAgentSharedKey = company.EttAgentSharedKey,
                        idleTimeAlertInMin = company.IdleTimeAlertInMin,
                        isAutoStartTracker = company.IsAutoStartTracker,
                        windowsInteractiveAutoUpdatePath = baseUrl + "releases/interactive",
                        windowsSilentAutoUpdatePath = baseUrl + "releases/silent",
                        hybridWorkBasePathUrl = baseUrl + "site/" + company.Id + "/hybrid-work",
                        employeeCode = membership.EmployeeCode
                    };
                    return Results.Ok(new { userContext, trackerConfig = TrackerConfig(company, user), serverUtcNow = DateTime.UtcNow });
                }
            });

            app.MapGet("/api/tracker-config", (HttpRequest http, TrackerStore store) =>
            {
                lock (store.Lock)
                {
                    var session = store.FindSession(http);
                    if (session?.CompanyId == null)
                        return Error(401, "Please log in again.");

                    var company = store.Companies.First(c => c.Id == session.CompanyId);
                    var user = store.Users.First(u => u.Id == session.UserId);
                    return Results.Ok(new { trackerConfig = TrackerConfig(company, user), serverUtcNow = DateTime.UtcNow });
                }
            });

            app.MapPost("/api/auth/reset-password", (ResetPasswordRequest request, TrackerStore store) =>
            {
                if (string.IsNullOrWhiteSpace(request.Email) || string.IsNullOrWhiteSpace(request.NewPassword))
                    return Error(400, "Please enter your e-mail and a new password.");

                lock (store.Lock)
                {
                    var user = store.FindUser(request.Email);
                    if (user == null)
                        return Error(404, "No account uses this e-mail.");

                    user.Password = request.NewPassword;
                    return Results.Ok(new { message = "Your password has been changed." });
                }
            });

            app.MapPost("/api/employee-code", (EmployeeCodeRequest request, HttpRequest http, TrackerStore store) =>
            {
                lock (store.Lock)
                {
                    var session = store.FindSession(http);
                    if (session?.CompanyId == null)
                        return Error(401, "Please log in again.");
                    if (string.IsNullOrWhiteSpace(request.EmployeeCode))
                        return Error(400, "Please enter your employee code.");

                    var code = request.EmployeeCode.Trim();
                    var takenByOther = store.Users.Any(u => u.Id != session.UserId
                        && u.Memberships.Any(m => m.CompanyId == session.CompanyId && string.Equals(m.EmployeeCode, code, StringComparison.OrdinalIgnoreCase)));
                    if (takenByOther)
                        return Error(409, "This employee code belongs to another employee.");

                    store.Users.First(u => u.Id == session.UserId).Memberships.First(m => m.CompanyId == session.CompanyId).EmployeeCode = code;
                    return Results.Ok(new { employeeCode = code });
                }
            });

            app.MapPost("/api/auth/logout", (HttpRequest http, TrackerStore store) =>
            {
                lock (store.Lock)
                {
                    store.CloseSession(http);
                    return Results.Ok();
                }
            });
        }

        /// <summary>The company's configuration, given for this user.</summary>
        private static JsonNode TrackerConfig(CompanyRecord company, UserRecord user)
        {
            var config = company.TrackerConfig.DeepClone();
            config["userContext"] = new JsonObject { ["userId"] = user.Id, ["companyId"] = company.Id };
            return config;
        }
    }
}
