namespace Veldetec.Raldezo.Dal.FireBird;

/// <summary>
/// Хранимые процедуры базы.
/// </summary>
public class Procedures
{
    private readonly FireBirdContext _context;

    public Procedures(FireBirdContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Ставит все карты устройства в очередь на запись (REFRESH_DEVICE).
    /// </summary>
    public Task RefreshDeviceAsync(int deviceId)
    {
        return _context.ExecuteAsync("EXECUTE PROCEDURE REFRESH_DEVICE(@deviceId)", ("@deviceId", deviceId));
    }
}
