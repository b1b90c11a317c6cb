// Starts E-CN controller stand-ins (see ControllerStandIn.cs) on a UDP port and/or a serial port:
//   dotnet run --project stubs/ControllerStandIn -- --udp 4001 [--bind 127.0.0.1] [--serial /dev/pts/N]
//       [--addresses 1,2] [--version 1.2.3.4] [--serial-number 0A0B0C0D]
using Veldetec.Stubs.ControllerStandIn;

var options = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    options[args[i].TrimStart('-')] = args[i + 1];

var controllers = options.GetValueOrDefault("addresses", "1").Split(',')
    .Select(a => new ControllerStandIn(byte.Parse(a), options.GetValueOrDefault("version", "1.2.3.4"),
        options.GetValueOrDefault("serial-number", "0A0B0C0D")))
    .ToArray();

using var host = new StandInHost(controllers);
if (options.TryGetValue("udp", out var udpPort))
    Console.WriteLine($"UDP {options.GetValueOrDefault("bind", "127.0.0.1")}:{host.StartUdp(options.GetValueOrDefault("bind", "127.0.0.1"), int.Parse(udpPort))}");
if (options.TryGetValue("serial", out var serialPort))
{
    host.StartSerial(serialPort);
    Console.WriteLine($"Serial {serialPort}");
}

Console.WriteLine($"Controllers: {string.Join(", ", controllers.Select(c => c.Address))}");
var exit = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; exit.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => exit.Set();
exit.Wait();
