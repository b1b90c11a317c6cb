using System.Reactive.Linq;
using Veldetec.CalsaTo.ViewModels;
using Veldetec.CalsaTo.ViewModels.WebTree;
using Veldetec.Raldezo.Dal;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Builders;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ServiceLayer;
using Veldetec.Raldezo.ServiceLayer.Configurations;
using Veldetec.Raldezo.ServiceLayer.WebCrawlers;

namespace CalsaTo.Tests.Services;

/// <summary>
/// Runs only where tools/test.sh sets CALSATO_NETNS_ETH130: inside a network namespace of its own,
/// with the ETH-130 stand-in at that address in a second namespace over a veth pair, so no
/// broadcast leaves the machine.
/// </summary>
public sealed class NetnsFactAttribute : FactAttribute
{
    public NetnsFactAttribute()
    {
        if (Eth130Address is null)
            Skip = Reason;
    }

    public const string Reason = "broadcasts run only in the test network namespace (tools/test.sh)";

    public static string? Eth130Address => Environment.GetEnvironmentVariable("CALSATO_NETNS_ETH130");
}

/// <summary>
/// The same, for a test that runs on the Avalonia UI thread.
/// </summary>
[Xunit.Sdk.XunitTestCaseDiscoverer("Avalonia.Headless.XUnit.AvaloniaUIFactDiscoverer", "Avalonia.Headless.XUnit")]
public sealed class NetnsAvaloniaFactAttribute : FactAttribute
{
    public NetnsAvaloniaFactAttribute()
    {
        if (NetnsFactAttribute.Eth130Address is null)
            Skip = NetnsFactAttribute.Reason;
    }
}

[Trait("Category", "Discovery")]
[Collection("Scheduler")]
public class DiscoveryTests
{
    private static readonly string Address = NetnsFactAttribute.Eth130Address!;

    private readonly WebCrawlerConfigurations _configs = new()
    {
        Channels = new Dictionary<string, int> { ["1"] = 4001, ["2"] = 4002 },
        BroadcastPort = 6000,
        BroadcastMessage = "DeviceDiscoveryRaldezo[ETH-130]"
    };

    [NetnsFact]
    public async Task UdpCrawler_FindsEth130WithFirmwareAndSerialNumber()
    {
        var converter = Assert.Single(await new UdpCrawler(_configs).GetInterfaceConvertersAsync());

        Assert.Equal((Address, "00-1A-0A-01-02-03", 7001, "2.0.1.5", "12340567"),
            (converter.Address, converter.Mac, converter.ConfigPort, converter.Firmware, converter.SerialNumber));
    }

    [NetnsFact]
    public async Task Crawlers_FindControllersOnChannel()
    {
        var byUdpCrawler = await new UdpCrawler(_configs).GetControllersAsync(Address, 4001);
        var byEth130Crawler = await new Eth130Crawler(_configs).GetControllersAsync(Address, 4002);

        Assert.Equal(new byte[] { 1, 2 }, byUdpCrawler.Select(m => m.Header.Address));
        Assert.Equal(new byte[] { 1, 2 }, byEth130Crawler.Select(m => m.Header.Address));
    }

