using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;

namespace Veldetec.Shared.Options;

/// <summary>
/// Reads its section from the configuration on every access; Update writes the changed section
/// into the JSON file and reloads the configuration, so later reads see it. A relative file name is
/// taken beside the program, where the configuration builder looks for it too.
/// </summary>
public class WritableOptions<T> : IWritableOptions<T> where T : class, new()
{
    private readonly IConfigurationRoot _configuration;
    private readonly string _section;
    private readonly string _file;

    public WritableOptions(IConfigurationRoot configuration, string section, string file)
    {
        _configuration = configuration;
        _section = section;
        _file = Path.Combine(AppContext.BaseDirectory, file);
    }

    public T Value => _configuration.GetSection(_section).Get<T>() ?? new T();

    public void Update(Action<T> applyChanges)
    {
        var value = Value;
        applyChanges(value);

        var root = JsonNode.Parse(File.ReadAllText(_file))?.AsObject() ?? new JsonObject();
        root[_section] = JsonSerializer.SerializeToNode(value);
        File.WriteAllText(_file, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        _configuration.Reload();
    }
}
