namespace Veldetec.Raldezo.Dal.DataAccess;

/// <summary>
/// Раздел "DataAccess" appsettings.json: строка подключения к базе Firebird.
/// </summary>
public class DataAccess
{
    public string ConnectionString { get; set; } = string.Empty;
}
