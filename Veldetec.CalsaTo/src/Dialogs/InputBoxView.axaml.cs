/*
 * Input dialog window that closes with true when the view model's OK command runs and false on
 * Cancel, and focuses its text box.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;

namespace Veldetec.CalsaTo.Dialogs;

public partial class InputBoxView : ReactiveWindow<InputBoxViewModel>
{
    public InputBoxView()
    {
        InitializeComponent();
        // Subscriptions are disposed on deactivation; ViewModel must be set before activation.
        this.WhenActivated(d => d(ViewModel!.OkCommand.Subscribe(b => Close(true))));
        this.WhenActivated(d => d(ViewModel!.CancelCommand.Subscribe(b => Close(false))));
        var hostTb = this.FindControl<TextBox>("InputTextBox");
        if (hostTb != null)
            hostTb.AttachedToVisualTree +=
                (s, e) => { hostTb.Focus(); };
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
