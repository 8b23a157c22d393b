using System;
using System.Text.Json;

namespace SyveZa.Services;

/// <summary>
/// The signed-in session (token and email), kept in the data folder so the next start is signed in.
/// </summary>
public class AuthStore
{
    private const string FileName = "session.json";
    private static readonly Lazy<AuthStore> _instance = new(() => new AuthStore());
    public static AuthStore Instance => _instance.Value;

    private record Session(string Token, string Email);
    private Session? _session;

    /// <summary>Raised after SignOut, so the window can go back to the sign-in screen.</summary>
    public event Action? SignedOut;

    public AuthStore()
    {
        var json = DataFolder.Read(FileName);
        if (json != null) _session = JsonSerializer.Deserialize<Session>(json);
    }

    public bool IsSignedIn => _session != null;
    public string? Email => _session?.Email;
    public string? Token => _session?.Token;

    public void SignIn(string token, string email)
    {
        _session = new Session(token, email);
        DataFolder.Write(FileName, JsonSerializer.Serialize(_session));
    }

    public void SignOut()
    {
        _session = null;
        DataFolder.Delete(FileName);
        SignedOut?.Invoke();
    }
}
