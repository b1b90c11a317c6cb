/*
 * Serializes commands to controllers. A single-slot semaphore lets only one
 * SendCommandToControllerAsync run at a time, and other callers wait asynchronously. Any exception
 * from sending is logged with the operation id and turned into E_CNResponse.NoResponse, so callers
 * never see it.
 */
using System.Threading.Channels;
using Veldetec.Raldezo.ECNProtocol.CommandExecutors;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ECNProtocol.Responses;
using Serilog;

namespace Veldetec.Raldezo.Domain.Operations;

public class QueriesScheduler
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly E_CNCommandExecutor _ecnRequestSender;
    private readonly ILogger _logger;

    public QueriesScheduler(E_CNCommandExecutor e_cnRequestSender, ILogger logger)
    {
        _ecnRequestSender = e_cnRequestSender;
        _logger = logger;
    }

    public async Task<E_CNResponse> EnqueueOperationAsync(E_CNConnectionsSettings connectionsSettings, RaldezoOperation operation, ulong operationId = 0)
    {
        await _semaphore.WaitAsync();
        try
        {
            return await _ecnRequestSender.SendCommandToControllerAsync(connectionsSettings, operation, operationId);
        }
        catch (Exception ex)
        {
            _logger.Error("Ошибка при отправке команды {OperationId}: {Ex}", operationId, ex);
            return E_CNResponse.NoResponse;
        }
        finally
        {
            // Released in finally, so a failed send still frees the slot for the next waiting
            // command.
            _semaphore.Release();
        }
    }
}
