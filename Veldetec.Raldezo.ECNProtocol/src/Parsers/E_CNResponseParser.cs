/*
 * Turns a received frame, given as bytes or as text, into an E_CNResponseMessage. Create builds
 * the parser, and its constructor checks the frame and requires the FromController type.
 * GetE_CNResponse then reads every header, body and payload field into a new message, which is
 * where bad hex in a field throws. Parse lets those exceptions through, while TryParse catches any
 * of them and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Veldetec.Raldezo.ECNProtocol.Exceptions;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;

namespace Veldetec.Raldezo.ECNProtocol.Parsers;

/// <summary>
/// Парсер сообщения E-CN.
/// </summary>
public class E_CNResponseParser : E_CNMessageParser
{
    public static E_CNResponseParser Create(string headerBodyPayloadHex)
    {
        var bytes = new List<byte>();
        // Adds STX and ETX only when the text lacks them, so framed text and bare text give the
        // same bytes. Empty text gets both markers and then fails the length check; null text
        // throws from FirstOrDefault.
        if (headerBodyPayloadHex.FirstOrDefault() != Stx)
        {
            bytes.Add(Stx);
        }

        bytes.AddRange(Encoding.ASCII.GetBytes(headerBodyPayloadHex));
        if (headerBodyPayloadHex.LastOrDefault() != Etx)
        {
            bytes.Add(Etx);
        }

        return new E_CNResponseParser(bytes.ToArray());
    }


    public static E_CNResponseParser Create(byte[] data)
    {
        return new E_CNResponseParser(data);
    }


    protected E_CNResponseParser(byte[] bytes)
        : base(bytes)
    {
        // The base constructor has already confirmed at least 14 bytes, so the type characters at
        // 5..6 exist.
        if (Type != E_CNMessageType.FromController)
        {
            throw new E_CNMessageParseException("Message is not a response");
        }
    }


    public E_CNResponseMessage GetE_CNResponse()
    {
        return new E_CNResponseMessage
        {
            RawResponse = Bytes,
            Header = new E_CNMessageBase.E_CNMessageHeader
            {
                Address = Address,
                Crc = Crc,
                Type = Type
            },
            Body = new E_CNMessageBase.E_CNMessageBody
            {
                Cm1 = Cm1,
                Cm2 = Cm2,
                Status = Status
            },
            Payload = new Payload(Payload)
        };
    }


    public static E_CNMessageBase Parse(string headerBodyPayloadHex)
    {
        return Create(headerBodyPayloadHex).GetE_CNResponse();
    }


    public static E_CNMessageBase Parse(byte[] data)
    {
        return Create(data).GetE_CNResponse();
    }


    public static bool TryParse(string headerAndBodyHex, out E_CNMessageBase result)
    {
        try
        {
            result = Create(headerAndBodyHex).GetE_CNResponse();
            return true;
        }
        catch (Exception)
        {
            // result is null on failure, so callers must check the return value first.
            result = default!;
            return false;
        }
    }


    public static bool TryParse(byte[] data, out E_CNMessageBase result)
    {
        try
        {
            result = Create(data).GetE_CNResponse();
            return true;
        }
        catch (Exception)
        {
            result = default!;
            return false;
        }
    }
}
