/*
 * Represents one controller of a device. It keeps the controller's ids, name, connection settings
 * and cached state, and forwards each command to the injected IE_CNOperations together with the
 * current ConnectionsSettings. Version and Status raise their events only when the value actually
 * changes. The three card counters share CardsCountChanged and raise it on every assignment. The
 * constructor starts ConnectionsSettings as Empty, so commands sent before settings are assigned
 * use those empty settings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veldetec.Raldezo.Domain.Operations;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Responses;
using IntervalState = Veldetec.Raldezo.ECNProtocol.Operations.E_CNOperation.WorkingTimeSchedulesSubsystem.IntervalState;

namespace Veldetec.Raldezo.Domain.Devices;

/// <summary>
/// Контроллер
/// </summary>
public class E_CN
{
    /// <summary>
    /// Fixed at construction. Each wrapper reads ConnectionsSettings at call time, so reassigning
    /// the settings redirects later commands without needing a new instance.
    /// </summary>
    private readonly IE_CNOperations _operations;

    public event EventHandler<E_CNStatus>? StatusChanged;
    public event EventHandler<string>? VersionChanged;
    public event EventHandler? CardsCountChanged;

    /// <summary>
    /// Id устройства, в котором находится данный контроллер.
    /// </summary>
    public int DeviceId { get; set; }
    /// <summary>
    /// Id контроллера, аналогичный его адресу в устройстве.
    /// </summary>
    public int CtrlId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Null until first assigned, so the first assignment of any non-null string raises
    /// VersionChanged.
    /// </summary>
    private string _version;
    public string Version
    {
        get => _version;
        set
        {
            // Compared by string value, so writing the same text again raises nothing.
            if (_version != value)
            {
                _version = value;
                VersionChanged?.Invoke(this, value);
            }
        }
    }

    /// <summary>
    /// Starts as Offline, so setting Offline first raises no StatusChanged; only a move to Online
    /// or None does.
    /// </summary>
    private E_CNStatus _status = E_CNStatus.Offline;
    public E_CNStatus Status
    {
        get => _status;
        set
        {
            if (_status != value)
            {
                _status = value;
                StatusChanged?.Invoke(this, _status);
            }
        }
    }

    public E_CNConnectionsSettings ConnectionsSettings { get; set; }


    /// <summary>
    /// The counter setters have no equality check, so assigning the current value still raises
    /// CardsCountChanged. The event carries no data, so handlers must read all three counters
    /// themselves.
    /// </summary>
    private int _cardsToWriteCount;
    public int CardsToWriteCount
    {
        get => _cardsToWriteCount;
        set
        {
            _cardsToWriteCount = value;
            CardsCountChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private int _cardsToDeleteCount;
    public int CardsToDeleteCount
    {
        get => _cardsToDeleteCount;
        set
        {
            _cardsToDeleteCount = value;
            CardsCountChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private int _cardsCount;
    public int CardsCount
    {
        get => _cardsCount;
        set
        {
            _cardsCount = value;
            CardsCountChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Leaves Name empty and ConnectionsSettings as Empty; E_CNFactory sets both afterwards through
    /// an object initializer.
    /// </summary>
    public E_CN(int deviceId, int ctrlId, IE_CNOperations operations)
    {
        DeviceId = deviceId;
        CtrlId = ctrlId;
        _operations = operations;
        ConnectionsSettings = E_CNConnectionsSettings.Empty;
    }

    #region Command wrapping

    /// <summary>
    /// Each wrapper awaits the matching operation and returns its result unchanged. Exceptions from
    /// the operation reach the caller, and nothing here updates Status or the card counters.
    /// </summary>
    public async Task<bool> OpenDoor()
    {
        return await _operations.OpenDoor(ConnectionsSettings);
    }

    public async Task<E_CNResponse<GetIntervalTimeResponse>> GetWorkingTimeInterval(GetIntervalTimeRequest request)
    {
        return await _operations.GetIntervalTime(ConnectionsSettings, request);

    }
    public async Task<E_CNResponse> SetWorkingTimeInterval(SetIntervalTimeRequest request)
    {
        return await _operations.SetIntervalTime(ConnectionsSettings, request);
    }

    public async Task<E_CNResponse> SetIntervalState(SetIntervalStateRequest request)
    {
        return await _operations.SetIntervalState(ConnectionsSettings, request);
    }

    public async Task<E_CNResponse<string>> Ping()
    {
        return await _operations.Ping(ConnectionsSettings);
    }
    
    public async Task<E_CNResponse<string>> GetVersion()
    {
        return await _operations.Ping(ConnectionsSettings);
    }

    public async Task<List<E_CNEventMessage>> GetAllEvents()
    {
        return await _operations.GetAllEvents(ConnectionsSettings);
    }

    public async Task<E_CNEventMessage> GetLastEvent()
    {
        return await _operations.GetLastEvent(ConnectionsSettings);

    }

    public async Task<bool> ClearEventLog()
    {
        return await _operations.ClearEventLog(ConnectionsSettings);
    }

    public async Task<E_CNResponse> WriteCard(string card)
    {
        return await _operations.WriteCard(ConnectionsSettings, card);
    }

    public async Task<E_CNResponse<bool>> SearchCard(string card)
    {
        return await _operations.SearchCard(ConnectionsSettings, card);
    }

    public async Task<string> GetSerialNumber()
    {
        return await _operations.GetSerialNumber(ConnectionsSettings);
    }

    public async Task<E_CNResponse> DeleteCard(string card)
    {
        return await _operations.DeleteCard(ConnectionsSettings, card);
    }

    public async Task<E_CNResponse<bool>> SetWorkingTimeScheduleTableForIdentifier(SetWorkingTimeScheduleTableRequest request)
    {
        return await _operations.SetWorkingTimeScheduleTable(ConnectionsSettings, request);
    }

    public async Task<E_CNResponse<byte>> GetWorkingTimeScheduleTable(GetWorkingTimeScheduleTableRequest request)
    {
        return await _operations.GetWorkingTimeScheduleTable(ConnectionsSettings, request);
    }

    /// <summary>
    /// Returns nothing, so the caller learns of a failure only through an exception from the
    /// operation.
    /// </summary>
    public async Task SetTime(DateTime time)
    {
        await _operations.SetTime(ConnectionsSettings, time);
    }

    /// <summary>
    /// Maps to ClearUsers; CardsCount, CardsToWriteCount and CardsToDeleteCount are left as they
    /// were.
    /// </summary>
    public async Task DeleteAllCards()
    {
        await _operations.ClearUsers(ConnectionsSettings);
    }

    public async Task<bool> ConfirmLastEvent()
    {
        return await _operations.ConfirmLastEvent(ConnectionsSettings);
    }

    #endregion
}
