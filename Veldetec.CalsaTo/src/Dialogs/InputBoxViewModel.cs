/*
 * Dialog view model holding the message, title and typed text, with OK and Cancel commands that
 * yield true and false for the window to close with.
 */
using System.Reactive;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Veldetec.CalsaTo.ViewModels.Base;
using ReactiveUI;

namespace Veldetec.CalsaTo.Dialogs;

public partial class InputBoxViewModel : ViewModelBase
{
    [ObservableProperty] private string _message = "";
    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _inputText = "";

    public InputBoxViewModel()
    {
        // Each command completes at once with its fixed result; the view subscribes to these
        // results.
        OkCommand = ReactiveCommand.CreateFromTask<bool>(async () => await Task.FromResult(true));
        CancelCommand = ReactiveCommand.CreateFromTask<bool>(async () => await Task.FromResult(false));
    }

    /// <summary>
    /// The single-argument form defaults the title to "Input".
    /// </summary>
    public InputBoxViewModel(string message) : this(message, "Input")
    {
    }

    public InputBoxViewModel(string message, string title) : this()
    {
        Message = message;
        Title = title;
    }

    public ReactiveCommand<Unit, bool> OkCommand { get; }
    public ReactiveCommand<Unit, bool> CancelCommand { get; }
}
