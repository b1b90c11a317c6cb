using Autofac;
using Quartz;
using Quartz.Impl;

namespace Veldetec.Raldezo.Jobs;

public static class ContainerBuilderExtensions
{
    /// <summary>
    /// The scheduler with the three jobs and their triggers. It is not started here, and its job
    /// factory is set once the container is built (Bootstrapper.InitializeJobs).
    /// </summary>
    public static ContainerBuilder RegisterJobs(this ContainerBuilder builder)
    {
        builder.RegisterType<ControllerStatusJob>().AsSelf();
        builder.RegisterType<EventsJob>().AsSelf();
        builder.RegisterType<CardsJob>().AsSelf();
        builder.Register(_ =>
        {
            var scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            Schedule<ControllerStatusJob>(scheduler, 5);
            Schedule<EventsJob>(scheduler, 3);
            Schedule<CardsJob>(scheduler, 5);
            return scheduler;
        }).As<IScheduler>().SingleInstance();

        return builder;
    }

    private static void Schedule<TJob>(IScheduler scheduler, int seconds) where TJob : IJob
    {
        var job = JobBuilder.Create<TJob>().WithIdentity(typeof(TJob).Name).Build();
        var trigger = TriggerBuilder.Create().StartNow()
            .WithSimpleSchedule(s => s.WithIntervalInSeconds(seconds).RepeatForever())
            .Build();
        scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
    }
}
