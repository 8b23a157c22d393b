// Stand-in for the SyveZa service (sign-in and billing), so the app and its tests run without it.
// Accounts, sessions, used redeem codes and subscriptions live in memory; plans, redeem codes and
// servers are read from data.json beside this file. Telemetry events are printed and kept.
// Checkout always answers unpaid and never activates anything.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SyveZa.StubApi;

public class Account
{
    public string Email = "", Password = "", PlanType = "";
    public string? UserUuid;
    public long ExpiresAt;
    public int MaxDevices;
}

public record TelemetryEvent(string? Email, string Event, JsonObject? Props);

public class StubState
{
    public readonly Dictionary<string, Account> Accounts = new();   // by email
    public readonly Dictionary<string, Account> Sessions = new();   // by token
    public readonly HashSet<string> UsedCodes = new();
    public readonly List<TelemetryEvent> Events = new();
}

public static class StubApi
{
    record AuthRequest(string Email, string Password);
    record RedeemRequest(string Code);
    record TelemetryRequest(string Event, JsonObject? Props);

    public static void Main(string[] args) => Create(args).Run();

    /// <summary>Builds the server; pass --urls http://127.0.0.1:PORT to choose where it listens.</summary>
    public static WebApplication Create(string[] args)
    {
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
        var state = new StubState();
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton(state);
        var app = builder.Build();

        IResult Error(int status, string code) => Results.Json(new { error = code }, statusCode: status);
        string Token(HttpContext c) => c.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
        Account? Caller(HttpContext c) => state.Sessions.GetValueOrDefault(Token(c));
        string NewSession(Account a)
        {
            var token = Guid.NewGuid().ToString("N");
            state.Sessions[token] = a;
            return token;
        }

        app.MapPost("/auth/register", (AuthRequest r) =>
        {
            lock (state)
            {
                if (state.Accounts.ContainsKey(r.Email)) return Error(409, "email_taken");
                var a = state.Accounts[r.Email] = new Account { Email = r.Email, Password = r.Password };
                return Results.Json(new { token = NewSession(a) });
            }
        });

        app.MapPost("/auth/login", (AuthRequest r) =>
        {
            lock (state)
            {
                if (!state.Accounts.TryGetValue(r.Email, out var a) || a.Password != r.Password)
                    return Error(401, "invalid_credentials");
                return Results.Json(new { token = NewSession(a) });
            }
        });

        app.MapGet("/sub", (HttpContext c) =>
        {
            lock (state)
            {
                if (Caller(c) is not { } a) return Error(401, "unauthorized");
                if (a.ExpiresAt <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return Error(403, "no_subscription");
                return Results.Json(new
                {
                    expires_at = a.ExpiresAt,
                    max_devices = a.MaxDevices,
                    devices_used = state.Sessions.Values.Count(s => s == a),
                    status = 1,
                    user_uuid = a.UserUuid,
                    servers = data["servers"],
                    plan_type = a.PlanType,
                });
            }
        });

        app.MapPost("/redeem", (HttpContext c, RedeemRequest r) =>
        {
            lock (state)
            {
                if (Caller(c) is not { } a) return Error(401, "unauthorized");
                if (!Regex.IsMatch(r.Code, "^NS-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$")) return Error(400, "invalid_code_format");
                if (data["codes"]?[r.Code] is not { } planType) return Error(404, "code_not_found");
                if (!state.UsedCodes.Add(r.Code)) return Error(409, "code_already_used");
                var plan = data["plans"]![(string)planType!]!;
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                a.PlanType = (string)planType!;
                a.ExpiresAt = Math.Max(a.ExpiresAt, now) + (long)plan["days"]! * 86400;
                a.MaxDevices = (int)plan["max_devices"]!;
                a.UserUuid ??= Guid.NewGuid().ToString();
                return Results.Ok();
            }
        });

        app.MapPost("/devices/reset", (HttpContext c) =>
        {
            lock (state)
            {
                if (Caller(c) is not { } a) return Error(401, "unauthorized");
                foreach (var token in state.Sessions.Where(s => s.Value == a && s.Key != Token(c)).Select(s => s.Key).ToList())
                    state.Sessions.Remove(token);
                return Results.Ok();
            }
        });

        app.MapPost("/telemetry", (HttpContext c, TelemetryRequest r) =>
        {
            lock (state)
            {
                var e = new TelemetryEvent(Caller(c)?.Email, r.Event, r.Props);
                state.Events.Add(e);
                Console.WriteLine($"telemetry: {e.Email ?? "(anonymous)"} {e.Event} {e.Props?.ToJsonString()}");
                return Results.NoContent();
            }
        });

        app.MapGet("/checkout", (string plan) =>
            data["plans"]?[plan] == null
                ? Results.NotFound()
                : Results.Content($"<html><body><h1>Checkout: {plan}</h1><p>Unpaid. This stand-in takes no payment and activates nothing.</p></body></html>", "text/html"));

        return app;
    }
}
