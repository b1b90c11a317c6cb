/*
 * Reads per-channel socket settings from an Ethernet converter over UDP and pings controller
 * addresses through it. GetChannelsAsync walks the configured channels in order and sends six
 * query commands per channel to port 7001 from one ephemeral client. After each query it listens
 * for 100 ms and keeps the value from the last reply that arrived. GetControllersAsync pings
 * controller addresses 1 to 16 at a given endpoint and parses every reply it receives. All queries
 * run one after another, so a channel scan takes about 0.6 s per configured channel and a
 * controller scan about 1.6 s.
 */
using System.Net.Sockets;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ServiceLayer.Configurations;
using Veldetec.Raldezo.Eth130Api.Commands;
using Veldetec.Raldezo.Eth130Api.Commands.Builders;

namespace Veldetec.Raldezo.ServiceLayer.WebCrawlers;

public class Eth130Crawler
{
    private readonly WebCrawlerConfigurations _configs;
    /// <summary>
    /// Stays null unless a caller sets it after construction; every use goes through ?., so an
    /// unset reporter just skips the messages, and only GetControllersAsync reports.
    /// </summary>
    public IProgress<string> ProgressReporter { get; set; } = null!;
    
    public Eth130Crawler(WebCrawlerConfigurations configs)
    {
        _configs = configs;
    }
    
