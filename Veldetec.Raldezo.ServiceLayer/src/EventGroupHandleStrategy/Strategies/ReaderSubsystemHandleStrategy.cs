using Veldetec.Raldezo.Dal.FireBird;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies
{
    public class ReaderSubsystemHandleStrategy : StoringHandleStrategy
    {
        public ReaderSubsystemHandleStrategy(ILogger logger, FireBirdContext dbContext)
            : base(logger, dbContext, "Считыватель")
        {
        }
    }
}
