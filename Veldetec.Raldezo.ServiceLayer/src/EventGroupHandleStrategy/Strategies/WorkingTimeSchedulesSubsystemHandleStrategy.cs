using Veldetec.Raldezo.Dal.FireBird;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies
{
    public class WorkingTimeSchedulesSubsystemHandleStrategy : StoringHandleStrategy
    {
        public WorkingTimeSchedulesSubsystemHandleStrategy(ILogger logger, FireBirdContext dbContext)
            : base(logger, dbContext, "Расписания рабочего времени")
        {
        }
    }
}
