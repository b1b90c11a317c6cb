/*
 * Reads the DEVICES table and updates a device's name or its connection settings text. Updates
 * select rows by CTLR_ID, not by ID, so they change every row that has the given controller ID.
 */
using Veldetec.Raldezo.Dal.FireBird.Dtos;

namespace Veldetec.Raldezo.Dal.FireBird;

public class DevicesRepository
{
    private readonly FireBirdContext _context;

    public DevicesRepository(FireBirdContext context)
    {
        _context = context;
    }

    /// <summary>
    /// All controllers, in ID order.
    /// </summary>
    public Task<List<Device>> GetDevicesAsync()
    {
        // Each row maps to a Device built from ID, CTLR_ID, NAME and CONFIG, in that column order.
        return _context.QueryAsync("SELECT ID, CTLR_ID, NAME, CONFIG FROM DEVICES ORDER BY ID",
            r => new Device(r.GetInt32(0), r.GetInt32(1), r.GetString(2), r.GetString(3)));
    }

    public Task<int> UpdateConnectionSettingsAsync(int ctrlId, string connectionSettings)
    {
        // A null value is written as an empty string, so CONFIG never becomes NULL through this
        // method.
        return _context.ExecuteAsync("UPDATE DEVICES SET CONFIG = @config WHERE CTLR_ID = @ctrlId",
            ("@config", connectionSettings ?? string.Empty), ("@ctrlId", ctrlId));
    }

    public Task<int> UpdateNameAsync(int ctrlId, string name)
    {
        return _context.ExecuteAsync("UPDATE DEVICES SET NAME = @name WHERE CTLR_ID = @ctrlId",
            ("@name", name ?? string.Empty), ("@ctrlId", ctrlId));
    }
}
