/*
 * Mutable request that sets one time point of a schedule interval. ToArray gives six bytes: table,
 * weekday, interval and timestamp type, then hours and minutes as given, with no range check.
 */
using Veldetec.Raldezo.ECNProtocol.Operations;
using System;

namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

public class SetIntervalTimeRequest
{
    public byte TableNumber { get; set; }
    public E_CNDayOfWeek DayOfWeek { get; set; }
    public E_CNIntervalNumber IntervalNumber { get; set; }
    public E_CNTimestampType TimestampType { get; set; }
    public byte Hours { get; set; }
    public byte Minutes { get; set; }

    public byte[] ToArray()
    {
        return new byte[]
        {
            TableNumber, (byte)DayOfWeek, (byte)IntervalNumber,  (byte)TimestampType, Hours, Minutes
        };
    }
}
