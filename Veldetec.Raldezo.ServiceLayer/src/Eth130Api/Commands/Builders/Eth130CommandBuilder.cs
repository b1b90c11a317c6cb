namespace Veldetec.Raldezo.Eth130Api.Commands.Builders;

/// <summary>
/// A config-port message: command byte, data length byte, then the data.
/// </summary>
public class Eth130CommandBuilder
{
    private readonly Eth130Command _command;
    private readonly byte[] _data;

    public Eth130CommandBuilder(Eth130Command command)
        : this(command, Array.Empty<byte>())
    {
    }

    public Eth130CommandBuilder(Eth130Command command, byte[] data)
    {
        _command = command;
        _data = data;
    }

    public byte[] Build()
    {
        return new[] { (byte)_command, (byte)_data.Length }.Concat(_data).ToArray();
    }
}
