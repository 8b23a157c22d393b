// Stand-in for the sing-box binary, so the app and its tests can connect where sing-box is not
// installed. `sing-box run -c <config>` reads the config and exits non-zero with a message when it
// is not one SingBoxConfigBuilder could have written (no outbound tagged proxy with server and
// server_port, or route.final is not proxy); else it prints what it would connect to and runs
// until it is stopped. It creates no network device and carries no traffic.
using System.Text.Json.Nodes;

if (args is not ["run", "-c", var path])
{
    Console.Error.WriteLine("usage: sing-box run -c <config>");
    return 2;
}

var config = JsonNode.Parse(File.ReadAllText(path));
var proxy = config?["outbounds"]?.AsArray().FirstOrDefault(o => (string?)o?["tag"] == "proxy");
var server = (string?)proxy?["server"];
var port = (int?)proxy?["server_port"] ?? 0;
if (string.IsNullOrEmpty(server) || port <= 0)
{
    Console.Error.WriteLine("FATAL: no outbound tagged proxy with server and server_port");
    return 1;
}
if ((string?)config?["route"]?["final"] != "proxy")
{
    Console.Error.WriteLine("FATAL: route.final is not proxy");
    return 1;
}

Console.WriteLine($"INFO: {proxy!["type"]} to {server}:{port}, running until stopped");
await Task.Delay(Timeout.Infinite);
return 0;
