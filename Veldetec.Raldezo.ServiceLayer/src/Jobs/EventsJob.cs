using Quartz;
using Serilog;
using Veldetec.Raldezo.Dal.EventStorage;
using Veldetec.Raldezo.Domain;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ServiceLayer;
using Veldetec.Raldezo.ServiceLayer.EventContexts;
using Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy;

namespace Veldetec.Raldezo.Jobs;

/// <summary>
/// Чтение событий: each event of an online controller goes to the strategy of its group and is
/// then confirmed, so the controller hands on the next one. An event whose handling fails is left
/// unconfirmed and comes again next time.
/// </summary>
[DisallowConcurrentExecution]
public class EventsJob : IJob
{
    private readonly ControllersService _controllersService;
    private readonly EventGroupHandleStrategyFactory _strategyFactory;
    private readonly ILogger _logger;

    public EventsJob(ControllersService controllersService, EventGroupHandleStrategyFactory strategyFactory, ILogger logger)
    {
        _controllersService = controllersService;
        _strategyFactory = strategyFactory;
        _logger = logger;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        foreach (var controller in _controllersService.Controllers.Where(c => c.Status == E_CNStatus.Online).ToList())
        {
            try
            {
                var message = await controller.GetLastEvent();
                while (message is not null)
                {
                    await _strategyFactory.Get(message.EventGroup)
                        .Handle(new E_CNEvent(controller.DeviceId, message), new EventContext(ControllerChannel.None));
                    if (!await controller.ConfirmLastEvent())
                        break;
                    message = await controller.GetLastEvent();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Ошибка чтения событий контроллера {Name}: {Ex}", controller.Name, ex);
            }
        }
    }
}
