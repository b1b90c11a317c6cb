using Veldetec.Raldezo.Dal.FireBird;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies
{
    public class PassRequestButtonSubsystemHandleStrategy : StoringHandleStrategy
    {
        public PassRequestButtonSubsystemHandleStrategy(ILogger logger, FireBirdContext dbContext)
            : base(logger, dbContext, "Кнопка запроса прохода")
        {
        }
    }
}
