using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Responses;

namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.Common;

/// <summary>
/// Общие команды контроллера: версия, серийный номер, время, дверь и журнал событий.
/// </summary>
public interface ICommonCommands
{
    /// <summary>
    /// Content is the version "major.minor.build.revision" on success.
    /// </summary>
    Task<E_CNResponse<string>> Ping(E_CNConnectionsSettings connectionsSettings);

    Task<string> GetSerialNumber(E_CNConnectionsSettings connectionsSettings);

    Task<bool> SetTime(E_CNConnectionsSettings connectionsSettings, DateTime time);

    Task<bool> OpenDoor(E_CNConnectionsSettings connectionsSettings);

    /// <summary>
    /// Null when there is no event, on an error reply and on no reply.
    /// </summary>
    Task<E_CNEventMessage> GetLastEvent(E_CNConnectionsSettings connectionsSettings);

    Task<bool> ConfirmLastEvent(E_CNConnectionsSettings connectionsSettings);

    Task<List<E_CNEventMessage>> GetAllEvents(E_CNConnectionsSettings connectionsSettings);

    Task<bool> ClearEventLog(E_CNConnectionsSettings connectionsSettings);
}
