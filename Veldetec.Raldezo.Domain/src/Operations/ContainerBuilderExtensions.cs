/*
 * Registers QueriesScheduler, E_CNOperationsExecuter and E_CNFactory with Autofac as single
 * instances, so each container shares one object of each, and returns the builder for chaining.
 */
using Veldetec.Raldezo.Domain.Factories;
using Veldetec.Raldezo.Domain.Operations;
using Autofac;

namespace Veldetec.Raldezo.Domain.Operations
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder RegisterOperationsExecuter(this ContainerBuilder builder)
        {
            builder.RegisterType<QueriesScheduler>().SingleInstance();
            // Resolvable only through IE_CNOperations, not by its concrete type.
            builder.RegisterType<E_CNOperationsExecuter>().As<IE_CNOperations>().SingleInstance();
            builder.RegisterType<E_CNFactory>().AsSelf().SingleInstance();

            return builder;
        }
    }
}
