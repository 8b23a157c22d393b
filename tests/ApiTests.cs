/*
 * Runs the services against the API stub through TestEnv, each test first signing up a fresh
 * account. The tests share the singletons, so sign-in state and the selected server carry over
 * unless a test resets them. Error messages are compared with the English texts.
 */
using SyveZa.Services;
using Xunit;

namespace SyveZa.Tests;

/// <summary>Sign-in, subscription, redeem, devices and telemetry against the API stand-in.</summary>
public class ApiTests
{
    private static SubscriptionStore Store => SubscriptionStore.Instance;

    [Fact]
    public async Task SignUpThenSignInStoresTheSession()
    {
        var email = await TestEnv.SignUpAsync();
        Assert.True(AuthStore.Instance.IsSignedIn);
        Assert.Equal(email, AuthStore.Instance.Email);

        AuthStore.Instance.SignOut();
        // A new AuthStore rereads session.json, so this checks that the file was deleted, not only
        // the memory.
        Assert.False(new AuthStore().IsSignedIn);
        await APIClient.Instance.SignInAsync(email, "secret");
        Assert.Equal(email, new AuthStore().Email);

        var taken = await Assert.ThrowsAsync<APIException>(() => APIClient.Instance.SignUpAsync(email, "other"));
        // The stub answers 409 with email_taken. English has error.email_taken, so that text wins.
        Assert.Equal(Strings.En["error.email_taken"], taken.Message);
    }

    [Fact]
    public async Task WrongPasswordGivesInvalidCredentials()
    {
        var email = await TestEnv.SignUpAsync();
        var ex = await Assert.ThrowsAsync<APIException>(() => APIClient.Instance.SignInAsync(email, "wrong"));
        Assert.Equal(401, ex.StatusCode);
        Assert.Equal(Strings.En["error.invalid_credentials"], ex.Message);
    }

    [Fact]
    public async Task NoSubscriptionLeavesHasSubscriptionFalse()
    {
        await TestEnv.SignUpAsync();
        await Store.RefreshAsync();
        Assert.False(Store.HasSubscription);
        // RefreshAsync keeps the 403 no_subscription error in LastError rather than throwing.
        Assert.Equal(Strings.En["error.no_subscription"], Store.LastError);
    }

    [Fact]
    public async Task BadCodesGiveTheirTexts()
    {
        await TestEnv.SignUpAsync();
        // Redeeming this code first makes the third case fail as already used; ns-1234 fails the
        // format check before any lookup.
        await Store.RedeemAsync("NS-YEAR-0001-AAAA");
        foreach (var (code, key) in new[]
                 {
                     ("ns-1234", "error.invalid_code_format"),
                     ("NS-ZZZZ-ZZZZ-ZZZZ", "error.code_not_found"),
                     ("NS-YEAR-0001-AAAA", "error.code_already_used"),
                 })
        {
            var ex = await Assert.ThrowsAsync<APIException>(() => Store.RedeemAsync(code));
            Assert.Equal(Strings.En[key], ex.Message);
        }
    }

    [Fact]
    public async Task GoodCodeActivatesTheSubscription()
    {
        await TestEnv.SignUpAsync();
        // Cleared so the last assertion shows that redeeming picked the first server itself.
        Store.SelectedServer = null;
        await Store.RedeemAsync("NS-MNTH-0001-AAAA");

        Assert.True(Store.HasSubscription);
        Assert.Equal("Monthly", Store.Subscription!.PlanDisplay);
        Assert.Equal(3, Store.Subscription.MaxDevices);
        Assert.False(string.IsNullOrEmpty(Store.UserUUID));
        Assert.Equal(4, Store.Servers.Count);
        Assert.Same(Store.Servers[0], Store.SelectedServer);
    }

    [Fact]
    public async Task ResetDevicesEndsTheOtherSessions()
    {
        var email = await TestEnv.SignUpAsync();
        var other = new APIClient { AuthStore = new AuthStore() };
        await other.SignInAsync(email, "secret");
        await APIClient.Instance.SignInAsync(email, "secret");
        await Store.RedeemAsync("NS-MNTH-0002-AAAA");
        // Three sessions, from the sign-up, the other client's sign-in and this sign-in; the stub
        // counts each one as a device.
        Assert.Equal(3, Store.Subscription!.DevicesUsed);

        await Store.ResetAllDevicesAsync();
        await Store.RefreshAsync();
        // Reset keeps only the caller's session. The other client's token then gets a 401 whose
        // code has no English text, so the session_expired fallback applies.
        Assert.Equal(1, Store.Subscription!.DevicesUsed);
        var ex = await Assert.ThrowsAsync<APIException>(() => other.SubAsync());
        Assert.Equal(Strings.En["error.session_expired"], ex.Message);
    }

    [Fact]
    public async Task TelemetryReachesTheApiWithTheSession()
    {
        var email = await TestEnv.SignUpAsync();
        Telemetry.Instance.VpnSuccess("Tokyo, Japan", 42);
        // Log sends in the background without waiting, so the test polls. It locks TestEnv.Api
        // while reading Events, as the stub's handlers lock their state while adding.
        var seen = await TestEnv.WaitForAsync(() =>
        {
            lock (TestEnv.Api) return TestEnv.Api.Events.Any(e => e.Email == email && e.Event == "vpn.success");
        });
        Assert.True(seen);
    }

    [Fact]
    public async Task NoConnectionGivesNetworkError()
    {
        var url = Environment.GetEnvironmentVariable("SYVEZA_API_URL");
        // This redirects only because BaseUrl falls back to the variable when the assembly has no
        // ApiBaseUrl metadata. The test expects no listener here, so the send fails before any
        // answer.
        Environment.SetEnvironmentVariable("SYVEZA_API_URL", "http://127.0.0.1:1");
        try
        {
            var ex = await Assert.ThrowsAsync<APIException>(() => APIClient.Instance.SubAsync());
            Assert.Equal(0, ex.StatusCode);
            Assert.Equal(Strings.En["error.network"], ex.Message);
        }
        finally
        {
            // Restored so later tests in the same process reach the stub again.
            Environment.SetEnvironmentVariable("SYVEZA_API_URL", url);
        }
    }
}
