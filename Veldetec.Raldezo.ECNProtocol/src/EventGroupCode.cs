namespace Veldetec.Raldezo.ECNProtocol;

/// <summary>
/// Группа события. Where a command class exists for the subsystem, the code is that class.
/// </summary>
public enum EventGroupCode : byte
{
    ReaderSubsystem = 0x04,
    UsersIdentifiersStorageSubsystem = 0x06,
    DoorLockControlSubsystem = 0x09,
    DoorSensorSubsystem = 0x0A,
    PassRequestButtonSubsystem = 0x0B,
    WorkingTimeSchedulesSubsystem = 0x10
}
