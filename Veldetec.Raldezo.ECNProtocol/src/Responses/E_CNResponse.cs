/*
 * Wraps a raw reply and parses it at construction. A frame whose status is Success goes to
 * ResponseMessage, any other status goes to Error, and a frame that fails to parse leaves both
 * null.
 */
using System;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;
using Veldetec.Raldezo.ECNProtocol.Parsers;

namespace Veldetec.Raldezo.ECNProtocol.Responses;

public class E_CNResponse : RawE_CNResponse
{
    /// <summary>
    /// Parses RawData again and takes a fresh DateTime, so the timestamp marks when this wrapper
    /// was made, not when the raw reply was.
    /// </summary>
    public E_CNResponse(RawE_CNResponse rawResponse)
        : this(rawResponse.RawData, rawResponse.IsAnswerReceived)
    {
    }

    public E_CNResponse(byte[] data)
        : this(data, true)
    {
    }

    public E_CNResponse(byte[] data, bool isAnswerReceived)
        : base(data, isAnswerReceived)
    {
        if (E_CNResponseParser.TryParse(data, out E_CNMessageBase response))
        {
            if (response.Body.Status == E_CNMessageStatus.Success)
            {
                ResponseMessage = new E_CNResponseMessage(response);
            }
            else
            {
                Error = new E_CNResponseMessage(response);
            }
        }
    }

    /// <summary>
    /// Empty data fails parsing, so both messages stay null and IsSuccess is false.
    /// </summary>
    public static E_CNResponse NoResponse => new(Array.Empty<byte>(), false);

    public E_CNResponseMessage? ResponseMessage { get; init; }

    public E_CNResponseMessage? Error { get; init; }

    public bool IsSuccess => IsAnswerReceived && ResponseMessage is not null;
}
