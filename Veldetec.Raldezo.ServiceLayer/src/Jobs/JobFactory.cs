using Autofac;
using Quartz;
using Quartz.Spi;

namespace Veldetec.Raldezo.Jobs;

/// <summary>
/// Creates each job from the Autofac container.
/// </summary>
public class JobFactory : IJobFactory
{
    private readonly IContainer _container;

    public JobFactory(IContainer container)
    {
        _container = container;
    }

    public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
    {
        return (IJob)_container.Resolve(bundle.JobDetail.JobType);
    }

    public void ReturnJob(IJob job)
    {
    }
}
