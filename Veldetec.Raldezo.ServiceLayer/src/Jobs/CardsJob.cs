using Quartz;
using Serilog;
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ServiceLayer;

namespace Veldetec.Raldezo.Jobs;

/// <summary>
/// Загрузка карт: writes the cards queued for each online controller's device, deletes those
/// marked for deletion, records the outcome and puts the card counts on the controller.
/// </summary>
[DisallowConcurrentExecution]
public class CardsJob : IJob
{
    private readonly ControllersService _controllersService;
    private readonly FireBirdContext _dbContext;
    private readonly ILogger _logger;

    public CardsJob(ControllersService controllersService, FireBirdContext dbContext, ILogger logger)
    {
        _controllersService = controllersService;
        _dbContext = dbContext;
        _logger = logger;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        foreach (var controller in _controllersService.Controllers.Where(c => c.Status == E_CNStatus.Online).ToList())
        {
            try
            {
                foreach (var card in await _dbContext.Cards.GetCardsAsync(controller.DeviceId, CardState.ToWrite))
                {
                    if ((await controller.WriteCard(card)).IsSuccess)
                        await _dbContext.Cards.SetStateAsync(controller.DeviceId, card, CardState.Written);
                }

                foreach (var card in await _dbContext.Cards.GetCardsAsync(controller.DeviceId, CardState.ToDelete))
                {
                    if ((await controller.DeleteCard(card)).IsSuccess)
                        await _dbContext.Cards.RemoveAsync(controller.DeviceId, card);
                }

                var counts = await _dbContext.Cards.CountAsync(controller.DeviceId);
                controller.CardsCount = counts[CardState.Written];
                controller.CardsToWriteCount = counts[CardState.ToWrite];
                controller.CardsToDeleteCount = counts[CardState.ToDelete];
            }
            catch (Exception ex)
            {
                _logger.Error("Ошибка загрузки карт контроллера {Name}: {Ex}", controller.Name, ex);
            }
        }
    }
}
