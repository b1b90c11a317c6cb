/*
 * Declares the controller's card and working-time table commands, each aimed at the controller in
 * the given connection settings. Each returns the controller's reply wrapped in E_CNResponse.
 * IE_CNOperations combines this group with the common and schedule command groups.
 */
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Responses;

namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;

/// <summary>
/// Команды базы пользователей: карты и их таблицы рабочего времени.
/// </summary>
public interface IUsersDatabaseCommands
{
    /// <summary>
    /// WriteCard and DeleteCard replies carry no content, while SearchCard and ClearUsers carry a
    /// bool and GetWorkingTimeScheduleTable a single byte.
    /// </summary>
    Task<E_CNResponse> WriteCard(E_CNConnectionsSettings connectionsSettings, string card);

    Task<E_CNResponse<bool>> SearchCard(E_CNConnectionsSettings connectionsSettings, string card);

    Task<E_CNResponse> DeleteCard(E_CNConnectionsSettings connectionsSettings, string card);

    Task<E_CNResponse<bool>> ClearUsers(E_CNConnectionsSettings connectionsSettings);

    Task<E_CNResponse<bool>> SetWorkingTimeScheduleTable(E_CNConnectionsSettings connectionsSettings,
        SetWorkingTimeScheduleTableRequest request);

    Task<E_CNResponse<byte>> GetWorkingTimeScheduleTable(E_CNConnectionsSettings connectionsSettings,
        GetWorkingTimeScheduleTableRequest request);
}
