using Veldetec.Raldezo.Dal.FireBird;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies
{
    public class UsersIdentifiersStorageSubsystemHandleStrategy : StoringHandleStrategy
    {
        public UsersIdentifiersStorageSubsystemHandleStrategy(ILogger logger, FireBirdContext dbContext)
            : base(logger, dbContext, "Хранилище идентификаторов пользователей")
        {
        }
    }
}
