/*
 * Reads a stored event from a response payload at fixed offsets. The copy constructor takes the
 * parsed header, body and payload of a base message and cuts the event data block into an
 * EventData once. Every other property slices Payload.Data again on each read and turns the slice
 * into hex text, a number, a time or an enum.
 */
using System;
using System.Globalization;
using Veldetec.Shared.Helpers;

namespace Veldetec.Raldezo.ECNProtocol.Messages;

/// <inheritdoc />
/// <summary>
/// Ответ E-CN.
/// </summary>
public class E_CNEventMessage : E_CNMessageBase
{
    /// <summary>
    /// Each payload offset is the matching frame index in E_CNEventMessageParser minus 13, where
    /// the payload starts; frame 37..56 becomes 24..43 here.
    /// </summary>
    private const int EventDataBlockStartIndex = 24;
    private const int EventDataBlockLength = 20;
    private const int SpareDataBlockStartIndex = 44;
    private const int SpareDataBlockLength = 20;

    public static E_CNEventMessage Empty => _empty;

    /// <summary>
    /// Leaves _eventData as the empty EventData from its field initializer.
    /// </summary>
    public E_CNEventMessage()
    {
    }
    public E_CNEventMessage(E_CNMessageBase responseMessage)
        : base(responseMessage)
    {
        // Passes start 24 and end 24 + 20 - 1 = 43, the same first-and-last offset pattern the
        // other properties use, such as 0 and 7 for the event number.
        _eventData = new EventData(Payload.Data.GetRange(EventDataBlockStartIndex, EventDataBlockEndIndex));
    }

    private int EventDataBlockEndIndex => (EventDataBlockStartIndex + EventDataBlockLength) - 1;


    public byte[] EventNumberRaw => Payload.Data.GetRange(0, 7);

    public string EventNumberHex => EventNumberRaw.ToHex();

    /// <summary>
    /// The eight hex characters are an unsigned number, so values above 7FFFFFFF stay positive.
    /// </summary>
    public long EventNumber => long.Parse(EventNumberHex, NumberStyles.HexNumber);

    public byte[] EventTimeBytes => Payload.Data.GetRange(8, 15);

    public string EventTimeHex => EventTimeBytes.ToHex();

    public DateTime EventTime
    {
        get
        {
            // A slice that isn't valid hex yields DateTime.MinValue instead of an exception,
            // unlike EventNumber and EventGroup, which use Parse and throw.
            if (!long.TryParse(EventTimeHex ?? string.Empty, NumberStyles.HexNumber, null, out var number))
                return DateTime.MinValue;
            return TimeHelper.UnixTimeStampToDateTime(number);
        }
    }


    public byte[] MillisecondsCounter => Payload.Data.GetRange(16, 19);

    public string MillisecondsCounterHex => MillisecondsCounter.ToHex();


    public byte[] EventGroupRaw => Payload.Data.GetRange(20, 21);


    public string EventGroupHex => EventGroupRaw.ToHex();
    public EventGroupCode EventGroup => (EventGroupCode)byte.Parse(EventGroupHex, NumberStyles.HexNumber);


    public byte[] EventType => Payload.Data.GetRange(22, 23);

    public string EventTypeHex => EventType.ToHex();


    private readonly EventData _eventData = new();
    public EventData EventData => _eventData;
    public string EventDataHex => EventData.Data.ToHex();


    private static readonly E_CNEventMessage _empty = new(new E_CNMessageBase());
}
