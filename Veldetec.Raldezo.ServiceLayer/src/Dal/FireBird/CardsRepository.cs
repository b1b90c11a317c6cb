/*
 * Tracks in DEVICE_CARDS which cards each device should hold and the state each card is in: to
 * write, written, or to delete. Callers list a device's cards by state, move a card to another
 * state, remove its row, or count rows per state. All statements go through FireBirdContext with
 * parameters.
 */
namespace Veldetec.Raldezo.Dal.FireBird;

/// <summary>
/// Состояние карты устройства (DEVICE_CARDS.STATE).
/// </summary>
public enum CardState : short
{
    ToWrite = 0,
    Written = 1,
    ToDelete = 2
}

/// <summary>
/// Карты, которые должно хранить устройство.
/// </summary>
public class CardsRepository
{
    private readonly FireBirdContext _context;

    public CardsRepository(FireBirdContext context)
    {
        _context = context;
    }

    public Task<List<string>> GetCardsAsync(int deviceId, CardState state)
    {
        // Cards come back sorted by the CARD text, so an empty list means the device has no cards
        // in that state.
        return _context.QueryAsync("SELECT CARD FROM DEVICE_CARDS WHERE DEVICE_ID = @deviceId AND STATE = @state ORDER BY CARD",
            r => r.GetString(0), ("@deviceId", deviceId), ("@state", (short)state));
    }

    public Task SetStateAsync(int deviceId, string card, CardState state)
    {
        // Changes every row matching both the device and the card; if no row matches, nothing
        // changes.
        return _context.ExecuteAsync("UPDATE DEVICE_CARDS SET STATE = @state WHERE DEVICE_ID = @deviceId AND CARD = @card",
            ("@state", (short)state), ("@deviceId", deviceId), ("@card", card));
    }

    public Task RemoveAsync(int deviceId, string card)
    {
        return _context.ExecuteAsync("DELETE FROM DEVICE_CARDS WHERE DEVICE_ID = @deviceId AND CARD = @card",
            ("@deviceId", deviceId), ("@card", card));
    }

    /// <summary>
    /// How many of the device's cards are in each state.
    /// </summary>
    public async Task<Dictionary<CardState, int>> CountAsync(int deviceId)
    {
        var rows = await _context.QueryAsync("SELECT STATE, COUNT(*) FROM DEVICE_CARDS WHERE DEVICE_ID = @deviceId GROUP BY STATE",
            r => ((CardState)r.GetInt16(0), r.GetInt32(1)), ("@deviceId", deviceId));
        // Every CardState gets an entry, with 0 where the query returned no row, and a STATE value
        // outside the enum is dropped. For example, rows (0, 3) and (1, 5) give ToWrite 3, Written
        // 5, ToDelete 0.
        return Enum.GetValues<CardState>().ToDictionary(s => s, s => rows.Where(r => r.Item1 == s).Sum(r => r.Item2));
    }
}
