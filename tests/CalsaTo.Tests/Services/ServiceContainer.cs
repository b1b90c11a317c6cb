/*
 * Gives each test a new Firebird database built from schema.sql and an Autofac container wired to
 * it. TestDatabase creates a uniquely named file on the local server, runs the schema script into
 * it, and offers one-shot SQL helpers. ServiceContainer owns one such database, writes its
 * connection string into a temporary JSON settings file, registers a logger that writes into its
 * own Log list plus fixed configurations, and then adds the project registrations and any extra
 * ones the caller passes. Disposing tears down the container, then the database, then the settings
 * file.
 */
using Autofac;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using Microsoft.Extensions.Configuration;
using Serilog.Core;
using Serilog.Events;
using Veldetec.Raldezo.Dal;
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.Domain.Operations;
using Veldetec.Raldezo.ECNProtocol.Configurations;
using Veldetec.Raldezo.ECNProtocol.Extensions;
using Veldetec.Raldezo.ServiceLayer.Configurations;
using Veldetec.Raldezo.ServiceLayer.Extensions;
using Veldetec.Shared.Options;

namespace CalsaTo.Tests.Services;

/// <summary>
/// A fresh Firebird database made from the shipped schema, on the server that tools/firebird.sh
/// starts.
/// </summary>
public sealed class TestDatabase : IDisposable
{
    /// <summary>
    /// Falls back to the fixed default password when the variable is unset.
    /// </summary>
    public static string Password => Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";

    public TestDatabase()
    {
        // The GUID in "N" format has 32 hex digits and no hyphens, so every instance gets its own
        // file.
        DatabaseFile = $"/tmp/calsato-test-{Guid.NewGuid():N}.fdb";
        ConnectionString = new FbConnectionStringBuilder
        {
            DataSource = "127.0.0.1", Port = 3050, Database = DatabaseFile, UserID = "SYSDBA", Password = Password
        }.ToString();
        // The database must exist before the schema script can run against it.
        FbConnection.CreateDatabase(ConnectionString);
        // The path is resolved from the build output, so schema.sql must be copied there under
        // this relative path.
        var script = new FbScript(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "src/Dal/FireBird/schema.sql")));
        // Parse splits the script into statements that the batch then runs one by one.
        script.Parse();
        var batch = new FbBatchExecution(new FbConnection(ConnectionString));
        batch.AppendSqlStatements(script);
        batch.Execute();
    }

    public string DatabaseFile { get; }
    public string ConnectionString { get; }

    /// <summary>
    /// Opens a new connection for each call and disposes it when the statement finishes.
    /// </summary>
    public async Task ExecuteAsync(string sql)
    {
        await using var connection = new FbConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new FbCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Returns the first column of the first row, for example a long for COUNT(*).
    /// </summary>
    public async Task<object?> ScalarAsync(string sql)
    {
        await using var connection = new FbConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new FbCommand(sql, connection);
        return await command.ExecuteScalarAsync();
    }

    public void Dispose()
    {
        // Pooled connections would keep the database attached, so the pools are cleared before the
        // file is deleted.
        FbConnection.ClearAllPools();
        File.Delete(DatabaseFile);
    }
}

/// <summary>
/// A test database and the parts' registrations joined as Bootstrapper joins them, over a settings
/// file of the test's own.
/// </summary>
public sealed class ServiceContainer : IDisposable, ILogEventSink
{
    /// <summary>
    /// Field initializers run before the constructor body, so ConnectionString is already set when
    /// the settings file is written.
    /// </summary>
    private readonly TestDatabase _database = new();

    public ServiceContainer(Action<ContainerBuilder>? register = null)
    {
        SettingsFile = Path.Combine(Path.GetTempPath(), $"calsato-test-{Guid.NewGuid():N}.json");
        // With $$, single braces are literal JSON and only {{...}} is interpolated.
        File.WriteAllText(SettingsFile, $$"""{ "DataAccess": { "ConnectionString": "{{ConnectionString}}" } }""");
        var configuration = new ConfigurationBuilder().AddJsonFile(SettingsFile).Build();

        var builder = new ContainerBuilder();
        // Verbose sends messages of every level to Emit on this instance, which is how tests read
        // the log.
        builder.RegisterInstance<Serilog.ILogger>(new Serilog.LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(this).CreateLogger());
        builder.RegisterInstance(new WebCrawlerConfigurations
        {
            Channels = new Dictionary<string, int> { ["1"] = 4101, ["2"] = 4102 },
            ControllerAddresses = new List<int> { 1, 2, 3 },
            BroadcastPort = 6000,
            BroadcastMessage = "DeviceDiscoveryRaldezo[ETH-130]"
        });
        builder.RegisterType<DBConnection>().SingleInstance();
        // The options read and write the "DataAccess" section of this test's own settings file.
        builder.Register(_ => new WritableOptions<Veldetec.Raldezo.Dal.DataAccess.DataAccess>(configuration, "DataAccess", SettingsFile))
            .As<IWritableOptions<Veldetec.Raldezo.Dal.DataAccess.DataAccess>>();
        builder.RegisterInstance(Microsoft.Extensions.Options.Options.Create(
            new ExecutorsConfigurations { UdpTimeoutMs = 1000, SerialPortTimeoutMs = 1000 }));
        builder.RegisterServices();
        builder.RegisterDal();
        builder.RegisterOperationsExecuter();
        builder.RegisterECNProtocol();
        // Caller registrations come last, and Autofac resolves the last registration by default,
        // so they can replace the ones above.
        register?.Invoke(builder);
        Container = builder.Build();
    }

    public string DatabaseFile => _database.DatabaseFile;
    public string ConnectionString => _database.ConnectionString;
    public string SettingsFile { get; }
    public IContainer Container { get; }
    public List<string> Log { get; } = new();

    public T Resolve<T>() where T : notnull => Container.Resolve<T>();

    /// <summary>
    /// Resolves on every access instead of keeping one instance.
    /// </summary>
    public FireBirdContext Db => Container.Resolve<FireBirdContext>();

    public Task ExecuteAsync(string sql) => _database.ExecuteAsync(sql);

    public Task<object?> ScalarAsync(string sql) => _database.ScalarAsync(sql);

    /// <summary>
    /// Jobs log from scheduler threads, so adds to Log are serialized under a lock on the list.
    /// </summary>
    public void Emit(LogEvent logEvent)
    {
        lock (Log)
            Log.Add(logEvent.RenderMessage());
    }

    public void Dispose()
    {
        // The container is disposed first, so nothing still uses the database when its file is
        // deleted.
        Container.Dispose();
        _database.Dispose();
        File.Delete(SettingsFile);
    }
}
