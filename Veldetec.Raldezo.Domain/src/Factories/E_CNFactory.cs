/*
 * Builds E_CN controllers that all share the one IE_CNOperations given to the factory. The
 * overloads chain down to the last one. Without settings, the controller gets Empty; a settings
 * string is parsed by E_CNConnectionsSettings.ParseString. The name-only overload passes an empty
 * string to that parser.
 */
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.Domain.Operations;
using Veldetec.Raldezo.ECNProtocol.Commands;

namespace Veldetec.Raldezo.Domain.Factories;

public class E_CNFactory
{
    private readonly IE_CNOperations _operations;

    public E_CNFactory(IE_CNOperations operations)
    {
        _operations = operations;
    }

    public E_CN Create(int deviceId, int ctrlId)
    {
        // Passes a null name straight to the last overload, so Name on the result is null, not
        // empty.
        return Create(deviceId, ctrlId, null, E_CNConnectionsSettings.Empty);
    }

    public E_CN Create(int deviceId, int ctrlId, string name)
    {
        return Create(deviceId, ctrlId, name, "");
    }

    public E_CN Create(int deviceId, int ctrlId, string? name, string connectionsSettings)
    {
        // Only this overload replaces a null name with an empty string.
        name ??= "";
        return Create(deviceId, ctrlId, name, E_CNConnectionsSettings.ParseString(connectionsSettings));
    }

    public E_CN Create(int deviceId, int ctrlId, string? name, E_CNConnectionsSettings connectionsSettings)
    {
        return new E_CN(deviceId, ctrlId, _operations)
        {
            Name = name,
            ConnectionsSettings = connectionsSettings
        };
    }
}
