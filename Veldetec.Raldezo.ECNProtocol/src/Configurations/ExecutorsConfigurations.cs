namespace Veldetec.Raldezo.ECNProtocol.Configurations;

/// <summary>
/// Section "ExecutorsConfigurations" of appsettings: how long a transport waits for a reply and
/// how the serial port is opened.
/// </summary>
public class ExecutorsConfigurations
{
    public int UdpTimeoutMs { get; set; } = 1000;
    public int SerialPortTimeoutMs { get; set; } = 1000;
    public int SerialPortBaudRate { get; set; } = 38400;
}
