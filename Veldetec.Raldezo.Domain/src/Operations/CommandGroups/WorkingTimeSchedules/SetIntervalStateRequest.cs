/*
 * Mutable request for changing an interval's state in a schedule table. ToArray packs table
 * number, weekday, interval number and state as four bytes in that order, casting each enum to
 * byte.
 */
using System;
using Veldetec.Raldezo.ECNProtocol.Operations;
using IntervalState = Veldetec.Raldezo.ECNProtocol.Operations.E_CNOperation.WorkingTimeSchedulesSubsystem.IntervalState;
namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

public class SetIntervalStateRequest
{
    public byte TableNumber { get; set; }
    public E_CNDayOfWeek DayOfWeek { get; set; }
    public E_CNIntervalNumber IntervalNumber { get;set; }
    public IntervalState IntervalState { get; set; }

    public byte[] ToArray()
    {
        return new byte[]
        {
            TableNumber, (byte)DayOfWeek, (byte)IntervalNumber, (byte)IntervalState
        };
    }
}
