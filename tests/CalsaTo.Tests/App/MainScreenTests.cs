/*
 * Drives the main window's view models against a TestDatabase seeded with two devices and a full
 * AppContainer. Both fields are created anew for each test, because xUnit builds a new class
 * instance per test. Each test steers the program by saving a connection string through
 * IConnectionStringProvider, then polls the view models with Ui.WaitFor until the expected state
 * shows. Dialogs are answered by handlers the test registers on the view model's interactions, so
 * no dialog window is involved except in the window test. Tests in the Scheduler collection never
 * run in parallel with one another.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Collections.ObjectModel;
using CalsaTo.Tests.Services;
using FirebirdSql.Data.FirebirdClient;
using Veldetec.CalsaTo;
using Veldetec.CalsaTo.UsefulClass;
using Veldetec.CalsaTo.ViewModels;
using Veldetec.CalsaTo.ViewModels.WebTree;
using Veldetec.Raldezo.Dal;
using Veldetec.Raldezo.ServiceLayer;

namespace CalsaTo.Tests.App;

/// <summary>
/// The main window's own jobs, behind the licence check, against a test database.
/// </summary>
[Collection("Scheduler")]
public sealed class MainScreenTests : IAsyncLifetime
{
    /// <summary>
    /// Created per test with the instance, so no test sees rows another test wrote.
    /// </summary>
    private readonly TestDatabase _database = new();
    private readonly AppContainer _app = new();

    public async Task InitializeAsync()
    {
        // Device 1 has an Eth130 config pointing at loopback port 4999; device 2 has an empty
        // config. The grids are expected to list them in this order.
        await _database.ExecuteAsync("INSERT INTO DEVICES VALUES (1, 11, 'Вход', 'Mode=Eth130;Hub=127.0.0.1;Channel=4999;Controller=11')");
        await _database.ExecuteAsync("INSERT INTO DEVICES VALUES (2, 12, 'Склад', '')");
    }

    public Task DisposeAsync()
    {
        // Leaves the provider with no connection string before the container and then the database
        // go away.
        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(string.Empty);
        _app.Dispose();
        _database.Dispose();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reached through the window's view model, as the window binds it.
    /// </summary>
    private MainViewModel Main() => _app.Resolve<MainWindowViewModel>().Main;

    [AvaloniaFact]
    public async Task DatabaseStatus_NotSetThenSet_LoadsControllersOnceIntoBothGrids_AfterReload()
    {
        // An empty connection string puts the status in Orange with the database settings button
        // visible.
        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(string.Empty);
        var main = Main();
        await Ui.WaitFor(() => main.ConnectionStatusColor == "Orange");
        Assert.True(main.ButtonDbConfigVisible);

        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(_database.ConnectionString);
        // The handler answers at once with null output, so the command finishes without a window.
        // The new connection string was saved on the line before, so the reload after the dialog
        // finds the database.
        main.ShowDialogDatabaseSettings.RegisterHandler(context => context.SetOutput(null!));
        await main.OpenDatabaseSettingsCommandCommand.ExecuteAsync(null);
        await Ui.WaitFor(() => main.ConnectionStatusColor == "Green" && main.ControllersStatusesViewModel.WorkingControllers.Count == 2);
        // Two more reloads: the asserts below then show that each grid still lists each device
        // once, so reloading replaces the list rather than appending to it.
        await _app.Resolve<ControllersService>().LoadDevices();
        await _app.Resolve<ControllersService>().LoadDevices();
        // Applies work queued on the UI thread, so grid updates posted there are in place before
        // the asserts.
        Dispatcher.UIThread.RunJobs();

        var controllers = _app.Resolve<ControllersService>().Controllers;
        Assert.Equal(new[] { "Вход", "Склад" }, main.ControllersConfigurationViewModel.WorkingControllers.Select(c => c.Name));
        Assert.Equal(new[] { "Вход", "Склад" }, main.ControllersStatusesViewModel.WorkingControllers.Select(c => c.Name));
        Assert.Equal(new[] { "Вход", "Склад" }, _app.Resolve<ObservableCollection<E_CNViewModel>>().Select(c => c.Name));
        // A change made on the service's controller object shows up in the status grid's row.
        controllers.First().CardsCount = 5;
        Assert.Equal(5, main.ControllersStatusesViewModel.WorkingControllers.First().CardsCount);
        Assert.False(main.ButtonDbConfigVisible);
    }

    [AvaloniaFact]
    public async Task DatabaseStatus_DeviceSettingsUnreadable_ShowsRedAndStillStartsJobs()
    {
        // An empty Controller value makes device 2's settings unreadable, which fails the device
        // load.
        await _database.ExecuteAsync("UPDATE DEVICES SET CONFIG = 'Mode=Eth130;Controller=' WHERE ID = 2");
        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(_database.ConnectionString);
        var main = Main();

        // Waits for the scheduler rather than the status, which shows that the jobs start even
        // though the load failed.
        await Ui.WaitFor(() => _app.Resolve<Quartz.IScheduler>().IsStarted);
        Assert.Equal("Red", main.ConnectionStatusColor);
        Assert.StartsWith("Не удалось загрузить устройства", main.ConnectionStatus);
    }

    [AvaloniaFact]
    public async Task SettingsDialog_FillsFields_ChecksConnection_AcceptSaves()
    {
        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(_database.ConnectionString);
        var main = Main();
        DatabaseSettingsViewModel? dialog = null;
        string? path = null, good = null, bad = null;
        // Acts as a user would: it reads the prefilled fields and checks the connection once as
        // given and once with a missing file. It then accepts with an empty port, which is refused
        // while the dialog stays open, and accepts again with a valid port and a remote server,
        // which closes it.
        main.ShowDialogDatabaseSettings.RegisterHandler(async context =>
        {
            dialog = context.Input;
            var closed = false;
            // Records whether AcceptCommand asked the dialog to close.
            dialog.OnRequestClose += (_, _) => closed = true;
            path = dialog.Path;
            await dialog.CheckConnectionCommand.ExecuteAsync(null);
            good = dialog.ResultConnectionColor;
            dialog.Path = "/tmp/calsato-missing.fdb";
            await dialog.CheckConnectionCommand.ExecuteAsync(null);
            bad = dialog.ResultConnectionColor;
            dialog.Port = "";
            dialog.AcceptCommand.Execute(null);
            // An empty port leaves the dialog open, with an error text that ends right after the
            // colon.
            Assert.Equal((false, "Неверный порт: "), (closed, dialog.ResultConnection));
            dialog.Port = "3050";
            dialog.SelectedServerType = ServerType.Remote;
            dialog.AcceptCommand.Execute(null);
            Assert.True(closed);
            context.SetOutput(null!);
        });

        await main.OpenDatabaseSettingsCommandCommand.ExecuteAsync(null);

        // The fields come from the saved connection string: the test database file, loopback, port
        // 3050 and user SYSDBA.
        Assert.Equal((_database.DatabaseFile, "127.0.0.1", "3050", "SYSDBA"), (path, dialog!.Address, dialog.Port, dialog.Username));
        Assert.Equal(("Green", "Red"), (good, bad));
        Assert.True(dialog.AddressIsVisible);
        // Accepting saved the missing path, so the main status then turns Red.
        Assert.Contains("calsato-missing.fdb", _app.Resolve<IConnectionStringProvider>().ConnectionString);
        await Ui.WaitFor(() => main.ConnectionStatusColor == "Red");
    }

    [AvaloniaFact]
    public async Task SettingsDialog_LocalServer_ConnectsAndSavesLoopback()
    {
        var provider = _app.Resolve<IConnectionStringProvider>();
        // With the host removed from the connection string, choosing Local must put loopback back
        // in. The assert below checks 127.0.0.1.
        provider.SaveConnectionString(new FbConnectionStringBuilder(_database.ConnectionString) { DataSource = "" }.ToString());
        var main = Main();
        DatabaseSettingsViewModel? dialog = null;
        main.ShowDialogDatabaseSettings.RegisterHandler(async context =>
        {
            dialog = context.Input;
            dialog.OnRequestClose += (_, _) => { };
            dialog.SelectedServerType = ServerType.Local;
            await dialog.CheckConnectionCommand.ExecuteAsync(null);
            dialog.AcceptCommand.Execute(null);
            context.SetOutput(null!);
        });

        await main.OpenDatabaseSettingsCommandCommand.ExecuteAsync(null);

        Assert.Equal("Подключение прошло успешно", dialog!.ResultConnection);
        Assert.Equal("127.0.0.1", new FbConnectionStringBuilder(provider.ConnectionString).DataSource);
        Assert.False(dialog.AddressIsVisible);
    }

    [AvaloniaFact]
    public async Task LicenceList_WithoutLicence_IsEmpty()
    {
        var main = Main();
        LicenseListViewModel? licences = null;
        main.ShowDialogLicenses.RegisterHandler(context =>
        {
            licences = context.Input;
            context.SetOutput(null!);
        });

        await main.OpenLicenseListCommandCommand.ExecuteAsync(null);

        // AppContainer's licence provider was given an empty string and finds no licence, so the
        // list stays empty.
        Assert.Empty(licences!.LicensedControllers);
    }

    [AvaloniaFact]
    public async Task VendorSite_OpensAddressWithDesktopOpener()
    {
        // A script named xdg-open, put first on PATH, writes its first argument to a file. That
        // file appearing proves that the command launched xdg-open with the address.
        // File.SetUnixFileMode throws on Windows.
        var bin = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText($"{bin}/xdg-open", $"#!/bin/sh\necho \"$1\" > {bin}/opened\n");
        File.SetUnixFileMode($"{bin}/xdg-open", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", $"{bin}:{path}");
        try
        {
            Main().OpenSiteCommand.Execute(null);
            await Ui.WaitFor(() => File.Exists($"{bin}/opened"));
        }
        finally
        {
            // Restored in finally even when the wait fails, so later tests see the original PATH.
            Environment.SetEnvironmentVariable("PATH", path);
        }

        // Trim drops the newline that echo appends.
        Assert.Equal("http://vendor.example/", File.ReadAllText($"{bin}/opened").Trim());
    }

    [AvaloniaFact]
    public async Task ConfigurationGrid_EditsAreSavedToDatabase()
    {
        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(_database.ConnectionString);
        var grid = Main().ControllersConfigurationViewModel;
        await Ui.WaitFor(() => grid.WorkingControllers.Count == 2);

        // Edits to a grid row are written back to DEVICES. The async WaitFor polls until the
        // concatenated name and config match both edits.
        grid.WorkingControllers[1].Name = "Склад 2";
        grid.WorkingControllers[1].ConnectionString = "Mode=SerialPort;Controller=12;Port=/dev/ttyS1";

        await Ui.WaitFor(async () => await _database.ScalarAsync("SELECT NAME || '|' || CONFIG FROM DEVICES WHERE ID = 2") as string
            == "Склад 2|Mode=SerialPort;Controller=12;Port=/dev/ttyS1");

        // An edit while the database is down is not saved, and the program goes on.
        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(_database.ConnectionString.Replace(_database.DatabaseFile, "/tmp/calsato-missing.fdb"));
        // No state change can be awaited for a save that must not happen. The fixed delay and the
        // dispatcher run give a save the chance to happen before the old name is checked.
        grid.WorkingControllers[1].Name = "Склад 3";
        await Task.Delay(500);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("Склад 2", await _database.ScalarAsync("SELECT NAME FROM DEVICES WHERE ID = 2"));
    }

    [AvaloniaFact]
    public async Task MainWindow_BindsSettingsButton_RowButtons_AndReadableLogLines()
    {
        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(string.Empty);
        // A real window around the container's view model, so bindings and views are exercised.
        var window = new MainWindow { DataContext = _app.Resolve<MainWindowViewModel>() };
        window.Show();
        var main = _app.Resolve<MainWindowViewModel>().Main;
        // Both views take their dialog handlers a second after they load, and are disabled until then.
        await Ui.WaitFor(() => main.ConnectionStatusColor == "Orange" &&
            window.GetVisualDescendants().OfType<Veldetec.CalsaTo.Views.MainView>().Single().IsEnabled &&
            window.GetVisualDescendants().OfType<Veldetec.CalsaTo.Views.ControllersConfigurationView>().Single().IsEnabled);
        // Single holds only while no devices are loaded: the database settings button is then the
        // one button with this caption.
        var settingsButton = window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, "Настроить"));
        Assert.True(settingsButton.IsVisible);
        Assert.NotNull(settingsButton.Command);

        // Saved before the command runs, so devices load once the dialog closes.
        _app.Resolve<IConnectionStringProvider>().SaveConnectionString(_database.ConnectionString);
        settingsButton.Command!.Execute(null);
        // Here the view's own handler opens a real DatabaseSettingsWindow. Closing it lets the
        // command continue.
        await Ui.WaitFor(() => Ui.Open<Veldetec.CalsaTo.Dialogs.DatabaseSettingsWindow>() is not null);
        Ui.Open<Veldetec.CalsaTo.Dialogs.DatabaseSettingsWindow>()!.Close();
        // Two visible buttons with this caption, matching the two seeded devices. The database
        // button is hidden once connected, as the first test asserts through
        // ButtonDbConfigVisible.
        await Ui.WaitFor(() => window.GetVisualDescendants().OfType<Button>().Count(b => Equals(b.Content, "Настроить") && b.IsVisible) == 2);
        var rowButton = window.GetVisualDescendants().OfType<Button>().First(b => Equals(b.Content, "Настроить") && b.IsVisible);
        Assert.Same(main.ControllersConfigurationViewModel.ConfigureControllerCommand, rowButton.Command);
        Assert.Contains(rowButton.CommandParameter, main.ControllersConfigurationViewModel.WorkingControllers);

        _app.Resolve<Serilog.ILogger>().Information("Строка журнала");
        // Index 2 is the third tab, the events tab in StartTests' order.
        window.GetVisualDescendants().OfType<TabControl>().Single().SelectedIndex = 2;
        Dispatcher.UIThread.RunJobs();
        // Only the end of the line is checked, so the prefix before the colon may take any format.
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text?.EndsWith(": Строка журнала") == true);
        window.Close();
    }
}
