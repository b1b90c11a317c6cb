/*
 * Keeps an observable list of controller view models in step with a controllers service and lets
 * the user pick a connection for one controller through a dialog. The constructor does all the
 * wiring: it creates the dialog interaction, a command that passes a new network-browser view
 * model to that interaction, and handlers for the service's added and removed events. A view must
 * register a handler on ShowDialog before the command runs, since ReactiveUI throws when an
 * interaction has no handler.
 */
using Veldetec.Raldezo.ServiceLayer;
using Veldetec.Raldezo.ServiceLayer.WebCrawlers;
using Veldetec.CalsaTo.ViewModels.WebTree;
using Veldetec.CalsaTo.ViewModels.Base;
using Veldetec.Raldezo.Domain.Factories;
using Avalonia.Threading;
using Avalonia.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Windows.Input;
using Unit = System.Reactive.Unit;
using Veldetec.Raldezo.Dal.FireBird;

namespace Veldetec.CalsaTo.ViewModels
{
    public partial class ControllersConfigurationViewModel : ViewModelBase
    {
        private readonly ControllersService _controllersModel;
        private readonly UdpCrawler _udpCrawler;
        private readonly SerialPortCrawler _serialPortCrawler;
        private readonly Eth130Crawler _eth130Crawler;
        private readonly E_CNFactory _deviceFactory;
        private readonly ILogger _logger;
        private readonly FireBirdContext _dbContext;

        /// <summary>
        /// The generated WorkingControllers property raises change notification; the constructor
        /// sets the field directly, so no notification fires at construction.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<E_CNViewModel> _workingControllers;

        public ControllersConfigurationViewModel(ObservableCollection<E_CNViewModel> workingControllers, 
            ControllersService controllersModel, UdpCrawler udpCrawler, SerialPortCrawler serialPortCrawler, 
            Eth130Crawler eth130Crawler, E_CNFactory deviceFactory, ILogger logger, FireBirdContext dbContext)
        {
            _workingControllers = workingControllers;
            _controllersModel = controllersModel;
            _udpCrawler = udpCrawler;
            _serialPortCrawler = serialPortCrawler;
            _eth130Crawler   = eth130Crawler;
            _deviceFactory = deviceFactory;
            _logger = logger;
            _dbContext = dbContext;

            ShowDialog = new Interaction<WebTreeViewModel, string?>();
            // Opens the network browser dialog for the chosen controller; a null result means
            // cancelled and keeps the current connection string.
            ConfigureControllerCommand = ReactiveCommand.CreateFromTask<E_CNViewModel>(async item =>
            {
                // The dialog starts from the item's current connection string and gets the same
                // crawlers and factory the fields hold.
                var vm = new WebTreeViewModel(dbContext.Devices, udpCrawler, serialPortCrawler, eth130Crawler, item.ConnectionString,
                    deviceFactory, logger);
                string? result = await ShowDialog.Handle(vm);
                if (result != null)
                {
                    item.ConnectionString = result;
                }
            });

            // Raised off the UI thread, so the collection is changed through the dispatcher. Both
            // checks run inside the post, after the changes posted before them, and both match on
            // DeviceId, the view model's Id, so a reload leaves each controller in once.
            _controllersModel.ControllerAdded += (sender, args) =>
            {
                Dispatcher.UIThread.Post(() =>
                {
                    // For example, if an added event arrives for a DeviceId that is already listed
                    // after a reload, this check skips it and no duplicate row appears.
                    if (!WorkingControllers.Any(x => x.Id == args.Controller.DeviceId))
                    {
                        var vm = new E_CNViewModel(args.Controller, _dbContext.Devices);
                        WorkingControllers.Add(vm);
                    }
                }, DispatcherPriority.Normal);
            };
            _controllersModel.ControllerRemoved += (sender, args) =>
            {
                Dispatcher.UIThread.Post(() =>
                {
                    // SingleOrDefault throws if two entries share the DeviceId. If none matches,
                    // vm is null and Remove simply returns false.
                    var vm = WorkingControllers.SingleOrDefault(x => x.Id == args.Controller.DeviceId);
                    WorkingControllers.Remove(vm);
                }, DispatcherPriority.Normal);
            };
        }

        /// <summary>
        /// The view's handler shows the dialog and returns the chosen connection string, or null.
        /// </summary>
        public Interaction<WebTreeViewModel, string?> ShowDialog { get; }

        public ICommand ConfigureControllerCommand { get; }
    }
}
