/*
 * Holds what the window currently shows, starting as the main view model. Because Content raises
 * change notifications, assigning another view model to it switches the displayed view.
 */
using Veldetec.CalsaTo.ViewModels.Base;
using Veldetec.CalsaTo.ViewModels.WebTree;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Veldetec.CalsaTo.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        public MainWindowViewModel(MainViewModel mainView)
        {
            Main = mainView;
            Content = Main;
        }

        [ObservableProperty]
        private ViewModelBase _content;

        public MainViewModel Main { get; }
        public WebTreeViewModel WebTree { get; }
    }
}
