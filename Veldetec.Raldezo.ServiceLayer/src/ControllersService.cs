/*
 * Keeps an in-memory list of controller objects built from the device rows stored in the database,
 * and tells subscribers about each change. LoadDevices empties the list, raising ControllerRemoved
 * for each entry, then creates one controller per stored device through the factory and raises
 * ControllerAdded for each. Controllers exposes that same list read-only.
 */
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.Domain.Factories;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer;

public class ControllersService
{
    private const string WorkingControllersKey = "Controllers";
    private readonly E_CNFactory _controllerFactory;
    private readonly FireBirdContext _dbContext;
    private readonly ILogger _logger;
    private readonly List<E_CN> _controllers;

    public event EventHandler<WorkingControllersListChangedEventArgs>? ControllerAdded;
    public event EventHandler<WorkingControllersListChangedEventArgs>? ControllerRemoved;

    public ControllersService(FireBirdContext dbContext,
        E_CNFactory controllerFactory, ILogger logger)
    {
        _dbContext = dbContext;
        _controllerFactory = controllerFactory;
        _logger = logger;
        _controllers = new List<E_CN>();
    }

    public async Task LoadDevices()
    {
        // The loop runs over a copy because removing from _controllers while enumerating it
        // directly would throw. If the database read below fails, the list is left empty.
        foreach (var controller in _controllers.ToList())
        {
            _controllers.Remove(controller);
            ControllerRemoved?.Invoke(this, new WorkingControllersListChangedEventArgs(controller));
        }

        var devices = await _dbContext.Devices.GetDevicesAsync();
        foreach (var device in devices)
        {
            var controller = _controllerFactory.Create(device.Id, device.CtlrId, device.Name, device.Config);
            _controllers.Add(controller);
            ControllerAdded?.Invoke(this, new WorkingControllersListChangedEventArgs(controller));
        }
    }

    /// <summary>
    /// This returns the live list rather than a snapshot, so its contents change on every
    /// LoadDevices call.
    /// </summary>
    public IReadOnlyCollection<E_CN> Controllers => _controllers;
}

public class WorkingControllersListChangedEventArgs : EventArgs
{
    public E_CN Controller { get; }
    public WorkingControllersListChangedEventArgs(E_CN controller)
    {
        Controller = controller;
    }
}
