/*
 * Drives one sing-box process as the VPN tunnel and exposes its status as observable properties.
 * ConnectAsync writes a config for the chosen server into the data folder, starts the runner,
 * waits 800 ms and then marks the tunnel connected or failed; DisconnectAsync stops the runner.
 * The runner's Exited event resets state if the process exits while connecting or connected, and a
 * disconnect counter lets a connect still waiting notice it was cancelled. Telemetry records
 * attempts, successes, failures and disconnects of known servers.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SyveZa.Models;

namespace SyveZa.Services;

[WinRT.GeneratedBindableCustomProperty]
public partial class TunnelManager : ObservableObject
{
    public enum Status
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        Error,
    }

    private static readonly Lazy<TunnelManager> _instance = new(() => new TunnelManager());
    public static TunnelManager Instance => _instance.Value;

    [ObservableProperty] private Status _state;
    [ObservableProperty] private DateTimeOffset? _connectedSince;
    [ObservableProperty] private string? _lastError;
    [ObservableProperty] private ServerInfo? _connectedServer;
    private readonly SingBoxRunner _runner = new();

    // For VPN-connect-time telemetry.
    private DateTimeOffset _connectStartedAt;
    // Bumped by DisconnectAsync, so a connect attempt still waiting on sing-box knows it was cancelled.
    private int _disconnects;

    public TunnelManager()
    {
        // Only while Connected or Connecting does an exit change State: code 0 gives Disconnected,
        // any other Error, and both record the code in LastError. Server and start time are
        // cleared on every exit.
        _runner.Exited += code =>
        {
            if (State == Status.Connected || State == Status.Connecting)
            {
                State = code == 0 ? Status.Disconnected : Status.Error;
                LastError = $"sing-box exited with code {code}";
            }
            ConnectedSince = null;
            ConnectedServer = null;
        };
    }

    public async Task ConnectAsync(ServerInfo server, string uuid)
    {
        // Disconnecting and Error states allow a new attempt; only an active or pending connection
        // is ignored.
        if (State == Status.Connected || State == Status.Connecting) return;

        State = Status.Connecting;
        _connectStartedAt = DateTimeOffset.UtcNow;
        LastError = null;
        Telemetry.Instance.VpnAttempt(server.Name);
        // Snapshot of the counter; a DisconnectAsync during the awaits below makes it differ.
        var disconnects = _disconnects;

        try
        {
            var dataDir = DataFolder.Dir;
            Directory.CreateDirectory(dataDir);
            var configPath = SingBoxConfigBuilder.WriteConfig(dataDir, server, uuid);

            await _runner.StartAsync(configPath);
            await Task.Delay(800); // give it a beat to either bind or crash
            // Toggled off meanwhile: DisconnectAsync has already stopped sing-box and set the state.
            if (disconnects != _disconnects) return;

            // A process that died within the 800 ms wait is turned into a failure by the catch
            // block.
            if (!_runner.IsRunning)
                throw new Exception("sing-box failed to start (exited immediately)");

            ConnectedServer = server;
            ConnectedSince = DateTimeOffset.UtcNow;
            State = Status.Connected;
            // Elapsed time runs from the attempt start, so it includes the 800 ms wait.
            Telemetry.Instance.VpnSuccess(server.Name, (long)(DateTimeOffset.UtcNow - _connectStartedAt).TotalMilliseconds);
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
            State = Status.Error;
            // Stops the runner so a partly started process is not left running after a failure.
            await _runner.StopAsync();
            Telemetry.Instance.VpnFail(server.Name, ex.GetType().Name, ex.Message, (long)(DateTimeOffset.UtcNow - _connectStartedAt).TotalMilliseconds);
        }
    }

    public async Task DisconnectAsync()
    {
        // Error still goes through the stop, so a failed attempt can be cleaned up here.
        if (State == Status.Disconnected) return;
        // Incremented before stopping so a connect waiting on the delay returns instead of
        // overwriting Disconnected.
        _disconnects++;
        // Captured before clearing; a tunnel that never connected has no server and logs no
        // disconnect.
        var server = ConnectedServer;
        State = Status.Disconnecting;
        await _runner.StopAsync();
        State = Status.Disconnected;
        ConnectedSince = null;
        ConnectedServer = null;
        if (server != null) Telemetry.Instance.VpnDisconnect(server.Name);
    }

    public async Task ToggleAsync(ServerInfo server, string uuid)
    {
        // Connecting counts as on, so toggling during a connect cancels it through
        // DisconnectAsync.
        if (State == Status.Connected || State == Status.Connecting)
            await DisconnectAsync();
        else
            await ConnectAsync(server, uuid);
    }
}
