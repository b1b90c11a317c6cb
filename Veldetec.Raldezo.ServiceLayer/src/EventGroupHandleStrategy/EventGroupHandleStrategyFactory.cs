/*
 * Maps an event group code to a newly built handler strategy for that subsystem. Each Get call
 * builds a new strategy object and resolves its ILogger and FireBirdContext from the lifetime
 * scope passed to the constructor, so how long those two dependencies live depends on how they are
 * registered in that scope.
 */
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.ECNProtocol;
using Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy.Strategies;
using Autofac;
using Serilog;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy
{
    public class EventGroupHandleStrategyFactory
    {
        /// <summary>
        /// Scope that every strategy's dependencies are resolved from; it is held for the factory's
        /// whole lifetime.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public EventGroupHandleStrategyFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Returns a new strategy on every call, even for a code that was requested before. Any
        /// code without its own case, including future enum values, falls through to
        /// DefaultHandleStrategy, so the method never returns null.
        /// </summary>
        public IEventGroupHandleStrategy Get(EventGroupCode eventGroupCode)
        {
            switch (eventGroupCode)
            {
                case EventGroupCode.PassRequestButtonSubsystem:
                    return new PassRequestButtonSubsystemHandleStrategy(_scope.Resolve<ILogger>(),
                        _scope.Resolve<FireBirdContext>());
                case EventGroupCode.DoorSensorSubsystem:
                    return new DoorSensorSubsystemHandleStrategy(
                        _scope.Resolve<ILogger>(),
                        _scope.Resolve<FireBirdContext>());

                case EventGroupCode.DoorLockControlSubsystem:
                    return new DoorLockControlSubsystemHandleStrategy(_scope.Resolve<ILogger>(),
                        _scope.Resolve<FireBirdContext>());

                case EventGroupCode.ReaderSubsystem:
                    return new ReaderSubsystemHandleStrategy(_scope.Resolve<ILogger>(),
                        _scope.Resolve<FireBirdContext>());

                case EventGroupCode.UsersIdentifiersStorageSubsystem:
                    return new UsersIdentifiersStorageSubsystemHandleStrategy(_scope.Resolve<ILogger>(),
                        _scope.Resolve<FireBirdContext>());

                case EventGroupCode.WorkingTimeSchedulesSubsystem:
                    return new WorkingTimeSchedulesSubsystemHandleStrategy(_scope.Resolve<ILogger>(),
                        _scope.Resolve<FireBirdContext>());

                // Catch-all branch that gets the same two dependencies as the named subsystem
                // strategies.
                default:
                    return new DefaultHandleStrategy(_scope.Resolve<ILogger>(),
                        _scope.Resolve<FireBirdContext>());
            }
        }
    }
}
