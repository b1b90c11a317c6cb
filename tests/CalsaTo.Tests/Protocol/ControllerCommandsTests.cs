using System.Diagnostics;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;
using Veldetec.Raldezo.ECNProtocol;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Stubs.ControllerStandIn;
using IntervalState = Veldetec.Raldezo.ECNProtocol.Operations.E_CNOperation.WorkingTimeSchedulesSubsystem.IntervalState;

namespace CalsaTo.Tests.Protocol;

/// <summary>
/// Each controller command through E_CN, the operations executer, the queries scheduler, the
/// command executor and UDP to the controller stand-in.
/// </summary>
public class ControllerCommandsTests : IDisposable
{
    private readonly ControllerChain _chain = new();

    public void Dispose() => _chain.Dispose();

    [Fact]
    public async Task Ping_GivesVersion()
    {
        var response = await _chain.Controller.Ping();

        Assert.True(response.IsSuccess);
        Assert.Equal("1.2.3.4", response.Content);
    }

    [Fact]
    public async Task GetSerialNumber_GivesPayloadHex()
    {
        Assert.Equal("0A0B0C0D", await _chain.Controller.GetSerialNumber());
    }

    [Fact]
    public async Task OpenDoor_QueuesLockOpenedEvent_ReadByGetLastEvent()
    {
        Assert.True(await _chain.Controller.OpenDoor());

        var message = await _chain.Controller.GetLastEvent();

        Assert.Equal(EventGroupCode.DoorLockControlSubsystem, message.EventGroup);
        Assert.Equal("01", message.EventTypeHex);
        Assert.Equal("02", message.EventData[9]);
        Assert.Equal(1, message.EventNumber);
    }

    [Fact]
    public async Task GetLastEvent_EmptyLog_GivesNull()
    {
        Assert.Null(await _chain.Controller.GetLastEvent());
    }

    [Fact]
    public async Task ConfirmLastEvent_DropsOldestEvent()
    {
        _chain.StandIn.QueueEvent(EventGroupCode.ReaderSubsystem, 0x02, new byte[] { 0x05 });
        _chain.StandIn.QueueEvent(EventGroupCode.DoorSensorSubsystem, 0x03, new byte[] { 0x06 });

        // Confirming drops the reader event, which was queued first. GetLastEvent then reads the
        // door sensor event, so "last event" means the oldest one still queued.
        Assert.True(await _chain.Controller.ConfirmLastEvent());

        Assert.Equal(EventGroupCode.DoorSensorSubsystem, (await _chain.Controller.GetLastEvent()).EventGroup);
    }

    [Fact]
    public async Task GetAllEvents_ReadsEachEventOnce()
    {
        for (var i = 0; i < 3; i++)
            _chain.StandIn.QueueEvent(EventGroupCode.ReaderSubsystem, 0x01, new byte[] { (byte)i });

        var events = await _chain.Controller.GetAllEvents();

        // Numbers come out in queue order (1, 2, 3), and the queue is empty afterwards.
        // GetAllEvents therefore confirms each event it reads.
        Assert.Equal(new long[] { 1, 2, 3 }, events.Select(e => e.EventNumber));
        Assert.Equal(0, _chain.StandIn.EventCount);
    }

    [Fact]
    public async Task ClearEventLog_EmptiesQueue()
    {
        _chain.StandIn.QueueEvent(EventGroupCode.ReaderSubsystem, 0x01, Array.Empty<byte>());

        Assert.True(await _chain.Controller.ClearEventLog());

        Assert.Equal(0, _chain.StandIn.EventCount);
    }

