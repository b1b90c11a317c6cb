/*
 * Registers the data-access types in an Autofac container as single instances, so every resolve
 * shares one connection string provider and one Firebird context.
 */
using Autofac;
using Veldetec.Raldezo.Dal.FireBird;

namespace Veldetec.Raldezo.Dal;

public static class ContainerBuilderExtensions
{
    /// <summary>
    /// IWritableOptions&lt;DataAccess&gt; and DBConnection come from the caller (Bootstrapper).
    /// </summary>
    public static ContainerBuilder RegisterDal(this ContainerBuilder builder)
    {
        // Exposed only as the interface, so it must be resolved as IConnectionStringProvider, not
        // as the class.
        builder.RegisterType<ConnectionStringProvider>().As<IConnectionStringProvider>().SingleInstance();
        builder.RegisterType<FireBirdContext>().SingleInstance();

        return builder;
    }
}
