/*
 * Handles events from the door lock control group by logging them only: no branch writes anything
 * through the database context. Two recognised lock-state events get an Information entry; every
 * other event gets a Warning entry that records its group, type and data byte 9.
 */
using Veldetec.Raldezo.Dal.EventStorage;
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ServiceLayer.EventContexts;
using Serilog;

// ReSharper disable InconsistentNaming

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies
{
    public class DoorLockControlSubsystemHandleStrategy : IEventGroupHandleStrategy
    {
        private readonly ILogger _logger;
        private readonly FireBirdContext _dbContext;

        public DoorLockControlSubsystemHandleStrategy(ILogger logger, FireBirdContext dbContext)
        {
            _logger = logger;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Looks only at EventTypeHex and EventData[9] and compares them as hex strings, so "02"
        /// and "2" do not match. EventData must have an element at index 9 before any branch is
        /// reached.
        /// </summary>
        public async Task Handle(E_CNEvent ecnEvent, EventContext eventContext)
        {
            var message = ecnEvent.EventMessage;
            // Type "01" with D9 "02" and type "01" with D9 "01" are the two recognised cases. Each
            // logs its message and returns early so that the warning below is not written as well.
            if (message.EventTypeHex == "01" && message.EventData[9] == "02")
            {
                _logger.Information("Замок открылся. Событие не отправлено в базу данных.");
                return;
            }
            if (message.EventTypeHex == "01" && message.EventData[9] == "01")
            {
                _logger.Information("Замок закрылся. Событие не отправлено в базу данных.");
                return;
            }

            // Reached for any other type/D9 pair, for example type "01" with D9 "03". The values
            // are logged so the unrecognised event can still be traced.
            _logger.Warning($"Событие не отправлено в базу данных: " +
                            $"EventGroup={message.EventGroup}; " +
                            $"EventType={message.EventTypeHex}; " +
                            $"D9={message.EventData[9]}");
        }
    }
}