    [Fact]
    public async Task WriteSearchDeleteCard()
    {
        Assert.True((await _chain.Controller.WriteCard("305419896")).IsSuccess);
        Assert.Contains(0x12345678u, _chain.StandIn.Cards);
        Assert.True((await _chain.Controller.SearchCard("305419896")).Content);

        Assert.True((await _chain.Controller.DeleteCard("305419896")).IsSuccess);

        var search = await _chain.Controller.SearchCard("305419896");
        // After deletion the controller still answers, with content false. A second delete of the
        // same card returns an Error instead.
        Assert.True(search.IsAnswerReceived);
        Assert.False(search.Content);
        Assert.NotNull((await _chain.Controller.DeleteCard("305419896")).Error);
    }

    [Fact]
    public async Task DeleteAllCards_ClearsUsers()
    {
        await _chain.Controller.WriteCard("1");
        await _chain.Controller.WriteCard("2");

        await _chain.Controller.DeleteAllCards();

        Assert.Empty(_chain.StandIn.Cards);
    }

    [Fact]
    public async Task SetTime_SetsControllerClock()
    {
        var time = new DateTime(2025, 3, 4, 5, 6, 7);

        await _chain.Controller.SetTime(time);

        Assert.InRange(_chain.StandIn.Clock - time, TimeSpan.Zero, TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task SetAndGetTableForCard()
    {
        var card = UserIdentifier.CreateFromString("258");

        Assert.True((await _chain.Controller.SetWorkingTimeScheduleTableForIdentifier(
            new SetWorkingTimeScheduleTableRequest(7, card))).Content);
        var response = await _chain.Controller.GetWorkingTimeScheduleTable(new GetWorkingTimeScheduleTableRequest(card));

        Assert.True(response.IsSuccess);
        Assert.Equal(7, response.Content);
    }

    [Fact]
    public async Task SetAndGetIntervalTime()
    {
        var set = await _chain.Controller.SetWorkingTimeInterval(new SetIntervalTimeRequest
        {
            TableNumber = 3, DayOfWeek = E_CNDayOfWeek.Friday, IntervalNumber = E_CNIntervalNumber.Interval_2,
            TimestampType = E_CNTimestampType.End_2_1, Hours = 18, Minutes = 45
        });
        var get = await _chain.Controller.GetWorkingTimeInterval(new GetIntervalTimeRequest(3, E_CNDayOfWeek.Friday,
            E_CNIntervalNumber.Interval_2, E_CNTimestampType.End_2_1));

        Assert.True(set.IsSuccess);
        Assert.Equal((18, 45), (get.Content.Hours, get.Content.Minutes));
    }

    [Fact]
    public async Task SetIntervalState()
    {
        var response = await _chain.Controller.SetIntervalState(new SetIntervalStateRequest
        {
            TableNumber = 2, DayOfWeek = E_CNDayOfWeek.Sunday, IntervalNumber = E_CNIntervalNumber.Interval_1,
            IntervalState = IntervalState.Active
        });

        Assert.True(response.IsSuccess);
        Assert.Equal((byte)IntervalState.Active, _chain.StandIn.IntervalStates[(2, 6, 0)]);
    }

    [Fact]
    public async Task DeadAddress_GivesNoResponseWithinTimeout()
    {
        _chain.Controller.ConnectionsSettings = new E_CNConnectionsSettings("127.0.0.1", _chain.Port, 9);
        var watch = Stopwatch.StartNew();

        var response = await _chain.Controller.Ping();

        Assert.False(response.IsAnswerReceived);
        // The lower bound of 950 allows 50 ms of timer slack below the 1000 ms timeout. The upper
        // bound of 5000 allows for a slow machine.
        Assert.InRange(watch.ElapsedMilliseconds, 950, 5000);
    }

    [Fact]
    public async Task Ping_OverSerialPortThroughPtyPair()
    {
        using var pty = await PtyPair.OpenAsync();
        using var host = new StandInHost(new ControllerStandIn(2, "3.0.1.7", "01"));
        host.StartSerial(pty.Device);
        _chain.Controller.ConnectionsSettings = new E_CNConnectionsSettings(pty.Host, 2);

        var response = await _chain.Controller.Ping();

        Assert.Equal("3.0.1.7", response.Content);
    }
}
