/*
 * Code-behind for a user control whose content comes entirely from its XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Veldetec.CalsaTo.Views;

public partial class DatabaseConfigurationView : UserControl
{
    public DatabaseConfigurationView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the paired XAML markup into this instance at runtime.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
