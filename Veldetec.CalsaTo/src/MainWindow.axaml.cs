/*
 * Main window whose constructor loads its XAML markup; passing false skips loading.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Veldetec.CalsaTo;

public class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
