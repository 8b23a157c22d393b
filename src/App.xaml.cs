using SyveZa.Services;

namespace SyveZa;

public partial class App : Microsoft.UI.Xaml.Application
{
    /// <summary>
    /// Set only in OnLaunched, so RootElement is null until the main window exists.
    /// </summary>
    private Microsoft.UI.Xaml.Window? _window;
    public Microsoft.UI.Xaml.FrameworkElement? RootElement => _window?.Content as Microsoft.UI.Xaml.FrameworkElement;

    public App()
    {
        InitializeComponent();

        // Apply user language preference early so all ResourceLoader instances use it.
        // Microsoft.Windows.ApplicationModel.Resources reads PrimaryLanguageOverride.
        try
        {
            // A failure reading the saved language is swallowed so startup continues with the
            // system language.
            var code = Localization.Instance.CodeForCurrent;
            if (!string.IsNullOrEmpty(code))
                Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride = code;
        }
        catch { }

        // Wire AuthStore before any Telemetry call.
        var auth = AuthStore.Instance;
        // Both clients share one AuthStore instance, so sign-in state is seen by each without
        // copying.
        APIClient.Instance.AuthStore = auth;
        Telemetry.Instance.AuthStore = auth;

        // Start crash reporter only if user has already consented (silently,
        // no UI). Consent dialog gate shows up in MainWindow.Loaded.
        if (ConsentStore.IsAcceptedSync())
        {
            // Before consent nothing is started here; MainWindow asks and exits if refused.
            CrashReporter.Start();
            Telemetry.Instance.Log("app.launch");
        }
    }

    protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
    {
        _window = new MainWindow();
        if (_window.Content is Microsoft.UI.Xaml.FrameworkElement fe)
            fe.RequestedTheme = ThemePrefs.Instance.AsElementTheme;
        _window.Activate();
    }
}
