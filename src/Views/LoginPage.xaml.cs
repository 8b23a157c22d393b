using Microsoft.UI.Xaml;
using SyveZa.Services;

namespace SyveZa.Views;

/// <summary>
/// Sign-in, or sign-up with a confirmed password; the link under the button switches between them.
/// </summary>
public sealed partial class LoginPage : Microsoft.UI.Xaml.Controls.UserControl
{
    private Localization L => Localization.Instance;
    private bool _signUp;

    /// <summary>Raised once the session is stored in AuthStore.</summary>
    public event Action? SignedIn;

    public LoginPage()
    {
        InitializeComponent();
        ShowMode();
    }

    private void ShowMode()
    {
        TitleText.Text        = L.Get(_signUp ? "login.signup.title" : "login.welcome");
        SubtitleText.Text     = L.Get(_signUp ? "login.signup.sub" : "login.welcome.sub");
        SubmitButton.Content  = L.Get(_signUp ? "login.continue" : "login.signin");
        ToggleButton.Content  = L.Get(_signUp ? "login.toggle.signin" : "login.toggle.signup");
        ConfirmField.Visibility = _signUp ? Visibility.Visible : Visibility.Collapsed;
        ErrorText.Text = "";
        Fields_Changed(this, new RoutedEventArgs());
    }

    private void Toggle_Click(object sender, RoutedEventArgs e)
    {
        _signUp = !_signUp;
        ShowMode();
    }

    /// The button stays disabled until email and password are filled and, in sign-up mode, the
    /// confirmation equals the password.
    private void Fields_Changed(object sender, RoutedEventArgs e) =>
        SubmitButton.IsEnabled = EmailField.Text.Trim().Length > 0 && PasswordField.Password.Length > 0
            && (!_signUp || ConfirmField.Password == PasswordField.Password);

    private async void Submit_Click(object sender, RoutedEventArgs e)
    {
        SubmitButton.IsEnabled = false;
        ErrorText.Text = "";
        try
        {
            var email = EmailField.Text.Trim();
            if (_signUp) await APIClient.Instance.SignUpAsync(email, PasswordField.Password);
            else await APIClient.Instance.SignInAsync(email, PasswordField.Password);
            PasswordField.Password = ConfirmField.Password = "";
            SignedIn?.Invoke();
        }
        catch (APIException ex)
        {
            ErrorText.Text = ex.Message;
        }
        Fields_Changed(this, e);
    }
}
