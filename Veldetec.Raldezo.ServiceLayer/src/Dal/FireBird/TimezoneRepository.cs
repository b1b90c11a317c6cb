using Veldetec.Raldezo.Dal.FireBird.Dtos;

namespace Veldetec.Raldezo.Dal.FireBird;

public class TimezoneRepository
{
    private readonly FireBirdContext _context;

    public TimezoneRepository(FireBirdContext context)
    {
        _context = context;
    }

    public async Task<ICollection<Timezone>> GetTimezones()
    {
        return await _context.QueryAsync("SELECT TIMEZONE_ID, FLAG, TIME_START, TIME_END FROM TIMEZONES ORDER BY TIMEZONE_ID",
            r => new Timezone(r.GetInt32(0), r.GetInt32(1), r.GetFieldValue<TimeSpan>(2), r.GetFieldValue<TimeSpan>(3)));
    }
}
