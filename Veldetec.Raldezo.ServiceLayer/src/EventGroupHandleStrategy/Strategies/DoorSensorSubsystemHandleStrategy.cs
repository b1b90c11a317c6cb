using Veldetec.Raldezo.Dal.FireBird;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies
{
    public class DoorSensorSubsystemHandleStrategy : StoringHandleStrategy
    {
        public DoorSensorSubsystemHandleStrategy(ILogger logger, FireBirdContext dbContext)
            : base(logger, dbContext, "Датчик двери")
        {
        }
    }
}
