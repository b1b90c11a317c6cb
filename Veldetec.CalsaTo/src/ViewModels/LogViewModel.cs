/*
 * Mirrors ConsolePageLogger output into a bounded list for the view, queuing each NewLog entry
 * onto the UI thread before it is appended.
 */
using System.Collections.ObjectModel;
using Veldetec.CalsaTo.Logger;
using Veldetec.CalsaTo.ViewModels.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Threading;

namespace Veldetec.CalsaTo.ViewModels
{
    public partial class LogViewModel : ViewModelBase
    {
        [ObservableProperty] private string _consoleInput = string.Empty;
        [ObservableProperty] private ObservableCollection<string> _consoleOutput = new ObservableCollection<string>();
        private readonly ConsolePageLogger _logger = null!;
        

        public LogViewModel(ConsolePageLogger logger)
        {
            _logger = logger;
            _logger.NewLog += (s, e) => AddLine(e);
        }

        private void AddLine(string value)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // The oldest line is dropped before adding, so the list tops out at 41: with 41
                // lines one is removed and the new one brings it back to 41.
                if (ConsoleOutput.Count > 40) ConsoleOutput.RemoveAt(0);

                ConsoleOutput.Add(value);
            });
        }
    }
}
