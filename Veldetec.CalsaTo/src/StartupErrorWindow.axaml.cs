/*
 * Shows a given message under a given title and closes when OnButtonClick runs.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Veldetec.CalsaTo;

public partial class StartupErrorWindow : Window
{
    public StartupErrorWindow()
    {
        InitializeComponent();
    }
    public StartupErrorWindow(string message, string title)
    {
        InitializeComponent();
        Title = title;
        // The named text block is set only by InitializeComponent, so this must follow it.
        this.messageTextBlock.Text = message;
    }

    private void OnButtonClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
