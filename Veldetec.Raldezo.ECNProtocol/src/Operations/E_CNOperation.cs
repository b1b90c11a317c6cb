/*
 * Lists the E-CN operations as pairs of command bytes, Cm1 and Cm2. Each static property builds a
 * new instance on every read, so changing Cm1, Cm2 or Data on one result leaves the others alone.
 * For the same reason, code must compare operations by their bytes, not by reference. Nested
 * classes group operations that share one Cm1 through a private constant.
 */
namespace Veldetec.Raldezo.ECNProtocol.Operations;

public class E_CNOperation : RaldezoOperation
{
    public E_CNOperation(byte cm1, byte cm2)
        : base(cm1, cm2)
    {
    }

    /// <summary>
    /// Both bytes are zero; E_CNCommandMessage uses this as the default Command.
    /// </summary>
    public static E_CNOperation None => new(0x00, 0x00);

    //Методы класса 3.

    public static E_CNOperation GetSerialNumber => new(0x03, 0x02);

    //Методы класса 1.

    public static class Common
    {
        private const byte Cm1 = 0x01;

        public static E_CNOperation Ping => new(Cm1, 0x01);

        public static E_CNOperation Restart => new(Cm1, 0x02);

        public static E_CNOperation GetModelNumber => new(Cm1, 0x03);
    }

    //Методы класса 4.

    public static E_CNOperation WriteRfidMaster => new(0x04, 0x01);

    //Методы класса 6.
    public static class UsersDatabase
    {
        private const byte Cm1 = 0x06;

        public static E_CNOperation WriteRfidUser => new(Cm1, 0x01);

        public static E_CNOperation SearchRfidUser => new(Cm1, 0x02);

        public static E_CNOperation DeleteRfidUser => new(Cm1, 0x03);

        public static E_CNOperation ClearUsers => new(Cm1, 0x06);

        public static E_CNOperation SetWorkingTimeScheduleTable => new(Cm1, 0x07);

        public static E_CNOperation GetWorkingTimeScheduleTable => new(Cm1, 0x08);
    }
    /// <summary>
    /// Shares Cm1 0x04 with WriteRfidMaster, even though it sits outside any nested class.
    /// </summary>
    public static E_CNOperation DeleteAllRfidMaster => new(0x04, 0x06);

    /// <summary>
    /// E_CNEventMessageError.TryParse matches replies against this pair, 0x07 0x01.
    /// </summary>
    public static E_CNOperation GetLastEvent => new(0x07, 0x01);

    public static E_CNOperation ConfirmLastEvent => new(0x07, 0x02);

    public static E_CNOperation InitializeEventLog => new(0x07, 0x03);

    public static E_CNOperation SetTime => new(0x08, 0x01);

    public static E_CNOperation GetTime=> new(0x08, 0x02);

    public static E_CNOperation GetLockMode => new(0x09, 0x02);

    //Методы класса 12 (C).
    public static E_CNOperation OpenDoor => new(cm1: 0x0C, cm2: 0x01);

    //Методы класса 16 (10).
    public static class WorkingTimeSchedulesSubsystem
    {
        private const byte Cm1 = 0x10;

        /// <summary>
        /// Backed by byte, so (byte)SubsystemState.Enabled is 0x02.
        /// </summary>
        public enum SubsystemState : byte
        {
            Undefined = 0x00,
            Disabled = 0x01,
            Enabled = 0x02
        }

        /// <summary>
        /// Setters and getters pair up by Cm2: each setter is odd and its getter is the next even
        /// value, from 0x01/0x02 through 0x05/0x06.
        /// </summary>
        public static E_CNOperation SetSubsystemState => new(Cm1, 0x01);

        public static E_CNOperation GetSubsystemState => new(Cm1, 0x02);

        public static E_CNOperation SetIntervalTime => new(Cm1, 0x03);

        public static E_CNOperation GetIntervalTime => new(Cm1, 0x04);

        /// <summary>
        /// Same byte values as SubsystemState but a separate type, so the two can't be mixed
        /// without a cast.
        /// </summary>
        public enum IntervalState : byte
        {
            Undefined = 0x00,
            Inactive = 0x01,
            Active = 0x02
        }

        public static E_CNOperation SetIntervalState => new(Cm1, 0x05);

        public static E_CNOperation GetIntervalState => new(Cm1, 0x06);
    }
}
