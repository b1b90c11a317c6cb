/*
 * Sends an operation to a controller through the shared queries scheduler and returns the reply
 * bytes. The string overload only parses the connection settings and delegates to the settings
 * overload.
 */
using Veldetec.Raldezo.Domain.Operations;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ECNProtocol.Responses;

namespace Veldetec.Raldezo.ServiceLayer;

public class E_CNRequestService
{
    private readonly QueriesScheduler _queriesScheduler;

    public E_CNRequestService(QueriesScheduler queriesScheduler)
    {
        _queriesScheduler = queriesScheduler;
    }

    public async Task<byte[]> SendRequestToControllerAsync(string connectionString, E_CNOperation command)
    {
        var connectionSettings = E_CNConnectionsSettings.ParseString(connectionString);
        return await SendRequestToControllerAsync(connectionSettings, command);
    }

    public async Task<byte[]> SendRequestToControllerAsync(E_CNConnectionsSettings controllerSettings,
        E_CNOperation command)
    {
        // The scheduler's result is cast to RawE_CNResponse, so any other result type throws
        // InvalidCastException here.
        var response = (RawE_CNResponse)await _queriesScheduler.EnqueueOperationAsync(controllerSettings, command);
        return response.RawData;
    }
}
