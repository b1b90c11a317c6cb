// Starts an ETH-130 stand-in (see Eth130StandIn.cs) with controller stand-ins on its channels:
//   dotnet run --project stubs/Eth130StandIn -- --address 10.213.0.2 [--bind 0.0.0.0]
//       [--broadcast-port 6000 --message DeviceDiscoveryRaldezo[ETH-130]] [--config-port 7001]
//       [--channels 4001,4002] [--addresses 1,2] [--version 1.2.3.4]
using Veldetec.Stubs.ControllerStandIn;
using Veldetec.Stubs.Eth130StandIn;

var options = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    options[args[i].TrimStart('-')] = args[i + 1];

var addresses = options.GetValueOrDefault("addresses", "1").Split(',').Select(byte.Parse).ToArray();
var version = options.GetValueOrDefault("version", "1.2.3.4");
using var eth130 = new Eth130StandIn
{
    Address = options.GetValueOrDefault("address", "127.0.0.1"),
    BroadcastPort = int.Parse(options.GetValueOrDefault("broadcast-port", "0")),
    DiscoveryMessage = options.GetValueOrDefault("message", string.Empty),
    ConfigPort = int.Parse(options.GetValueOrDefault("config-port", "7001")),
    Channels = options.GetValueOrDefault("channels", "4001,4002").Split(',').Select(int.Parse)
        .Select(port => (port, new StandInHost(addresses.Select(a => new ControllerStandIn(a, version, "0A0B0C0D")).ToArray())))
        .ToList()
};
eth130.Start(options.GetValueOrDefault("bind", eth130.Address));
Console.WriteLine($"ETH-130 {eth130.Address}: config port {eth130.ConfigPort}, channels {string.Join(", ", eth130.Channels.Select(c => c.Port))}, controllers {string.Join(", ", addresses)}");

var exit = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; exit.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => exit.Set();
exit.Wait();
