namespace Veldetec.Raldezo.Dal.FireBird.Dtos;

/// <summary>
/// Строка таблицы DEVICES.
/// </summary>
public record Device(int Id, int CtlrId, string Name, string Config);
