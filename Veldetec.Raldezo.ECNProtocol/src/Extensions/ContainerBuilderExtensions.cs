using Autofac;
using Veldetec.Raldezo.ECNProtocol.CommandExecutors;
using Veldetec.Raldezo.ECNProtocol.Transports;
using Veldetec.Raldezo.ECNProtocol.Transports.SerialPort;

namespace Veldetec.Raldezo.ECNProtocol.Extensions;

public static class ContainerBuilderExtensions
{
    /// <summary>
    /// The transports and the executor are single instances: one UDP socket serves the program.
    /// IOptions&lt;ExecutorsConfigurations&gt; and ILogger come from the caller.
    /// </summary>
    public static ContainerBuilder RegisterECNProtocol(this ContainerBuilder builder)
    {
        builder.RegisterType<UdpExecutor>().SingleInstance();
        builder.RegisterType<SerialPortExecutor>().SingleInstance();
        builder.RegisterType<E_CNCommandExecutor>().SingleInstance();

        return builder;
    }
}
