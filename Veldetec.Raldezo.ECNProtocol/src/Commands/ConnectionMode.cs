namespace Veldetec.Raldezo.ECNProtocol.Commands;

/// <summary>
/// Eth130 - UDP через преобразователь ETH-130, SerialPort - через последовательный порт.
/// </summary>
public enum ConnectionMode
{
    Eth130,
    SerialPort
}
