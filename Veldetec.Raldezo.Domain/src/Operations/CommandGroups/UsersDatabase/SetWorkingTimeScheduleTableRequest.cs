/*
 * Pairs a schedule table number with the user identifier it is set for.
 */
namespace Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;

public record SetWorkingTimeScheduleTableRequest(byte TableNumber, UserIdentifier UserIdentifier);
