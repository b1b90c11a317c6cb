/*
 * Waits until the control has a DataContext, then registers a handler for the view model's
 * input-card interaction and enables the control. The handler shows an InputBoxView as a modal
 * dialog over the enclosing window and passes the dialog's boolean result back to the interaction.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Veldetec.CalsaTo.ViewModels;
using ReactiveUI;
using Veldetec.CalsaTo.Dialogs;

namespace Veldetec.CalsaTo.Views
{
    public partial class ControllersStatusesView : UserControl
    {
        public ControllersStatusesView()
        {
            InitializeComponent();
            Task.Run(async () =>
            {
                //Эту задержку добавил для того, чтобы не блокировалась основная форма
                Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                {
                    // The loop checks once per second on the UI thread, and awaiting the delay
                    // lets the dispatcher keep processing other work between checks.
                    while (DataContext == null)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }

                    ((ControllersStatusesViewModel)DataContext).ShowInputCardDialog.RegisterHandler(DoShowDialogAsync);
                    // The control is enabled only after the handler is registered.
                    this.IsEnabled = true;
                }
                , Avalonia.Threading.DispatcherPriority.Normal);
            });
        }
        private async Task DoShowDialogAsync(IInteractionContext<InputBoxViewModel, bool> interaction)
        {
            var dialogMainWindow = new InputBoxView()
            {
                DataContext = interaction.Input
            };

            // The dialog is owned by the nearest window, and the awaited bool becomes the
            // interaction's output.
            var result = await dialogMainWindow.ShowDialog<bool>(GetWindow());

            interaction.SetOutput(result);
        }
        private Window GetWindow()
        {
            var parent = Parent;
            // Walks up the Parent chain to the first ancestor that is a Window.
            while (!(parent is Window))
            {
                parent = parent.Parent;
            }
            return parent as Window;
        }
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
