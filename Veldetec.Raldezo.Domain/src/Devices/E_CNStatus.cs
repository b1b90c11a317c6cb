/*
 * Controller connection state; None is 0, the default value of an unset field.
 */
namespace Veldetec.Raldezo.Domain.Devices;

public enum E_CNStatus
{
    None = 0,
    Offline = 1,
    Online = 2,
}
