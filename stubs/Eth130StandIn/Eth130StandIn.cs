// Stand-in for an ETH-130 Ethernet/RS-485 converter (a device that can't be had here). It answers
// the discovery message with its 20-byte description, answers the config-port commands the
// crawlers send (command, length, data; replies laid out the same way), and carries E-CN frames
// arriving on its channel ports to the controller stand-ins on that channel.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Veldetec.Stubs.ControllerStandIn;

namespace Veldetec.Stubs.Eth130StandIn;

public class Eth130StandIn : IDisposable
{
    private readonly CancellationTokenSource _cts = new();
    private readonly List<IDisposable> _resources = new();

    public string Address { get; init; } = "127.0.0.1";
    public string Mask { get; init; } = "255.255.255.0";
    public string Gateway { get; init; } = "0.0.0.0";
    public byte[] Mac { get; init; } = { 0x00, 0x1A, 0x0A, 0x01, 0x02, 0x03 };
    public byte[] Firmware { get; init; } = { 2, 0, 1, 5 };
    public byte[] SerialNumber { get; init; } = { 12, 34, 5, 67 };
    public int ConfigPort { get; init; } = 7001;
    public int BroadcastPort { get; init; }
    public string DiscoveryMessage { get; init; } = string.Empty;

    /// <summary>
    /// Channel UDP ports in channel order, each with the controllers on its line.
    /// </summary>
    public List<(int Port, StandInHost Controllers)> Channels { get; init; } = new();

    /// <summary>
    /// Listens on bindAddress: discovery (when BroadcastPort is set), config port and channels.
    /// </summary>
    public void Start(string bindAddress)
    {
        if (BroadcastPort != 0)
            Listen(bindAddress, BroadcastPort, request =>
                Encoding.UTF8.GetString(request) == DiscoveryMessage ? Describe() : null);
        Listen(bindAddress, ConfigPort, Configure);
        foreach (var (port, controllers) in Channels)
        {
            controllers.StartUdp(bindAddress, port);
            _resources.Add(controllers);
        }
    }

    /// <summary>
    /// MAC 0-5, IP 6-9, mask 10-13, gateway 14-17, config port 18-19 (big-endian).
    /// </summary>
    public byte[] Describe() =>
        Mac.Concat(IPAddress.Parse(Address).GetAddressBytes())
            .Concat(IPAddress.Parse(Mask).GetAddressBytes())
            .Concat(IPAddress.Parse(Gateway).GetAddressBytes())
            .Concat(new[] { (byte)(ConfigPort >> 8), (byte)ConfigPort })
            .ToArray();

    private byte[]? Configure(byte[] request)
    {
        if (request.Length < 2 || request[1] != request.Length - 2)
            return null;
        var socket = request.Length > 2 ? request[2] : 0;
        // Destination queries count sockets from 5, serial settings from 0.
        var channel = request[0] is 0x10 or 0x11 ? socket - 5 : socket;
        byte[]? data = request[0] switch
        {
            0x01 => Firmware,
            0x02 => SerialNumber,
            0x10 when channel < Channels.Count => IPAddress.Parse(Address).GetAddressBytes(),
            0x11 when channel < Channels.Count => new[] { (byte)(Channels[channel].Port >> 8), (byte)Channels[channel].Port },
            0x12 when channel < Channels.Count => new byte[] { 6 },
            0x13 when channel < Channels.Count => new byte[] { 1 },
            0x14 when channel < Channels.Count => new byte[] { 0 },
            0x15 when channel < Channels.Count => new byte[] { 1 },
            _ => null
        };
        return data is null ? null : new[] { request[0], (byte)data.Length }.Concat(data).ToArray();
    }

    private void Listen(string bindAddress, int port, Func<byte[], byte[]?> answer)
    {
        var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(bindAddress), port)) { EnableBroadcast = true };
        _resources.Add(udp);
        _ = Task.Run(async () =>
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    var request = await udp.ReceiveAsync(_cts.Token);
                    var reply = answer(request.Buffer);
                    if (reply is not null)
                        await udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                }
                catch (Exception) when (!_cts.IsCancellationRequested)
                {
                }
                catch (Exception)
                {
                    return;
                }
            }
        });
    }

    public void Dispose()
    {
        _cts.Cancel();
        _resources.ForEach(r => r.Dispose());
    }
}
