using System.Reflection;
using Autofac;
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Quartz;
using Splat;
using Splat.Autofac;
using Veldetec.CalsaTo.Bootstrapping;
using Veldetec.Raldezo.Dal;
using Veldetec.Raldezo.Domain.Operations;
using Veldetec.Raldezo.ECNProtocol.Extensions;
using Veldetec.Raldezo.Jobs;
using Veldetec.Raldezo.License;
using Veldetec.Raldezo.ServiceLayer.Extensions;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(CalsaTo.Tests.App.AppContainer))]

namespace CalsaTo.Tests.App;

/// <summary>
/// The program's container behind the licence check: Bootstrapper's own registrations in its order,
/// with a licence provider that lists no licence in place of RegisterLicense, and the Splat resolver
/// as App joins it. Also the headless Avalonia application the window tests run in.
/// </summary>
public sealed class AppContainer : IDisposable
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // As Program.Main sets it before the app is built.
        ReactiveUI.RxApp.DefaultExceptionHandler = new Veldetec.CalsaTo.ObservableExceptionHandler();
        return AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
    }

    /// <summary>
    /// The program's App with a desktop lifetime, as the program runs, that is never started.
    /// </summary>
    public class TestApp : Veldetec.CalsaTo.App
    {
        public override void RegisterServices()
        {
            ApplicationLifetime = Ui.Lifetime;
            base.RegisterServices();
        }
    }

    public AppContainer()
    {
        var builder = new ContainerBuilder();
        object? Call(string name, params object[] args) => typeof(Bootstrapper)
            .GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);
        var configuration = Call("BuildConfiguration")!;

        builder.RegisterInstance(new CalsaTolerLicenseProvider(string.Empty));
        Call("RegisterControllers", builder);
        Call("RegisterConfiguration", builder, configuration);
        Call("RegisterViewModels", builder);
        builder.RegisterServices();
        Call("RegisterLogger", builder, configuration);
        builder.RegisterDal();
        builder.RegisterJobs();
        builder.RegisterOperationsExecuter();
        builder.RegisterECNProtocol();

        var splatResolver = builder.UseAutofacDependencyResolver();
        builder.RegisterInstance(splatResolver);
        Locator.SetLocator(splatResolver);
        Container = builder.Build();
        Bootstrapper.InitializeJobs(Container);
        splatResolver.SetLifetimeScope(Container);
    }

    public IContainer Container { get; }

    public T Resolve<T>() where T : notnull => Container.Resolve<T>();

    public void Dispose()
    {
        Container.Resolve<IScheduler>().Shutdown(false).GetAwaiter().GetResult();
        Container.Dispose();
    }
}
