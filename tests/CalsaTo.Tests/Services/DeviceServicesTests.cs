using CalsaTo.Tests.Protocol;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ServiceLayer;
using Veldetec.Raldezo.ServiceLayer.WebCrawlers;
using Veldetec.Stubs.ControllerStandIn;
using Veldetec.Stubs.Eth130StandIn;

namespace CalsaTo.Tests.Services;

/// <summary>
/// The services that talk to devices, against the stand-ins on loopback or a pty pair.
/// </summary>
public class DeviceServicesTests : IDisposable
{
    private readonly ServiceContainer _services = new();
    private readonly ControllerStandIn _controller = new(1, "1.2.3.4", "0A0B0C0D");
    private readonly StandInHost _host;
    private readonly int _port;

    public DeviceServicesTests()
    {
        _host = new StandInHost(_controller);
        // The returned port is what every settings string in this class points at.
        _port = _host.StartUdp("127.0.0.1", 0);
    }

    public void Dispose()
    {
        _host.Dispose();
        _services.Dispose();
    }

    [Fact]
    public async Task RequestService_GetLockMode_LastPayloadCharacterTellsMode()
    {
        var service = _services.Resolve<E_CNRequestService>();
        var settings = new E_CNConnectionsSettings("127.0.0.1", _port, 1).ToString();

        var normallyOpen = await service.SendRequestToControllerAsync(settings, E_CNOperation.GetLockMode);
        _controller.LockMode = 1;
        var normallyClosed = await service.SendRequestToControllerAsync(settings, E_CNOperation.GetLockMode);

        // [^2] is the byte before the frame's final one, which the test name calls the last
        // payload character. The default lock mode gives '0'; after LockMode is set to 1 it gives
        // '1'.
        Assert.Equal((byte)'0', normallyOpen[^2]);
        Assert.Equal((byte)'1', normallyClosed[^2]);
    }

    [Fact]
    public async Task Eth130Crawler_GetChannels_ReadsEachChannelSetting()
    {
        using var eth130 = new Eth130StandIn { Channels = { (4101, new StandInHost()), (4102, new StandInHost()) } };
        eth130.Start("127.0.0.1");

        var channels = await _services.Resolve<Eth130Crawler>().GetChannelsAsync(new Eth130 { Address = "127.0.0.1" });

        Assert.Equal(new[] { "Канал 1", "Канал 2" }, channels.Select(c => c.Name));
        var second = channels[1];
        Assert.Equal(("127.0.0.1", 4102, 38400, 8, 0, 1),
            (second.IpDestination, second.PortDestination, second.BaudRate, second.DataLength, second.CrcMode, second.StopBitCount));
    }

    [Fact]
    public async Task SerialPortCrawler_GetControllers_FindsThoseThatAnswer()
    {
        using var pty = await PtyPair.OpenAsync();
        // Two controllers share one line at addresses 1 and 3. The crawler must report exactly
        // those, because no other address answers.
        using var line = new StandInHost(new ControllerStandIn(1, "1.0.0.1", "01"), new ControllerStandIn(3, "1.0.0.3", "03"));
        line.StartSerial(pty.Device);

        var found = await _services.Resolve<SerialPortCrawler>().GetControllers(new StLan(pty.Host, 38400));

        Assert.Equal(new byte[] { 1, 3 }, found.Select(m => m.Header.Address));
    }

    [Fact]
    public async Task WebOperator_SendsDataAndChecksOnline()
    {
        var webOperator = new WebOperator();
        var ping = E_CNCommandBuilder.Create().ToAddress(1).WithCommand(E_CNOperation.Common.Ping).Build().GetByteArray();

        var reply = E_CNResponseMessage.Parse(await webOperator.SendDataToControllerAsync(new E_CNConnectionsSettings("127.0.0.1", _port, 1), ping));

        Assert.Equal("01020304", reply.PayloadHex);
        Assert.True(await webOperator.IsControllerOnline("127.0.0.1", _port, 1));
        // Only address 1 answers on this port. Address 2 is reported offline, and sending data to
        // it raises TimeoutException.
        Assert.False(await webOperator.IsControllerOnline("127.0.0.1", _port, 2));
        await Assert.ThrowsAsync<TimeoutException>(() =>
            webOperator.SendDataToControllerAsync(new E_CNConnectionsSettings("127.0.0.1", _port, 2),
                E_CNCommandBuilder.Create().ToAddress(2).WithCommand(E_CNOperation.Common.Ping).Build().GetByteArray()));
    }
}
