using Avalonia.Headless.XUnit;
using Quartz;
using Veldetec.CalsaTo.Dialogs;
using Veldetec.CalsaTo.ViewModels;
using Veldetec.Raldezo.Dal;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol;
using Veldetec.Stubs.ControllerStandIn;
using CalsaTo.Tests.Services;

namespace CalsaTo.Tests.App;

/// <summary>
/// The program behind the licence check with one online controller stand-in in its database; the
/// event and card jobs are paused so that only the commands touch the controller.
/// </summary>
public sealed class StatusCommandsFixture : IDisposable
{
    public StatusCommandsFixture()
    {
        Host = new StandInHost(StandIn);
        // Port 0 lets the OS pick a free port. The port that comes back is the one written into
        // the device config below.
        Port = Host.StartUdp("127.0.0.1", 0);
        // A constructor cannot await, so each setup step blocks with Wait.
        Database.ExecuteAsync($"INSERT INTO DEVICES VALUES (1, 1, 'Вход', 'Mode=Eth130;Hub=127.0.0.1;Channel={Port};Controller=1')").Wait();
        // The sync test later expects Monday's first interval to run 08:15 to 17:30.
        Database.ExecuteAsync("INSERT INTO TIMEZONES VALUES (2, 5, '08:15:00', '17:30:00')").Wait();
        App.Resolve<IConnectionStringProvider>().SaveConnectionString(Database.ConnectionString);
        var scheduler = App.Resolve<IScheduler>();
        scheduler.PauseJob(new JobKey("EventsJob")).Wait();
        scheduler.PauseJob(new JobKey("CardsJob")).Wait();
        Main = App.Resolve<MainWindowViewModel>().Main;
        Statuses = Main.ControllersStatusesViewModel;
        // Each card input dialog takes the next queued answer and confirms it. An empty queue
        // makes Dequeue throw, which fails a command that asks for more answers than were queued.
        Statuses.ShowInputCardDialog.RegisterHandler(context =>
        {
            context.Input.InputText = Inputs.Dequeue();
            context.SetOutput(true);
        });
    }

    public TestDatabase Database { get; } = new();
    public ControllerStandIn StandIn { get; } = new(1, "2.1.0.9", "0A0B0C0D");
    public StandInHost Host { get; }
    public int Port { get; }
    public AppContainer App { get; } = new();
    public MainViewModel Main { get; }
    public ControllersStatusesViewModel Statuses { get; }
    public Queue<string> Inputs { get; } = new();

    /// <summary>
    /// Waits until the controller is in the status grid and online, and selects it.
    /// </summary>
    public async Task SelectOnlineController()
    {
        await Ui.WaitFor(() => Statuses.WorkingControllers.Any(c => c.Status == E_CNStatus.Online));
        // Single holds because the database has exactly one device.
        Statuses.SelectedController = Statuses.WorkingControllers.Single();
    }

    public void Dispose()
    {
        App.Resolve<IConnectionStringProvider>().SaveConnectionString(string.Empty);
        App.Dispose();
        Host.Dispose();
        Database.Dispose();
    }
}

[Collection("Scheduler")]
public class StatusCommandsTests : IClassFixture<StatusCommandsFixture>
{
    private readonly StatusCommandsFixture _app;
    private readonly ControllersStatusesViewModel _vm;

    public StatusCommandsTests(StatusCommandsFixture app)
    {
        _app = app;
        _vm = app.Statuses;
    }

    [AvaloniaFact]
    public async Task CommandsWaitForOnlineSelectedController_SetTimeSetsClock()
    {
        // With no selection, the command cannot run.
        _vm.SelectedController = null;
        Assert.False(_vm.SetTimeCommand.CanExecute(null));
        await _app.SelectOnlineController();
        Assert.True(_vm.SetTimeCommand.CanExecute(null));
        // Moving the clock to 2001 first means the check below proves that SetTimeCommand set it
        // to now, rather than it already being close to now.
        await _vm.SelectedController!.SetTimeAsync(new DateTime(2001, 2, 3, 4, 5, 6));
        Assert.Equal(2001, _app.StandIn.Clock.Year);

        await _vm.SetTimeCommand.ExecuteAsync(null);

        // Within three seconds either way of local time.
        Assert.InRange(_app.StandIn.Clock - DateTime.Now, TimeSpan.FromSeconds(-3), TimeSpan.FromSeconds(3));
    }

