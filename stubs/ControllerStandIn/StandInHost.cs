// Carries frames between the controller stand-ins and the line they sit on: a UDP port (as behind
// an ETH-130 channel) or a serial port (a pty pair from socat stands for the RS-485 converter).
using System.Net;
using System.Net.Sockets;
using Port = System.IO.Ports.SerialPort;

namespace Veldetec.Stubs.ControllerStandIn;

public class StandInHost : IDisposable
{
    private readonly IReadOnlyList<ControllerStandIn> _controllers;
    private readonly CancellationTokenSource _cts = new();
    private readonly List<IDisposable> _resources = new();

    public StandInHost(params ControllerStandIn[] controllers)
    {
        _controllers = controllers;
    }

    public byte[]? Handle(byte[] frame) =>
        _controllers.Select(c => c.Handle(frame)).FirstOrDefault(r => r is not null);

    /// <summary>
    /// Listens on address:port (port 0 picks a free one) and gives the port it got.
    /// </summary>
    public int StartUdp(string address, int port)
    {
        var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), port));
        _resources.Add(udp);
        _ = Task.Run(async () =>
        {
            while (!_cts.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try
                {
                    request = await udp.ReceiveAsync(_cts.Token);
                }
                catch (Exception) when (!_cts.IsCancellationRequested)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }

                var reply = Handle(request.Buffer);
                if (reply is not null)
                    await udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
            }
        });
        return ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
    }

    public void StartSerial(string portName)
    {
        var port = new Port(portName, 38400) { ReadTimeout = 200 };
        port.Open();
        _resources.Add(port);
        _ = Task.Run(() =>
        {
            var frame = new List<byte>();
            var buffer = new byte[256];
            while (!_cts.IsCancellationRequested)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }

                foreach (var b in buffer.Take(count))
                {
                    if (frame.Count == 0 && b != 0x02)
                        continue;
                    frame.Add(b);
                    if (b != 0x03)
                        continue;
                    var reply = Handle(frame.ToArray());
                    frame.Clear();
                    if (reply is not null)
                        port.Write(reply, 0, reply.Length);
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
