/*
 * Carries only the user identifier whose schedule table is read.
 */
namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;

public record GetWorkingTimeScheduleTableRequest(UserIdentifier UserIdentifier);
