/*
 * Keeps named connection strings and the selected one; selecting an unknown name first adds it
 * with an empty string.
 */
namespace Veldetec.CalsaTo.Configurations;

public class MainDbConnectionConfigurations
{
    private string _selectedConnectionName = string.Empty;
    private string _selectedConnectionString = string.Empty;
    public Dictionary<string, string> ConnectionStrings { get; set; } = new();

    public string SelectedConnectionName
    {
        get => _selectedConnectionName;
        set
        {
            if (!ConnectionStrings.ContainsKey(value))
            {
                ConnectionStrings.Add(value, string.Empty);
            }

            _selectedConnectionName = value;
            // Copied at selection, so later dictionary edits show only after the name is set
            // again.
            _selectedConnectionString = ConnectionStrings[value];
        }
    }

    public string SelectedConnectionString => _selectedConnectionString;
}
