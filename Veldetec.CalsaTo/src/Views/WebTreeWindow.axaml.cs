/*
 * Window over WebTreeViewModel: while it is active, each SaveCommand result closes it with the
 * saved connection string as its dialog result.
 */
using Veldetec.CalsaTo.ViewModels.WebTree;
using ReactiveUI;
using DynamicData.Binding;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;

namespace Veldetec.CalsaTo.Views;
public class WebTreeWindow : ReactiveWindow<WebTreeViewModel>
{
    public WebTreeWindow()
    {
        InitializeComponent();
        this.WhenActivated(d => d(ViewModel!.SaveCommand.Subscribe(Close)));
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