    public async Task<List<Eth130Channel>> GetChannelsAsync(Eth130 interfaceConverter)
    {
        var channels = new List<Eth130Channel>();
        // Port 0 lets the OS pick a free local port. The same client sends every query and
        // receives every reply, and it is disposed only after all channels are done.
        using var udpClient = new UdpClient(0);
        // Holds the 1-based position of the entry in _configs.Channels, so socket indices follow
        // the configuration's enumeration order; e.g. the third entry gives counter 3, index 7 for
        // the destination queries and index 2 for the serial-setting queries.
        var counter = 0;
        foreach (var converterChannelInfo in _configs.Channels)
        {
            counter++;
            // Only Name and Port come from configuration; every other field keeps its default if
            // no reply arrives within its window.
            var channel = new Eth130Channel
            {
                Port = converterChannelInfo.Value,
                Name = "Канал " + converterChannelInfo.Key
            };
            // Destination IP and port are queried with channel index counter + 4, the serial
            // settings below with counter - 1; with counter starting at 1 these are 5.. and 0...
            var command = new Eth130CommandBuilder(Eth130Command
                .GetSocketIpDestination, new byte[] {(byte) (counter + 4) }).Build();
            // Each query goes to the converter's port 7001; replies are read on this method's own
            // client.
            udpClient.Send(command, command.Length, interfaceConverter.Address, 7001);
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                var cToken = cts.Token;
                // Reads every reply for 100 ms and keeps the last one; the loop only ends through
                // the OperationCanceledException caught below.
                while (!cToken.IsCancellationRequested)
                {
                    // When the window closes, the token makes ReceiveAsync throw
                    // OperationCanceledException, which leaves the loop; a window with no reply
                    // leaves the field untouched.
                    var result = await udpClient.ReceiveAsync(cToken);
                    var response = result.Buffer;
                    // The IP is taken from the last four bytes of the reply, e.g. ...C0 A8 01 0A
                    // gives 192.168.1.10.
                    channel.IpDestination = $"{response[^4]}.{response[^3]}.{response[^2]}.{response[^1]}";
                }
            }
            catch (OperationCanceledException){}
            // Uses the same socket index as the IP query above.
            command = new Eth130CommandBuilder(Eth130Command
                .GetSocketPortDestination, new byte[] {(byte) (counter + 4)}).Build();
            udpClient.Send(command, command.Length, interfaceConverter.Address, 7001);
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                var cToken = cts.Token;
                while (!cToken.IsCancellationRequested)
                {
                    var result = await udpClient.ReceiveAsync(cToken);
                    var response = result.Buffer;
                    // Big-endian port from the last two bytes: 0x1F 0x90 gives 31*256+144 = 8080.
                    channel.PortDestination = response[^2]*256 + response[^1];
                }
            }
            catch (OperationCanceledException){}
            // The serial-setting queries use the zero-based index counter - 1. Each stores the
            // last byte of the reply as a raw code and does not convert it here.
            command = new Eth130CommandBuilder(Eth130Command
                .GetSocketBaudRate, new byte[] {(byte) (counter - 1)}).Build();
            udpClient.Send(command, command.Length, interfaceConverter.Address, 7001);
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                var cToken = cts.Token;
                while (!cToken.IsCancellationRequested)
                {
                    var result = await udpClient.ReceiveAsync(cToken);
                    var response = result.Buffer;
                    channel.BaudRateMode = response[^1];
                }
            }
            catch (OperationCanceledException){}
            command = new Eth130CommandBuilder(Eth130Command
                .GetSocketDataLength, new byte[] {(byte) (counter - 1)}).Build();
            udpClient.Send(command, command.Length, interfaceConverter.Address, 7001);
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                var cToken = cts.Token;
                while (!cToken.IsCancellationRequested)
                {
                    var result = await udpClient.ReceiveAsync(cToken);
                    var response = result.Buffer;
                    channel.DataLengthMode = response[^1];
                }
            }
            catch (OperationCanceledException){}
            command = new Eth130CommandBuilder(Eth130Command
                .GetSocketCrcMode, new byte[] {(byte) (counter - 1)}).Build();
            udpClient.Send(command, command.Length, interfaceConverter.Address, 7001);
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                var cToken = cts.Token;
                while (!cToken.IsCancellationRequested)
                {
                    var result = await udpClient.ReceiveAsync(cToken);
                    var response = result.Buffer;
                    channel.CrcMode = response[^1];
                }
            }
            catch (OperationCanceledException){}
            command = new Eth130CommandBuilder(Eth130Command
                .GetSocketStopBitsCount, new byte[] {(byte) (counter - 1)}).Build();
            udpClient.Send(command, command.Length, interfaceConverter.Address, 7001);
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                var cToken = cts.Token;
                while (!cToken.IsCancellationRequested)
                {
                    var result = await udpClient.ReceiveAsync(cToken);
                    var response = result.Buffer;
                    channel.StopBitCount = response[^1];
                }
            }
            catch (OperationCanceledException){}
            // The channel is added whether or not any query got a reply.
            channels.Add(channel);
        }
        return channels;
    }

    /// <summary>
    /// Takes the UDP endpoint that the pings are sent to. Each returned entry is one parsed reply,
    /// in arrival order, so addresses that answered appear in ascending order.
    /// </summary>
    public async Task<List<E_CNResponseMessage>> GetControllersAsync(string address, int port)
    {
        var controllers = new List<E_CNResponseMessage>();
        // Bound to the same port it sends to, so replies arriving on that port are received; this
        // fails if the port is already in use.
        using var udpReceiver = new UdpClient(port);

        // Controller addresses 1..16 are pinged one at a time, each with a 100 ms listening
        // window.
        for (byte i = 1; i <= 16; i++)
        {
            // Builds a ping addressed to controller i and turns it into the bytes that are sent.
            var testPingMessage = E_CNCommandBuilder.Create().ToAddress(i).WithCommand(E_CNOperation.Common.Ping).Build().GetByteArray();
            udpReceiver.Send(testPingMessage, testPingMessage.Length, address, port);

            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                var cToken = cts.Token;
                while (!cToken.IsCancellationRequested)
                {
                    // Several replies within the window each add an entry, so duplicates are
                    // possible.
                    var result = await udpReceiver.ReceiveAsync(cToken);
                    var controller = E_CNResponseMessage.Parse(result.Buffer);
                    controllers.Add(controller);
                    // Entries marked *** are those where a controller replied.
                    ProgressReporter?.Report($"Проверил контроллер {address}:{port} {i} ***");
                }
            }
            catch (OperationCanceledException)
            {
                // Runs at the end of every window, including windows that received replies, so a
                // controller that answered gets one or more *** messages followed by this plain
                // one.
                ProgressReporter?.Report($"Проверил контроллер {address}:{port} {i}"); 
            }
        }
        return controllers;
    }   
}
