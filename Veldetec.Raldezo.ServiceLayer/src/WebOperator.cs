/*
 * Exchanges UDP datagrams with controllers over one socket. It offers a request/reply call with a
 * one-second timeout, a broadcast discovery message, and an online check that sends a ping and
 * reports whether a reply came back in time.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Veldetec.CalsaTo.Services.Abstractions;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Operations;

namespace Veldetec.Raldezo.ServiceLayer;

public class WebOperator : IWebOperator
{
    private readonly UdpClient _udpClient;
    private TimeSpan _timeout;

    public WebOperator()
    {
        _udpClient = new UdpClient(0) { EnableBroadcast = true };
        _timeout = TimeSpan.FromSeconds(1);
    }
    
    public async Task<byte[]> SendDataToControllerAsync(E_CNConnectionsSettings address, byte[] data)
    {
        // HubAddress must be a literal IP address, otherwise Parse throws. A missing ChannelNumber
        // becomes port 0.
        var endPoint = new IPEndPoint(IPAddress.Parse(address.HubAddress), address.ChannelNumber.GetValueOrDefault());
        await _udpClient.SendAsync(data, data.Length, endPoint);
        try
        {
            // The reply must come within _timeout (one second).
            using var cts = new CancellationTokenSource(_timeout);
            var response = await _udpClient.ReceiveAsync(cts.Token);
            return response.Buffer;
        }
        catch (OperationCanceledException)
        {
            // Callers see an expired wait as a TimeoutException rather than as a cancellation.
            throw new TimeoutException("Device is not answering.");
        }
    }

    public async Task GetAllControllers(string address, int port)
    {
        var bytes = Encoding.UTF8.GetBytes("DeviceDiscoveryRaldezo[ETH-130]");
        await _udpClient.SendAsync(bytes, bytes.Length, "255.255.255.255", port);
    }

    public async Task<bool> IsControllerOnline(string address, int port, int controllerId)
    {
        var connectionsSettings = new E_CNConnectionsSettings(address,port,controllerId);
        try
        {
            await SendDataToControllerAsync(connectionsSettings, E_CNCommandBuilder.Create()
                .ToAddress((byte)controllerId).WithCommand(E_CNOperation.Common.Ping).Build().GetByteArray());
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }
}
