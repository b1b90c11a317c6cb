using Veldetec.Raldezo.Domain.Operations.CommandGroups.Common;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;

namespace Veldetec.Raldezo.Domain.Operations;

/// <summary>
/// Все команды контроллера E_CN, по группам.
/// </summary>
public interface IE_CNOperations : ICommonCommands, IUsersDatabaseCommands, IWorkingTimeSchedulesCommands
{
}
