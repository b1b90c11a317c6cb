/*
 * Names a controller channel, with None at -1, so First is 0 and Second is 1.
 */
namespace Veldetec.Raldezo.Domain;

public enum ControllerChannel
{
    None = -1,
    First,
    Second
}
