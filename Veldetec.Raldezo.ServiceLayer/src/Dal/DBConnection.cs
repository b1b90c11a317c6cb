/*
 * Checks whether the database can be reached with the connection string that
 * IConnectionStringProvider holds at the moment of the call. The outcome comes back as a
 * DBConnectionStatus, not an exception. A blank string gives NoConnectionString before any attempt
 * to connect. The connection is only opened and then disposed; nothing is queried.
 */
using FirebirdSql.Data.FirebirdClient;

namespace Veldetec.Raldezo.Dal;

public enum DBConnectionStatus
{
    Success,
    BadServerConnection,
    NoConnectionString
}

/// <summary>
/// Проверка подключения к базе данных по текущей строке подключения.
/// </summary>
public class DBConnection
{
    private readonly IConnectionStringProvider _connectionStringProvider;

    public DBConnection(IConnectionStringProvider connectionStringProvider)
    {
        _connectionStringProvider = connectionStringProvider;
    }

    public async Task<DBConnectionStatus> CheckConnectionAsync()
    {
        var connectionString = _connectionStringProvider.ConnectionString;
        if (string.IsNullOrWhiteSpace(connectionString))
            return DBConnectionStatus.NoConnectionString;

        try
        {
            await using var connection = new FbConnection(connectionString);
            await connection.OpenAsync();
            return DBConnectionStatus.Success;
        }
        catch (Exception)
        {
            // Any exception thrown while creating or opening the FbConnection ends up here,
            // including a string the Firebird client rejects.
            return DBConnectionStatus.BadServerConnection;
        }
    }
}
