/*
 * Wraps a GetLastEvent reply that carries an error code in its first payload characters. TryParse
 * accepts only a non-null message whose Cm1 and Cm2 equal GetLastEvent's and whose payload isn't
 * empty; it doesn't look at Status. ErrorCode parses the hex text of those characters into
 * E_CNEventErrorCodes.
 */
using System.Globalization;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Shared.Helpers;

namespace Veldetec.Raldezo.ECNProtocol.Messages;

public class E_CNEventMessageError : E_CNResponseMessage
{
    public E_CNEventMessageError(E_CNMessageBase original)
        : base(original)
    {
    }

    public byte[] ErrorCodeRaw => Payload.Data.GetRange(0, 1);

    public string ErrorStatusHex => ErrorCodeRaw.ToHex();

    public E_CNEventErrorCodes ErrorCode => (E_CNEventErrorCodes)byte.Parse(ErrorStatusHex, NumberStyles.HexNumber);

    public static bool TryParse(E_CNMessageBase errorMessage, out E_CNEventMessageError result)
    {
        result = null;
        if (errorMessage == null)
            return false;

        // Compares byte values, because GetLastEvent returns a new instance on each read.
        if (errorMessage.Body.Cm1 != E_CNOperation.GetLastEvent.Cm1 || errorMessage.Body.Cm2 != E_CNOperation.GetLastEvent.Cm2)
            return false;

        if (errorMessage.Payload.Length == 0)
            return false;

        result = new E_CNEventMessageError(errorMessage);
        return true;
    }
}
