/*
 * Pairs a decoded controller event with the ID of the device it came from, and formats its fields
 * as a Russian log line.
 */
using Veldetec.Raldezo.ECNProtocol.Messages;

namespace Veldetec.Raldezo.Dal.EventStorage;

/// <summary>
/// Событие контроллера устройства DeviceId.
/// </summary>
public record E_CNEvent(int DeviceId, E_CNEventMessage EventMessage)
{
    public override string ToString() =>
        $"Устройство {DeviceId}: событие {EventMessage.EventNumber}, группа {EventMessage.EventGroupHex}, " +
        $"тип {EventMessage.EventTypeHex}, данные {EventMessage.EventDataHex}";
}
