/*
 * Reads timezone records from the database and turns a weekday bit mask into a list of weekday
 * values.
 */
using System.Collections;
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.Dal.FireBird.Dtos;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

namespace Veldetec.Raldezo.ServiceLayer;

public class TimezoneService
{
    private readonly FireBirdContext _dbContext;
    
    public TimezoneService(FireBirdContext dbContext)
    {
        _dbContext = dbContext;
    }
    
    public async Task<ICollection<Timezone>> GetTimezones()
    {
        // The null-forgiving operator only silences the compiler, so a null from the repository
        // reaches the caller unchanged.
        return (await _dbContext.TimezoneRepository.GetTimezones())!;
    }
    
    public ICollection<E_CNDayOfWeek> GetDaysOfWeek(int flags)
    {
        // BitArray puts the least significant bit of flags at index 0, so bit 0 is Monday and bit
        // 6 is Sunday. For example, flags 5 (binary 101) yields Monday and Wednesday, and 0 yields
        // an empty list. Bits 7 and above are ignored.
        BitArray bitArray = new BitArray(new [] {flags});
        var dayOfWeekList = new List<E_CNDayOfWeek>();
        if (bitArray[0])
        {
            dayOfWeekList.Add(E_CNDayOfWeek.Monday);
        }
        if (bitArray[1])
        {
            dayOfWeekList.Add(E_CNDayOfWeek.Tuesday);
        }
        if (bitArray[2])
        {
            dayOfWeekList.Add(E_CNDayOfWeek.Wednesday);
        }
        if (bitArray[3])
        {
            dayOfWeekList.Add(E_CNDayOfWeek.Thursday);
        }
        if (bitArray[4])
        {
            dayOfWeekList.Add(E_CNDayOfWeek.Friday);
        }
        if (bitArray[5])
        {
            dayOfWeekList.Add(E_CNDayOfWeek.Saturday);
        }
        if (bitArray[6])
        {
            dayOfWeekList.Add(E_CNDayOfWeek.Sunday);
        }
        return dayOfWeekList;
    }
}
