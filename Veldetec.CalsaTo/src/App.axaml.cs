/*
 * Builds the Autofac container at startup, points ReactiveUI's Splat locator at it, then shows the
 * main window bound to a resolved view model. Any failure while starting replaces the main window
 * with an error window, and a missing license gets its own message.
 */
using System;
using Veldetec.Raldezo.ECNProtocol.Transports;
using Veldetec.CalsaTo.Bootstrapping;
using Veldetec.CalsaTo.ViewModels;
using Autofac;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Veldetec.Raldezo.License;
using Veldetec.Raldezo.License.Extensions;
using Veldetec.CalsaTo.Models;
using Veldetec.CalsaTo.Services;
using Serilog;
using Veldetec.Raldezo.ECNProtocol;
using Veldetec.Raldezo.ECNProtocol.Transports.SerialPort;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using Quartz;
using ReactiveUI;
using Splat;
using Splat.Autofac;

namespace Veldetec.CalsaTo;

public class App : Application
{
    public IContainer DIContainer { get; private set; }
    public IScheduler Scheduler { get; private set; }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public void RegisterDependencies()
    {
        var builder = new ContainerBuilder();
        
        Bootstrapper.RegisterDependencies(builder);
        
        // The Splat resolver is registered before Build because the built container takes no more
        // registrations; it only gets its lifetime scope once the container exists.
        var splatResolver = builder.UseAutofacDependencyResolver();
        builder.RegisterInstance(splatResolver);
        Splat.Locator.SetLocator(splatResolver);
        RxApp.MainThreadScheduler = AvaloniaScheduler.Instance;
        DIContainer = builder.Build();
        // Runs after Build because it needs the finished container.
        Bootstrapper.InitializeJobs(DIContainer);
        
        // Resolves the instance registered above and hands it the container, so Splat lookups go
        // through Autofac.
        splatResolver = DIContainer.Resolve<AutofacDependencyResolver>();
        splatResolver.SetLifetimeScope(DIContainer);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        try
        {
            RegisterDependencies();

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                DataContext = DIContainer.Resolve<MainWindowViewModel>();
                // Resolved only so the executor is constructed at startup; the instance is not
                // kept here.
                _ = DIContainer.Resolve<UdpExecutor>();

                desktop.MainWindow = new MainWindow { DataContext = DataContext };
                var logger = DIContainer.Resolve<Serilog.ILogger>();
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                logger?.Information("Start: CalsaTo, version: " + version);
            }
        }
        catch (LicenseNotFoundException)
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new StartupErrorWindow("Не найден файл лицензии", "Ошибка лицензии");
            }
        }
        catch (Exception exception)
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new StartupErrorWindow(exception.Message, "Ошибка");
            }
        }

        base.OnFrameworkInitializationCompleted();
    }
}
