namespace Veldetec.Raldezo.Dal.FireBird.Dtos;

/// <summary>
/// Строка таблицы TIMEZONES.
/// </summary>
public record Timezone(int TimezoneId, int Flag, TimeSpan TimeStart, TimeSpan TimeEnd);