    [AvaloniaFact]
    public async Task OpenDoor_ThenLastEvent_ThenClearLog_ThenLastEventSaysNone()
    {
        await _app.SelectOnlineController();

        // The order matters: opening the door makes the event that the first read shows. The clear
        // then empties the log, so the second read finds nothing.
        await _vm.OpenDoorCommand.ExecuteAsync(null);
        var lastEvent = await Ui.Answer(_vm.ReadLastEventCommand.ExecuteAsync(null));
        var cleared = await Ui.Answer(_vm.ClearEventLogCommand.ExecuteAsync(null));
        var none = await Ui.Answer(_vm.ReadLastEventCommand.ExecuteAsync(null));

        Assert.Contains("0901020000", lastEvent);
        Assert.Equal("Процесс очистки запущен. Это может занять 40 секунд", cleared);
        Assert.Equal("События отсутствуют", none);
    }

    [AvaloniaFact]
    public async Task ReadAllEvents_ListsEachEvent()
    {
        await _app.SelectOnlineController();
        // Two events are queued, so the journal has two lines joined by '\n' with no trailing
        // newline, which gives exactly two parts on split.
        _app.StandIn.QueueEvent(EventGroupCode.ReaderSubsystem, 0x05, new byte[] { 0x11 });
        _app.StandIn.QueueEvent(EventGroupCode.DoorSensorSubsystem, 0x06, new byte[] { 0x22 });

        var journal = await Ui.Answer(_vm.ReadAllEventsCommand.ExecuteAsync(null));

        Assert.Equal(2, journal.Split('\n').Length);
        Assert.Contains("04051100", journal);
        Assert.Contains("0A062200", journal);
    }

    [AvaloniaFact]
    public async Task GetLockMode_ShowsMode()
    {
        await _app.SelectOnlineController();
        _app.StandIn.LockMode = 1;

        Assert.Equal("нормально-закрытый", await Ui.Answer(_vm.GetLockModeCommand.ExecuteAsync(null)));
    }

    [AvaloniaFact]
    public async Task WriteSearchAndDeleteCard_ByHiddenCommands()
    {
        await _app.SelectOnlineController();

        // One card number is used three times. The second delete fails because the first one
        // already removed the card.
        _app.Inputs.Enqueue("4660");
        var written = await Ui.Answer(_vm.WriteCardToControllerCommand.ExecuteAsync(null));
        _app.Inputs.Enqueue("4660");
        var deleted = await Ui.Answer(_vm.DeleteCardFromControllerCommand.ExecuteAsync(null));
        _app.Inputs.Enqueue("4660");
        var deletedAgain = await Ui.Answer(_vm.DeleteCardFromControllerCommand.ExecuteAsync(null));

        Assert.Equal(("Карта успешно записана", "Карта успешно удалена", "Карта не удалена"), (written, deleted, deletedAgain));
    }

    [AvaloniaFact]
    public async Task DeleteAllCards_EmptiesController_WriteAllCards_QueuesDeviceCards()
    {
        await _app.SelectOnlineController();
        _app.StandIn.Cards.Add(77);
        await _app.Database.ExecuteAsync("INSERT INTO DEVICE_CARDS VALUES (1, '77', 1)");

        await _vm.DeleteAllCardsFromControllerCommand.ExecuteAsync(null);
        await _vm.WriteAllCardsFromControllerCommand.ExecuteAsync(null);

        Assert.Empty(_app.StandIn.Cards);
        // After write-all, the row's STATE is 0, the state the test name calls queued.
        Assert.Equal((short)0, await _app.Database.ScalarAsync("SELECT STATE FROM DEVICE_CARDS WHERE CARD = '77'"));
        // Removed because the fixture's database is shared by later tests.
        await _app.Database.ExecuteAsync("DELETE FROM DEVICE_CARDS");
    }

