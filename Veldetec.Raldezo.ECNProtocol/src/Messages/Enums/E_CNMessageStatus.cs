namespace Veldetec.Raldezo.ECNProtocol.Messages.Enums;

/// <summary>
/// Статус ответа: 0 - успех, любое другое значение - ошибка.
/// </summary>
public enum E_CNMessageStatus : byte
{
    Success = 0x00
}
