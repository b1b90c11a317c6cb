/*
 * Builds the application's Autofac registrations from appsettings.json. RegisterDependencies reads
 * the configuration once and passes it to the local helpers for settings, logging and view models,
 * then calls extension methods for services, data access, jobs, operations and the ECN protocol.
 * InitializeJobs runs on a built container: it resolves the Quartz scheduler and gives it a job
 * factory that holds that container. Most registrations here are singletons, so every resolution
 * shares one instance.
 */
using System.Collections.Generic;
using Veldetec.Raldezo.Dal;
using Veldetec.Raldezo.ECNProtocol.Extensions;
using Veldetec.CalsaTo.ViewModels;
using Veldetec.CalsaTo.Logger;
using Veldetec.Raldezo.License.Extensions;
using Veldetec.Raldezo.ServiceLayer.Extensions;
using Veldetec.Raldezo.ServiceLayer.Configurations;
using Veldetec.Raldezo.Domain.Operations;
using Autofac;
using Quartz;
using Serilog;
using Serilog.Settings.Configuration;
using Microsoft.Extensions.Configuration;
using Veldetec.Raldezo.Jobs;
using Veldetec.Raldezo.ECNProtocol.Configurations;
using Microsoft.Extensions.Options;
using Veldetec.Shared.Options;
using Quartz.Spi;
using Veldetec.Raldezo.Dal.DataAccess;

namespace Veldetec.CalsaTo.Bootstrapping
{
    public static class Bootstrapper
    {
        private const string AppSettingsFilePath = "appsettings.json";

        /// <summary>
        /// Resolution throws if the container has no IScheduler registration, so call this only
        /// after RegisterDependencies has been used to build the container.
        /// </summary>
        public static void InitializeJobs(IContainer container)
        {
            container.Resolve<IScheduler>().JobFactory = new Raldezo.Jobs.JobFactory(container);
        }

        public static void RegisterDependencies(ContainerBuilder builder)
        {
            // One IConfiguration object feeds both RegisterConfiguration and RegisterLogger,
            // including the logger lambda that runs later, at first resolution.
            var configuration = BuildConfiguration();

            builder.RegisterLicense("<license-key>");

            RegisterControllers(builder);
            RegisterConfiguration(builder, configuration);
            RegisterViewModels(builder);
            builder.RegisterServices();
            RegisterLogger(builder, configuration);
            builder.RegisterDal();
            builder.RegisterJobs();
            builder.RegisterOperationsExecuter();
            builder.RegisterECNProtocol();
        }

        private static void RegisterControllers(ContainerBuilder builder)
        {
            // Registering one empty collection as an instance means every consumer gets the same
            // list and sees its change notifications.
            var controllers = new System.Collections.ObjectModel.ObservableCollection<ViewModels.WebTree.E_CNViewModel>();
            builder.RegisterInstance(controllers).SingleInstance();
        }

        static IConfiguration BuildConfiguration()
        {

            // AddJsonFile without the optional flag makes the file required, so Build throws if
            // appsettings.json is missing.
            return new ConfigurationBuilder()
                .AddJsonFile(AppSettingsFilePath)
                .Build();
        }

        static void RegisterLogger(ContainerBuilder builder, IConfiguration configuration)
        {
            // The logger object is created here, not resolved, so the Serilog sink writes into the
            // same instance that other components resolve.
            var consolePageLogger = new ConsolePageLogger();
            builder.RegisterInstance(consolePageLogger).SingleInstance();
            // The lambda runs at first resolution, and SingleInstance keeps that logger. Sink
            // assemblies named in the "Serilog" section are found by scanning DLL files.
            builder.Register<ILogger>((c, p) =>
            {
                return new LoggerConfiguration()
                    .ReadFrom.Configuration(configuration, "Serilog", ConfigurationAssemblySource.AlwaysScanDllFiles)
                    .WriteTo.ConsolePageSink(consolePageLogger)
                    .CreateLogger();

            }).SingleInstance();
        }

        static void RegisterViewModels(ContainerBuilder builder)
        {
            builder.RegisterType<ControllersConfigurationViewModel>().SingleInstance();
            builder.RegisterType<ControllersStatusesViewModel>().SingleInstance();
            builder.RegisterType<LogViewModel>().SingleInstance();
            builder.RegisterType<MainViewModel>().SingleInstance();
            builder.RegisterType<MainWindowViewModel>().SingleInstance();
        }

        static void RegisterConfiguration(ContainerBuilder builder, IConfiguration configuration)
        {
            var config = new WebCrawlerConfigurations();
            // A missing section yields null for the dictionary and list and 0 for the port. For
            // example, "Channels": {"Default": {"A": 1}} gives {"A": 1}.
            config.Channels = configuration.GetSection("Channels:Default").Get<Dictionary<string, int>>();
            config.ControllerAddresses = configuration.GetSection("ControllerAddressses:Default").Get<List<int>>();
            config.BroadcastPort = configuration.GetSection("BroadcastConfigs:Default:Port").Get<int>();
            config.BroadcastMessage = configuration["BroadcastConfigs:Default:Message"];

            builder.RegisterInstance(config).SingleInstance();
            builder.RegisterType<DBConnection>().SingleInstance();

            // The cast holds because BuildConfiguration returns the result of
            // ConfigurationBuilder.Build. With no lifetime set, Autofac creates a new wrapper on
            // each resolution.
            builder.Register(_ =>
            {
                return new WritableOptions<Raldezo.Dal.DataAccess.DataAccess>((IConfigurationRoot)configuration, "DataAccess", AppSettingsFilePath);
            }).As<IWritableOptions<Raldezo.Dal.DataAccess.DataAccess>>();
            // This wrapper is exposed only as IOptions, so consumers cannot reach the writable
            // interface.
            builder.Register(_ =>
            {
                return new WritableOptions<ExecutorsConfigurations>((IConfigurationRoot)configuration, "ExecutorsConfigurations", AppSettingsFilePath);
            }).As<IOptions<ExecutorsConfigurations>>();
        }
    }
}
