namespace Veldetec.Raldezo.Dal;

public interface IConnectionStringProvider
{
    string ConnectionString { get; }

    void SaveConnectionString(string connectionString);
}
