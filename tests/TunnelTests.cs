/*
 * Drives the shared TunnelManager through connect, disconnect and a toggle issued mid-connect,
 * leaving it disconnected afterwards. Then checks the sing-box config that SingBoxConfigBuilder
 * makes for a ServerInfo, by serializing it to JSON and reading the first outbound.
 */
using System.Diagnostics;
using System.Text.Json;
using SyveZa.Models;
using SyveZa.Services;
using Xunit;

namespace SyveZa.Tests;

/// <summary>Connect and disconnect through TunnelManager with the sing-box stand-in, and the config rules.</summary>
public class TunnelTests
{
    private static TunnelManager Tunnel => TunnelManager.Instance;
    /// <summary>
    /// One instance is reused across every toggle, and the Assert.Same check relies on the manager
    /// keeping this exact object.
    /// </summary>
    private static readonly ServerInfo Tokyo = new() { Name = "Tokyo, Japan", Host = "tokyo.example.net", Port = 443 };

    [Fact]
    public async Task ToggleConnectsThenDisconnects()
    {
        await Tunnel.ToggleAsync(Tokyo, "uuid-1");
        Assert.Equal(TunnelManager.Status.Connected, Tunnel.State);
        Assert.Same(Tokyo, Tunnel.ConnectedServer);
        // The config lands in the data folder prepared before the tests; finding the host in it
        // shows this server was used.
        var config = File.ReadAllText(Path.Combine(DataFolder.Dir, SingBoxConfigBuilder.ConfigFileName));
        Assert.Contains("tokyo.example.net", config);

        await Tunnel.ToggleAsync(Tokyo, "uuid-1");
        Assert.Equal(TunnelManager.Status.Disconnected, Tunnel.State);
        Assert.Null(Tunnel.ConnectedServer);
        // No process named sing-box remains, so disconnecting ends the child process.
        Assert.Empty(Process.GetProcessesByName("sing-box"));

        // Toggled off while the connect attempt still waits for sing-box: no error follows.
        var connecting = Tunnel.ToggleAsync(Tokyo, "uuid-1");
        // This toggle runs before the first one is awaited, so it arrives while that connect is
        // still pending and turns it off.
        await Tunnel.ToggleAsync(Tokyo, "uuid-1");
        await connecting;
        Assert.Equal(TunnelManager.Status.Disconnected, Tunnel.State);
        // LastError stays null, so a connect cut short this way is not reported as a failure.
        Assert.Null(Tunnel.LastError);
    }

    [Fact]
    public async Task ServerWithoutHostEndsInError()
    {
        // With no Host the connect cannot succeed, and the state becomes Error with a message.
        await Tunnel.ConnectAsync(new ServerInfo { Name = "Broken", Port = 443 }, "uuid-1");
        Assert.Equal(TunnelManager.Status.Error, Tunnel.State);
        Assert.False(string.IsNullOrEmpty(Tunnel.LastError));
        // Disconnects so the next test does not start from the Error state.
        await Tunnel.DisconnectAsync();
    }

    /// <summary>
    /// Builds a config with user id u and returns its first outbound, the proxy entry under test.
    /// </summary>
    private static JsonElement Proxy(ServerInfo server) =>
        JsonSerializer.SerializeToElement(SingBoxConfigBuilder.MakeConfig(server, "u"))
            .GetProperty("outbounds")[0];

    [Fact]
    public void NaiveComesBeforeHysteria2BeforeVless()
    {
        // NaiveHost takes precedence even when Protocol asks for hysteria2.
        Assert.Equal("naive", Proxy(new() { NaiveHost = "n", Protocol = "hysteria2" }).GetProperty("type").GetString());
        var hy2 = Proxy(new() { Protocol = "hysteria2" });
        Assert.Equal("hysteria2", hy2.GetProperty("type").GetString());
        // With user id u, the password comes out as u:u.
        Assert.Equal("u:u", hy2.GetProperty("password").GetString());
        Assert.Equal("salamander", hy2.GetProperty("obfs").GetProperty("type").GetString());
        // An empty ServerInfo falls through to vless.
        Assert.Equal("vless", Proxy(new()).GetProperty("type").GetString());
    }

    [Fact]
    public void VlessTlsOrRealityWithTransportAndFingerprintFallbacks()
    {
        // A PubKey selects REALITY, and the fingerprint is lowercased, so Chrome becomes chrome.
        var reality = Proxy(new() { PubKey = "pk", Fingerprint = "Chrome" }).GetProperty("tls");
        Assert.Equal("pk", reality.GetProperty("reality").GetProperty("public_key").GetString());
        Assert.False(reality.TryGetProperty("alpn", out _));
        Assert.Equal("chrome", reality.GetProperty("utls").GetProperty("fingerprint").GetString());

        // Without a PubKey and with Security set to tls, plain TLS is used; the ws network gets
        // alpn http/1.1.
        var ws = Proxy(new() { Host = "h", Security = "tls", Network = "ws", Fingerprint = "firefox" });
        Assert.False(ws.GetProperty("tls").TryGetProperty("reality", out _));
        Assert.Equal("http/1.1", ws.GetProperty("tls").GetProperty("alpn")[0].GetString());
        Assert.Equal("firefox", ws.GetProperty("tls").GetProperty("utls").GetProperty("fingerprint").GetString());
        var transport = ws.GetProperty("transport");
        // No path was given, so the path defaults to /, and the Host header copies the server's
        // Host.
        Assert.Equal("/", transport.GetProperty("path").GetString());
        Assert.Equal("h", transport.GetProperty("headers").GetProperty("Host").GetString());
    }
}
