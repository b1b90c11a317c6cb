/*
 * Searches for ETH-130 converters and serial ports and the controllers behind them, shows them as
 * a tree, and edits one controller's connection settings. The constructor gives one progress
 * reporter to all three crawlers, starts the search, and fills the address, port, controller
 * number, serial port and mode fields from the given connection string. The UDP search and the
 * serial search both add to a shared root node, which becomes Roots once both end or one fails.
 * Picking a tree node copies its settings into the fields, and SaveCommand turns the fields back
 * into a connection string.
 */
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.Domain.Factories;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ServiceLayer.WebCrawlers;
using Veldetec.CalsaTo.ViewModels.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using ReactiveUI;
using Serilog;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Veldetec.CalsaTo.ViewModels.WebTree;

public partial class WebTreeViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _ipAddress = string.Empty;

    [ObservableProperty]
    private string _port = string.Empty;

    [ObservableProperty]
    private string _controllerNumber = string.Empty;

    [ObservableProperty]
    private string _serialPortName = string.Empty;

    ConnectionMode _connectionMode;

    public ConnectionMode ConnectionMode
    {
        get => _connectionMode;
        set
        {
            switch (value)
            {
                case ConnectionMode.Eth130:
                    // The mode is stored before the flags change because setting a flag re-enters
                    // this setter through its changed hook. The generated setters skip values that
                    // are already equal, so the re-entry ends after one pass.
                    _connectionMode = value;
                    // The other flag is cleared, so only one mode is ever checked.
                    IsUdpMode = true;
                    IsSerialPortMode = false;
                    break;
                case ConnectionMode.SerialPort:
                    _connectionMode = value;
                    IsSerialPortMode = true;
                    IsUdpMode = false;
                    break;
                // Any other mode leaves the stored mode and both flags as they were.
                default:
                    break;
            }
        }
    }

    [ObservableProperty]
    private bool _isUdpMode;

    [ObservableProperty]
    private bool _isSerialPortMode;

    // The radio buttons set the flags; the one checked gives the mode SaveCommand saves.
    partial void OnIsUdpModeChanged(bool value)
    {
        if (value)
            ConnectionMode = ConnectionMode.Eth130;
    }

    partial void OnIsSerialPortModeChanged(bool value)
    {
        if (value)
            ConnectionMode = ConnectionMode.SerialPort;
    }

    /// <summary>
    /// Emits the fields serialized by E_CNConnectionsSettings.ToString; the window closes with that
    /// string as its result.
    /// </summary>
    public ReactiveCommand<Unit, string> SaveCommand { get; }

    /// <summary>
    /// Copies only the hub address, channel and controller number of the chosen E_CNViewModel.
    /// Unlike SelectSettings, it leaves the serial port name and the mode unchanged.
    /// </summary>
    public ICommand SelectControllerCommand { get; }

    [ObservableProperty]
    private ObservableCollection<WebTreeRootViewModel> _roots;

    /// <summary>
    /// Holds the accumulated search messages, one per line, with the newest first.
    /// </summary>
    [ObservableProperty]
    private string _loadStatus;

    private readonly DevicesRepository _devicesRepository;
    private readonly UdpCrawler _udpCrawler;
    private readonly SerialPortCrawler _serialPortCrawler;
    private readonly Eth130Crawler _eth130Crawler;
    private readonly E_CNFactory _deviceFactory;
    private readonly ILogger _logger;
    /// <summary>
    /// Nullable in type but assigned in the constructor before UpdateWebTreeAsync is started, so it
    /// is set by the time the search reads it.
    /// </summary>
    private readonly IProgress<string>? _progressReporter;

    public WebTreeViewModel(
        DevicesRepository devicesRepository,
        UdpCrawler udpCrawler,
        SerialPortCrawler serialPortCrawler,
        Eth130Crawler eth130Crawler,
        string connectionString,
        E_CNFactory e_CNFactory,
        ILogger logger)
    {
        _devicesRepository = devicesRepository;
        _udpCrawler = udpCrawler;
        _serialPortCrawler = serialPortCrawler;
        _eth130Crawler = eth130Crawler;
        _deviceFactory = e_CNFactory;
        _logger = logger;

        // Progress<T> posts each report to the synchronization context captured here. When the
        // view model is built on the UI thread, LoadStatus is therefore changed there even though
        // the crawlers report from pool threads.
        _progressReporter = new Progress<string>((status) =>
        {
            LoadStatus = status + "\n" + LoadStatus;
            _logger.Information(status);
        });

        // All three crawlers share this reporter, so their messages interleave in LoadStatus and
        // in the log.
        _udpCrawler.ProgressReporter = _progressReporter;
        _serialPortCrawler.ProgressReporter = _progressReporter;
        _eth130Crawler.ProgressReporter = _progressReporter;

        // Started without awaiting, so the search runs while the constructor goes on to fill the
        // fields; crawler failures are reported inside it.
        UpdateWebTreeAsync();

        var settings = E_CNConnectionsSettings.ParseString(connectionString);
        IpAddress = settings.HubAddress;

        // Channel and controller numbers are held as text for editing and are parsed back in
        // SaveCommand.
        Port = settings.ChannelNumber.ToString();
        ControllerNumber = settings.ControllerNumber.ToString();
        // Set through the property so that the matching radio flag is checked too.
        ConnectionMode = settings.ConnectionMode;
        SerialPortName = settings.SerialPortName;
        SelectControllerCommand = ReactiveCommand.CreateFromTask<E_CNViewModel>(async (item) =>
        {
            IpAddress = item!.ControllerSettings.HubAddress;
            Port = item.ControllerSettings.ChannelNumber.ToString();
            ControllerNumber = item.ControllerSettings.ControllerNumber.ToString();
        });

        SaveCommand = ReactiveCommand.CreateFromTask(async () => {
            // Text that does not parse yields 0. For example, a Port of "abc" saves channel 0,
            // because the discard ignores TryParse's success flag.
            _ = int.TryParse(Port, out var port);
            _ = int.TryParse(ControllerNumber, out var controllerNumber);
            return new E_CNConnectionsSettings(IpAddress, port, controllerNumber,
                SerialPortName, ConnectionMode).ToString();
        });
    }

    /// <summary>
    /// Builds a fresh root node and, once both searches end or one fails, replaces Roots with a
    /// one-item collection holding it, so whatever was found before a failure still shows.
    /// </summary>
    private async Task UpdateWebTreeAsync()
    {
        var myComputer = new WebTreeRootViewModel
        {
            Name = "Мой компьютер",
        };
        try
        {
            await Task.Run(() =>
                {
                    // The tree is filled from a pool thread while it is not yet bound.
                    _progressReporter!.Report("Поиск контроллеров...");
                    // Network and serial searches run side by side and both add to the same
                    // InterfaceConverters collection, under its lock, so entry order varies
                    // between runs.
                    Task.WaitAll(
                        LoadUdpWebAsync(myComputer),
                        LoadSerialPortWebAsync(myComputer)
                    );
                    // Task.WaitAll rethrows a crawler failure as AggregateException, which the
                    // catch below reports in place of this line.
                    _progressReporter!.Report("Поиск завершён");
                });
        }
        catch (Exception e)
        {
            _progressReporter!.Report("Поиск прерван: " + e.GetBaseException().Message);
        }
        finally
        {
            // Avalonia changes a bound collection only on the UI thread, where this await resumes.
            Roots = new() { myComputer };
        }
    }

    /// <summary>
    /// Lists ETH-130 converters over UDP, then the channels of each converter, then the controllers
    /// on each channel. Every query is awaited in turn, so one converter is fully read before the
    /// next. A converter is added to the root before its channels are read, so it appears even when
    /// it has none.
    /// </summary>
    private async Task LoadUdpWebAsync(WebTreeRootViewModel web)
    {
        var interfaceConverters = await _udpCrawler.GetInterfaceConvertersAsync();
        int counter = 0;
        foreach (var interfaceConverter in interfaceConverters)
        {
            // The counter numbers converters in the order found, starting at 0: the first is named
            // "ETH-130 0" and the second "ETH-130 1".
            var eth130VM = new Eth130ViewModel($"ETH-130 {counter++}", interfaceConverter);
            lock (web.InterfaceConverters)
                web.InterfaceConverters.Add(eth130VM);
            var channels = await _eth130Crawler.GetChannelsAsync(interfaceConverter);
            foreach (var channel in channels)
            {
                var channelVM = new ChannelViewModel(channel);
                // Channels and controllers need no lock because only this task touches this
                // converter's lists until Roots is set.
                eth130VM.Channels.Add(channelVM);

                var crawlerControllers = await _eth130Crawler.GetControllersAsync(interfaceConverter.Address, channel.Port);
                foreach (var controllerMessage in crawlerControllers)
                {
                    // Each controller's settings combine the converter address, the channel port
                    // and the address from the reply header.
                    var controllerConnectionSettings = new E_CNConnectionsSettings(
                        interfaceConverter.Address, channel.Port, controllerMessage.Header.Address);

                    var controller = _deviceFactory.Create(-1, -1, "", controllerConnectionSettings);

                    channelVM.Controllers.Add(new E_CNViewModel(controller, _devicesRepository)
                    {
                        Name = $"Controller{controllerMessage.Header.Address}",
                        ConnectionString = controllerConnectionSettings.ToString(),
                        Address = controllerMessage.Header.Address
                    });
                }
            }
        }
    }

    /// <summary>
    /// Same shape for serial ports but one level shallower: each port holds its controllers
    /// directly, with no channels between them.
    /// </summary>
    private async Task LoadSerialPortWebAsync(WebTreeRootViewModel web)
    {
        var serialPorts = await _serialPortCrawler.GetSerialPortsAsync();

        foreach (var port in serialPorts)
        {
            var stLanVM = new StLanViewModel(port);
            lock (web.InterfaceConverters)
                web.InterfaceConverters.Add(stLanVM);

            var controllersMessages = await _serialPortCrawler.GetControllers(port);
            foreach (var controllerMessage in controllersMessages)
            {
                // Serial settings carry only the port name and the controller address.
                var settings = new E_CNConnectionsSettings(port.Name, controllerMessage.Header.Address);

                var controller = new E_CNViewModel(
                    _deviceFactory.Create(-1, -1, "", settings),
                    _devicesRepository)
                {
                    Name = $"Controller{controllerMessage.Header.Address}",
                    ConnectionString = settings.ToString(),
                    Address = controllerMessage.Header.Address
                };

                stLanVM.Controllers.Add(controller);
            }
        }
    }

    /// <summary>
    /// Copies all five settings of the chosen controller, mode included, so the radio buttons
    /// follow that controller's connection type.
    /// </summary>
    internal void SelectSettings(E_CNViewModel item)
    {
        IpAddress = item!.ControllerSettings.HubAddress;
        Port = item.ControllerSettings.ChannelNumber.ToString();
        ControllerNumber = item.ControllerSettings.ControllerNumber.ToString();
        SerialPortName = item!.ControllerSettings.SerialPortName;
        ConnectionMode = item.ControllerSettings.ConnectionMode;
    }
}
