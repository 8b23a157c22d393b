using SyveZa.Services;

namespace SyveZa.Views;

/// <summary>
/// Asks for consent to data collection. Primary = accept, close = decline; MainWindow acts on the
/// result.
/// </summary>
public sealed partial class ConsentDialog : Microsoft.UI.Xaml.Controls.ContentDialog
{
    private Localization L => Localization.Instance;

    public ConsentDialog()
    {
        InitializeComponent();
    }
}
