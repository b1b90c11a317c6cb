using Veldetec.Raldezo.Dal.FireBird;

namespace Veldetec.Raldezo.Dal.EventStorage;

public class EventsRepository
{
    private readonly FireBirdContext _context;

    public EventsRepository(FireBirdContext context)
    {
        _context = context;
    }

    public Task SaveAsync(E_CNEvent ecnEvent)
    {
        var message = ecnEvent.EventMessage;
        // One parameterised INSERT per event. An event time equal to DateTime.MinValue is stored
        // as NULL, the group as a short, and the type and data as their hex text.
        return _context.ExecuteAsync(
            "INSERT INTO EVENTS (DEVICE_ID, EVENT_NUMBER, EVENT_TIME, EVENT_GROUP, EVENT_TYPE, EVENT_DATA) " +
            "VALUES (@deviceId, @number, @time, @group, @type, @data)",
            ("@deviceId", ecnEvent.DeviceId), ("@number", message.EventNumber),
            ("@time", message.EventTime == DateTime.MinValue ? null : message.EventTime),
            ("@group", (short)message.EventGroup), ("@type", message.EventTypeHex), ("@data", message.EventDataHex));
    }
}
