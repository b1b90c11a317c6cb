/*
 * Hours and minutes of one schedule interval point, as read from a controller.
 */
using Veldetec.Raldezo.ECNProtocol.Operations;

namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

public class GetIntervalTimeResponse
{
    public byte Hours { get; set; }
    public byte Minutes { get; set; }
}
