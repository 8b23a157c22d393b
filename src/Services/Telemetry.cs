using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SyveZa.Services;

/// <summary>
/// Posts usage events to the API's /telemetry with the signed-in session. Each event is sent in the
/// background without holding up the caller, and a failure to send is dropped.
/// </summary>
public class Telemetry
{
    private static readonly Lazy<Telemetry> _instance = new(() => new Telemetry());
    public static Telemetry Instance => _instance.Value;

    /// <summary>Handed in by App before any event is logged.</summary>
    public AuthStore? AuthStore { get; set; }

    public void Log(string name, Dictionary<string, object?>? props = null)
    {
        var body = new { @event = name, props = props ?? new() };
        _ = Task.Run(async () =>
        {
            try { (await APIClient.Http.SendAsync(APIClient.Request(HttpMethod.Post, "/telemetry", body, AuthStore))).Dispose(); }
            catch { }
        });
    }

    public void VpnAttempt(string server) => Log("vpn.attempt", new() { ["server"] = server });

    public void VpnSuccess(string server, long ms) => Log("vpn.success", new() { ["server"] = server, ["ms"] = ms });

    public void VpnFail(string server, string type, string message, long ms) =>
        Log("vpn.fail", new() { ["server"] = server, ["type"] = type, ["message"] = message, ["ms"] = ms });

    public void VpnDisconnect(string server) => Log("vpn.disconnect", new() { ["server"] = server });
}
