/*
 * Fallback handler for event groups that have no strategy of their own; it is built with the same
 * logger and database context as the other strategies, and Handle finishes synchronously after its
 * one log call.
 */
using Veldetec.Raldezo.Dal.EventStorage;
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.ServiceLayer.EventContexts;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies
{
    public class DefaultHandleStrategy : IEventGroupHandleStrategy
    {
        private readonly ILogger _logger;
        private readonly FireBirdContext _dbContext;

        public DefaultHandleStrategy(ILogger logger, FireBirdContext dbContext)
        {
            _logger = logger;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Only logs the event as a warning; nothing is written to the database.
        /// </summary>
        public async Task Handle(E_CNEvent ecnEvent, EventContext eventContext)
        {
            // The event fills the single template placeholder, so Serilog stores it as a property
            // named E_CNEvent.
            _logger.Warning("{E_CNEvent}", ecnEvent);
        }
    }
}
