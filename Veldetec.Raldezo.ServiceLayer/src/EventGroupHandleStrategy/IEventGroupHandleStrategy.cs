/*
 * Contract for handling one event, implemented per event group by strategies such as
 * DoorLockControlSubsystemHandleStrategy.
 */
using Veldetec.Raldezo.Dal.EventStorage;
using Veldetec.Raldezo.ServiceLayer.EventContexts;

namespace Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy;

/// <summary>
/// Обработка события одной группы.
/// </summary>
public interface IEventGroupHandleStrategy
{
    /// <summary>
    /// A thrown exception ends EventsJob's reading of that controller's remaining events until its
    /// next run.
    /// </summary>
    Task Handle(E_CNEvent ecnEvent, EventContext eventContext);
}
