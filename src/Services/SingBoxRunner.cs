using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace SyveZa.Services;

/// <summary>
/// Runs sing-box with a config file: SINGBOX_PATH, else sing-box.exe beside the app.
/// </summary>
public class SingBoxRunner
{
    private Process? _process;

    /// <summary>Raised with the exit code whenever the process ends, whether it crashed or was stopped.</summary>
    public event Action<int>? Exited;

    public bool IsRunning => _process is { HasExited: false };

    public Task StartAsync(string configPath)
    {
        var exe = Environment.GetEnvironmentVariable("SINGBOX_PATH");
        if (string.IsNullOrEmpty(exe)) exe = Path.Combine(AppContext.BaseDirectory, "sing-box.exe");
        var psi = new ProcessStartInfo(exe)
        {
            WorkingDirectory = Path.GetDirectoryName(configPath)!,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        psi.ArgumentList.Add("run");
        psi.ArgumentList.Add("-c");
        psi.ArgumentList.Add(configPath);

        var process = new Process { StartInfo = psi, EnableRaisingEvents = true };
        process.Exited += (_, _) => Exited?.Invoke(process.ExitCode);
        process.Start();
        _process = process;
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        var process = _process;
        _process = null;
        if (process == null) return;
        if (!process.HasExited)
        {
            process.Kill(entireProcessTree: true);
            await process.WaitForExitAsync();
        }
    }
}
