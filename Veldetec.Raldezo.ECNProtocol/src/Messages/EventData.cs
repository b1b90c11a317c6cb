/*
 * Keeps a reversed copy of the data, made once in the constructor, so the indexer counts
 * two-character groups from the end.
 */
using System;
using System.Linq;

namespace Veldetec.Raldezo.ECNProtocol.Messages;

public class EventData : PayloadBase
{
    private readonly byte[] _reversedData;

    public EventData()
        : base(Array.Empty<byte>())
    {
        _reversedData = Data.Reverse().ToArray();
    }

    public EventData(byte[] data)
        : base(data)
    {
        _reversedData = Data.Reverse().ToArray();
    }

    /// <summary>
    /// Example: Data "12345678" reverses to "87654321"; index 0 gives "78" and index 1 gives "56",
    /// so each pair keeps its own order.
    /// </summary>
    public string this[int i] => $"{(char)_reversedData[i * 2 + 1]}{(char)_reversedData[i * 2]}"; //DD CC BB AA
}
