/*
 * Shared base for payload views: it keeps the byte array as passed, without copying, and exposes
 * its hex text and length.
 */
using Veldetec.Shared.Helpers;

namespace Veldetec.Raldezo.ECNProtocol.Messages;

public abstract class PayloadBase
{
    protected PayloadBase(byte[] data)
    {
        Data = data;
    }

    public byte[] Data { get; }

    public string ToHex()
    {
        return Data.ToHex();
    }

    public int Length => Data.Length;
}
