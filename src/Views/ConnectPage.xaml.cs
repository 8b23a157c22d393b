/*
 * Shows the subscription's servers, the tunnel status and one connect button, all redrawn by
 * Update from the TunnelManager and SubscriptionStore singletons. On load it draws, awaits a
 * refresh if needed, reselects the stored server and draws again. Picking a list item stores it,
 * and the button toggles the tunnel.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyveZa.Models;
using SyveZa.Services;

namespace SyveZa.Views;

/// <summary>
/// The servers of the subscription and the connect button.
/// </summary>
public sealed partial class ConnectPage : Page
{
    private Localization L => Localization.Instance;
    private SubscriptionStore Store => SubscriptionStore.Instance;
    private TunnelManager Tunnel => TunnelManager.Instance;

    public ConnectPage()
    {
        InitializeComponent();
        // The tunnel handler is attached here and removed on Unloaded, so the long-lived
        // TunnelManager stops calling a page that has left the window.
        Loaded += async (_, _) =>
        {
            Tunnel.PropertyChanged += Tunnel_PropertyChanged;
            Update();
            await Store.RefreshIfNeededAsync();
            // A refresh brings new ServerInfo objects, so the kept choice is found again by Id.
            ServerList.SelectedItem = Store.Servers.FirstOrDefault(s => s.Id == Store.SelectedServer?.Id);
            Update();
        };
        Unloaded += (_, _) => Tunnel.PropertyChanged -= Tunnel_PropertyChanged;
    }

    // sing-box may exit on a background thread, so the update is queued on the page's dispatcher.
    private void Tunnel_PropertyChanged(object? sender, PropertyChangedEventArgs e) => DispatcherQueue.TryEnqueue(Update);

    private void Update()
    {
        // While connected or connecting, the button stays enabled even with no subscription or
        // selection, so a running tunnel can be stopped.
        var on = Tunnel.State is TunnelManager.Status.Connected or TunnelManager.Status.Connecting;
        NoSubscriptionPanel.Visibility = Store.HasSubscription ? Visibility.Collapsed : Visibility.Visible;
        StatusText.Text = L.Get(Tunnel.State switch
        {
            TunnelManager.Status.Connected  => "connect.status.connected",
            TunnelManager.Status.Connecting => "connect.status.connecting",
            _                               => "connect.status.disconnected",
        });
        // The connected server wins over the selected one: connected to A with B selected, the
        // label names A.
        ServerText.Text = Tunnel.ConnectedServer is { } connected ? $"{L.Get("connect.label.connected")} {connected.Name}"
            : Store.SelectedServer is { } selected ? $"{L.Get("connect.label.selected")} {selected.Name}" : "";
        ErrorText.Text = Tunnel.LastError ?? Store.LastError ?? "";
        ConnectButton.IsEnabled = on || (Store.HasSubscription && Store.SelectedServer != null);
    }

    private void ServerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ServerList.SelectedItem is ServerInfo server) Store.SelectServer(server);
        Update();
    }

    private async void Connect_Click(object sender, RoutedEventArgs e)
    {
        await Tunnel.ToggleAsync(Store.SelectedServer!, Store.UserUUID ?? "");
    }
}
