using Veldetec.Raldezo.Dal.EventStorage;
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.ServiceLayer.EventContexts;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies
{
    /// <summary>
    /// Logs the event under its subsystem and stores it in the database.
    /// </summary>
    public abstract class StoringHandleStrategy : IEventGroupHandleStrategy
    {
        private readonly ILogger _logger;
        private readonly FireBirdContext _dbContext;
        private readonly string _subsystem;

        protected StoringHandleStrategy(ILogger logger, FireBirdContext dbContext, string subsystem)
        {
            _logger = logger;
            _dbContext = dbContext;
            _subsystem = subsystem;
        }

        public async Task Handle(E_CNEvent ecnEvent, EventContext eventContext)
        {
            _logger.Information("{Subsystem}: {E_CNEvent}", _subsystem, ecnEvent);
            await _dbContext.Events.SaveAsync(ecnEvent);
        }
    }
}
