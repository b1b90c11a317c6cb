namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

/// <summary>
/// Номер интервала дня.
/// </summary>
public enum E_CNIntervalNumber : byte
{
    Interval_1 = 0,
    Interval_2
}
