/*
 * Reads a stored event directly from a whole received frame, as E_CNEventMessage does from a
 * parsed payload. The constructor runs the base checks for length, STX and ETX, then rejects any
 * frame whose type isn't FromController. Every property slices Bytes again on each read using
 * inclusive frame indices. A frame too short for a field therefore throws only when that field is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;
using Veldetec.Shared.Helpers;

namespace Veldetec.Raldezo.ECNProtocol.Parsers;

/// <summary>
/// Парсер сообщения E-CN.
/// </summary>
public class E_CNEventMessageParser : E_CNMessageParser
{
    private const int EventDataBlockStartIndex = 37;
    private const int EventDataBlockLength = 20;
    /// <summary>
    /// The spare block follows the event data block: frame 57..76 is payload 44..63.
    /// </summary>
    private const int SpareDataBlockStartIndex = 57;
    private const int SpareDataBlockLength = 20;

    /// <summary>
    /// Always adds both markers, unlike E_CNResponseParser.Create, so the text must not already
    /// hold STX or ETX; an extra STX at index 0 would shift every field by one.
    /// </summary>
    public static E_CNEventMessageParser Create(string headerBodyPayloadHex)
    {
        var bytes = new List<byte> { Stx };
        bytes.AddRange(Encoding.ASCII.GetBytes(headerBodyPayloadHex));
        bytes.Add(Etx);
        return new E_CNEventMessageParser(bytes.ToArray());
    }


    public static E_CNEventMessageParser Create(byte[] data)
    {
        return new E_CNEventMessageParser(data);
    }


    /// <summary>
    /// Protected, so instances come only from the Create methods or from subclasses.
    /// </summary>
    protected E_CNEventMessageParser(byte[] bytes)
        : base(bytes)
    {
        if (Type != E_CNMessageType.FromController)
            throw new Exceptions.E_CNMessageParseException("Message is not a response");
    }

    /// <summary>
    /// Inclusive end: 37 + 20 - 1 = 56.
    /// </summary>
    private int EventDataBlockEndIndex => (EventDataBlockStartIndex + EventDataBlockLength) - 1;

    private int SpareDataBlockEndIndex => (SpareDataBlockStartIndex + SpareDataBlockLength) - 1;


    /// <summary>
    /// GetBytesRange(13, 20) takes eight bytes starting at PayloadStartIndex, so the event number
    /// opens the payload.
    /// </summary>
    public byte[] EventNumber => GetBytesRange(13, 20);


    public string EventNumberHex => EventNumber.ToHex();


    public byte[] EventTimeBytes => GetBytesRange(21, 28);

    public string EventTimeHex => EventTimeBytes.ToHex();


    public DateTime EventTime
    {
        get
        {
            // long.TryParse turns a slice that isn't valid hex into DateTime.MinValue; TimeHelper
            // converts every other value as a Unix timestamp.
            if (!long.TryParse(EventTimeHex ?? string.Empty, NumberStyles.HexNumber, null, out long number))
            {
                return DateTime.MinValue;
            }

            return TimeHelper.UnixTimeStampToDateTime(number);
        }
    }


    public byte[] MillisecondsCounter => GetBytesRange(29, 32);


    public string MillisecondsCounterHex => MillisecondsCounter.ToHex();


    public byte[] EventGroup => GetBytesRange(33, 34);


    public string EventGroupHex => EventGroup.ToHex();


    public byte[] EventType => GetBytesRange(35, 36);


    public string EventTypeHex => EventType.ToHex();


    /// <summary>
    /// This needs the frame to reach index 56. A shorter frame throws IndexOutOfRangeException.
    /// </summary>
    public byte[] EventDataBlock => GetBytesRange(EventDataBlockStartIndex, EventDataBlockEndIndex);


    public string EventDataBlockHex => EventDataBlock.ToHex();

    /// <summary>
    /// Returns the whole frame, markers included, decoded as ASCII.
    /// </summary>
    public override string ToString()
    {
        return DecodedData;
    }
}
