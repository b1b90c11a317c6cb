/*
 * Window that only loads its XAML layout; it has no code-behind logic.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Veldetec.CalsaTo.Dialogs;

public partial class LicenseListWindow : Window
{
    public LicenseListWindow()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
