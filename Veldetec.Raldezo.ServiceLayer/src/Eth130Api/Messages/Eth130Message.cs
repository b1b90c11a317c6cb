using Veldetec.Raldezo.Eth130Api.Commands;

namespace Veldetec.Raldezo.Eth130Api.Messages;

/// <summary>
/// A reply from the config port, laid out as the commands are: command, data length, data.
/// </summary>
public class Eth130Message
{
    public Eth130Command Command { get; init; }
    public Eth130MessageBody Body { get; init; } = new(Array.Empty<byte>());

    /// <summary>
    /// Throws ArgumentException when the length byte does not match the data that follows.
    /// </summary>
    public static Eth130Message ParseArray(byte[] bytes)
    {
        if (bytes.Length < 2 || bytes[1] != bytes.Length - 2)
            throw new ArgumentException("Неверная длина ответа ETH-130");

        return new Eth130Message { Command = (Eth130Command)bytes[0], Body = new Eth130MessageBody(bytes[2..]) };
    }

    public record Eth130MessageBody(byte[] Data);
}
