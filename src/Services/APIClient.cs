using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using SyveZa.Models;

namespace SyveZa.Services;

/// <summary>
/// Client for the SyveZa API. JSON uses the web defaults (camelCase, case-insensitive); a
/// signed-in call sends the session token as a bearer token.
/// </summary>
public class APIClient
{
    private static readonly Lazy<APIClient> _instance = new(() => new APIClient());
    public static APIClient Instance => _instance.Value;

    internal static readonly HttpClient Http = new();
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Handed in by App; sign-in stores the session here and each call reads its token.</summary>
    public AuthStore? AuthStore { get; set; }

    /// <summary>
    /// Assembly metadata ApiBaseUrl, else the SYVEZA_API_URL environment variable. Nothing is
    /// hardcoded here.
    /// </summary>
    public static string BaseUrl
    {
        get
        {
            foreach (System.Reflection.AssemblyMetadataAttribute a in typeof(APIClient).Assembly
                         .GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false))
                if (a.Key == "ApiBaseUrl" && !string.IsNullOrEmpty(a.Value))
                    return a.Value;
            return Environment.GetEnvironmentVariable("SYVEZA_API_URL") ?? string.Empty;
        }
    }

    private record TokenResponse(string Token);
    private record ErrorResponse(string? Error);

    public Task SignInAsync(string email, string password) => AuthAsync("/auth/login", email, password);

    public Task SignUpAsync(string email, string password) => AuthAsync("/auth/register", email, password);

    private async Task AuthAsync(string path, string email, string password)
    {
        var res = await SendAsync<TokenResponse>(HttpMethod.Post, path, new { email, password, device_label = DeviceLabel.Current });
        AuthStore?.SignIn(res!.Token, email);
    }

    public async Task<SubscriptionPayload> SubAsync() => (await SendAsync<SubscriptionPayload>(HttpMethod.Get, "/sub", null))!;

    public Task RedeemAsync(string code) => SendAsync<object>(HttpMethod.Post, "/redeem", new { code });

    public Task ResetDevicesAsync() => SendAsync<object>(HttpMethod.Post, "/devices/reset", null);

    internal static HttpRequestMessage Request(HttpMethod method, string path, object? body, AuthStore? auth)
    {
        var req = new HttpRequestMessage(method, new Uri(BaseUrl.TrimEnd('/') + path));
        if (body != null) req.Content = JsonContent.Create(body, options: Json);
        if (auth?.Token is { } token) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return req;
    }

    /// <summary>
    /// An error answer throws APIException with the text of error.&lt;code&gt;, else of
    /// error.session_expired for a 401, else error.http_generic; no connection throws it with
    /// status 0 and error.network. T = object reads no body.
    /// </summary>
    private async Task<T?> SendAsync<T>(HttpMethod method, string path, object? body)
    {
        HttpResponseMessage res;
        try
        {
            res = await Http.SendAsync(Request(method, path, body, AuthStore));
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or UriFormatException)
        {
            throw new APIException(0, Localization.Instance.Get("error.network"));
        }

        using (res)
        {
            if (!res.IsSuccessStatusCode)
            {
                var status = (int)res.StatusCode;
                string? code = null;
                try { code = JsonSerializer.Deserialize<ErrorResponse>(await res.Content.ReadAsStringAsync(), Json)?.Error; }
                catch (JsonException) { }
                var key = code != null && Strings.En.ContainsKey("error." + code) ? "error." + code
                    : status == 401 ? "error.session_expired" : "error.http_generic";
                throw new APIException(status, Localization.Instance.Get(key));
            }
            return typeof(T) == typeof(object) ? default : await res.Content.ReadFromJsonAsync<T>(Json);
        }
    }
}

/// <summary>An API call that failed: the HTTP status (0 when the server was not reached) and the localized text.</summary>
public class APIException(int statusCode, string message) : Exception(message)
{
    public int StatusCode { get; } = statusCode;
}
