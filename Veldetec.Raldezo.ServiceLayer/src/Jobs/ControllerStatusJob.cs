using Quartz;
using Serilog;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ServiceLayer;

namespace Veldetec.Raldezo.Jobs;

/// <summary>
/// Опрос контроллеров: an answer to Ping makes the controller Online with the version it gives, no
/// answer makes it Offline.
/// </summary>
[DisallowConcurrentExecution]
public class ControllerStatusJob : IJob
{
    private readonly ControllersService _controllersService;
    private readonly ILogger _logger;

    public ControllerStatusJob(ControllersService controllersService, ILogger logger)
    {
        _controllersService = controllersService;
        _logger = logger;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        foreach (var controller in _controllersService.Controllers.ToList())
        {
            try
            {
                var response = await controller.Ping();
                if (response.IsSuccess)
                    controller.Version = response.Content!;
                controller.Status = response.IsSuccess ? E_CNStatus.Online : E_CNStatus.Offline;
            }
            catch (Exception ex)
            {
                _logger.Error("Ошибка опроса контроллера {Name}: {Ex}", controller.Name, ex);
            }
        }
    }
}
