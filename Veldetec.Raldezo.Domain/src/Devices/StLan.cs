/*
 * Serial-port interface transformer. The constructor rejects a null port name, uses that name as
 * both Name and SerialPortName, and stores the baud rate as given without a range check.
 * Controllers starts empty.
 */
using System;
using System.Collections.Generic;

namespace Veldetec.Raldezo.Domain.Devices;

public class StLan : InterfaceTransformer
{
    /// <param name="serialPort">Порт, например COM3, COM4...</param>
    /// <param name="baudRate">Скорость передачи данных, 1200-19200</param>
    public StLan(string serialPort, int baudRate)
    {
        ArgumentNullException.ThrowIfNull(serialPort, nameof(serialPort));
        Name = serialPort;
        SerialPortName = serialPort;
        BaudRate = baudRate;
    }

    public int BaudRate { get; set; }
    public string SerialPortName { get; set; }
    public List<E_CN> Controllers { get; set; } = new();
}
