/*
 * Drives the main window. It shows the build version and a database connection indicator, opens
 * the database-settings and license dialogs through ReactiveUI interactions, and opens a web page.
 * The constructor stores the injected services and starts a background sequence: wait one second,
 * check the database, re-check every ten seconds on a timer, then start the Quartz job scheduler.
 * Each check turns the connection status into a colour name, a message and the visibility of the
 * database-config button. When the connection becomes successful, the check also loads devices
 * through the controllers service.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using Veldetec.Raldezo.Dal;
using Veldetec.Raldezo.Dal.DataAccess;
using Veldetec.Raldezo.License;
using Veldetec.Raldezo.ServiceLayer;
using Veldetec.CalsaTo.ViewModels.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quartz;
using ReactiveUI;
using System.Reactive.Linq;

namespace Veldetec.CalsaTo.ViewModels;

public partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// The toolkit generates a public property with change notification from each of these fields,
    /// for example ConnectionStatusColor from _connectionStatusColor. The check writes colour names
    /// such as "Green" into it, and the view binds to them.
    /// </summary>
    [ObservableProperty]
    string _connectionStatusColor;
    [ObservableProperty]
    string _connectionStatus;
    [ObservableProperty]
    string _buildVersion;
    [ObservableProperty]
    bool _buttonDbConfigVisible;
    /// <summary>
    /// The view must register a handler for each interaction. Handle awaits that handler, so a
    /// command resumes only once the dialog's result comes back.
    /// </summary>
    public Interaction<DatabaseSettingsViewModel, string> ShowDialogDatabaseSettings { get; }
    public Interaction<LicenseListViewModel, string> ShowDialogLicenses { get; }
    public ControllersConfigurationViewModel ControllersConfigurationViewModel { get; }
    public ControllersStatusesViewModel ControllersStatusesViewModel { get; }
    public LogViewModel LogViewModel { get; }
    /// <summary>
    /// Without a synchronizing object, this timer raises Elapsed on a thread-pool thread, so each
    /// periodic check runs there.
    /// </summary>
    readonly System.Timers.Timer _dbConnectionChecker;
    readonly ControllersService _controllersModel;
    readonly DBConnection _dbConnection;
    readonly IConnectionStringProvider _connectionStringProvider;
    readonly CalsaTolerLicenseProvider _licenseProvider;
    readonly IScheduler _jobScheduler;

    [RelayCommand]
    public async Task OpenDatabaseSettingsCommand()
    {
        // A new settings view model is built each time the dialog opens, so no state carries over
        // from an earlier opening.
        var databaseSettings = new DatabaseSettingsViewModel(_connectionStringProvider);
        await ShowDialogDatabaseSettings.Handle(databaseSettings);
        // Checks again as soon as the dialog closes, so a changed connection string shows without
        // waiting for the next timer tick.
        CheckConnectionStatus();
    }

    [RelayCommand]
    public async Task OpenLicenseListCommand()
    {
        var licenses = new LicenseListViewModel(_licenseProvider);
        await ShowDialogLicenses.Handle(licenses);
    }

    [RelayCommand]
    public void OpenSite()
    {
        string url = "http://vendor.example/";
        // On .NET Core, shell execution is off by default, so Process.Start with a bare URL
        // throws. That sends control into the per-platform fallback below.
        try
        {
            Process.Start(url);
        }
        catch
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Escapes & for the Windows command shell so it does not split the URL.
                url = url.Replace("&", "^&");
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", url);
            }
            else
            {
                // On any platform other than these three, the caught exception is rethrown to the
                // caller.
                throw;
            }
        }
    }

    public MainViewModel(ControllersService controllersModel,
        DBConnection dbConnection,
        IConnectionStringProvider connectionStringProvider,
        ControllersConfigurationViewModel controllersConfigurationViewModel,
        ControllersStatusesViewModel controllersStatusesViewModel,
        LogViewModel logViewModel,
        CalsaTolerLicenseProvider licenseProvider,
        IScheduler jobScheduler)
    {
        _controllersModel = controllersModel;
        _dbConnection = dbConnection;
        _connectionStringProvider = connectionStringProvider;
        ControllersConfigurationViewModel = controllersConfigurationViewModel;
        ControllersStatusesViewModel = controllersStatusesViewModel;
        LogViewModel = logViewModel;
        _licenseProvider = licenseProvider;
        _jobScheduler = jobScheduler;

        BuildVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        ShowDialogDatabaseSettings = new Interaction<DatabaseSettingsViewModel, string>();
        ShowDialogLicenses = new Interaction<LicenseListViewModel, string>();
        _dbConnectionChecker = new System.Timers.Timer();

        // Not awaited, so the constructor returns at once while the checks and the scheduler start
        // in the background.
        InitDbConnectionCheckerAndJobs();
    }

    async Task InitDbConnectionCheckerAndJobs()
    {
        await Task.Delay(1000);
        await CheckConnectionStatus();

        // 10000 ms, so the status is re-checked every ten seconds after the first check.
        _dbConnectionChecker.Interval = 10000;
        _dbConnectionChecker.Elapsed += async (object sender, ElapsedEventArgs args) => await CheckConnectionStatus();
        _dbConnectionChecker.Start();

        // The scheduler starts only after the first check has finished and the timer has been
        // started.
        await _jobScheduler.Start();
    }

    async Task CheckConnectionStatus()
    {
        DBConnectionStatus status = await _dbConnection.CheckConnectionAsync();

        // A status other than these three leaves all properties unchanged.
        switch (status)
        {
            case DBConnectionStatus.Success:
                // Devices load only on the change to Green. For example, after Red, a Success
                // loads devices and sets Green; the next Success tick sees Green and does nothing.
                if (ConnectionStatusColor != "Green")
                {
                    ButtonDbConfigVisible = false;
                    ConnectionStatusColor = "Green";
                    ConnectionStatus = "Подключение к базе данных настроено";
                    try
                    {
                        await _controllersModel.LoadDevices();
                    }
                    catch (Exception e)
                    {
                        // Not Green, so the next check loads the devices again.
                        ConnectionStatusColor = "Red";
                        ConnectionStatus = "Не удалось загрузить устройства: " + e.Message;
                    }
                }
                break;
            case DBConnectionStatus.BadServerConnection:
                // Both failure cases show the database-config button and move the colour away from
                // Green, so the next success loads devices again.
                ButtonDbConfigVisible = true;
                ConnectionStatusColor = "Red";
                ConnectionStatus = "Подключение к базе данных отсутствует";
                break;
            case DBConnectionStatus.NoConnectionString:
                ButtonDbConfigVisible = true;
                ConnectionStatusColor = "Orange";
                ConnectionStatus = "Подключение к базе данных не настроено";
                break;
        }
    }
}
