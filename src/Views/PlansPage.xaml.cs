/*
 * On load it refreshes the subscription if needed and, only when one exists, shows the plan and
 * its expiry as a short date. Each plan button opens the browser at the API's checkout, with the
 * button's Tag string as the plan.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SyveZa.Services;

namespace SyveZa.Views;

/// <summary>
/// The plans and the current one; Subscribe opens the API's checkout page for the plan's code.
/// </summary>
public sealed partial class PlansPage : Page
{
    private Localization L => Localization.Instance;

    public PlansPage()
    {
        InitializeComponent();
        Loaded += async (_, _) =>
        {
            var store = SubscriptionStore.Instance;
            await store.RefreshIfNeededAsync();
            if (!store.HasSubscription) return;
            CurrentPlan.Text = $"{L.Get("settings.plan")}: {store.Subscription!.PlanDisplay} · {store.Subscription.ExpiresDate:d}";
            CurrentPlan.Visibility = Visibility.Visible;
        };
    }

    private async void Subscribe_Click(object sender, RoutedEventArgs e)
    {
        var plan = (string)((Button)sender).Tag;
        await Windows.System.Launcher.LaunchUriAsync(new Uri($"{APIClient.BaseUrl.TrimEnd('/')}/checkout?plan={plan}"));
    }
}
