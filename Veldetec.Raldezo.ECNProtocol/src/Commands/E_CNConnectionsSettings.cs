/*
 * Describes how to reach one controller, either by UDP through an ETH-130 hub and channel or
 * through a named serial port, as an immutable record compared by value. ToString writes the
 * settings as semicolon-separated Key=Value pairs. ParseString reads them back, applying each pair
 * to a copy with a with-expression. Parts that are left out keep their defaults, so text from
 * ToString parses back to an equal record.
 */
using System.Globalization;

namespace Veldetec.Raldezo.ECNProtocol.Commands;

/// <summary>
/// Настройки подключения к контроллеру. The text form is "Key=Value" pairs joined by ';', for
/// example "Mode=Eth130;Hub=192.168.1.10;Channel=4001;Controller=1" or
/// "Mode=SerialPort;Port=COM3;Controller=1"; empty settings are the empty string.
/// </summary>
public record E_CNConnectionsSettings
{
    /// <summary>
    /// Returns a fresh default instance on each access, and comparisons with it go by value, so any
    /// record with Eth130, controller 0 and no hub, channel or port equals it.
    /// </summary>
    public static E_CNConnectionsSettings Empty => new();

    public E_CNConnectionsSettings()
    {
    }

    public E_CNConnectionsSettings(string hubAddress, int? channelNumber, int controllerNumber)
        : this(hubAddress, channelNumber, controllerNumber, string.Empty, ConnectionMode.Eth130)
    {
    }

    public E_CNConnectionsSettings(string serialPortName, int controllerNumber)
        : this(string.Empty, null, controllerNumber, serialPortName, ConnectionMode.SerialPort)
    {
    }

    public E_CNConnectionsSettings(string hubAddress, int? channelNumber, int controllerNumber,
        string serialPortName, ConnectionMode connectionMode)
    {
        // Null strings are stored as empty, so ToString can test Length without a null check.
        HubAddress = hubAddress ?? string.Empty;
        ChannelNumber = channelNumber;
        ControllerNumber = controllerNumber;
        SerialPortName = serialPortName ?? string.Empty;
        ConnectionMode = connectionMode;
    }

    public string HubAddress { get; init; } = string.Empty;
    public int? ChannelNumber { get; init; }
    public int ControllerNumber { get; init; }
    public string SerialPortName { get; init; } = string.Empty;
    public ConnectionMode ConnectionMode { get; init; }

    /// <summary>
    /// Reads the text that ToString writes. Empty or blank text gives Empty; an unknown key, a pair
    /// without '=' or a number that does not parse throws FormatException.
    /// </summary>
    public static E_CNConnectionsSettings ParseString(string? text)
    {
        var result = Empty;
        if (string.IsNullOrWhiteSpace(text))
            return result;

        foreach (var pair in text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Splits only at the first '=', so a value may itself contain '='. Keys are matched
            // without regard to case, and a repeated key overrides the earlier one.
            var parts = pair.Split('=', 2, StringSplitOptions.TrimEntries);
            if (parts.Length != 2)
                throw new FormatException($"Неверная строка подключения: {text}");

            var value = parts[1];
            // Enum.Parse throws ArgumentException for an unknown mode name, and int.Parse throws
            // OverflowException for a number outside the int range. An empty Channel value gives
            // null.
            result = parts[0].ToLowerInvariant() switch
            {
                "mode" => result with { ConnectionMode = Enum.Parse<ConnectionMode>(value, true) },
                "hub" => result with { HubAddress = value },
                "channel" => result with { ChannelNumber = value.Length == 0 ? null : int.Parse(value, CultureInfo.InvariantCulture) },
                "controller" => result with { ControllerNumber = int.Parse(value, CultureInfo.InvariantCulture) },
                "port" => result with { SerialPortName = value },
                _ => throw new FormatException($"Неверная строка подключения: {text}")
            };
        }

        return result;
    }

    public override string ToString()
    {
        if (this == Empty)
            return string.Empty;

        // Mode and Controller are always written. For new E_CNConnectionsSettings("COM3", 1) this
        // gives "Mode=SerialPort;Controller=1;Port=COM3".
        var pairs = new List<string> { $"Mode={ConnectionMode}" };
        if (HubAddress.Length > 0)
            pairs.Add($"Hub={HubAddress}");
        if (ChannelNumber is not null)
            pairs.Add($"Channel={ChannelNumber.Value.ToString(CultureInfo.InvariantCulture)}");
        pairs.Add($"Controller={ControllerNumber.ToString(CultureInfo.InvariantCulture)}");
        if (SerialPortName.Length > 0)
            pairs.Add($"Port={SerialPortName}");
        return string.Join(';', pairs);
    }
}
