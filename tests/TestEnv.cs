using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using SyveZa.Services;
using SyveZa.StubApi;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SyveZa.Tests;

/// <summary>
/// Before any test: a fresh data folder, the API stand-in on a free loopback port, the sing-box
/// stand-in, and the AuthStore wiring that App does.
/// </summary>
internal static class TestEnv
{
    public static StubState Api = null!;

    [ModuleInitializer]
    internal static void Init()
    {
        var home = Directory.CreateTempSubdirectory("syveza-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        Environment.SetEnvironmentVariable("SINGBOX_PATH", Path.Combine(AppContext.BaseDirectory, "sing-box"));

        var app = StubApi.StubApi.Create(["--urls", "http://127.0.0.1:0"]);
        app.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("SYVEZA_API_URL", app.Urls.First());
        Api = app.Services.GetRequiredService<StubState>();

        APIClient.Instance.AuthStore = AuthStore.Instance;
        Telemetry.Instance.AuthStore = AuthStore.Instance;
    }

    public static async Task<string> SignUpAsync()
    {
        var email = $"{Guid.NewGuid():N}@example.com";
        await APIClient.Instance.SignUpAsync(email, "secret");
        return email;
    }

    /// <summary>Polls for up to five seconds, for what happens in the background.</summary>
    public static async Task<bool> WaitForAsync(Func<bool> condition)
    {
        for (var i = 0; i < 50 && !condition(); i++) await Task.Delay(100);
        return condition();
    }
}
