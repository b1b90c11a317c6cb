using Serilog;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ECNProtocol.Responses;
using Veldetec.Raldezo.ECNProtocol.Transports;
using Veldetec.Raldezo.ECNProtocol.Transports.SerialPort;
using Veldetec.Shared.Helpers;

namespace Veldetec.Raldezo.ECNProtocol.CommandExecutors;

/// <summary>
/// Builds the frame of an operation for the controller ControllerNumber and sends it over the
/// transport of the connection mode.
/// </summary>
public class E_CNCommandExecutor
{
    private readonly UdpExecutor _udpExecutor;
    private readonly SerialPortExecutor _serialPortExecutor;
    private readonly ILogger _logger;

    public E_CNCommandExecutor(UdpExecutor udpExecutor, SerialPortExecutor serialPortExecutor, ILogger logger)
    {
        _udpExecutor = udpExecutor;
        _serialPortExecutor = serialPortExecutor;
        _logger = logger;
    }

    /// <summary>
    /// Returns the reply, or E_CNResponse.NoResponse when none comes within the timeout.
    /// </summary>
    public async Task<E_CNResponse> SendCommandToControllerAsync(E_CNConnectionsSettings connectionsSettings,
        RaldezoOperation operation, ulong operationId)
    {
        var frame = E_CNCommandBuilder.Create()
            .ToAddress((byte)connectionsSettings.ControllerNumber)
            .WithCommand(operation)
            .Build()
            .GetByteArray();
        _logger.Verbose("Команда {Id} -> {Settings}: {Frame}", operationId, connectionsSettings, ByteHelper.BytesToString(frame, " "));

        var reply = connectionsSettings.ConnectionMode == ConnectionMode.SerialPort
            ? await _serialPortExecutor.SendAsync(connectionsSettings, frame)
            : await _udpExecutor.SendAsync(connectionsSettings, frame);

        return reply is null ? E_CNResponse.NoResponse : new E_CNResponse(reply);
    }
}
