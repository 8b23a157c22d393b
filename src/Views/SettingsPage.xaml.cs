/*
 * Shows the account from SubscriptionStore and AuthStore and handles device reset, redeeming,
 * theme, language and sign-out. API failures show as the APIException text beside the action that
 * failed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyveZa.Services;

namespace SyveZa.Views;

/// <summary>
/// Account and devices, redeem a code, theme, language and sign-out.
/// </summary>
public sealed partial class SettingsPage : Page
{
    private Localization L => Localization.Instance;
    private SubscriptionStore Store => SubscriptionStore.Instance;

    public SettingsPage()
    {
        InitializeComponent();
        // The enums list their choices in the order of the radio buttons.
        ThemeChoice.SelectedIndex = (int)ThemePrefs.Instance.Current;
        LanguageChoice.SelectedIndex = (int)L.Current;
        Loaded += async (_, _) =>
        {
            ShowAccount();
            await Store.RefreshIfNeededAsync();
            ShowAccount();
        };
    }

    private void ShowAccount()
    {
        var sub = Store.Subscription;
        EmailText.Text = $"{L.Get("settings.email")}: {AuthStore.Instance.Email}";
        PlanText.Text = $"{L.Get("settings.plan")}: {(Store.HasSubscription ? sub!.PlanDisplay : L.Get("settings.plan.none"))}";
        // Device counts appear whenever a subscription object exists, e.g. "2 / 3".
        DevicesText.Text = sub == null ? "" : $"{L.Get("settings.devices")}: {sub.DevicesUsed} / {sub.MaxDevices}";
    }

    private async void ResetDevices_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            await Store.ResetAllDevicesAsync();
            AccountResult.Text = "";
            // A full RefreshAsync, not RefreshIfNeededAsync, so the device count is fetched again
            // after the reset.
            await Store.RefreshAsync();
            ShowAccount();
        }
        catch (APIException ex)
        {
            AccountResult.Text = ex.Message;
        }
    }

    private async void Redeem_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            await Store.RedeemAsync(CodeBox.Text.Trim());
            RedeemResult.Text = L.Get("settings.redeem.ok");
            // No refresh here: RedeemAsync leaves the store holding the new subscription, as
            // GoodCodeActivatesTheSubscription checks.
            ShowAccount();
        }
        catch (APIException ex)
        {
            RedeemResult.Text = ex.Message;
        }
    }

    private void Theme_Changed(object sender, SelectionChangedEventArgs e) =>
        ThemePrefs.Instance.SetTheme((ThemePrefs.AppTheme)ThemeChoice.SelectedIndex, (Application.Current as App)?.RootElement);

    private void Language_Changed(object sender, SelectionChangedEventArgs e)
    {
        var chosen = (Localization.Language)LanguageChoice.SelectedIndex;
        // Returns when the index matches the saved choice, as when the constructor sets it, so the
        // restart note shows only for a real change.
        if (chosen == L.Current) return;
        L.SetLanguage(chosen);
        RestartText.Visibility = Visibility.Visible;
    }

    private async void SignOut_Click(object sender, RoutedEventArgs e)
    {
        // The tunnel stops before the session goes, and SignOut comes last because its SignedOut
        // event may take the window back to sign-in.
        await TunnelManager.Instance.DisconnectAsync();
        // The next account starts from a fresh refresh, not this one's subscription and server.
        Store.Subscription = null;
        Store.SelectedServer = null;
        AuthStore.Instance.SignOut();
    }
}
