/*
 * Reads payload text as two-character groups counted from the start; GetDec parses group i as hex.
 */
using System;
using System.Globalization;

namespace Veldetec.Raldezo.ECNProtocol.Messages;

public class Payload : PayloadBase
{
    public Payload()
        : base(Array.Empty<byte>())
    {
    }

    public Payload(byte[] data)
        : base(data)
    {
    }

    /// <summary>
    /// For Data "0A1F", this[1] is "1F" and GetDec(1) is 31; an i past the end throws
    /// IndexOutOfRangeException.
    /// </summary>
    public string this[int i] => $"{(char)Data[i * 2]}{(char)Data[i * 2 + 1]}"; //AA BB CC DD

    public byte GetDec(int i)
    {
        return byte.Parse(this[i], NumberStyles.HexNumber);
    }
}
