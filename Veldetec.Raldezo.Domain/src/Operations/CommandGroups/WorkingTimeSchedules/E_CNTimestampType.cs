namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

/// <summary>
/// Метка времени интервала: 0 - начало, 1 - конец.
/// </summary>
public enum E_CNTimestampType : byte
{
    Start_1_1 = 0,
    End_2_1
}
