using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace CalsaTo.Tests.App;

/// <summary>
/// Answers the windows a command opens (the MessageBox stand-in's boxes) as a person would: reads
/// their text, types into the input box, presses Ok.
/// </summary>
public static class Ui
{
    /// <summary>
    /// The desktop lifetime the test application is made with, which keeps the list of open windows.
    /// </summary>
    public static ClassicDesktopStyleApplicationLifetime Lifetime { get; } = new();

    private static readonly List<Window> Opened = new();

    /// <summary>
    /// The open window of that type, if any.
    /// </summary>
    public static T? Open<T>() where T : Window => Opened.OfType<T>().LastOrDefault(w => w.IsVisible);

    static Ui()
    {
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (sender, _) => Opened.Add((Window)sender!));
    }

    public static Task WaitFor(Func<bool> condition, int seconds = 15) =>
        WaitFor(() => Task.FromResult(condition()), seconds);

    public static async Task WaitFor(Func<Task<bool>> condition, int seconds = 15)
    {
        for (var i = 0; i < seconds * 20 && !await condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }

        Assert.True(await condition());
    }

    /// <summary>
    /// Runs the command until it opens a box, answers the box, and gives its text once the command
    /// has finished.
    /// </summary>
    public static async Task<string> Answer(Task command, string? input = null)
    {
        Window? box = null;
        await WaitFor(() => (box = Opened.FirstOrDefault(w => w != Lifetime.MainWindow && w.IsVisible)) is not null || command.IsCompleted);
        Assert.NotNull(box);
        Dispatcher.UIThread.RunJobs();
        var text = string.Join("\n", box!.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text)
            .Where(t => !string.IsNullOrEmpty(t) && t != "Ok"));
        if (input is not null)
            box.GetVisualDescendants().OfType<TextBox>().Single().Text = input;
        box.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, "Ok")).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await WaitFor(() => !box.IsVisible);
        return text;
    }
}
