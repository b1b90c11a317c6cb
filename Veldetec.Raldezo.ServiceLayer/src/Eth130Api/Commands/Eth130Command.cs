namespace Veldetec.Raldezo.Eth130Api.Commands;

/// <summary>
/// Команды порта настройки ETH-130. The socket commands take the socket index as their one data
/// byte.
/// </summary>
public enum Eth130Command : byte
{
    Ping = 0x01,
    GetSerialNumber = 0x02,
    GetSocketIpDestination = 0x10,
    GetSocketPortDestination = 0x11,
    GetSocketBaudRate = 0x12,
    GetSocketDataLength = 0x13,
    GetSocketCrcMode = 0x14,
    GetSocketStopBitsCount = 0x15
}
