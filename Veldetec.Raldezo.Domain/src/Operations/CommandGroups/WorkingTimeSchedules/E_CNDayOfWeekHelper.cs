/*
 * Supplies fixed day sets for schedule setup: Monday to Friday, then Saturday and Sunday, then all
 * seven days in Monday-first order. Each call builds a new list, so results are never shared
 * between callers.
 */
using System.Collections.Generic;

namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

public static class E_CNDayOfWeekHelper
{
    public static IEnumerable<E_CNDayOfWeek> GetWorkDays()
    {
        return new List<E_CNDayOfWeek>
        {
            E_CNDayOfWeek.Monday,
            E_CNDayOfWeek.Tuesday,
            E_CNDayOfWeek.Wednesday,
            E_CNDayOfWeek.Thursday,
            E_CNDayOfWeek.Friday
        };
    }

    public static IEnumerable<E_CNDayOfWeek> GetWeekendDays()
    {
        return new List<E_CNDayOfWeek>
        {
            E_CNDayOfWeek.Saturday,
            E_CNDayOfWeek.Sunday
        };
    }

    public static IEnumerable<E_CNDayOfWeek> GetAllDays()
    {
        return new List<E_CNDayOfWeek>
        {
            E_CNDayOfWeek.Monday,
            E_CNDayOfWeek.Tuesday,
            E_CNDayOfWeek.Wednesday,
            E_CNDayOfWeek.Thursday,
            E_CNDayOfWeek.Friday,
            E_CNDayOfWeek.Saturday,
            E_CNDayOfWeek.Sunday
        };
    }
}
