using Veldetec.Shared.Options;

namespace Veldetec.Raldezo.Dal;

/// <summary>
/// Reads the connection string from section "DataAccess" on every access and saves it back to
/// appsettings.json, so a change from the settings dialog reaches the next database call.
/// </summary>
public class ConnectionStringProvider : IConnectionStringProvider
{
    private readonly IWritableOptions<DataAccess.DataAccess> _options;

    public ConnectionStringProvider(IWritableOptions<DataAccess.DataAccess> options)
    {
        _options = options;
    }

    public string ConnectionString => _options.Value.ConnectionString;

    public void SaveConnectionString(string connectionString)
    {
        _options.Update(d => d.ConnectionString = connectionString);
    }
}
