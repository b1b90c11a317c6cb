/*
 * Checks that EventGroupHandleStrategyFactory picks the expected strategy for each event group and
 * what that strategy leaves behind: a row in EVENTS, a log line, or neither. Each test builds an
 * ASCII frame with Event, resolves a strategy from a fresh ServiceContainer, handles the event,
 * and then reads the database and the captured log.
 */
using System.Text;
using Veldetec.Raldezo.Dal.EventStorage;
using Veldetec.Raldezo.Domain;
using Veldetec.Raldezo.ECNProtocol;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Responses;
using Veldetec.Raldezo.ServiceLayer.EventContexts;
using Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy;
using Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies;

namespace CalsaTo.Tests.Services;

/// <summary>
/// xUnit creates a new instance for every test, so each test gets its own container and its own
/// empty database, and Dispose removes both.
/// </summary>
public class EventStrategyTests : IDisposable
{
    private readonly ServiceContainer _services = new();

    public void Dispose() => _services.Dispose();

    /// <summary>
    /// Builds a parsed event from a fixed frame that has the group as two uppercase hex digits, the
    /// type as given, and the data right-padded with '0' to 20 characters, followed by twenty '0'
    /// characters. For example, data "0102" becomes "01020000000000000000".
    /// </summary>
    public static E_CNEvent Event(int deviceId, byte group, string type, string data) =>
        new(deviceId, new E_CNEventMessage(new E_CNResponse(Encoding.ASCII.GetBytes(
            $"\u0002010002070100000000075F5E10000000{group:X2}{type}{data.PadRight(20, '0')}{new string('0', 20)}\u0003")).ResponseMessage!));

    /// <summary>
    /// Every group listed here must both log and store the event. The door-lock group and unknown
    /// groups are covered separately below.
    /// </summary>
    [Theory]
    [InlineData(EventGroupCode.PassRequestButtonSubsystem, typeof(PassRequestButtonSubsystemHandleStrategy))]
    [InlineData(EventGroupCode.DoorSensorSubsystem, typeof(DoorSensorSubsystemHandleStrategy))]
    [InlineData(EventGroupCode.ReaderSubsystem, typeof(ReaderSubsystemHandleStrategy))]
    [InlineData(EventGroupCode.UsersIdentifiersStorageSubsystem, typeof(UsersIdentifiersStorageSubsystemHandleStrategy))]
    [InlineData(EventGroupCode.WorkingTimeSchedulesSubsystem, typeof(WorkingTimeSchedulesSubsystemHandleStrategy))]
    public async Task StoringStrategies_LogAndStoreTheEvent(EventGroupCode group, Type strategyType)
    {
        var strategy = _services.Resolve<EventGroupHandleStrategyFactory>().Get(group);

        // Device 7, type "03" and data "0102" are the values the row assertion below expects to
        // read back.
        await strategy.Handle(Event(7, (byte)group, "03", "0102"), new EventContext(ControllerChannel.First));

        Assert.IsType(strategyType, strategy);
        // Firebird's || turns the numeric columns into text. EVENT_GROUP comes back in decimal,
        // while the frame carried it in hex; a group byte of 0x0A would travel as "0A" and must
        // read back as 10.
        Assert.Equal($"7,7,{(byte)group},03,01020000000000000000",
            await _services.ScalarAsync("SELECT DEVICE_ID || ',' || EVENT_NUMBER || ',' || EVENT_GROUP || ',' || EVENT_TYPE || ',' || EVENT_DATA FROM EVENTS"));
        // Matches only a substring, so the rest of the log line can change without failing the
        // test.
        Assert.Contains(_services.Log, line => line.Contains("Устройство 7: событие 7"));
    }

    [Fact]
    public async Task DoorLockStrategy_LogsLockOpenedAndStoresNothing()
    {
        // The strategy is chosen from the enum value, so the group byte written into the frame
        // below does not decide which strategy runs here.
        var strategy = _services.Resolve<EventGroupHandleStrategyFactory>().Get(EventGroupCode.DoorLockControlSubsystem);

        await strategy.Handle(Event(1, 0x09, "01", "02"), new EventContext(ControllerChannel.None));

        Assert.Contains("Замок открылся. Событие не отправлено в базу данных.", _services.Log);
        // Firebird returns COUNT(*) as a 64-bit integer, so the expected value must be 0L for the
        // object comparison to match.
        Assert.Equal(0L, await _services.ScalarAsync("SELECT COUNT(*) FROM EVENTS"));
    }

    [Fact]
    public async Task UnknownGroup_GoesToDefaultStrategy()
    {
        // 0x33 is cast from a raw number, and the test expects the factory to fall back to
        // DefaultHandleStrategy for it.
        var strategy = _services.Resolve<EventGroupHandleStrategyFactory>().Get((EventGroupCode)0x33);

        // Empty data is padded to twenty '0' characters, so the frame keeps its length.
        await strategy.Handle(Event(1, 0x33, "01", ""), new EventContext(ControllerChannel.None));

        Assert.IsType<DefaultHandleStrategy>(strategy);
        // The default strategy's log line carries the group as hex digits, which is why "33"
        // matches 0x33.
        Assert.Contains(_services.Log, line => line.Contains("группа 33"));
    }
}
