namespace Veldetec.Raldezo.ECNProtocol.Messages.Enums;

/// <summary>
/// Коды ошибок ответа на запрос последнего события (07/01).
/// </summary>
public enum E_CNEventErrorCodes : byte
{
    EventsMissing = 0x01,
    GeneralError = 0x02
}
