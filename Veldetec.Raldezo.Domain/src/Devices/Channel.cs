namespace Veldetec.Raldezo.Domain.Devices;

public class Channel
{
    /// <summary>
    ///   Назначение порта
    ///
    ///         Порт, которыми мы общаемся:
    ///             1-ой канала
    ///             2-ой канала
    /// </summary>
    public int Port { get; set; }
    /// <summary>
    /// IP-адрес получателя
    /// </summary>
    public string IpDestination { get; set; } = "";
    /// <summary>
    /// Порт получателя
    /// </summary>
    public int PortDestination { get; set; }
    /// <summary>
    /// Режим скорости
    /// </summary>
    public int BaudRateMode { get; set; }
    public int DataLengthMode { get; set; }
    public int CrcMode { get; set; }
    public string Name { get; set; } = "";
    public int StopBitCount { get; set; }
    public int BaudRate => BaudRateModeToRate(BaudRateMode);
    public int DataLength => DataLengthModeToRate(DataLengthMode);

    /// <summary>
    /// Maps a stored mode number to a bit rate. Mode 4 gives 9600, mode 0 gives 0, and any unknown
    /// mode gives -1.
    /// </summary>
    public static int BaudRateModeToRate(int baudRateMode) => baudRateMode switch

    {
        0 => 0,
        1 => 1200,
        2 => 2400,
        3 => 4800,
        4 => 9600,
        5 => 19200,
        6 => 38400,
        7 => 57600,
        8 => 115200,
        _ => -1
    };
    
    /// <summary>
    /// Maps the data-length mode to a bit count. Mode 1 gives 8, mode 2 gives 9, and an unknown
    /// mode gives -1.
    /// </summary>
    public static int DataLengthModeToRate(int dataLengthMode) => dataLengthMode switch
        {
            0 => 0,
            1 => 8,
            2 => 9,
            _ => -1
        };

    /// <summary>
    /// The inverse of BaudRateModeToRate. A rate that is not in the table gives -1 rather than an
    /// exception.
    /// </summary>
    public static int BaudRateToBaudRateMode(int baudRate) => baudRate switch
    {
        0 => 0,
        1200 => 1,
        2400 => 2,
        4800 => 3,
        9600 => 4,
        19200 => 5,
        38400 => 6,
        57600 => 7,
        115200 => 8,
        _ => -1
    };
}
