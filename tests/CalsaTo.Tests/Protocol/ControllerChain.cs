using Autofac;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.Domain.Factories;
using Veldetec.Raldezo.Domain.Operations;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Configurations;
using Veldetec.Raldezo.ECNProtocol.Extensions;
using Veldetec.Stubs.ControllerStandIn;

namespace CalsaTo.Tests.Protocol;

/// <summary>
/// The protocol and domain parts joined as the program joins them, with one controller stand-in
/// (address 1) on a loopback UDP port.
/// </summary>
public sealed class ControllerChain : IDisposable
{
    public ControllerChain()
    {
        // A no-op logger and 1000 ms timeouts are registered ahead of the executer and protocol
        // registrations. The 1000 ms UDP timeout is the bound that the dead-address test measures
        // against.
        var builder = new ContainerBuilder();
        builder.RegisterInstance<Serilog.ILogger>(Serilog.Core.Logger.None);
        builder.RegisterInstance(Microsoft.Extensions.Options.Options.Create(
            new ExecutorsConfigurations { UdpTimeoutMs = 1000, SerialPortTimeoutMs = 1000 }));
        builder.RegisterOperationsExecuter();
        builder.RegisterECNProtocol();
        Container = builder.Build();

        StandIn = new ControllerStandIn(1, "1.2.3.4", "0A0B0C0D");
        Host = new StandInHost(StandIn);
        // Port 0 goes to the host, and the port it returns is the one the controller's settings
        // point at.
        Port = Host.StartUdp("127.0.0.1", 0);
        Controller = Container.Resolve<E_CNFactory>().Create(1, 1, "Вход", new E_CNConnectionsSettings("127.0.0.1", Port, 1));
    }

    public IContainer Container { get; }
    public ControllerStandIn StandIn { get; }
    public StandInHost Host { get; }
    public int Port { get; }
    public E_CN Controller { get; }

    public void Dispose()
    {
        Host.Dispose();
        Container.Dispose();
    }
}
