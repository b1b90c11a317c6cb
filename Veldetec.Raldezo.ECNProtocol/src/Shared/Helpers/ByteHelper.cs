using System.Linq;
using System.Text;

namespace Veldetec.Shared.Helpers;

public static class ByteHelper
{
    /// <summary>
    /// Each byte as two upper-case hex digits, joined by the separator: {0x01, 0xAB} and "-" give
    /// "01-AB".
    /// </summary>
    public static string BytesToString(byte[] bytes, string separator)
    {
        return string.Join(separator, bytes.Select(b => b.ToString("X2")));
    }

    /// <summary>
    /// The frames carry hex digits as ASCII characters, so the bytes are read back as that text:
    /// {0x30, 0x31} gives "01".
    /// </summary>
    public static string ToHex(this byte[] bytes)
    {
        return Encoding.ASCII.GetString(bytes);
    }

    /// <summary>
    /// Both indices are inclusive. An empty array gives an empty array for any range, while a
    /// non-empty array too short for the range throws.
    /// </summary>
    public static byte[] GetRange(this byte[] bytes, int firstIndex, int lastIndex)
    {
        if (bytes.Length == 0)
            return Array.Empty<byte>();

        if (firstIndex < 0 || lastIndex >= bytes.Length || firstIndex > lastIndex)
            throw new ArgumentOutOfRangeException(nameof(lastIndex));

        return bytes[firstIndex..(lastIndex + 1)];
    }

    /// <summary>
    /// CRC-8 (polynomial 0x07, initial value 0, no reflection, no final XOR) over the bytes given.
    /// </summary>
    public static byte CalcCrc(this List<byte> bytes)
    {
        byte crc = 0;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (var i = 0; i < 8; i++)
            {
                crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
            }
        }

        return crc;
    }
}
