/*
 * Stores the app theme choice in local settings under one key, loads it when the singleton is
 * first created, and maps it to a XAML ElementTheme that can be applied to a root element.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Windows.Storage;
using Microsoft.UI.Xaml;

namespace SyveZa.Services;

[WinRT.GeneratedBindableCustomProperty]
public partial class ThemePrefs : ObservableObject
{
    private static readonly Lazy<ThemePrefs> _instance = new(() => new ThemePrefs());
    public static ThemePrefs Instance => _instance.Value;

    public enum AppTheme { System, Light, Dark }

    [ObservableProperty] private AppTheme _current;

    private ThemePrefs()
    {
        // A missing key or any value other than "light" or "dark" reads as System.
        var v = (string?)ApplicationData.Current.LocalSettings.Values["ns.theme"];
        _current = v switch
        {
            "light" => AppTheme.Light,
            "dark"  => AppTheme.Dark,
            _       => AppTheme.System,
        };
    }

    public ElementTheme AsElementTheme => Current switch
    {
        AppTheme.Light => ElementTheme.Light,
        AppTheme.Dark  => ElementTheme.Dark,
        _              => ElementTheme.Default,
    };

    /// <summary>
    /// With a null root only Current and the stored setting change; nothing is applied to the UI
    /// here.
    /// </summary>
    public void SetTheme(AppTheme t, FrameworkElement? root)
    {
        Current = t;
        // System is stored as "system", which the constructor reads back through its default arm.
        ApplicationData.Current.LocalSettings.Values["ns.theme"] = t switch
        {
            AppTheme.Light => "light",
            AppTheme.Dark  => "dark",
            _              => "system",
        };
        if (root != null) root.RequestedTheme = AsElementTheme;
    }
}
