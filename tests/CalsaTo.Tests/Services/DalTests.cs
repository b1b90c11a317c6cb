/*
 * Runs the data access layer and the services built on it against the database that a fresh
 * ServiceContainer provides per test. Rows are seeded with raw SQL through ExecuteAsync, then read
 * back through services, Db repositories or ScalarAsync. Dispose releases the container after each
 * test.
 */
using Veldetec.Raldezo.Dal;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;
using Veldetec.Raldezo.ServiceLayer;

namespace CalsaTo.Tests.Services;

public class DalTests : IDisposable
{
    private readonly ServiceContainer _services = new();

    public void Dispose() => _services.Dispose();

    [Fact]
    public async Task LoadDevices_RemovesOldControllersThenAddsOnePerRowInOrder()
    {
        // Device 2 is inserted before device 1, yet the expected events list device 1 first. The
        // load order therefore does not follow insertion order.
        await _services.ExecuteAsync("INSERT INTO DEVICES VALUES (2, 5, 'Склад', 'Mode=Eth130;Hub=10.0.0.9;Channel=4001;Controller=5')");
        await _services.ExecuteAsync("INSERT INTO DEVICES VALUES (1, 3, 'Вход', '')");
        var service = _services.Resolve<ControllersService>();
        var seen = new List<string>();
        service.ControllerAdded += (_, e) => seen.Add($"+{e.Controller.DeviceId}");
        service.ControllerRemoved += (_, e) => seen.Add($"-{e.Controller.DeviceId}");

        await service.LoadDevices();
        // The second load raises a removal for every controller from the first load before any new
        // add. That gives -1, -2, +1, +2 after the first +1, +2.
        await service.LoadDevices();

        Assert.Equal(new[] { "+1", "+2", "-1", "-2", "+1", "+2" }, seen);
        var store = service.Controllers.Last();
        // The last controller is device 2. Its controller id 5 comes from the second column, and
        // channel 4001 is parsed from its config string.
        Assert.Equal(("Склад", 5, 4001), (store.Name, store.CtrlId, store.ConnectionsSettings.ChannelNumber));
    }

    [Fact]
    public async Task UpdateNameAndConnectionSettings_ByControllerId()
    {
        await _services.ExecuteAsync("INSERT INTO DEVICES VALUES (1, 3, 'Вход', '')");

        // Updates are keyed by the controller id 3 (second column), not by device id 1.
        await _services.Db.Devices.UpdateNameAsync(3, "Главный вход");
        await _services.Db.Devices.UpdateConnectionSettingsAsync(3, "Mode=SerialPort;Controller=3;Port=/dev/ttyS0");

        var device = Assert.Single(await _services.Db.Devices.GetDevicesAsync());
        Assert.Equal(("Главный вход", "Mode=SerialPort;Controller=3;Port=/dev/ttyS0"), (device.Name, device.Config));
    }

    [Fact]
    public async Task GetTimezones_ReadsRows()
    {
        await _services.ExecuteAsync("INSERT INTO TIMEZONES VALUES (4, 31, '08:30:00', '17:45:00')");

        var timezone = Assert.Single(await _services.Resolve<TimezoneService>().GetTimezones());

        Assert.Equal((4, 31, new TimeSpan(8, 30, 0), new TimeSpan(17, 45, 0)),
            (timezone.TimezoneId, timezone.Flag, timezone.TimeStart, timezone.TimeEnd));
    }

    [Fact]
    public void GetDaysOfWeek_BitZeroIsMonday()
    {
        // 0b1000101 has bits 0, 2 and 6 set, which give Monday, Wednesday and Sunday.
        var days = _services.Resolve<TimezoneService>().GetDaysOfWeek(0b1000101);

        Assert.Equal(new[] { E_CNDayOfWeek.Monday, E_CNDayOfWeek.Wednesday, E_CNDayOfWeek.Sunday }, days);
    }

    [Fact]
    public async Task RefreshDevice_QueuesWrittenCardsAgain_KeepsDeletions()
    {
        await _services.ExecuteAsync("INSERT INTO DEVICES VALUES (1, 3, 'Вход', '')");
        await _services.ExecuteAsync("INSERT INTO DEVICES VALUES (2, 4, 'Выход', '')");
        await _services.ExecuteAsync("INSERT INTO DEVICE_CARDS VALUES (1, '100', 1)");
        await _services.ExecuteAsync("INSERT INTO DEVICE_CARDS VALUES (1, '200', 2)");
        await _services.ExecuteAsync("INSERT INTO DEVICE_CARDS VALUES (2, '300', 1)");

        // Device 1's cards are 100 (state 1) and 200 (state 2). Device 2's card is 300 (state 1).
        await _services.Db.Procedures.RefreshDeviceAsync(1);

        // Ordered by card, 100 goes from 1 to 0, 200 keeps state 2, and device 2's card 300 keeps
        // state 1. Only the refreshed device changes.
        Assert.Equal("0,2,1", await _services.ScalarAsync("SELECT LIST(STATE, ',') FROM (SELECT STATE FROM DEVICE_CARDS ORDER BY CARD)"));
    }

    [Fact]
    public async Task CheckConnection_GivesEachStatus_AndSavedStringReachesNextCheck()
    {
        var connection = _services.Resolve<DBConnection>();
        var provider = _services.Resolve<IConnectionStringProvider>();
        Assert.Equal(DBConnectionStatus.Success, await connection.CheckConnectionAsync());

        // The same DBConnection is checked again after each save, so it reads the newly saved
        // string. The saved string is also written to the settings file.
        provider.SaveConnectionString(_services.ConnectionString.Replace(_services.DatabaseFile, "/tmp/calsato-missing.fdb"));
        Assert.Equal(DBConnectionStatus.BadServerConnection, await connection.CheckConnectionAsync());
        Assert.Contains("calsato-missing.fdb", File.ReadAllText(_services.SettingsFile));

        provider.SaveConnectionString("");
        Assert.Equal(DBConnectionStatus.NoConnectionString, await connection.CheckConnectionAsync());
    }
}
