/*
 * Finds devices over UDP. It broadcasts a configured message on each local IPv4 subnet to find
 * Eth130 converters and then asks each one for its firmware and serial number. It also pings
 * controller addresses 1 to 16 at a given endpoint and reads the socket settings of each
 * configured channel from one converter. Every query sends a datagram and then collects replies
 * until a 100 ms token cancels. Each query therefore always takes the full window, and when
 * several replies arrive the last one to be received sets the field. Parse errors propagate to the
 * caller; only cancellation, and SocketException on the discovery broadcast, are caught.
 */
using System.Collections.Specialized;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.Eth130Api;
using Veldetec.Raldezo.Eth130Api.Commands;
using Veldetec.Raldezo.Eth130Api.Commands.Builders;
using Veldetec.Raldezo.Eth130Api.Messages;
using Veldetec.Raldezo.ServiceLayer.Configurations;

namespace Veldetec.Raldezo.ServiceLayer.WebCrawlers
{
    public class UdpCrawler
    {
        /// <summary>
        /// Supplies the broadcast message and port used for discovery, and the channel name/port
        /// pairs used by GetChannelsAsync.
        /// </summary>
        private readonly WebCrawlerConfigurations _configs;

        public UdpCrawler(WebCrawlerConfigurations configs)
        {
            _configs = configs;
        }

        /// <summary>
        /// Optional receiver for human-readable progress text; when it is null, reporting is
        /// skipped.
        /// </summary>
        public IProgress<string>? ProgressReporter { get; set; }

