/*
 * Checks two model rules: ServerInfo derives its region and flag emoji from the server name, and
 * SubscriptionPayload counts as active only when its status is 1 and its expiry lies after the
 * current time.
 */
using SyveZa.Models;
using Xunit;

namespace SyveZa.Tests;

/// <summary>The rules the server list and the subscription state rest on.</summary>
public class ModelsTests
{
    [Fact]
    public void FlagComesFromTheCityBeforeTheRegion()
    {
        Assert.Equal(Region.Asia, new ServerInfo { Name = "Tokyo 2" }.Region);
        Assert.Equal("🇯🇵", new ServerInfo { Name = "Tokyo 2" }.FlagEmoji);
        // The name mentions both Singapore and USA, yet the Singapore flag wins, so the city is
        // matched before the region.
        Assert.Equal("🇸🇬", new ServerInfo { Name = "Singapore via USA" }.FlagEmoji);
        Assert.Equal("🇺🇸", new ServerInfo { Name = "Dallas" }.FlagEmoji);
        Assert.Equal(Region.Other, new ServerInfo { Name = "China Telecom" }.Region);
        // Frankfurt is a city with no matched flag, so it falls back to the globe.
        Assert.Equal("🌐", new ServerInfo { Name = "Frankfurt" }.FlagEmoji);
    }

    [Fact]
    public void ActiveNeedsStatusOneAndAFutureExpiry()
    {
        // Expiry is in Unix seconds; one day either side keeps both cases clear of the present
        // moment.
        var future = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds();
        Assert.True(new SubscriptionPayload { Status = 1, ExpiresAt = future }.IsActive);
        Assert.False(new SubscriptionPayload { Status = 0, ExpiresAt = future }.IsActive);
        Assert.False(new SubscriptionPayload { Status = 1, ExpiresAt = DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds() }.IsActive);
    }
}
