namespace Veldetec.CalsaTo.UsefulClass;

/// <summary>
/// Где работает сервер базы данных.
/// </summary>
public enum ServerType
{
    Local,
    Remote
}
