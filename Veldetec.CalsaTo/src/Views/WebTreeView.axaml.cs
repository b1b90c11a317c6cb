/*
 * Avalonia user control that loads its XAML layout and, when a tree view is double-tapped, passes
 * the selected E_CNViewModel item to the WebTreeViewModel set as its DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using System.Runtime.CompilerServices;
using Veldetec.CalsaTo.ViewModels.WebTree;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using System.Runtime.InteropServices.ComTypes;

namespace Veldetec.CalsaTo.Views
{
    public class WebTreeView : UserControl
    {
        public WebTreeView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Does nothing if the sender is not a TreeView, the selection is not an E_CNViewModel, or
        /// the DataContext is not a WebTreeViewModel.
        /// </summary>
        private void treeView_DoubleTap(object? sender, RoutedEventArgs args)
        {
            TreeView? treeView = sender as TreeView;
            if (treeView?.SelectedItem is E_CNViewModel selectedItem)
            {
                (DataContext as WebTreeViewModel)?.SelectSettings(selectedItem);
            }
        }
    }
}
