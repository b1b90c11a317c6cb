using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Options;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Configurations;

namespace Veldetec.Raldezo.ECNProtocol.Transports;

/// <summary>
/// Передача кадров по UDP на HubAddress:ChannelNumber (канал ETH-130). One socket on a port the
/// system picks serves every request; the queries scheduler sends one request at a time.
/// </summary>
public class UdpExecutor : IDisposable
{
    private readonly UdpClient _udpClient = new(0);
    private readonly ExecutorsConfigurations _configurations;

    public UdpExecutor(IOptions<ExecutorsConfigurations> configurations)
    {
        _configurations = configurations.Value;
    }

    /// <summary>
    /// Sends the frame and returns the first datagram that comes back from the same end point
    /// within the timeout, or null when none does.
    /// </summary>
    public async Task<byte[]?> SendAsync(E_CNConnectionsSettings settings, byte[] frame)
    {
        var endPoint = new IPEndPoint(IPAddress.Parse(settings.HubAddress), settings.ChannelNumber.GetValueOrDefault());

        // Replies that came too late for an earlier request are dropped, so they are not taken for
        // the answer to this one.
        while (_udpClient.Available > 0)
        {
            IPEndPoint? any = null;
            _udpClient.Receive(ref any);
        }

        await _udpClient.SendAsync(frame, frame.Length, endPoint);

        using var cts = new CancellationTokenSource(_configurations.UdpTimeoutMs);
        try
        {
            while (true)
            {
                var result = await _udpClient.ReceiveAsync(cts.Token);
                if (result.RemoteEndPoint.Equals(endPoint))
                    return result.Buffer;
            }
        }
        catch (OperationCanceledException)
        {
            return null;
        }
    }

    public void Dispose() => _udpClient.Dispose();
}
