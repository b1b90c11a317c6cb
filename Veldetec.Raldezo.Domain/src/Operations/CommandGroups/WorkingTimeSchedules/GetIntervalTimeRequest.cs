/*
 * Read-only request naming one time point of a schedule: table, weekday, interval and timestamp
 * type, all set only by the constructor. ToArray packs them as four bytes in that order, casting
 * each enum straight to byte.
 */
using Veldetec.Raldezo.ECNProtocol.Operations;
using System;

namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

public class GetIntervalTimeRequest
{
    public GetIntervalTimeRequest(byte tableNumber, E_CNDayOfWeek dayOfWeek, E_CNIntervalNumber intervalNumber, E_CNTimestampType timestampType)
    {
        TableNumber = tableNumber;
        DayOfWeek = dayOfWeek;
        IntervalNumber = intervalNumber;
        TimestampType = timestampType;
    }

    public byte TableNumber { get; }
    public E_CNDayOfWeek DayOfWeek { get; }
    public E_CNIntervalNumber IntervalNumber { get; }
    public E_CNTimestampType TimestampType { get; }

    public byte[] ToArray()
    {
        return new byte[]
        {
            TableNumber, (byte)DayOfWeek, (byte)IntervalNumber, (byte)TimestampType
        };

    }
}