    [AvaloniaFact]
    public async Task SetAndGetTableForCard_UnknownCardShowsError()
    {
        await _app.SelectOnlineController();

        // Card 258 gets table 7 and is read back. Card 259 was never set, so the reply ends with
        // the controller's error answer.
        _app.Inputs.Enqueue("258");
        _app.Inputs.Enqueue("7");
        var set = await Ui.Answer(_vm.SetWorkingTimeScheduleTableCommand.ExecuteAsync(null));
        _app.Inputs.Enqueue("258");
        var get = await Ui.Answer(_vm.GetWorkingTimeScheduleTableCommand.ExecuteAsync(null));
        _app.Inputs.Enqueue("259");
        var unknown = await Ui.Answer(_vm.GetWorkingTimeScheduleTableCommand.ExecuteAsync(null));

        Assert.Equal(("Таблица установлена", "Таблица 7"), (set, get));
        Assert.EndsWith("02060801\u0003", unknown);
    }

    [AvaloniaFact]
    public async Task SetIntervalTime_FromSixAnswers_LetterShowsError()
    {
        await _app.SelectOnlineController();

        foreach (var answer in new[] { "3", "4", "1", "0", "9", "45" })
            _app.Inputs.Enqueue(answer);
        await _vm.SetWorkingTimeSchedulesCommand.ExecuteAsync(null);
        // Only one answer is queued, so the command must stop at this letter; otherwise Dequeue
        // would throw.
        _app.Inputs.Enqueue("a");
        var error = await Ui.Answer(_vm.SetWorkingTimeSchedulesCommand.ExecuteAsync(null));

        Assert.Equal(((byte)9, (byte)45), _app.StandIn.IntervalTimes[(3, 4, 1, 0)]);
        Assert.Contains("'a'", error);
    }

    [AvaloniaFact]
    public async Task SyncTimezones_ThenGetSchedule_CopiesTableToClipboard_LetterShowsError()
    {
        await _app.SelectOnlineController();
        // The copied schedule is read back later from this window's clipboard.
        var window = new Veldetec.CalsaTo.MainWindow();
        Ui.Lifetime.MainWindow = window;
        window.Show();

        await _vm.SyncTimezonesAndWorkingTimeSchedulerCommand.ExecuteAsync(null);
        // Started without awaiting. The first Ui.Answer call gives "2" to the command's prompt,
        // and the second returns the message the command ends with.
        var copied = _vm.GetWorkingTimeSchedulesCommand.ExecuteAsync(null);
        await Ui.Answer(copied, "2");
        var done = await Ui.Answer(copied);
        var mistake = _vm.GetWorkingTimeSchedulesCommand.ExecuteAsync(null);
        await Ui.Answer(mistake, "a");
        var error = await Ui.Answer(mistake);

        // The sync wrote interval states derived from the TIMEZONES row.
        Assert.Equal((byte)2, _app.StandIn.IntervalStates[(2, 0, 0)]);
        Assert.Equal((byte)1, _app.StandIn.IntervalStates[(2, 1, 1)]);
        Assert.Equal("Расписание скопировано в буфер обмена", done);
        var schedule = await window.Clipboard!.GetTextAsync();
        // Replace normalises line endings, so the check holds whatever Environment.NewLine is.
        Assert.Contains("Monday:\r\nInterval1: 08:15 - 17:30", schedule!.Replace(Environment.NewLine, "\r\n"));
        Assert.Contains("Tuesday:\r\nInterval1: 00:00 - 00:00", schedule.Replace(Environment.NewLine, "\r\n"));
        Assert.Contains("'a'", error);
        window.Close();
    }
}
