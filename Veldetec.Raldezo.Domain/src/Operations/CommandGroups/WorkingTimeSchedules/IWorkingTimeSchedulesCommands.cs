/*
 * Declares the working-time schedule commands for the controller in the given connection settings.
 * The two setters return a reply without content, and GetIntervalTime returns a
 * GetIntervalTimeResponse inside the reply.
 */
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Responses;

namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

/// <summary>
/// Команды подсистемы расписаний рабочего времени.
/// </summary>
public interface IWorkingTimeSchedulesCommands
{
    Task<E_CNResponse> SetIntervalTime(E_CNConnectionsSettings connectionsSettings, SetIntervalTimeRequest request);

    Task<E_CNResponse<GetIntervalTimeResponse>> GetIntervalTime(E_CNConnectionsSettings connectionsSettings,
        GetIntervalTimeRequest request);

    Task<E_CNResponse> SetIntervalState(E_CNConnectionsSettings connectionsSettings, SetIntervalStateRequest request);
}
