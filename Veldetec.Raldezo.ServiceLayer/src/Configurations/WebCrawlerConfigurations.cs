namespace Veldetec.Raldezo.ServiceLayer.Configurations;

/// <summary>
/// Настройки поиска устройств; Bootstrapper fills them from appsettings.json.
/// </summary>
public class WebCrawlerConfigurations
{
    /// <summary>
    /// Channel name to its UDP port on the ETH-130.
    /// </summary>
    public Dictionary<string, int> Channels { get; set; } = new();

    /// <summary>
    /// Controller addresses probed on a serial line.
    /// </summary>
    public List<int> ControllerAddresses { get; set; } = new();

    public int BroadcastPort { get; set; }

    public string BroadcastMessage { get; set; } = string.Empty;
}
