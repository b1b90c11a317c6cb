/*
 * Records a reply's bytes, whether an answer arrived, and the local time the object was built. The
 * one-argument constructor assumes an answer arrived. NoResponse builds a fresh instance with
 * empty data and false on every read.
 */
using System;
using Veldetec.Shared.Helpers;

namespace Veldetec.Raldezo.ECNProtocol.Responses;

public class RawE_CNResponse
{
    public RawE_CNResponse(byte[] content)
        : this(content, true)
    {
    }

    public RawE_CNResponse(byte[] content, bool isAnswerReceived)
    {
        // Keeps the caller's array, not a copy.
        RawData = content;
        IsAnswerReceived = isAnswerReceived;
        DateTime = DateTime.Now;
    }

    public static RawE_CNResponse NoResponse => new(Array.Empty<byte>(), false);

    public byte[] RawData { get; init; }

    public string RawDataHex => RawData.ToHex();

    public bool IsAnswerReceived { get; init; }

    public DateTime DateTime { get; init; }
}
