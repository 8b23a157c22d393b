/*
 * Keeps one shared, observable copy of the user's subscription, its server list and the chosen
 * server, filled from the API client so bound UI updates. RefreshAsync does the fetch and records
 * errors, RefreshIfNeededAsync skips it within two minutes of the last successful fetch, and
 * RedeemAsync refetches right after redeeming a code.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SyveZa.Models;

namespace SyveZa.Services;

/// <summary>
/// Observable holder for the user's subscription + selected server.
/// </summary>
[WinRT.GeneratedBindableCustomProperty]
public partial class SubscriptionStore : ObservableObject
{
    /// <summary>
    /// Lazy builds the single instance on first access of Instance.
    /// </summary>
    private static readonly Lazy<SubscriptionStore> _instance = new(() => new SubscriptionStore());
    public static SubscriptionStore Instance => _instance.Value;

    [ObservableProperty] private SubscriptionPayload? _subscription;
    [ObservableProperty] private ObservableCollection<ServerInfo> _servers = new();
    [ObservableProperty] private ServerInfo? _selectedServer;
    [ObservableProperty] private string? _userUUID;

    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _lastError;

    private DateTimeOffset _lastRefresh;

    public bool HasSubscription => Subscription?.IsActive == true;

    public async Task RefreshAsync()
    {
        IsRefreshing = true;
        LastError = null;
        try
        {
            var sub = await APIClient.Instance.SubAsync();
            Subscription = sub;
            UserUUID = sub.UserUuid;

            // The same collection is cleared and refilled rather than replaced, so anything bound
            // to it receives collection change notifications.
            Servers.Clear();
            foreach (var s in sub.Servers) Servers.Add(s);

            // An existing selection is kept even if that server is absent from the new list; only
            // an empty selection takes the first server.
            if (SelectedServer == null && Servers.Count > 0)
                SelectedServer = Servers[0];

            // Set only on success, so after a failed refresh the two-minute window is still
            // measured from the last good fetch.
            _lastRefresh = DateTimeOffset.UtcNow;
        }
        catch (APIException ex)
        {
            LastError = ex.Message;
            // A 403 clears the subscription, making HasSubscription false and forcing the next
            // RefreshIfNeededAsync to fetch; other errors keep the old data.
            if (ex.StatusCode == 403) Subscription = null;
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    public async Task RefreshIfNeededAsync()
    {
        const double ttlMinutes = 2;
        // Example: last success at 10:00, call at 10:01:30 gives 1.5 minutes, under 2, so no
        // fetch; a null subscription always fetches.
        if (Subscription != null && (DateTimeOffset.UtcNow - _lastRefresh).TotalMinutes < ttlMinutes) return;
        await RefreshAsync();
    }

    public async Task RedeemAsync(string code)
    {
        await APIClient.Instance.RedeemAsync(code);
        await RefreshAsync();
    }

    public async Task ResetAllDevicesAsync()
    {
        await APIClient.Instance.ResetDevicesAsync();
    }

    public void SelectServer(ServerInfo s) => SelectedServer = s;
}
