// Stand-in for Splat.Autofac, which no registry serves beside the Splat that Avalonia.ReactiveUI 11
// takes: a Splat resolver whose registrations go into the Autofac ContainerBuilder until the
// container is built, and which then resolves from the lifetime scope given to SetLifetimeScope.
// Registrations made after that are kept beside the container and win over it, as Splat's last
// registration does.
using Autofac;
using Autofac.Core;

namespace Splat.Autofac;

public static class ContainerBuilderExtensions
{
    public static AutofacDependencyResolver UseAutofacDependencyResolver(this ContainerBuilder builder)
    {
        return new AutofacDependencyResolver(builder);
    }
}

public class AutofacDependencyResolver : IDependencyResolver
{
    private readonly ContainerBuilder _builder;
    private readonly Dictionary<(Type, string?), List<Func<object?>>> _late = new();
    private ILifetimeScope? _scope;

    public AutofacDependencyResolver(ContainerBuilder builder)
    {
        _builder = builder;
    }

    public void SetLifetimeScope(ILifetimeScope lifetimeScope)
    {
        _scope = lifetimeScope;
    }

    public object? GetService(Type? serviceType, string? contract = null)
    {
        return GetServices(serviceType, contract).LastOrDefault();
    }

    public IEnumerable<object> GetServices(Type? serviceType, string? contract = null)
    {
        serviceType ??= typeof(NullServiceType);
        var fromScope = _scope is null
            ? Enumerable.Empty<object>()
            : (IEnumerable<object>)_scope.ResolveService(Service(serviceType, contract, true));
        var late = _late.TryGetValue((serviceType, contract), out var factories)
            ? factories.Select(f => f()).OfType<object>()
            : Enumerable.Empty<object>();
        return fromScope.Concat(late).ToList();
    }

    public bool HasRegistration(Type? serviceType, string? contract = null)
    {
        serviceType ??= typeof(NullServiceType);
        return _late.ContainsKey((serviceType, contract)) ||
               _scope?.ComponentRegistry.IsRegistered(Service(serviceType, contract, false)) == true;
    }

    public void Register(Func<object?> factory, Type? serviceType, string? contract = null)
    {
        serviceType ??= typeof(NullServiceType);
        if (_scope is not null)
        {
            if (!_late.TryGetValue((serviceType, contract), out var factories))
                _late[(serviceType, contract)] = factories = new List<Func<object?>>();
            factories.Add(factory);
            return;
        }

        var registration = _builder.Register(_ => factory()!);
        if (contract is null)
            registration.As(serviceType);
        else
            registration.Keyed(contract, serviceType);
    }

    /// <summary>
    /// Both unregister methods and ServiceRegistrationCallback throw here, while Splat's own
    /// resolvers remove registrations and report new ones.
    /// </summary>
    public void UnregisterCurrent(Type? serviceType, string? contract = null)
    {
        throw new NotSupportedException("Регистрации Autofac не удаляются");
    }

    public void UnregisterAll(Type? serviceType, string? contract = null)
    {
        throw new NotSupportedException("Регистрации Autofac не удаляются");
    }

    public IDisposable ServiceRegistrationCallback(Type serviceType, string? contract, Action<IDisposable> callback)
    {
        throw new NotSupportedException("Регистрации Autofac не отслеживаются");
    }

    public void Dispose()
    {
    }

    private static Service Service(Type serviceType, string? contract, bool all)
    {
        var type = all ? typeof(IEnumerable<>).MakeGenericType(serviceType) : serviceType;
        return contract is null ? new TypedService(type) : new KeyedService(contract, type);
    }
}
