/*
 * Wraps an E_CN controller for the device tree and relays commands to it. Edits to Name and
 * ConnectionString go two ways: into the in-memory device, and into the database through the
 * devices repository when the device's CtrlId is not -1. Device events for status, version and
 * card counts become property change notifications for the read-only properties that read through
 * to the device. The command methods forward to the device, and some turn its result into a
 * success flag or hex strings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Responses;
using Veldetec.Shared.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData.Binding;
using ReactiveUI;

namespace Veldetec.CalsaTo.ViewModels.WebTree;

public class E_CNViewModel : ReactiveObject
{
    /// <summary>
    /// Backing fields. Name and ConnectionString raise notifications that the constructor's
    /// subscriptions react to.
    /// </summary>
    string _name;
    string _connectionString;
    byte _address;
    E_CNStatus _status;
    private readonly E_CN _device;
    private readonly DevicesRepository _devicesRepository;

    public int Id => _device.DeviceId;

    /// <summary>
    /// Leaves the device and the repository unset and creates no subscriptions.
    /// </summary>
    public E_CNViewModel() { }

    public E_CNViewModel(E_CN device, DevicesRepository devicesRepository)
    {
        _name = device.Name;
        _device = device;
        _devicesRepository = devicesRepository;
        // Seeds the editable text from the device's current connection settings.
        _connectionString = _device.ConnectionsSettings.ToString();

        // WhenAnyValue emits the current value when subscribed, so the string just built is parsed
        // back into the device at once. After that, every edit replaces the device's settings with
        // the parsed result.
        this.WhenAnyValue(x => x.ConnectionString).Subscribe(s =>
        {
            _device.ConnectionsSettings = E_CNConnectionsSettings.ParseString(s);
        });
        // Unlike WhenAnyValue, this emits only on later changes and passes the view model itself,
        // so the initial value set in the constructor is never written to the database.
        this.WhenAnyPropertyChanged("ConnectionString").Subscribe(async s =>
        {
            // A device whose CtrlId is -1 is updated in memory only.
            if (_device.CtrlId != -1)
            {
                try
                {
                    await _devicesRepository.UpdateConnectionSettingsAsync(_device.CtrlId, s.ConnectionString);
                }
                catch (Exception e)
                {
                    // Handed to the program's handler for reactive errors, so a database that is down
                    // does not end the program.
                    RxApp.DefaultExceptionHandler.OnNext(e);
                }
            }
        });
        // Same pairing as for the connection string. The device name follows every edit, and the
        // repository update runs only on later changes and only when CtrlId is not -1.
        this.WhenAnyValue(x => x.Name).Subscribe(n =>
        {
            _device.Name = n;
        });
        this.WhenAnyPropertyChanged("Name").Subscribe(async n =>
        {
            if (_device.CtrlId != -1)
            {
                try
                {
                    await _devicesRepository.UpdateNameAsync(_device.CtrlId, n.Name);
                }
                catch (Exception e)
                {
                    RxApp.DefaultExceptionHandler.OnNext(e);
                }
            }
        });

        // These handlers refresh the read-through properties in bound views whenever the device
        // reports a change.
        _device.StatusChanged += (sender, e) => this.RaisePropertyChanged(nameof(Status));
        _device.VersionChanged += (sender, e) => this.RaisePropertyChanged(nameof(Version));
        // A single card-count event refreshes all three card counters at once.
        _device.CardsCountChanged += (sender, e) =>
        {
            this.RaisePropertyChanged(nameof(CardsCount));
            this.RaisePropertyChanged(nameof(CardsToWriteCount));
            this.RaisePropertyChanged(nameof(CardsToDeleteCount));
        };
    }

    public int CardsCount => _device.CardsCount;
    public int CardsToWriteCount => _device.CardsToWriteCount;
    public int CardsToDeleteCount => _device.CardsToDeleteCount;
    public E_CNStatus Status => _device.Status;
    public string Version => _device.Version;
    public int DeviceId => _device.DeviceId;

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    public byte Address
    {
        get => _address;
        set => this.RaiseAndSetIfChanged(ref _address, value);
    }

    /// <summary>
    /// Parses the connection string only when the device has no settings yet. It then returns the
    /// device's object, so later calls get that same instance until it is replaced.
    /// </summary>
    public E_CNConnectionsSettings ControllerSettings
    {
        get
        {
            if (_device.ConnectionsSettings == null)
            {
                _device.ConnectionsSettings = E_CNConnectionsSettings.ParseString(ConnectionString);
            }
            return _device.ConnectionsSettings;
        }
    }

    public string ConnectionString
    {
        get => _connectionString;
        set => this.RaiseAndSetIfChanged(ref _connectionString, value);
    }

    public override string ToString()
    {
        return $"{Name} ({ControllerSettings})";
    }

    public async Task<bool> OpenDoorAsync() => await _device.OpenDoor();

    public async Task<E_CNResponse<GetIntervalTimeResponse>> GetWorkingTimeInterval(GetIntervalTimeRequest request)
        => await _device.GetWorkingTimeInterval(request);
    public async Task<E_CNResponse> SetWorkingTimeInterval(SetIntervalTimeRequest request)
       => await _device.SetWorkingTimeInterval(request);

    public async Task<E_CNResponse> SetIntervalState(SetIntervalStateRequest request) => await _device.SetIntervalState(request);

    /// <summary>
    /// Returns the raw response bytes of the last event as a hex string, or says there is none.
    /// </summary>
    public async Task<string> GetLastEventAsync()
      => (await _device.GetLastEvent())?.RawResponse.ToHex() ?? "События отсутствуют";

    /// <summary>
    /// Converts each event's raw response bytes to hex and keeps the order the device returned.
    /// </summary>
    public async Task<System.Collections.Generic.List<string>> GetAllEvents() => (await _device.GetAllEvents()).Select(x => x.RawResponse.ToHex()).ToList();

    public async Task<bool> ClearEventLogAsync() => await _device.ClearEventLog();

    public async Task<E_CNResponse<bool>> SetWorkingTimeScheduleTable(SetWorkingTimeScheduleTableRequest request) 
        => await _device.SetWorkingTimeScheduleTableForIdentifier(request);

    public async Task<E_CNResponse<byte>> GetWorkingTimeScheduleTable(GetWorkingTimeScheduleTableRequest request)
        => await _device.GetWorkingTimeScheduleTable(request);

    /// <summary>
    /// Keeps only IsSuccess from the card response. DeleteCardAsync below returns the full response
    /// instead.
    /// </summary>
    public async Task<bool> WriteCardAsync(string card) => (await _device.WriteCard(card)).IsSuccess;

    public async Task<bool> SearchCardAsync(string card) => (await _device.SearchCard(card)).IsSuccess;

    public async Task<E_CNResponse> DeleteCardAsync(string card) => await _device.DeleteCard(card);

    public async Task SetTimeAsync(DateTime time) => await _device.SetTime(time);

    public async Task DeleteAllCardsAsync() => await _device.DeleteAllCards();
}
