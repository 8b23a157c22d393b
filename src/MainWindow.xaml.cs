/*
 * Switches the window between a login overlay and the signed-in navigation shell as auth events
 * fire. The constructor sizes the window, labels menu items from their tags and wires the sign-in
 * and sign-out handlers before checking for an existing session. After the root grid loads, the
 * consent dialog runs, and declining it quits the app. Menu selection maps a tag to a page in the
 * content frame.
 */
using SyveZa.Services;
using SyveZa.Views;

namespace SyveZa;

public sealed partial class MainWindow : Microsoft.UI.Xaml.Window
{
    public MainWindow()
    {
        InitializeComponent();
        Title = "SyveZa";
        AppWindow.Resize(new Windows.Graphics.SizeInt32 { Width = 1280, Height = 800 });
        // Each item's Tag is also its localization key suffix, so the tag "plans" looks up
        // "nav.plans".
        foreach (Microsoft.UI.Xaml.Controls.NavigationViewItem item in NavView.MenuItems)
            item.Content = Localization.Instance.Get($"nav.{item.Tag}");

        LoginPage.SignedIn += () =>
        {
            LoginOverlay.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            NavView.Visibility      = Microsoft.UI.Xaml.Visibility.Visible;
            UpdateAccountFooter();
            ContentFrame.Navigate(typeof(ConnectPage));
        };

        // Handles a session that already exists at launch, taking the same steps as the SignedIn
        // handler.
        if (AuthStore.Instance.IsSignedIn)
        {
            LoginOverlay.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            NavView.Visibility      = Microsoft.UI.Xaml.Visibility.Visible;
            UpdateAccountFooter();
            ContentFrame.Navigate(typeof(ConnectPage));
        }

        // Sign-out only swaps visibility, so the frame keeps its page and the footer keeps the old
        // email until the next sign-in.
        AuthStore.Instance.SignedOut += () =>
        {
            NavView.Visibility      = Microsoft.UI.Xaml.Visibility.Collapsed;
            LoginOverlay.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        };

        // The dialog needs RootGrid.XamlRoot, which is only available once the element is loaded.
        RootGrid.Loaded += async (_, _) => await MaybeShowConsentAsync();
    }

    /// Show the consent dialog once on each launch if the user hasn't
    /// accepted yet. Quit on decline (any result other than the primary
    /// button takes the Application.Exit path).
    private async System.Threading.Tasks.Task MaybeShowConsentAsync()
    {
        if (ConsentStore.Instance.Accepted) return;
        var dlg = new Views.ConsentDialog { XamlRoot = RootGrid.XamlRoot };
        var result = await dlg.ShowAsync();
        if (result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary)
        {
            ConsentStore.Instance.Accept();
        }
        else
        {
            Microsoft.UI.Xaml.Application.Current.Exit();
        }
    }

    private void UpdateAccountFooter()
    {
        AccountEmail.Text = AuthStore.Instance.Email ?? "—";
        AccountPlan.Text  = "v 1.0.0";
    }

    private void NavView_SelectionChanged(
        Microsoft.UI.Xaml.Controls.NavigationView sender,
        Microsoft.UI.Xaml.Controls.NavigationViewSelectionChangedEventArgs args)
    {
        // Unknown tags match no case, so the frame stays on its current page.
        if (args.SelectedItem is not Microsoft.UI.Xaml.Controls.NavigationViewItem nvi) return;
        switch (nvi.Tag as string)
        {
            case "connect":  ContentFrame.Navigate(typeof(ConnectPage));  break;
            case "plans":    ContentFrame.Navigate(typeof(PlansPage));    break;
            case "settings": ContentFrame.Navigate(typeof(SettingsPage)); break;
        }
    }
}
