/*
 * Carries only a message text, with no inner exception or extra data.
 */
namespace Veldetec.Raldezo.ECNProtocol.Exceptions;

public class E_CNMessageParseException : Exception
{
    public E_CNMessageParseException(string message)
        : base(message)
    {
    }
}
