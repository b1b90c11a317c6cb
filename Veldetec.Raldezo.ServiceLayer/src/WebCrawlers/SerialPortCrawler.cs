/*
 * Finds serial ports that can be opened and polls the controller addresses behind one of them.
 * GetSerialPortsAsync opens each system port at 38400 baud on a background thread and wraps every
 * port that opened in a StLan. GetControllers then pings each configured address on that port name
 * in turn, parses each non-empty reply and reports progress per address.
 */
using System.IO.Ports;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ServiceLayer.Configurations;

namespace Veldetec.Raldezo.ServiceLayer.WebCrawlers;

public class SerialPortCrawler
{
    private readonly WebCrawlerConfigurations _configs;
    private readonly E_CNRequestService _requestService;

    public IProgress<string> ProgressReporter { get; set; } = null!;
    public SerialPortCrawler(WebCrawlerConfigurations configs,
        E_CNRequestService commandsService)
    {
        _configs = configs;
        _requestService = commandsService;
    }
    public List<SerialPort> GetsWebFromSerialPorts()
    {
        var serialPorts = new List<SerialPort>();
        foreach (var portName in SerialPort.GetPortNames())
        {
            // Ports that throw FileNotFoundException or UnauthorizedAccessException, such as ports
            // held by another process, are skipped. Any other exception from opening reaches the
            // caller.
            try
            {
                using var serialPort = new SerialPort(portName, 38400);
                serialPort.Open();
                serialPorts.Add(serialPort);
            }
            catch (FileNotFoundException){}
            catch (UnauthorizedAccessException){}
        }
        return serialPorts;
    }

    public async Task<List<StLan>> GetSerialPortsAsync()
    {
        // Task.Run keeps the blocking port opens off the caller's thread.
        return await Task.Run(() =>
        {
            var converters = new List<StLan>();
            var serialPorts = GetsWebFromSerialPorts();
            foreach (var serialPort in serialPorts)
            {
                var converter = new StLan(serialPort.PortName, serialPort.BaudRate);
                converters.Add(converter);
            }

            return converters;
        });
    }
    public async Task<List<E_CNResponseMessage>> GetControllers(StLan stLan)
    {
        return await GetControllers(stLan.SerialPortName);
    }

    private async Task<List<E_CNResponseMessage>> GetControllers(string portName)
    {
        var controllers = new List<E_CNResponseMessage>();
        // Each ping is awaited before the next one starts, so the total time grows with the number
        // of configured addresses.
        foreach (var number in _configs.ControllerAddresses)
        {
            var response = await _requestService.SendRequestToControllerAsync(new E_CNConnectionsSettings(portName, number),
                E_CNOperation.Common.Ping);
            // An empty reply means no controller answered at that address. A reply adds a parsed
            // message and a progress line ending in asterisks.
            if (response.Length != 0)
            {
                controllers.Add(E_CNResponseMessage.Parse(response));
                ProgressReporter?.Report($"Проверил контроллер {portName}:{number} ***");
            }
            else
            {
                ProgressReporter?.Report($"Проверил контроллер {portName}:{number}"); 
            }
        }
        return controllers;
    }
}