    /// <summary>
    /// The connection dialog of the configuration tab: discovery, channels, controllers, a
    /// controller picked and saved back into the row and the database.
    /// </summary>
    [NetnsAvaloniaFact]
    public async Task ConnectionDialog_PicksDiscoveredControllerIntoRow()
    {
        using var database = new TestDatabase();
        await database.ExecuteAsync("INSERT INTO DEVICES VALUES (1, 5, 'Вход', '')");
        using var app = new CalsaTo.Tests.App.AppContainer();
        app.Resolve<IConnectionStringProvider>().SaveConnectionString(database.ConnectionString);
        var grid = app.Resolve<MainWindowViewModel>().Main.ControllersConfigurationViewModel;
        var searches = 0;
        grid.ShowDialog.RegisterHandler(async context =>
        {
            var tree = context.Input;
            await CalsaTo.Tests.App.Ui.WaitFor(() => tree.LoadStatus?.StartsWith("Поиск завершён") == true, 60);
            var eth130 = tree.Roots.Single().InterfaceConverters.OfType<Eth130ViewModel>().SingleOrDefault();
            searches++;
            if (eth130 is null)
            {
                // Missed the 0.1 s window under load: closed unsaved, as a person would, to search again.
                context.SetOutput(null);
                return;
            }

            tree.SelectSettings(eth130.Channels[1].Controllers.Single(c => c.Address == 2));
            context.SetOutput(await tree.SaveCommand.Execute());
        });
        await CalsaTo.Tests.App.Ui.WaitFor(() => grid.WorkingControllers.Count == 1);
        var expected = $"Mode=Eth130;Hub={Address};Channel=4002;Controller=2";
        for (var attempt = 1; attempt <= 3 && grid.WorkingControllers[0].ConnectionString != expected; attempt++)
        {
            grid.ConfigureControllerCommand.Execute(grid.WorkingControllers[0]);
            await CalsaTo.Tests.App.Ui.WaitFor(() => searches == attempt, 60);
        }

        await CalsaTo.Tests.App.Ui.WaitFor(async () => await database.ScalarAsync("SELECT CONFIG FROM DEVICES") as string == expected, 60);
        Assert.Equal(expected, grid.WorkingControllers[0].ConnectionString);
        app.Resolve<IConnectionStringProvider>().SaveConnectionString(string.Empty);
    }

    /// <summary>
    /// Settings typed into the connection dialog with "COM порт" chosen are saved as a serial
    /// connection.
    /// </summary>
    [NetnsAvaloniaFact]
    public async Task ConnectionDialog_ComPortChosen_SavesSerialMode()
    {
        using var database = new TestDatabase();
        await database.ExecuteAsync($"INSERT INTO DEVICES VALUES (1, 5, 'Вход', 'Mode=Eth130;Hub={Address};Channel=4002;Controller=2')");
        using var app = new CalsaTo.Tests.App.AppContainer();
        app.Resolve<IConnectionStringProvider>().SaveConnectionString(database.ConnectionString);
        var grid = app.Resolve<MainWindowViewModel>().Main.ControllersConfigurationViewModel;
        grid.ShowDialog.RegisterHandler(async context =>
        {
            var tree = context.Input;
            await CalsaTo.Tests.App.Ui.WaitFor(() => tree.LoadStatus?.StartsWith("Поиск завершён") == true, 60);
            (tree.SerialPortName, tree.ControllerNumber) = ("/tmp/ecn-host", "3");
            // The radio group unchecks UDP as it checks COM порт.
            (tree.IsUdpMode, tree.IsSerialPortMode) = (false, true);
            context.SetOutput(await tree.SaveCommand.Execute());
        });
        await CalsaTo.Tests.App.Ui.WaitFor(() => grid.WorkingControllers.Count == 1);

        grid.ConfigureControllerCommand.Execute(grid.WorkingControllers[0]);

        var expected = $"Mode=SerialPort;Hub={Address};Channel=4002;Controller=3;Port=/tmp/ecn-host";
        await CalsaTo.Tests.App.Ui.WaitFor(async () => await database.ScalarAsync("SELECT CONFIG FROM DEVICES") as string == expected, 60);
        app.Resolve<IConnectionStringProvider>().SaveConnectionString(string.Empty);
    }

    [NetnsFact]
    public async Task WebOperator_GetAllControllers_BroadcastReachesEth130()
    {
        var webOperator = new WebOperator();

        await webOperator.GetAllControllers(Address, _configs.BroadcastPort);
        // The converter answers the broadcast and the ping from separate ports, so the ping waits
        // until the broadcast's answer is in.
        await Task.Delay(500);

        // The converter's answer to the broadcast is the first datagram the operator's socket reads.
        var ping = E_CNCommandBuilder.Create().ToAddress(1).WithCommand(E_CNOperation.Common.Ping).Build().GetByteArray();
        var answer = await webOperator.SendDataToControllerAsync(new E_CNConnectionsSettings(Address, 4001, 1), ping);
        Assert.Equal(Address, Eth130.ParseArray(answer).Address);
    }
}
