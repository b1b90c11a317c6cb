/*
 * Hosts the main user control and connects two view-model interactions to modal dialogs. After
 * initialization it stays disabled for one second, then registers the database-settings and
 * license-list handlers on the UI thread and re-enables itself. Each handler opens a window bound
 * to the interaction input, modally over the ancestor window, and returns a result.
 */
using Veldetec.CalsaTo.Dialogs;
using Veldetec.CalsaTo.ViewModels;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using MessageBox.Avalonia.Enums;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace Veldetec.CalsaTo.Views
{
    public class MainView : UserControl
    {
        public MainView()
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

            // Stays disabled until the dialog handlers are registered.
            IsEnabled = false;

            Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(1));

                // Registration and enabling run on the UI thread; the cast throws if DataContext
                // is not a MainViewModel.
                Dispatcher.UIThread.Post(() =>
                {
                    ((MainViewModel)DataContext!).ShowDialogDatabaseSettings.RegisterHandler(DoShowDatabaseSettingsDialogAsync);
                    ((MainViewModel)DataContext!).ShowDialogLicenses.RegisterHandler(DoShowLicenseDialogAsync);

                    IsEnabled = true;
                });
            });
        }

        private async Task DoShowDatabaseSettingsDialogAsync(IInteractionContext<DatabaseSettingsViewModel, string?> interaction)
        {
            var dialog = new DatabaseSettingsWindow
            {
                DataContext = interaction.Input
            };

            // Lets the view model close the dialog; closing without a result yields null.
            interaction.Input.OnRequestClose += (s, e) => dialog.Close();

            var result = await dialog.ShowDialog<string?>(GetWindow());

            interaction.SetOutput(result);
        }

        private async Task DoShowLicenseDialogAsync(IInteractionContext<LicenseListViewModel, string?> interaction)
        {
            var window = new LicenseListWindow
            {
                DataContext = interaction.Input
            };

            await window.ShowDialog(GetWindow());

            interaction.SetOutput(null);
        }

        private Window GetWindow()
        {
            Avalonia.StyledElement? parent = Parent;
            // Walks up the parents until a Window is found, and throws if there is none.
            while (!(parent is Window))
            {
                parent = parent!.Parent;
            }

            return (Window)parent!;
        }
    }
}
