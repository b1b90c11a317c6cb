/*
 * Adds hex access to the payload, plus static Parse methods that run E_CNResponseParser and cast
 * its result. The cast holds because GetE_CNResponse builds an E_CNResponseMessage. Bad input
 * throws rather than returning null.
 */
using Veldetec.Raldezo.ECNProtocol.Parsers;

namespace Veldetec.Raldezo.ECNProtocol.Messages;

public class E_CNResponseMessage : E_CNMessageBase
{
    public E_CNResponseMessage()
    {
    }

    public E_CNResponseMessage(E_CNMessageBase original)
        : base(original)
    {
    }

    public string PayloadHex => Payload.ToHex();

    public static E_CNResponseMessage Parse(byte[] bytes)
    {
        return (E_CNResponseMessage)E_CNResponseParser.Parse(bytes);
    }

    public static E_CNResponseMessage Parse(string hex)
    {
        return (E_CNResponseMessage)E_CNResponseParser.Parse(hex);
    }
}
