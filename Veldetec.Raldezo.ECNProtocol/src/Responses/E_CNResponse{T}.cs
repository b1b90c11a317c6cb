/*
 * Parses the same way as E_CNResponse, plus a typed Content that the constructor never sets.
 * Content comes only from an object initializer, as in new E_CNResponse<byte>(data) { Content =
 * value }. Without one, IsSuccess stays false for a reference type T.
 */
using System;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;
using Veldetec.Raldezo.ECNProtocol.Parsers;

namespace Veldetec.Raldezo.ECNProtocol.Responses;

public class E_CNResponse<T> : RawE_CNResponse
{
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
    /// Each read builds a new instance with empty data and IsAnswerReceived false, so IsSuccess is
    /// false.
    /// </summary>
    public static E_CNResponse<T> NoResponse => new(Array.Empty<byte>(), false);

    public T? Content { get; init; }

    public E_CNResponseMessage? ResponseMessage { get; init; }

    public E_CNResponseMessage? Error { get; init; }

    /// <summary>
    /// Success needs a zero-status reply and Content. Content alone can't tell, since a value type
    /// such as bool or byte is never null.
    /// </summary>
    public bool IsSuccess => IsAnswerReceived && ResponseMessage is not null && Content is not null;
}
