/*
 * Shared identity and addressing fields for Eth130 and StLan. Every string starts empty rather
 * than null, and each subclass fills only some of them.
 */
namespace Veldetec.Raldezo.Domain.Devices;

/// <summary>
/// Устройство для связи ПК с несколькми контроллерами
/// </summary>
public abstract class InterfaceTransformer
{
    public string Name { get; set; } = string.Empty;
    public string Mac { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string Mask { get; set; } = string.Empty;
    public string Firmware { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
}
