using Microsoft.Extensions.Options;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Configurations;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Port = System.IO.Ports.SerialPort;

namespace Veldetec.Raldezo.ECNProtocol.Transports.SerialPort;

/// <summary>
/// Передача кадров через последовательный порт SerialPortName (преобразователь RS-485). The port is
/// opened for each request and closed after the reply.
/// </summary>
public class SerialPortExecutor
{
    private readonly ExecutorsConfigurations _configurations;

    public SerialPortExecutor(IOptions<ExecutorsConfigurations> configurations)
    {
        _configurations = configurations.Value;
    }

    /// <summary>
    /// Writes the frame and reads one reply frame, STX to ETX, within the timeout; null when none
    /// comes whole in time.
    /// </summary>
    public Task<byte[]?> SendAsync(E_CNConnectionsSettings settings, byte[] frame)
    {
        return Task.Run(() =>
        {
            using var port = new Port(settings.SerialPortName, _configurations.SerialPortBaudRate);
            port.ReadTimeout = _configurations.SerialPortTimeoutMs;
            port.Open();
            port.DiscardInBuffer();
            port.Write(frame, 0, frame.Length);

            var deadline = DateTime.UtcNow.AddMilliseconds(_configurations.SerialPortTimeoutMs);
            var reply = new List<byte>();
            var buffer = new byte[256];
            while (DateTime.UtcNow < deadline)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    break;
                }

                foreach (var b in buffer.Take(count))
                {
                    // Anything before STX is line noise.
                    if (reply.Count == 0 && b != E_CNCommandMessage.Stx)
                        continue;
                    reply.Add(b);
                    if (b == E_CNCommandMessage.Etx)
                        return reply.ToArray();
                }
            }

            return (byte[]?)null;
        });
    }
}