        /// <summary>
        /// Returns one Eth130 for each discovery reply, across all broadcast addresses. Firmware
        /// and SerialNumber stay unset for a converter that does not answer within its window.
        /// </summary>
        public async Task<List<Eth130>> GetInterfaceConvertersAsync()
        {
            // GetBroadcastAddresses can produce the same pair twice, for example when two adapters
            // have the same address; the broadcast column is de-duplicated again below.
            var addresses = GetBroadcastAddresses()
                .Distinct();

            var data = Encoding.UTF8.GetBytes(_configs.BroadcastMessage);
            var interfaceConverters = new List<Eth130>();

            foreach (var broadcastAddress in addresses.Select(x => x.broadcast).Distinct())
            {
                ProgressReporter?.Report("Опрашиваю интерфейс " + broadcastAddress);

                // Port 0 binds an ephemeral local port. The same socket is used for the discovery
                // send and the follow-up queries, so replies come back to it.
                using var udpClient = new UdpClient(0) { EnableBroadcast = true };

                try
                {
                    await udpClient.SendAsync(data, data.Length, broadcastAddress,
                        _configs.BroadcastPort);
                }
                catch (SocketException)
                {
                    // An interface that cannot send the broadcast, for example one that is down,
                    // is skipped without stopping the scan.
                    continue;
                }

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                    var cToken = cts.Token;
                    // This loop ends only when the token cancels ReceiveAsync, which throws
                    // OperationCanceledException and is caught just below. Every datagram that
                    // arrives within 100 ms is parsed as a converter.
                    while (!cToken.IsCancellationRequested)
                    {
                        var response = await udpClient.ReceiveAsync(cToken);
                        interfaceConverters.Add(Eth130.ParseArray(response.Buffer));
                    }
                }
                catch (OperationCanceledException)
                {
                }

                // Iterates over the whole accumulated list, not just the converters found on this
                // broadcast address.
                foreach (var eth in interfaceConverters)
                {
                    var command = new Eth130CommandBuilder(Eth130Command.Ping).Build();
                    await udpClient.SendAsync(command, command.Length, eth.Address, eth.ConfigPort);

                    try
                    {
                        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                        var cToken = cts.Token;
                        while (!cToken.IsCancellationRequested)
                        {
                            var response = await udpClient.ReceiveAsync(cToken);
                            var message = Eth130Message.ParseArray(response.Buffer);
                            eth.Firmware =
                                $"{message.Body.Data[0]}.{message.Body.Data[1]}.{message.Body.Data[2]}.{message.Body.Data[3]}";
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                foreach (var eth in interfaceConverters)
                {
                    var command = new Eth130CommandBuilder(Eth130Command.GetSerialNumber).Build();
                    await udpClient.SendAsync(command, command.Length, eth.Address, eth.ConfigPort);

                    try
                    {
                        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                        var cToken = cts.Token;
                        while (!cToken.IsCancellationRequested)
                        {
                            var response = await udpClient.ReceiveAsync(cToken);
                            var message = Eth130Message.ParseArray(response.Buffer);
                            // Pads each byte to at least two digits and concatenates them; Data
                            // {12, 3, 45, 7} gives "12034507".
                            eth.SerialNumber = message.Body.Data[0].ToString("D2") +
                                               message.Body.Data[1].ToString("D2") +
                                               message.Body.Data[2].ToString("D2") +
                                               message.Body.Data[3].ToString("D2");
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }

            return interfaceConverters;
        }

        /// <summary>
        /// Binds the local socket to the same port number as the remote endpoint, so it fails if
        /// that local port is already in use.
        /// </summary>
        public async Task<List<E_CNResponseMessage>> GetControllersAsync(string ip, int port)
        {
            var controllers = new List<E_CNResponseMessage>();

            using var udpReceiver = new UdpClient(port);

            // Tries addresses 1 to 16 in order; a byte counter is enough because the loop stops at
            // 16.
            for (byte i = 1; i <= 16; i++)
            {
                ProgressReporter?.Report($"Проверяю контроллер {ip}:{port} {i}");

                var data = E_CNCommandBuilder.Create()
                    .ToAddress(i)
                    .WithCommand(E_CNOperation.Common.Ping)
                    .Build()
                    .GetByteArray();

                // A synchronous send is used here, but the replies are still read asynchronously
                // within the timeout.
                udpReceiver.Send(data, data.Length, ip, port);

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                    var cToken = cts.Token;
                    while (!cToken.IsCancellationRequested)
                    {
                        var response = await udpReceiver.ReceiveAsync(cToken);
                        // Every reply in the window is added, so a controller that answers twice
                        // appears twice, and an absent address adds nothing.
                        controllers.Add(E_CNResponseMessage.Parse(response.Buffer));
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }

            return controllers;
        }

        /// <summary>
        /// Reads six settings for each entry in _configs.Channels from the converter at
        /// hub.Address. Each setting waits the full 100 ms, so each channel costs at least 600 ms.
        /// Fields whose query gets no reply keep their default values.
        /// </summary>
        public async Task<List<Channel>> GetChannelsAsync(Eth130 hub)
        {
            var channels = new List<Channel>();

            using var udpClient = new UdpClient(0);

            var counter = 0;
            // counter is 1-based and follows the enumeration order of _configs.Channels; it
            // chooses the index sent with each query.
            foreach (var configsChannel in _configs.Channels)
            {
                counter++;

                var channel = new Channel();

                // The channel is added before it is queried, so it is returned even if every query
                // times out.
                channels.Add(channel);
                channel.Port = configsChannel.Value;
                channel.Name = "Канал " + configsChannel.Key;

                //ip-адрес направления обмена данными
                var data = new Eth130CommandBuilder(Eth130Command.GetSocketIpDestination, new[] {(byte) (counter + 4)}).Build();
                // For the first channel (counter 1), the two destination queries send index 5, and
                // the four line-setting queries below send index 0.
                udpClient.Send(data, data.Length, hub.Address, 7001);

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                    var cToken = cts.Token;
                    while (!cToken.IsCancellationRequested)
                    {
                        var response = await udpClient.ReceiveAsync(cToken);
                        var bytes = response.Buffer;
                        // Takes the last four bytes of the reply as dotted octets, whatever the
                        // reply's length.
                        channel.IpDestination = $"{bytes[bytes.Length - 4]}.{bytes[bytes.Length - 3]}.{bytes[bytes.Length - 2]}.{bytes[bytes.Length - 1]}";
                    }
                }
                catch (OperationCanceledException)
                {
                }

                //порт направления обмена данными
                data = new Eth130CommandBuilder(Eth130Command.GetSocketPortDestination, new[] { (byte)(counter + 4) }).Build();
                udpClient.Send(data, data.Length, hub.Address, 7001);

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                    var cToken = cts.Token;
                    while (!cToken.IsCancellationRequested)
                    {
                        var response = await udpClient.ReceiveAsync(cToken);
                        var bytes = response.Buffer;
                        // Reads the last two bytes as a big-endian port: 0x1F, 0x90 gives
                        // 31*256+144 = 8080.
                        channel.PortDestination = bytes[bytes.Length - 2] * 256 + bytes[bytes.Length - 1];
                    }
                }
                catch (OperationCanceledException)
                {
                }

                //скорость обмена данными
                data = new Eth130CommandBuilder(Eth130Command.GetSocketBaudRate, new[] { (byte)(counter - 1) }).Build();
                udpClient.Send(data, data.Length, hub.Address, 7001);

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                    var cToken = cts.Token;
                    while (!cToken.IsCancellationRequested)
                    {
                        var response = await udpClient.ReceiveAsync(cToken);
                        var bytes = response.Buffer;
                        // Stores the raw mode byte without translating it; the same is done for
                        // data length, CRC mode and stop bits below.
                        channel.BaudRateMode = bytes[bytes.Length - 1];
                    }
                }
                catch (OperationCanceledException)
                {
                }

                //Длина поля данных
                data = new Eth130CommandBuilder(Eth130Command.GetSocketDataLength, new[] { (byte)(counter - 1) }).Build();
                udpClient.Send(data, data.Length, hub.Address, 7001);

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                    var cToken = cts.Token;
                    while (!cToken.IsCancellationRequested)
                    {
                        var response = await udpClient.ReceiveAsync(cToken);
                        var bytes = response.Buffer;
                        channel.DataLengthMode = bytes[bytes.Length - 1];
                    }
                }
                catch (OperationCanceledException)
                {
                }

                //Режим контроля
                data = new Eth130CommandBuilder(Eth130Command.GetSocketCrcMode, new[] { (byte)(counter - 1) }).Build();
                udpClient.Send(data, data.Length, hub.Address, 7001);

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                    var cToken = cts.Token;
                    while (!cToken.IsCancellationRequested)
                    {
                        var response = await udpClient.ReceiveAsync(cToken);
                        var bytes = response.Buffer;
                        channel.CrcMode = bytes[bytes.Length - 1];
                    }
                }
                catch (OperationCanceledException)
                {
                }

                //Количество стоп битов
                data = new Eth130CommandBuilder(Eth130Command.GetSocketStopBitsCount, new[] { (byte)(counter - 1) }).Build();
                udpClient.Send(data, data.Length, hub.Address, 7001);

                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(0.1));
                    var cToken = cts.Token;
                    while (!cToken.IsCancellationRequested)
                    {
                        var response = await udpClient.ReceiveAsync(cToken);
                        var bytes = response.Buffer;
                        channel.StopBitCount = bytes[bytes.Length - 1];
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }

            // The list keeps the enumeration order of the configuration.
            return channels;
        }

        /// <summary>
        /// Yields (address, broadcast) pairs for each IPv4 unicast address on each adapter, lazily.
        /// </summary>
        private static IEnumerable<(string address, string broadcast)> GetBroadcastAddresses()
        {
            var nicArray = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkInterface in nicArray)
            {
                var properties = networkInterface.GetIPProperties();
                var ipAdresses = properties.UnicastAddresses;

                foreach (var address in ipAdresses)
                {
                    //ipv4 only
                    if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;

                    var broadcast = GetBroadcastAddress(address);
                    var typeBroadcastAddress = new StringCollection {"127", "169"};

                    // проверка типа широковещательного адреса, если этот адрес загрузки то его надо пропустить
                    if (typeBroadcastAddress.Contains(broadcast.Substring(0, 3)))
                        continue;

                    yield return (address.Address.ToString(), broadcast);
                }
            }
        }

        /// <summary>
        /// Builds the broadcast address from the IPv4 address and its mask.
        /// </summary>
        private static string GetBroadcastAddress(UnicastIPAddressInformation uniAddress)
        {
            var ip = uniAddress.Address.GetAddressBytes();
            var mask = uniAddress.IPv4Mask.GetAddressBytes();

            var broadcastAddress = new byte[ip.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte) (ip[i] | (mask[i] ^ 255));
            }

            return
                $"{broadcastAddress[0]}.{broadcastAddress[1]}.{broadcastAddress[2]}.{broadcastAddress[3]}";
        }
    }
}
