using System;
using System.Threading;
using Sentry;

namespace SyveZa.Services;

/// <summary>
/// Lightweight wrapper around the Sentry .NET SDK.
///
/// Usage:
///   Call CrashReporter.Start() once, as early as possible.
///
///   Start() is idempotent — calling it twice is a no-op the second time.
///
/// The DSN is read from assembly metadata, with the SENTRY_DSN
/// environment variable as a fallback. Nothing is hardcoded here.
/// If SentryDsn is empty, Start() returns without initializing —
/// the app still works, it just doesn't phone home.
/// </summary>
public static class CrashReporter
{
    private static int _started;

    public static void Start()
    {
        // The flag moves 0 to 1 before any work, so a concurrent or repeated call returns at once;
        // it is reset to 0 if initialization throws.
        if (Interlocked.CompareExchange(ref _started, 1, 0) != 0)
            return;

        // An empty or whitespace DSN leaves _started at 1, so later Start() calls return early and
        // Capture calls still reach SentrySdk.
        var dsn = SentryDsn;
        if (string.IsNullOrWhiteSpace(dsn))
            return;

        try
        {
            SentrySdk.Init(o =>
            {
                o.Dsn = dsn;
                o.Environment = "production";
                o.Release = $"com.syveza.vpn@{ThisAssemblyVersion}";
                // Zero means no transactions are sampled; errors are still sent.
                o.TracesSampleRate = 0.0; // no performance tracing
                o.AttachStacktrace = true;
                o.AutoSessionTracking = false;
                o.SendDefaultPii = false;
                // Runs on every event just before sending; returning null would drop the event,
                // returning it sends it.
                o.SetBeforeSend((e, _) =>
                {
                    // Extra safety: drop user data, cookies and auth headers.
                    e.User = null;
                    e.Request.Cookies = null;
                    if (e.Request.Headers != null)
                    {
                        e.Request.Headers.Remove("Authorization");
                        e.Request.Headers.Remove("Cookie");
                    }
                    return e;
                });
            });

            // Tag every event with the platform.
            SentrySdk.ConfigureScope(scope =>
            {
                scope.SetTag("platform", "windows");
            });
        }
        catch (Exception)
        {
            // Never fail app startup because Sentry was unavailable / DSN bad.
            Interlocked.Exchange(ref _started, 0);
        }
    }

    /// <summary>
    /// Manually report a caught exception. Only sends if Start() was
    /// called earlier.
    /// </summary>
    public static void Capture(Exception ex)
    {
        // Comparing 1 with 1 is an atomic read of the flag; the value never changes here.
        if (Interlocked.CompareExchange(ref _started, 1, 1) == 1)
            SentrySdk.CaptureException(ex);
    }

    /// <summary>
    /// Report a non-fatal message (no exception, but still worth tracking).
    /// </summary>
    public static void CaptureMessage(string message, SentryLevel level = SentryLevel.Warning)
    {
        if (Interlocked.CompareExchange(ref _started, 1, 1) == 1)
            SentrySdk.CaptureMessage(message, level);
    }

    private static string SentryDsn
    {
        get
        {
            // 1) Assembly metadata.
            try
            {
                // Only the first SentryDsn entry with a non-empty value wins; an empty entry falls
                // through to the environment variable.
                var attrs = typeof(CrashReporter).Assembly
                    .GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false);
                foreach (System.Reflection.AssemblyMetadataAttribute a in attrs)
                    if (a.Key == "SentryDsn" && !string.IsNullOrEmpty(a.Value))
                        return a.Value;
            }
            catch { }

            // 2) Env var fallback.
            return Environment.GetEnvironmentVariable("SENTRY_DSN") ?? string.Empty;
        }
    }

    private static string ThisAssemblyVersion =>
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";
}
