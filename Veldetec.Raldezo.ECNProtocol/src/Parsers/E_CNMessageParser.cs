/*
 * Validates a received E-CN frame and exposes each field by fixed position. The frame is a byte
 * array of ASCII characters. STX sits at index 0, and address, CRC, type, Cm1, Cm2 and status take
 * two characters each at 1..12. The payload runs from 13 up to the byte before the last, and ETX
 * comes last. The constructor checks only the length and the two markers. Every field is sliced
 * and parsed again on each read, so a bad character throws from that property, not from the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Veldetec.Raldezo.ECNProtocol.Exceptions;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;
using Veldetec.Shared.Helpers;

namespace Veldetec.Raldezo.ECNProtocol.Parsers;

/// <summary>
/// Базовый класс парсера сообщения E-CN
/// </summary>
public class E_CNMessageParser
{
    /// <summary>
    /// One STX, twelve header and body characters and one ETX: 1 + 12 + 1 = 14, the size of a frame
    /// with no payload.
    /// </summary>
    protected const int MinLength = 14;
    protected const int HeaderStartIndex = 1;
    protected const int BodyStartIndex = 7;
    protected const int PayloadStartIndex = 13;
    protected const byte Stx = 0x02;
    protected const byte Etx = 0x03;

    public byte[] Bytes { get; init; } = Array.Empty<byte>();

    protected E_CNMessageParser(byte[] bytes)
    {
        // Bytes is assigned before the checks; a null array throws NullReferenceException at
        // bytes.Length.
        Bytes = bytes;
        if (bytes.Length < MinLength)
        {
            throw new E_CNMessageParseException($"Data length must be {MinLength}");
        }

        if (bytes[StxIndex] != Stx)
        {
            throw new E_CNMessageParseException("Data is corrupted. STX missed");
        }

        if (bytes[EtxIndex] != Etx)
        {
            throw new E_CNMessageParseException("Data is corrupted. ETX missed");
        }
    }

    /// <summary>
    /// Index of the last byte before ETX, so the payload and body ranges stop short of the marker.
    /// </summary>
    protected int LastIndex => Bytes.Length - 2;
    protected int StxIndex => 0;
    protected int EtxIndex => Bytes.Length - 1;
    public string DecodedData => Encoding.ASCII.GetString(Bytes);

    public string STXHex => GetBytesRange(StxIndex).ToHex();
    public string ETXHex => GetBytesRange(EtxIndex).ToHex();

    public byte[] Header => GetBytesRange(1, 6);

    public string HeaderHex => Header.ToHex();

    public byte[] AddressRaw => GetBytesRange(1, 2);

    public string AddressHex => AddressRaw.ToHex();

    public byte Address => byte.Parse(AddressHex, NumberStyles.HexNumber);

    public byte[] CrcRaw => GetBytesRange(3, 4);

    public string CrcHex => CrcRaw.ToHex();

    public byte Crc => byte.Parse(CrcHex, NumberStyles.HexNumber);


    public byte[] TypeRaw => GetBytesRange(5, 6);

    public string TypeHex => TypeRaw.ToHex();

    public E_CNMessageType Type => (E_CNMessageType)byte.Parse(TypeHex, NumberStyles.HexNumber);

    /// <summary>
    /// Runs from Cm1 through the end of the payload, so it also includes the status and the
    /// payload.
    /// </summary>
    public byte[] Body => GetBytesRange(BodyStartIndex, LastIndex);

    public string BodyHex => Body.ToHex();

    public byte[] Cm1Raw => GetBytesRange(7, 8);

    public string Cm1Hex => Cm1Raw.ToHex();

    public byte Cm1 => byte.Parse(Cm1Hex, NumberStyles.HexNumber);

    public byte[] Cm2Raw => GetBytesRange(9, 10);

    public string Cm2Hex => Cm2Raw.ToHex();

    public byte Cm2 => byte.Parse(Cm2Hex, NumberStyles.HexNumber);

    public byte[] StatusRaw => GetBytesRange(11, 12);

    public string StatusHex => StatusRaw.ToHex();

    public E_CNMessageStatus Status => (E_CNMessageStatus)byte.Parse(StatusHex, NumberStyles.HexNumber);

    /// <summary>
    /// Example: a 14-byte frame has LastIndex 12, which is below 13, so HasPayload is false and
    /// Payload is empty.
    /// </summary>
    public bool HasPayload => PayloadStartIndex <= LastIndex;

    public byte[] Payload => GetBytesRange(PayloadStartIndex, LastIndex);

    public string PayloadHex => Payload.ToHex();

    protected byte[] GetBytesRange(int index)
    {
        return GetBytesRange(index, index);
    }

    /// <summary>
    /// Inclusive at both ends. A first index past the last returns an empty array before the upper
    /// bound is checked, which is how an empty payload comes back. Negative indices, or a last
    /// index beyond the array, throw IndexOutOfRangeException.
    /// </summary>
    protected byte[] GetBytesRange(int firstIndex, int lastIndex)
    {
        if (firstIndex < 0)
            throw new IndexOutOfRangeException(nameof(firstIndex));

        if (lastIndex < 0)
            throw new IndexOutOfRangeException(nameof(lastIndex));

        if (firstIndex > lastIndex)
            return Array.Empty<byte>();

        if (lastIndex > (Bytes.Length - 1))
            throw new IndexOutOfRangeException(nameof(lastIndex));

        List<byte> result = new List<byte>();

        for (int i = firstIndex; i <= lastIndex; i++)
        {
            result.Add(Bytes[i]);
        }

        return result.ToArray();
    }
}
