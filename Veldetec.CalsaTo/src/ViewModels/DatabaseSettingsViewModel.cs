/*
 * Backs a dialog for editing the Firebird connection string. The constructor loads the saved
 * string into bindable fields, and the user can edit them or pick a .gdb file. CheckConnection
 * builds a string from the fields and tries to open it. Accept builds the same string, saves it
 * through the injected provider and raises OnRequestClose so the view can close. Choosing the
 * server type toggles the address field and resets the address for a local server.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Veldetec.Raldezo.Dal;
using Veldetec.CalsaTo.Models;
using Veldetec.CalsaTo.UsefulClass;
using Veldetec.CalsaTo.ViewModels.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FirebirdSql.Data.FirebirdClient;
using Avalonia.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Veldetec.CalsaTo.ViewModels
{
    public partial class DatabaseSettingsViewModel : ViewModelBase
    {
        [ObservableProperty] private ObservableCollection<ServerType> _serverTypes;
        /// <summary>
        /// Changing this runs OnSelectedServerTypeChanged, which keeps AddressIsVisible and Address
        /// in step with it.
        /// </summary>
        [ObservableProperty] private ServerType _selectedServerType;
        [ObservableProperty] private string _address;
        [ObservableProperty] private bool _addressIsVisible;
        [ObservableProperty] private string _port;
        [ObservableProperty] private string _path;
        [ObservableProperty] private string _username;
        [ObservableProperty] private string _password;
        /// <summary>
        /// Message shown after a connection test or a rejected save; ResultConnectionColor is set
        /// with it, "Green" on success and "Red" on any error.
        /// </summary>
        [ObservableProperty] private string _resultConnection;
        [ObservableProperty] private string _resultConnectionColor;

        private readonly IConnectionStringProvider _connectionStringProvider;

        /// <summary>
        /// The address is asked for only of a remote server; the local one is reached on loopback.
        /// </summary>
        partial void OnSelectedServerTypeChanged(ServerType value)
        {
            AddressIsVisible = value == ServerType.Remote;
            if (value == ServerType.Local && Address != "localhost")
                Address = "127.0.0.1";
        }
        /// <summary>
        /// Raised by Accept after saving, so the view hosting this model can close itself.
        /// </summary>
        public event EventHandler OnRequestClose;

        [RelayCommand]
        private async Task OpenFile()
        {
            var filePicker = new OpenFileDialog();
            filePicker.Filters?.Add(new FileDialogFilter { Name = "База данных", Extensions = { "gdb" } });
            // The dialog is parented to the main window of the classic desktop lifetime, which the
            // casts require the application to be running under.
            string[]? result = await filePicker.ShowAsync(((Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!).MainWindow!);

            // A cancelled or empty selection leaves Path unchanged; otherwise the first chosen
            // file becomes Path.
            if (result != null && result?.FirstOrDefault()?.Length > 0)
            {
                Path = result.First();
            }
        }

        [RelayCommand]
        private async Task CheckConnection() 
        {
            try
            {
                // A non-numeric Port makes int.Parse throw here, and the catch turns that into a
                // red message rather than letting the command fail.
                FbConnectionStringBuilder connectionString = new FbConnectionStringBuilder
                {
                    UserID = Username, 
                    Password = Password,
                    Database = Path, 
                    DataSource = Address, 
                    Port = int.Parse(Port), 
                    ServerType = FbServerType.Default
                };

                // The connection only proves the settings open; it is disposed as soon as the try
                // block is left.
                await using var connection = new FbConnection(connectionString.ToString());
                await connection.OpenAsync();

                ResultConnectionColor = "Green";
                ResultConnection = "Подключение прошло успешно";
            }
            catch (Exception ex)
            {
                ResultConnectionColor = "Red";
                ResultConnection = ex.Message;
            }
        }

        [RelayCommand]
        private void Accept()
        {
            // Built the same way as in CheckConnection, so a setting that tested successfully is
            // what gets saved; a non-numeric Port is reported in red and nothing is saved.
            if (!int.TryParse(Port, out var port))
            {
                ResultConnectionColor = "Red";
                ResultConnection = "Неверный порт: " + Port;
                return;
            }

            FbConnectionStringBuilder connectionString = new FbConnectionStringBuilder
            {
                UserID = Username,
                Password = Password,
                Database = Path,
                DataSource = Address,
                Port = port,
                ServerType = FbServerType.Default
            };

            // The string is stored before the close request is raised.
            _connectionStringProvider.SaveConnectionString(connectionString.ToString());

            OnRequestClose(this, EventArgs.Empty);
        }
        public DatabaseSettingsViewModel(IConnectionStringProvider connectionStringProvider)
        {
            ServerTypes = new ObservableCollection<ServerType> { ServerType.Local, ServerType.Remote };
            _connectionStringProvider = connectionStringProvider;
            // This default is overwritten by FillFields with the port read from the saved string.
            Port = "3050";

            // FillFields reads the provider, so it must run after _connectionStringProvider is
            // assigned.
            FillFields();
        }

        public void FillFields()
        {

            FbConnectionStringBuilder connectionString = new FbConnectionStringBuilder(_connectionStringProvider.ConnectionString);
            Username = connectionString.UserID;
            Password = connectionString.Password;
            Path = connectionString.Database;
            Address = connectionString.DataSource;
            Port = connectionString.Port.ToString();

            // Only loopback addresses leave the server type unset; any other host selects Remote,
            // which also shows the address field through OnSelectedServerTypeChanged.
            if (Address != "localhost" && Address != "127.0.0.1")
            {
                SelectedServerType = ServerType.Remote;
            }
        }
    }
}
