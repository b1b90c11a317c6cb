using Veldetec.Raldezo.ECNProtocol.Commands;

namespace Veldetec.CalsaTo.Services.Abstractions;

/// <summary>
/// Обмен с контроллерами напрямую по UDP.
/// </summary>
public interface IWebOperator
{
    Task<byte[]> SendDataToControllerAsync(E_CNConnectionsSettings address, byte[] data);

    Task GetAllControllers(string address, int port);

    Task<bool> IsControllerOnline(string address, int port, int controllerId);
}
