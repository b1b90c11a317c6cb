namespace Veldetec.Raldezo.ECNProtocol.Messages.Enums;

/// <summary>
/// Направление сообщения.
/// </summary>
public enum E_CNMessageType : byte
{
    ToController = 0x01,
    FromController = 0x02
}
