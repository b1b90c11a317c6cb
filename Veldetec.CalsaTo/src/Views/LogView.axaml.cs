/*
 * A user control with no logic beyond loading its XAML.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Veldetec.CalsaTo.Views;

public partial class LogView : UserControl
{
    public LogView()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Builds this control's content from its paired XAML markup.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
