/*
 * Builds a sing-box client configuration as a tree of dictionaries and arrays, then serializes it
 * to indented JSON. WriteConfig calls MakeConfig and writes the result to a fixed file name in the
 * given directory. MakeConfig sets up a TUN inbound, a proxy outbound and a direct outbound,
 * routing rules and DNS. BuildProxyOutbound picks the proxy type from the server's flags, testing
 * naive, then hysteria2, and otherwise using vless. The only shared state is the read-only
 * fingerprint set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using SyveZa.Models;

namespace SyveZa.Services;

/// <summary>
/// Builds a sing-box client config (JSON) at runtime from a ServerInfo.
/// </summary>
public static class SingBoxConfigBuilder
{
    public const string ConfigFileName = "sing-box-config.json";

    /// <summary>
    /// Replaces any existing file at the combined path and returns that path.
    /// </summary>
    public static string WriteConfig(string workingDir, ServerInfo server, string uuid)
    {
        var config = MakeConfig(server, uuid);
        var path = Path.Combine(workingDir, ConfigFileName);
        File.WriteAllText(path, JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true }));
        return path;
    }

    /// <summary>
    /// The values are untyped object? dictionaries and arrays, so JsonSerializer writes the keys
    /// exactly as given and the arrays as JSON arrays.
    /// </summary>
    public static Dictionary<string, object?> MakeConfig(ServerInfo server, string uuid)
    {
        var root = new Dictionary<string, object?>();

        root["log"] = new Dictionary<string, object?> { ["level"] = "info", ["timestamp"] = true };

        root["inbounds"] = new[]
        {
            new Dictionary<string, object?>
            {
                ["type"] = "tun",
                ["tag"] = "tun-in",
                ["interface_name"] = "SyveZa",
                ["address"] = new[] { "172.19.0.1/30" },
                ["mtu"] = 1500,
                ["auto_route"] = true,
                ["strict_route"] = true,
                ["stack"] = "system",
            }
        };

        // The tags "proxy" and "direct" are named again in the route section, so renaming one
        // means changing both places.
        root["outbounds"] = new object[]
        {
            BuildProxyOutbound(server, uuid),
            new Dictionary<string, object?> { ["type"] = "direct", ["tag"] = "direct" },
        };

        // Rules run in order: sniff first, so the dns rule can match traffic detected as DNS.
        // Private IPs go direct, and everything else falls to the "proxy" outbound. "local" must
        // match a DNS server tag.
        root["route"] = new Dictionary<string, object?>
        {
            ["auto_detect_interface"] = true,
            ["final"] = "proxy",
            ["default_domain_resolver"] = "local",
            ["rules"] = new object[]
            {
                new Dictionary<string, object?> { ["action"] = "sniff" },
                new Dictionary<string, object?> { ["protocol"] = "dns", ["action"] = "hijack-dns" },
                new Dictionary<string, object?> { ["ip_is_private"] = true, ["outbound"] = "direct" },
            }
        };

        // The "local" server tag is also used by the route's default_domain_resolver. Names ending
        // in .lan or .local, such as printer.lan, are resolved by it.
        root["dns"] = new Dictionary<string, object?>
        {
            ["servers"] = new object[]
            {
                new Dictionary<string, object?> { ["tag"] = "google", ["type"] = "tls", ["server"] = "8.8.8.8" },
                new Dictionary<string, object?> { ["tag"] = "local", ["type"] = "local" },
            },
            ["rules"] = new object[]
            {
                new Dictionary<string, object?>
                {
                    ["domain_suffix"] = new[] { ".lan", ".local" },
                    ["server"] = "local",
                }
            },
            ["strategy"] = "prefer_ipv4",
        };

        return root;
    }

    /// <summary>
    /// Naive is checked before hysteria2, so a server flagged as both becomes naive. Any server
    /// with neither flag becomes vless.
    /// </summary>
    private static Dictionary<string, object?> BuildProxyOutbound(ServerInfo server, string uuid)
    {
        if (server.IsNaive)
        {
            return new Dictionary<string, object?>
            {
                ["type"] = "naive",
                ["tag"] = "proxy",
                ["server"] = server.Host,
                ["server_port"] = server.Port,
                ["username"] = uuid,
                ["password"] = uuid,
                ["tls"] = new Dictionary<string, object?>
                {
                    ["enabled"] = true,
                    ["server_name"] = server.Sni,
                }
            };
        }

        if (server.IsHy2)
        {
            // The password is the uuid repeated around a colon, so "abc" gives "abc:abc". Null
            // obfs settings fall back to salamander and an empty password.
            return new Dictionary<string, object?>
            {
                ["type"] = "hysteria2",
                ["tag"] = "proxy",
                ["server"] = server.Host,
                ["server_port"] = server.Port,
                ["password"] = $"{uuid}:{uuid}",
                ["obfs"] = new Dictionary<string, object?>
                {
                    ["type"] = server.Obfs ?? "salamander",
                    ["password"] = server.ObfsPassword ?? "",
                },
                ["tls"] = new Dictionary<string, object?>
                {
                    ["enabled"] = true,
                    ["server_name"] = server.Sni,
                    ["insecure"] = false,
                }
            };
        }

        // Both checks are exact and case-sensitive. Any other Network gets no transport block. Any
        // Security other than "tls", including null, takes the reality branch.
        var isWs = server.Network == "ws";
        var isTls = server.Security == "tls";

        var tls = new Dictionary<string, object?>
        {
            ["enabled"] = true,
            ["server_name"] = server.Sni,
            ["utls"] = new Dictionary<string, object?>
            {
                ["enabled"] = true,
                ["fingerprint"] = SafeFingerprint(server.Fingerprint),
            }
        };

        // uTLS is enabled in both branches. Only the tls branch sets ALPN, and only the other
        // branch adds the reality keys.
        if (isTls)
        {
            tls["alpn"] = new[] { "http/1.1" };
        }
        else
        {
            tls["reality"] = new Dictionary<string, object?>
            {
                ["enabled"] = true,
                ["public_key"] = server.PubKey,
                ["short_id"] = server.ShortId,
            };
        }

        var ob = new Dictionary<string, object?>
        {
            ["type"] = "vless",
            ["tag"] = "proxy",
            ["server"] = server.Host,
            ["server_port"] = server.Port,
            ["uuid"] = uuid,
            ["flow"] = "",
            ["packet_encoding"] = "xudp",
            ["tls"] = tls,
        };

        if (isWs)
        {
            // A null or empty WsHost falls back to the server host, and an empty WsPath falls back
            // to "/".
            var host = !string.IsNullOrEmpty(server.WsHost) ? server.WsHost : server.Host;
            var path = !string.IsNullOrEmpty(server.WsPath) ? server.WsPath : "/";
            ob["transport"] = new Dictionary<string, object?>
            {
                ["type"] = "ws",
                ["path"] = path,
                ["headers"] = new Dictionary<string, object?>
                {
                    ["Host"] = host,
                },
            };
        }

        return ob;
    }

    /// <summary>
    /// Uses the default case-sensitive comparer, so "Chrome" does not match.
    /// </summary>
    private static readonly HashSet<string> SupportedFingerprints = new()
    {
        "chrome", "firefox", "safari", "edge", "ios", "android", "360", "qq", "random", "randomized",
    };

    /// <summary>
    /// Null or unlisted values become "chrome". For example, "Chrome" or "opera" both yield
    /// "chrome".
    /// </summary>
    private static string SafeFingerprint(string? fp) =>
        fp != null && SupportedFingerprints.Contains(fp) ? fp : "chrome";
}
