using FirebirdSql.Data.FirebirdClient;

namespace Veldetec.Raldezo.Dal.FireBird;

/// <summary>
/// Доступ к базе Firebird. Each call opens its own connection with the connection string current
/// at that moment.
/// </summary>
public class FireBirdContext
{
    private readonly IConnectionStringProvider _connectionStringProvider;
    /// <summary>
    /// Writes go one at a time: an edit in a grid sends an update per change, and two at once to
    /// one row would conflict.
    /// </summary>
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public FireBirdContext(IConnectionStringProvider connectionStringProvider)
    {
        _connectionStringProvider = connectionStringProvider;
        Devices = new DevicesRepository(this);
        TimezoneRepository = new TimezoneRepository(this);
        Procedures = new Procedures(this);
        Events = new EventStorage.EventsRepository(this);
        Cards = new CardsRepository(this);
    }

    public DevicesRepository Devices { get; }
    public TimezoneRepository TimezoneRepository { get; }
    public Procedures Procedures { get; }
    public EventStorage.EventsRepository Events { get; }
    public CardsRepository Cards { get; }

    internal async Task<FbConnection> OpenAsync()
    {
        var connection = new FbConnection(_connectionStringProvider.ConnectionString);
        await connection.OpenAsync();
        return connection;
    }

    internal async Task<int> ExecuteAsync(string sql, params (string Name, object? Value)[] parameters)
    {
        await _writeLock.WaitAsync();
        try
        {
            await using var connection = await OpenAsync();
            await using var command = Command(connection, sql, parameters);
            return await command.ExecuteNonQueryAsync();
        }
        finally
        {
            _writeLock.Release();
        }
    }

    internal async Task<List<T>> QueryAsync<T>(string sql, Func<FbDataReader, T> read, params (string Name, object? Value)[] parameters)
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, sql, parameters);
        await using var reader = await command.ExecuteReaderAsync();
        var result = new List<T>();
        while (await reader.ReadAsync())
            result.Add(read(reader));
        return result;
    }

    private static FbCommand Command(FbConnection connection, string sql, (string Name, object? Value)[] parameters)
    {
        var command = new FbCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }
}
