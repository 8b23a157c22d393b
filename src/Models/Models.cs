/*
 * Plain data types that System.Text.Json reads from and writes to JSON: a subscription with its
 * servers, device entries and account details. JsonPropertyName maps the snake_case and camelCase
 * keys, while unattributed properties match by their own names. The JsonIgnore properties are
 * computed from the stored fields and are kept out of serialization.
 */
using System.Text.Json.Serialization;

namespace SyveZa.Models;

public class SubscriptionPayload
{
    [JsonPropertyName("expires_at")] public long ExpiresAt { get; set; }
    [JsonPropertyName("max_devices")] public int MaxDevices { get; set; }
    [JsonPropertyName("devices_used")] public int DevicesUsed { get; set; }
    [JsonPropertyName("status")] public int Status { get; set; }
    [JsonPropertyName("user_uuid")] public string? UserUuid { get; set; }
    [JsonPropertyName("servers")] public List<ServerInfo> Servers { get; set; } = new();
    [JsonPropertyName("plan_type")] public string PlanType { get; set; } = "";
    [JsonPropertyName("vless_uris")] public List<string>? VlessUris { get; set; }
    /// <summary>
    /// Active needs both status 1 and an expiry strictly later than the current Unix second, so an
    /// ExpiresAt equal to now already counts as inactive.
    /// </summary>
    public bool IsActive => Status == 1 && ExpiresAt > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    /// <summary>
    /// Converts the Unix-second expiry into the local time zone of the running machine.
    /// </summary>
    public DateTime ExpiresDate => DateTimeOffset.FromUnixTimeSeconds(ExpiresAt).LocalDateTime;
    /// <summary>
    /// Unrecognised plan types pass through as their raw value instead of failing.
    /// </summary>
    public string PlanDisplay => PlanType switch
    {
        "monthly" => "Monthly",
        "quarterly" => "Quarterly",
        "halfyear" => "Half-year",
        "yearly" => "Yearly",
        "lifetime" => "Lifetime",
        _ => PlanType
    };
}

public class ServerInfo
{
    public string Name { get; set; } = "";
    public string Host { get; set; } = "";
    public int Port { get; set; }
    [JsonPropertyName("publicKey")] public string PubKey { get; set; } = "";
    [JsonPropertyName("shortId")] public string ShortId { get; set; } = "";
    [JsonPropertyName("security")] public string? Security { get; set; }
    [JsonPropertyName("network")] public string? Network { get; set; }
    [JsonPropertyName("wsPath")] public string? WsPath { get; set; }
    [JsonPropertyName("wsHost")] public string? WsHost { get; set; }
    /// <summary>
    /// These defaults remain whenever the JSON omits the key.
    /// </summary>
    public string Sni { get; set; } = "www.microsoft.com";
    public string Fingerprint { get; set; } = "chrome";
    [JsonPropertyName("protocol")] public string? Protocol { get; set; }
    [JsonPropertyName("obfs")] public string? Obfs { get; set; }
    [JsonPropertyName("obfsPassword")] public string? ObfsPassword { get; set; }
    [JsonPropertyName("naiveHost")] public string? NaiveHost { get; set; }
    [JsonPropertyName("naivePort")] public int? NaivePort { get; set; }

    // Derived (client-side)
    [JsonIgnore] public bool IsCdn => (Network ?? "tcp") == "ws";
    [JsonIgnore] public bool IsHy2 => (Protocol ?? "vless") == "hysteria2";
    [JsonIgnore] public bool IsNaive => !string.IsNullOrEmpty(NaiveHost);
    /// <summary>
    /// Servers with the same name share an Id.
    /// </summary>
    [JsonIgnore] public string Id => Name;
    [JsonIgnore]
    public Region Region
    {
        get
        {
            // Case-insensitive substring test on the name, with the Asia list checked first, so a
            // name containing both "tokyo" and "usa" is Asia.
            var n = Name.ToLowerInvariant();
            if (n.Contains("korea") || n.Contains("singapore") || n.Contains("japan") || n.Contains("tokyo")) return Region.Asia;
            if (n.Contains("seattle") || n.Contains("los angeles") || n.Contains("silicon") || n.Contains("chicago") || n.Contains("dallas")
                || n.Contains("atlanta") || n.Contains("miami") || n.Contains("new jersey") || n.Contains("usa")) return Region.UnitedStates;
            return Region.Other;
        }
    }
    [JsonIgnore]
    public string FlagEmoji
    {
        get
        {
            // Country checks run before the Region fallback, so a name with "china" gets its own
            // flag even though Region returns Other for it.
            var n = Name.ToLowerInvariant();
            if (n.Contains("korea")) return "🇰🇷";
            if (n.Contains("singapore")) return "🇸🇬";
            if (n.Contains("japan") || n.Contains("tokyo")) return "🇯🇵";
            if (n.Contains("china")) return "🇨🇳";
            if (Region == Region.UnitedStates) return "🇺🇸";
            return "🌐";
        }
    }
}

public class DeviceInfo
{
    public long Id { get; set; }
    [JsonPropertyName("device_label")] public string? DeviceLabel { get; set; }
    public string? Ua { get; set; }
    public string? Ip { get; set; }
    [JsonPropertyName("last_seen")] public long LastSeen { get; set; }
    [JsonPropertyName("created_at")] public long CreatedAt { get; set; }
}

public class MeResponse
{
    [JsonPropertyName("account_id")] public long AccountId { get; set; }
    public string Email { get; set; } = "";
    /// <summary>
    /// Nullable, so a missing key stays null rather than becoming false.
    /// </summary>
    public bool? Subscribed { get; set; }
}

public enum Region { Asia, UnitedStates, Other }
