using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ServiceLayer;
using Veldetec.Raldezo.ServiceLayer.Configurations;
using Veldetec.Raldezo.ServiceLayer.WebCrawlers;

namespace CalsaTo.Tests.Services;

/// <summary>
/// Runs only where tools/test.sh sets CALSATO_NETNS_ETH130: inside a network namespace of its own,
/// with the ETH-130 stand-in at that address in a second namespace over a veth pair, so no
/// broadcast leaves the machine.
/// </summary>
public sealed class NetnsFactAttribute : FactAttribute
{
    public NetnsFactAttribute()
    {
        if (Eth130Address is null)
            Skip = "broadcasts run only in the test network namespace (tools/test.sh)";
    }

    public static string? Eth130Address => Environment.GetEnvironmentVariable("CALSATO_NETNS_ETH130");
}

[Trait("Category", "Discovery")]
public class DiscoveryTests
{
    private static readonly string Address = NetnsFactAttribute.Eth130Address!;

    private readonly WebCrawlerConfigurations _configs = new()
    {
        Channels = new Dictionary<string, int> { ["1"] = 4101, ["2"] = 4102 },
        BroadcastPort = 6000,
        BroadcastMessage = "DeviceDiscoveryRaldezo[ETH-130]"
    };

    [NetnsFact]
    public async Task UdpCrawler_FindsEth130WithFirmwareAndSerialNumber()
    {
        var converter = Assert.Single(await new UdpCrawler(_configs).GetInterfaceConvertersAsync());

        Assert.Equal((Address, "00-1A-0A-01-02-03", 7001, "2.0.1.5", "12340567"),
            (converter.Address, converter.Mac, converter.ConfigPort, converter.Firmware, converter.SerialNumber));
    }

    [NetnsFact]
    public async Task Crawlers_FindControllersOnChannel()
    {
        var byUdpCrawler = await new UdpCrawler(_configs).GetControllersAsync(Address, 4101);
        var byEth130Crawler = await new Eth130Crawler(_configs).GetControllersAsync(Address, 4102);

        Assert.Equal(new byte[] { 1, 2 }, byUdpCrawler.Select(m => m.Header.Address));
        Assert.Equal(new byte[] { 1, 2 }, byEth130Crawler.Select(m => m.Header.Address));
    }

    [NetnsFact]
    public async Task WebOperator_GetAllControllers_BroadcastReachesEth130()
    {
        var webOperator = new WebOperator();

        await webOperator.GetAllControllers(Address, _configs.BroadcastPort);

        // The converter's answer to the broadcast is the first datagram the operator's socket reads.
        var ping = E_CNCommandBuilder.Create().ToAddress(1).WithCommand(E_CNOperation.Common.Ping).Build().GetByteArray();
        var answer = await webOperator.SendDataToControllerAsync(new E_CNConnectionsSettings(Address, 4101, 1), ping);
        Assert.Equal(Address, Eth130.ParseArray(answer).Address);
    }
}
