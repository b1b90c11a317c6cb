/*
 * Registers the service layer's types in an Autofac container and returns the same builder so
 * calls can be chained. The request service, controller service and the three crawlers are
 * singletons shared by every consumer. The strategy factory and the timezone service use Autofac's
 * default, which is a new instance per dependency.
 */
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ServiceLayer.EventGroupHandleStrategy;
using Veldetec.Raldezo.ServiceLayer.WebCrawlers;
using Autofac;

namespace Veldetec.Raldezo.ServiceLayer.Extensions
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder RegisterServices(this ContainerBuilder builder)
        {
            builder.RegisterType<ControllersService>().SingleInstance();
            builder.RegisterType<E_CNRequestService>().AsSelf().SingleInstance();
            builder.RegisterType<UdpCrawler>().AsSelf().SingleInstance();
            builder.RegisterType<SerialPortCrawler>().AsSelf().SingleInstance();
            builder.RegisterType<Eth130Crawler>().AsSelf().SingleInstance();
            // No lifetime is set here, so each consumer gets its own factory, built with the
            // lifetime scope it was resolved from.
            builder.RegisterType<EventGroupHandleStrategyFactory>().AsSelf();
            builder.RegisterType<TimezoneService>().AsSelf();

            return builder;
        }
    }
}
