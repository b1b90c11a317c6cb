namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

/// <summary>
/// День недели контроллера: Monday is 0 through Sunday 6.
/// </summary>
public enum E_CNDayOfWeek : byte
{
    Monday = 0,
    Tuesday,
    Wednesday,
    Thursday,
    Friday,
    Saturday,
    Sunday
}
