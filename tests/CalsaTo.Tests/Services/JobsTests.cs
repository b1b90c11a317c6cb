/*
 * Runs the scheduler from RegisterJobs against a ControllerStandIn answering UDP on a local port
 * and against the test database, the way the program starts it. InitializeAsync stores one device
 * row that points at that port, loads it through ControllersService, keeps the single controller,
 * and gives the scheduler a JobFactory built on the container. Each test first sets state on
 * _standIn or in the database, then starts the scheduler and polls with WaitFor until the jobs
 * have acted. DisposeAsync stops the scheduler before the host and the container go away.
 */
using Autofac;
using Quartz;
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol;
using Veldetec.Raldezo.Jobs;
using Veldetec.Raldezo.ServiceLayer;
using Veldetec.Stubs.ControllerStandIn;

namespace CalsaTo.Tests.Services;

/// <summary>
/// The registered scheduler with its three jobs, started as the program starts it, against the
/// controller stand-in and the database.
/// </summary>
[Collection("Scheduler")]
public class JobsTests : IAsyncLifetime
{
    /// <summary>
    /// The job registrations are added on top of the default set, so the scheduler and its jobs can
    /// be resolved.
    /// </summary>
    private readonly ServiceContainer _services = new(builder => builder.RegisterJobs());
    private readonly ControllerStandIn _standIn = new(1, "4.3.2.1", "01");
    private readonly StandInHost _host;
    private IScheduler _scheduler = null!;
    private E_CN _controller = null!;

    public JobsTests()
    {
        _host = new StandInHost(_standIn);
    }

    public async Task InitializeAsync()
    {
        // Port 0 lets the system choose a free port, and the port that StartUdp returns becomes
        // the Channel in the device settings below.
        var port = _host.StartUdp("127.0.0.1", 0);
        await _services.ExecuteAsync($"INSERT INTO DEVICES VALUES (1, 1, 'Вход', 'Mode=Eth130;Hub=127.0.0.1;Channel={port};Controller=1')");
        var controllers = _services.Resolve<ControllersService>();
        // LoadDevices reads the DEVICES table, so the insert above must come first.
        await controllers.LoadDevices();
        // Single throws unless exactly one controller was loaded from the one inserted row.
        _controller = controllers.Controllers.Single();
        _scheduler = _services.Resolve<IScheduler>();
        // The job factory must be set before any test calls Start, so that jobs are built from the
        // container.
        _scheduler.JobFactory = new JobFactory(_services.Container);
    }

    public async Task DisposeAsync()
    {
        // Passing true waits for running jobs to finish, so no job is still talking to the host or
        // the database when they are disposed next.
        await _scheduler.Shutdown(true);
        _host.Dispose();
        _services.Dispose();
    }

    /// <summary>
    /// Polls up to 150 times, 100 ms apart (about 15 seconds), and then checks once more, so a
    /// timeout surfaces as a failed assertion.
    /// </summary>
    private static async Task WaitFor(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 150 && !await condition(); i++)
            await Task.Delay(100);
        Assert.True(await condition());
    }

    [Fact]
    public async Task StatusJob_FollowsControllerOnAndOffLine()
    {
        await _scheduler.Start();

        await WaitFor(() => Task.FromResult(_controller.Status == E_CNStatus.Online));
        Assert.Equal("4.3.2.1", _controller.Version);

        // Once the host stops answering, the status job has to mark the controller Offline.
        _host.Dispose();
        await WaitFor(() => Task.FromResult(_controller.Status == E_CNStatus.Offline));
    }

    [Fact]
    public async Task EventsJob_HandsEventsToStrategiesAndConfirmsThem()
    {
        // Queues one reader event, which is stored, and one door-lock event, which is only logged.
        _standIn.QueueEvent(EventGroupCode.ReaderSubsystem, 0x01, new byte[] { 0x12, 0x34 });
        _standIn.QueueEvent(EventGroupCode.DoorLockControlSubsystem, 0x01, new byte[] { 0x02 });

        await _scheduler.Start();

        // EventCount 0 means both events were taken from the controller. Only one row is expected
        // because the door-lock strategy stores nothing.
        await WaitFor(async () => _standIn.EventCount == 0 && await _services.ScalarAsync("SELECT COUNT(*) FROM EVENTS") is 1L);
        // The bytes 0x12 0x34 arrive as "1234" padded with '0' to 20 characters.
        Assert.Equal("12340000000000000000", await _services.ScalarAsync("SELECT EVENT_DATA FROM EVENTS"));
        Assert.Contains("Замок открылся. Событие не отправлено в базу данных.", _services.Log);
    }

    [Fact]
    public async Task CardsJob_WritesQueuedCardsDeletesMarkedOnesAndCounts()
    {
        // Card 300 is already on the controller before the job runs.
        _standIn.Cards.Add(300);
        // The assertions below expect the rows with state 1 to be written to the controller and
        // the row with state 2 to be deleted from it.
        await _services.ExecuteAsync("INSERT INTO DEVICE_CARDS VALUES (1, '100', 1)");
        await _services.ExecuteAsync("INSERT INTO DEVICE_CARDS VALUES (1, '200', 1)");
        await _services.ExecuteAsync("INSERT INTO DEVICE_CARDS VALUES (1, '300', 2)");
        await _services.Db.Procedures.RefreshDeviceAsync(1);

        await _scheduler.Start();

        // Adding 100 and 200 and removing 300 leaves 2 cards on the controller.
        await WaitFor(() => Task.FromResult(_controller.CardsCount == 2));
        Assert.Equal((0, 0), (_controller.CardsToWriteCount, _controller.CardsToDeleteCount));
        Assert.Equal(new uint[] { 100, 200 }, _standIn.Cards.Order());
        // After writing, the job must mark cards 100 and 200 as Written in the database.
        Assert.Equal(new[] { "100", "200" }, await _services.Db.Cards.GetCardsAsync(1, CardState.Written));
    }
}
