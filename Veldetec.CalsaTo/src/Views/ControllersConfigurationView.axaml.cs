/*
 * Answers the view model's ShowDialog interaction by opening a modal tree window owned by the
 * enclosing window. After initialization the control stays disabled for one second. Then it
 * registers the handler on the UI thread and re-enables itself, so by then DataContext must be a
 * ControllersConfigurationViewModel.
 */
using Veldetec.CalsaTo.ViewModels;
using Veldetec.CalsaTo.ViewModels.WebTree;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace Veldetec.CalsaTo.Views
{
    public class ControllersConfigurationView : UserControl
    {
        public ControllersConfigurationView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void EndInit()
        {
            base.EndInit();

            IsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(1));

                // Posted to the UI thread because the delay continuation runs on a thread-pool
                // thread.
                Dispatcher.UIThread.Post(() =>
                {
                    ((ControllersConfigurationViewModel)DataContext!).ShowDialog.RegisterHandler(DoShowDialogAsync);
                    IsEnabled = true;
                }, DispatcherPriority.Normal);
            });
        }

        private async Task DoShowDialogAsync(IInteractionContext<WebTreeViewModel, string> interaction)
        {
            var dialog = new WebTreeWindow();
            dialog.DataContext = interaction.Input;
            // Completes when the window closes and yields the string it closed with.
            var result = await dialog.ShowDialog<string>(GetWindow());
            interaction.SetOutput(result);
        }

        private Window GetWindow()
        {
            var parent = this.Parent;

            // Climbs parent links until reaching the hosting Window, which becomes the dialog
            // owner.
            while (!(parent is Avalonia.Controls.Window))
            {
                parent = parent.Parent;
            }
            return (Window)parent;
        }
    }
}
