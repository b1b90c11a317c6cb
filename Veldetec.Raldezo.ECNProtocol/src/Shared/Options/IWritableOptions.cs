using Microsoft.Extensions.Options;

namespace Veldetec.Shared.Options;

/// <summary>
/// Options whose section can be written back to the settings file.
/// </summary>
public interface IWritableOptions<out T> : IOptions<T> where T : class, new()
{
    void Update(Action<T> applyChanges);
}
